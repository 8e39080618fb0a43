/*
 * Carries a sign-in outcome: the user, an error message, and whether the online attempt failed.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class SignInServiceResult
    {
        public User User { get; set; }
        public string ErrorMessage { get; set; }
        public bool FailedOnline { get; set; }
    }
}

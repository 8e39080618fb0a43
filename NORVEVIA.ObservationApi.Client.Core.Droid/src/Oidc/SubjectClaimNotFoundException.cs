/*
 * Exception raised when a login result lacks the claim configured as the subject (user id) claim.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
    public class SubjectClaimNotFoundException : Exception
    {
        public SubjectClaimNotFoundException()
        {
        }

        public SubjectClaimNotFoundException(string message)
            : base(message)
        {
        }
    }
}

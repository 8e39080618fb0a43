/*
 * Exception raised when a login result has no non-empty name claim.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
    public class UsernameClaimNotFoundException : Exception
    {
        public UsernameClaimNotFoundException()
        {
        }

        public UsernameClaimNotFoundException(string message)
            : base(message)
        {
        }
    }
}

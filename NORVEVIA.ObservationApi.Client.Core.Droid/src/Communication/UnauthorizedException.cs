/*
 * Exception type for authorization failures, whose three constructors forward the message and
 * inner exception to Exception; it has no serialization constructor.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() {}

        public UnauthorizedException(string message)
            : base(message)
        {
        }

        public UnauthorizedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

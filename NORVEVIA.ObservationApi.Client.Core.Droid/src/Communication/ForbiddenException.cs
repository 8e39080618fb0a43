using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// Signals that the server refused access. It adds no data beyond the message and the inner
    /// exception.
    /// </summary>
    public class ForbiddenException : Exception
    {
        public ForbiddenException() {}

        public ForbiddenException(string message)
            : base(message)
        {
        }

        public ForbiddenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

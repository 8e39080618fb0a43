/*
 * An exception type for failures of the synchronisation service. It adds no members beyond the
 * standard Exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class SynchronisationServiceException : Exception
    {
        public SynchronisationServiceException() { }

        public SynchronisationServiceException(string message) : base(message) { }

        /// <summary>
        /// This constructor supports the runtime's serialization of the exception across
        /// serialization boundaries.
        /// </summary>
        protected SynchronisationServiceException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SynchronisationServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}

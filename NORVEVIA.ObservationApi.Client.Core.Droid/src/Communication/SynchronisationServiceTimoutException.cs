/*
 * An exception type for synchronisation service timeouts. It offers only the four standard
 * Exception constructors and adds no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class SynchronisationServiceTimoutException : Exception
    {
        public SynchronisationServiceTimoutException() { }

        public SynchronisationServiceTimoutException(string message) : base(message) { }

        /// <summary>
        /// This constructor lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected SynchronisationServiceTimoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public SynchronisationServiceTimoutException(string message, Exception innerException) : base(message, innerException) { }

    }
}

/*
 * Exception type for synchronization service failures, with the standard constructors forwarding
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class SyncServiceException : Exception
    {
        public SyncServiceException()
        {
        }

        public SyncServiceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected SyncServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SyncServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

/*
 * Exception type for Bluetooth failures, whose four constructors pass the message, the inner
 * exception or the serialization data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace NORVEVIA.ObservationApi.Client.Core.Bluetooth
{
    public class BluetoothException : Exception
    {
        public BluetoothException(string message)
            : base(message)
        {}

        /// <summary>
        /// Serialization constructor that restores the exception's state.
        /// </summary>
        protected BluetoothException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}

        public BluetoothException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BluetoothException()
        {
        }
    }
}

/*
 * Exception type that discovery code throws for its own failures, such as a repeated request
 * identifier when queuing.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.IndependentDiscovery
{
    [Serializable()]
    public class EAPDiscoveryException : Exception
    {
        public EAPDiscoveryException() : base() { }

        public EAPDiscoveryException(string message) : base(message) { }

        public EAPDiscoveryException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Lets the exception be rebuilt when it is deserialized.
        /// </summary>
        protected EAPDiscoveryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

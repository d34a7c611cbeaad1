using System;
using System.Runtime.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoveryDatabaseException : WjpException
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public DiscoveryDatabaseException()
            : base()
        {
        }

        /// <summary>
        /// Ctor that takes a message
        /// </summary>
        /// <param name="message">An exception message</param>
        public DiscoveryDatabaseException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Ctor that takes a message and inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public DiscoveryDatabaseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Required for serialization; does not directly implement ISerializable, though, 
        /// because the base class does that.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DiscoveryDatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        

    }
}

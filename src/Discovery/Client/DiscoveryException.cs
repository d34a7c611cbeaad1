using System;
using System.Runtime.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    #region Discovery Exceptions
    [Serializable]
    public class DiscoveryException : WjpException
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public DiscoveryException()
            : base()
        {
        }

        /// <summary>
        /// Ctor that takes a message
        /// </summary>
        /// <param name="message">An exception message</param>
        public DiscoveryException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Ctor that takes a message and inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public DiscoveryException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Required for serialization; does not directly implement ISerializable, though, 
        /// because the base class does that.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DiscoveryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    #region DiscoveryInvalidAddressException
    [Serializable()]
    public class InvalidAddressException : DiscoveryException
    {
        public InvalidAddressException()
            : base()
        {
        }

        public InvalidAddressException( String message )
            :base(message)
        {
        }

        public InvalidAddressException( String message, Exception innerException)
            :base (message, innerException)
        {
        }

        protected InvalidAddressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    #endregion

    #region DiscoveryIpRangeInvalidAddressException
    [Serializable()]
    public class DiscoveryIpRangeInvalidAddressException : DiscoveryException
    {
        System.Net.IPAddress address;
        public System.Net.IPAddress Address { get { return address; } }

        public DiscoveryIpRangeInvalidAddressException(System.Net.IPAddress address)
            : base("The address is invalid") 
        {
            this.address = address;
        }

        /// <summary>
        /// Required for serialization; does not directly implement ISerializable, though, 
        /// because the base class does that.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DiscoveryIpRangeInvalidAddressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            address = (System.Net.IPAddress)info.GetValue("Address", typeof(System.Net.IPAddress));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Address", address);
        }
    }
    #endregion


    #endregion
}

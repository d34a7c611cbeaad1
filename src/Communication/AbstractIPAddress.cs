using System;
using System.Net.Sockets;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Communication
{
    /// <summary>
    /// Class to implement an IP device address.
    /// </summary>
    public abstract class AbstractIPAddress : AbstractAddress, IEquatable<AbstractIPAddress>
    {
        
        private System.Net.IPAddress ipAddress;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AbstractIPAddress() : 
            base()
        {
            this.ipAddress = System.Net.IPAddress.None;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="address">
        /// IP address.
        /// </param>
        public AbstractIPAddress(System.Net.IPAddress address) : 
            this(address, JetDirectPort.NO_PORT)
        {
            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ipAddress">
        /// Device IP address.
        /// </param>
        /// <param name="jetDirectPort">
        /// device JetDirectPort number.
        /// </param>
        public AbstractIPAddress(System.Net.IPAddress ipAddress, JetDirectPort jetDirectPort) : 
            base(jetDirectPort)
        {
            this.ipAddress = ipAddress;
        }

        /// <summary>
        /// Create a server IPEndPoint with the given Port number.
        /// </summary>
        /// <param name="port">
        /// port number for the endpoint.
        /// </param>
        /// <returns>
        /// Server IPEndPoint.
        /// </returns>
        public System.Net.IPEndPoint GetEndpoint(int port)
        {
            IPEndPoint endpoint;
            try
            {
                endpoint = new IPEndPoint(this.ipAddress, port);
            }
            catch (FormatException)
            {
                // return null if endpoint connot be formatted.
                return null;
            }

            return endpoint;
        }

        /// <summary>
        /// Implicit operator to convert ip address to string representation.
        /// </summary>
        /// <param name="address">
        /// Device IP address
        /// </param>
        /// <returns>
        /// Address string.
        /// </returns>
        public static implicit operator string(AbstractIPAddress address)
        {
            return address.ipAddress.ToString();
        }

        /// <summary>
        /// Explicit operator to convert ip address to System.Net.IPAddress.
        /// </summary>
        /// <param name="address">
        /// Device IP address
        /// </param>
        /// <returns>
        /// System.Net.IPAddress.
        /// </returns>
        public static explicit operator System.Net.IPAddress(AbstractIPAddress address)
        {
            return address.ipAddress;
        }

        /// <summary>
        /// Implementation inline with the standard recommended by
        /// http://msdn.microsoft.com/library/en-us/cpguide/html/cpconimplementingequalsoperatorsonvaluetypes.asp
        /// </summary>
        /// <param name="other">System.Net.IPAddress</param>
        /// <returns>bool</returns>
        public bool Equals(AbstractIPAddress other)
        {
            if (other == null) return false;
            if (other.JDExPortNumber != this.JDExPortNumber) return false;
            return other.ipAddress.Equals(this.ipAddress);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AbstractIPAddress);
        }

        /// <summary>
        /// Equal addresses give equal hash codes, so they can be keys in a dictionary or set.
        /// </summary>
        /// <returns>int</returns>
        public override int GetHashCode()
        {
            return this.ipAddress.GetHashCode() ^ (int)this.JDExPortNumber;
        }
    }
}

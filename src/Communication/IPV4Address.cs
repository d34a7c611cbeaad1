/*
 * Wraps an IPAddress that must be IPv4, paired with a JetDirectPort that defaults to NO_PORT.
 * Every constructor funnels into the (IPAddress, JetDirectPort) one, which passes both to the base
 * class and then throws FormatException for any other address family.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace IXVEVO.Imaging.Wjp.Communication
{
    public class IPV4Address : AbstractIPAddress
    {
        public IPV4Address(string address) : this(IPAddress.Parse(address), JetDirectPort.NO_PORT)
        {
        }

        public IPV4Address(IPAddress address) : this(address, JetDirectPort.NO_PORT)
        {
        }

        public IPV4Address(string address, JetDirectPort jetDirectPort) : this(IPAddress.Parse(address), jetDirectPort)
        {
        }

        /// <summary>
        /// Enum.ToObject accepts any integer, including one that has no named JetDirectPort member.
        /// </summary>
        public IPV4Address(string address, int jetDirectPortNumber) : this(IPAddress.Parse(address), (JetDirectPort)Enum.ToObject(typeof(JetDirectPort), jetDirectPortNumber))
        {
        }

        public IPV4Address(IPAddress ipAddress, JetDirectPort jetDirectPort) : base(ipAddress, jetDirectPort)
        {
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new System.FormatException("Not a valid IPv4 Address");
            }
        }
    }
}

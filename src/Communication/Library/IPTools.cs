/*
 * Finds the local host name, one IPv4 address with its subnet mask, and the first and last
 * addresses of that subnet, all computed once in the constructor and exposed through read-only
 * properties. GetIpInfo walks the network interfaces and keeps the first unicast address that has
 * a non-zero IPv4 mask and also appears in the DNS lookup of the host name. It then derives the
 * range with FindLowerIPRange and FindUpperIPRange, which can also be called directly on any
 * address and mask. LocalIPV4Address is separate: it asks IPV4AddressResolver, which applies its
 * own selection rule.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace IXVEVO.Imaging.Wjp.Communication.Library
{
    /// <summary>
    /// This class contains different helper methods or properties regarding the:
    ///    - hostname
    ///    - ip address
    ///    - subnet
    ///    - upper and lower range of subnet
    /// of a host.
    /// </summary>
    public class IPTools
    {
        /// <summary>
        /// These fields are filled only by GetIpInfo; if no address qualifies, all of them except
        /// hostName stay null.
        /// </summary>
        string hostName;
        IPAddress ipAddress;
        IPAddress subnetMask;
        IPAddress lowerRange;
        IPAddress upperRange;
        public IPTools()
        {
            GetIpInfo();
        }

        #region Properties

        public string HostName
        {
            get
            {
                return hostName;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                return ipAddress;
            }
        }

        public IPAddress SubnetMask
        {
            get
            {
                return subnetMask;
            }
        }

        public IPAddress LowerIPRange
        {
            get
            {
                return lowerRange;
            }
        }

        public IPAddress UpperIPRange
        {
            get
            {
                return upperRange;
            }
        }

        static public IPAddress LocalIPV4Address
        {
            get
            {
                return Core.Framework.IPV4AddressResolver.GetLocalIPv4Address();
            }
        }
        #endregion

        #region Private Methods
        public IPAddress FindLowerIPRange(IPAddress addr, IPAddress smask)
        {
            byte[] byteIpAddress = addr.GetAddressBytes();
            byte[] byteSubnetMask = smask.GetAddressBytes();
            byte[] byteIpRange = AndByteArray(byteIpAddress, byteSubnetMask); 
            return new IPAddress(byteIpRange);
        }

        public IPAddress FindUpperIPRange(IPAddress addr, IPAddress smask)
        {
            byte[] byteSubnetMask = smask.GetAddressBytes();
            byte[] byteIpLowRange = FindLowerIPRange(addr, smask).GetAddressBytes();
            byte[] byteIpUpperRange = new byte[byteIpLowRange.Length];
            // The loop runs over the mask's length, so the mask and the low range are expected to
            // have the same byte count.
            for (int i = 0; i < byteSubnetMask.Length; i++)
            {
                byteIpUpperRange[i] = (byte)(255 - byteSubnetMask[i] + byteIpLowRange[i]);
            }

            return new IPAddress(byteIpUpperRange); 
        }

        /// <summary>
        /// Bitwise AND of two byte arrays. Arrays of equal length are ANDed position by position. A
        /// 4-byte array paired with a 16-byte one is ANDed against the last four bytes of the
        /// 16-byte array and yields 4 bytes. Any other length mismatch throws ArgumentException.
        /// </summary>
        private byte [] AndByteArray(byte[] op1, byte[] op2)
        {
            if (op1 == null)
            {
                throw new ArgumentNullException("Operator1 cannot be null");
            }
            if (op2 == null)
            {
                throw new ArgumentNullException("Operator2 cannot be null");
            }

            if (op1.Length != op2.Length)
            {
                if (op1.Length == 4 && op2.Length == 16)
                {
                    byte[] result1 = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        result1[i] = (byte)(op1[i] & op2[12 + i]);
                    }
                    return result1;
                }
                else if (op1.Length == 16 && op2.Length == 4)
                {
                    byte[] result1 = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        result1[i] = (byte)(op1[12 + i] & op2[i]);
                    }
                    return result1;
                }
                else
                {
                    throw new ArgumentException("IPTools:  Byte arrays not the same size");
                }
            }
            else       // Arrays are the same size
            {
                byte[] result = new byte[op1.Length];
                for (int i = 0; i < op1.Length; i++)
                {
                    result[i] = (byte)(op1[i] & op2[i]);
                }
                return result;
            }
        }

        private void GetIpInfo()
        {
            hostName = Dns.GetHostName();

            // Get all the Network Interface on local machine.
            NetworkInterface[] nwInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nwInterface in nwInterfaces)
            {

                UnicastIPAddressInformationCollection coll = nwInterface.GetIPProperties().UnicastAddresses;

                if (coll.Count != 0)
                {
                    for (int i = 0; i < coll.Count; i++)
                    {
                        UnicastIPAddressInformation addressInfo = coll[i];

                        if (addressInfo.IPv4Mask != null && !addressInfo.IPv4Mask.Equals(IPAddress.Any))
                        {
                            // The DNS list is fetched again for every candidate address. Addresses
                            // are matched by their string form, and the first match ends the
                            // search.
                            IPAddress[] ips = Dns.GetHostAddresses(hostName);
                            for (int j = 0; j < ips.Length; j++)
                            {

                                if (addressInfo.Address.ToString() == ips[j].ToString())
                                {
                                    ipAddress = addressInfo.Address;
                                    subnetMask = addressInfo.IPv4Mask;
                                    lowerRange = FindLowerIPRange(ipAddress, subnetMask);
                                    upperRange = FindUpperIPRange(ipAddress, subnetMask);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when nothing matched; the range fields are reset to null.
            lowerRange = null;
            upperRange = null;
        }
        #endregion
    }
}

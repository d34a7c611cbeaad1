using System;
using System.Collections.Generic;
using System.Net;
using System.Collections;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// Descritption:   Class for IP ranges.  This class has iterator support.
    /// Usage:          foreach(IPAddress addr in new IpRange(start, end) { ... }
    /// </summary>
    [Serializable]
    public class IpRange : System.Collections.IEnumerator
    {
        private IPAddress currentAddress = null;
        private IPAddress nextStartAddress = null;
        private IPAddress nextEndAddress = null;

        private IPAddress startAddress = null;
        private string startAddressStr;
        private IPAddress endAddress = null;
        private string endAddressStr;

        private IPAddress addrStartClassA = IPAddress.Parse("1.0.0.1");
        private IPAddress addrEndClassA = IPAddress.Parse("126.255.255.255");
        private IPAddress addrStartClassB = IPAddress.Parse("128.0.0.1");
        private IPAddress addrEndClassB = IPAddress.Parse("191.255.255.255");
        private IPAddress addrStartClassC = IPAddress.Parse("192.0.0.1");
        private IPAddress addrEndClassC = IPAddress.Parse("223.255.255.255");

        /// <summary>
        /// Starting IPAddress of this range.
        /// </summary>
        public string StartAddress
        {
            get { return startAddressStr; }
            set
            {
                startAddressStr = value;
                startAddress = IPAddress.Parse(startAddressStr);
            }
        }

        /// <summary>
        /// Ending IPAddress of this range.
        /// The end address is included in a discovery.
        /// </summary>
        public string EndAddress
        {
            get { return endAddressStr; }
            set
            {
                endAddressStr = value;
                endAddress = IPAddress.Parse(endAddressStr);
            }
        }

        /// <summary>
        /// Number of IPAddresses in this range.
        /// /// </summary>
        public long Count 
        { 
            get 
            {
                return GetCount();
            } 
        }

        /// <summary>
        /// Returns true if the range is considered large.   Large is defined as 
        /// Class B or more.  Otherwise false.
        /// </summary>
        public bool IsLargeRange
        {
            get
            {
                if (Count >= GetClassBSize())
                {
                    return true;
                }

                return false;
            }
        }

        public IpRange() { }

        /// <summary>
        /// Constructor taking an IPAddress start and end address.  Invalid 
        /// addresses will result in an exception.  If start is larger than end,
        /// they will be swapped (i.e. end will be set as start' and start
        /// will be set as end').
        /// </summary>
        /// <param name="start">IP Address</param>
        /// <param name="end">IP Address</param>
        public IpRange(IPAddress startAddress, IPAddress endAddress)
        {            
            // Make sure address are not reversed.  If so, swap them.
            if (Compare(startAddress, endAddress) < 0)
            {
                this.startAddress = endAddress;
                this.endAddress   = startAddress;
            }
            else
            {
                this.startAddress = startAddress;
                this.endAddress   = endAddress;
            }

            this.startAddressStr = this.startAddress.ToString();
            this.endAddressStr   = this.endAddress.ToString();

            if (!IpRange.IsValidRange(this.startAddress, this.endAddress))
            {
                if (!IsValidAddress(this.startAddress))
                {
                    throw new DiscoveryIpRangeInvalidAddressException(this.startAddress);
                }

                if (!IsValidAddress(this.endAddress))
                {
                    throw new DiscoveryIpRangeInvalidAddressException(this.endAddress);
                }
            }
        }

        /// <summary>
        /// Use two iterator to loop through using an IpRange object in a for loop
        /// or foreach.  The iterator will iterate through the range of addresses starting 
        /// from the start address incrementing until it reaches the end address.  At any
        /// time, use the Current attribute to retrieve the current iterator object.
        /// </summary>
        public object Current
        {
            get { return this.currentAddress; }
        }

        /// <summary>
        /// Move to the next object, return true if there is another object, otherwise false
        /// </summary>
        /// <returns>Returns true if there is another object, otherwise false.</returns>
        public bool MoveNext()
        {
            IPAddress nextAddress = null;

            if ( currentAddress == null )
            {
                this.currentAddress     = startAddress;
                this.nextStartAddress   = startAddress;
                this.nextEndAddress     = startAddress;
                this.IncrementAddress256(ref nextEndAddress);

                nextAddress = currentAddress;                
            }
            else
            {
                nextAddress = currentAddress;
                IncrementAddress256(ref nextAddress);
            }

            if (IpRange.Compare(nextAddress, endAddress) >= 0)
            {
                this.currentAddress = nextAddress;
                return true;
            }
            else
            {
                IncrementAddress(ref nextStartAddress);

                if (IpRange.Compare(nextStartAddress, endAddress) >= 0 && IpRange.Compare(nextStartAddress, nextEndAddress)>0)
                {
                    this.currentAddress = nextStartAddress;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reset current iterator.
        /// </summary>
        public void Reset()
        {
            this.currentAddress   = null;
            this.nextStartAddress = null;
            this.nextEndAddress   = null;
        }

        /// <summary>
        /// Format a string describing this range in the following format: 
        /// "Start Address: Start Address - End Address: End Address"
        /// </summary>
        /// <returns>returns formatted string</returns>
        public override string ToString()
        {
            string str = "";

            str += "Start Address: ";
            str += (startAddress != null) ? startAddress.ToString() : "";

            if (Count > 1)
            {
                str += " - ";
                str += "End Address: ";
                str += (endAddress != null) ? endAddress.ToString() : "";
            }
            return str;
        }

        /// <summary>
        /// Compares given obj with this IpRange.  The obj is assumed to be an IpRange
        /// object.  If object is null, this method returns false.  
        /// </summary>
        /// <param name="obj">IpRange object to compare</param>
        /// <returns>True if same, otherwise false.</returns>
        public bool Equals(IpRange obj)
        {
            if (obj == null)
            {
                return false;
            }

            try
            {
                if (!StartAddress.Equals(obj.StartAddress))
                {
                    return false;
                }

                if (!EndAddress.Equals(obj.EndAddress))
                {
                    return false;
                }
            }
            catch(NullReferenceException)
            {
                return false;
            }

            if( Count != obj.Count)
            {
                return false;
            }

            // Copies walk the ranges, so neither range's own iteration moves.
            IpRange mine = (IpRange)MemberwiseClone(), other = (IpRange)obj.MemberwiseClone();
            mine.Reset();
            other.Reset();
            while( mine.MoveNext() )
            {
                other.MoveNext();

                if (!((IPAddress)mine.Current).Equals((IPAddress)other.Current))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the address parameters, returns a positive value if address2 is
        /// greater than address1, 0 if they are the same, a negative value otherwise.
        /// This method does not do any error checking.  Function assumes address1
        /// and address2 are both valid IPv4 addresses.
        /// </summary>
        /// <param name="address1">IPv4 Address</param>
        /// <param name="address2">IPv4 Address</param>
        /// <returns>negative, 0, or positive</returns>
        private static int Compare(IPAddress addr1, IPAddress addr2)
        {
            int result = 0;
            
            if (addr2.GetAddressBytes()[0].CompareTo(addr1.GetAddressBytes()[0]) == 0)
            {
                if (addr2.GetAddressBytes()[1].CompareTo(addr1.GetAddressBytes()[1]) == 0)
                {
                    if (addr2.GetAddressBytes()[2].CompareTo(addr1.GetAddressBytes()[2]) == 0)
                    {
                        result = addr2.GetAddressBytes()[3].CompareTo(addr1.GetAddressBytes()[3]);
                    }
                    else
                    {
                        result = addr2.GetAddressBytes()[2].CompareTo(addr1.GetAddressBytes()[2]);
                    }

                }
                else
                {
                    result = addr2.GetAddressBytes()[1].CompareTo(addr1.GetAddressBytes()[1]);
                }
            }
            else
            {
                result = addr2.GetAddressBytes()[0].CompareTo(addr1.GetAddressBytes()[0]);
            }

            return result;
        }

        /// <summary>
        ///  Increment IP Address by 1.  Will wrap to the first addreess
        ///  on the next network byte.  For example, 192.168.0.255 will 
        /// become 192.168.1.0.
        /// </summary>
        private void IncrementAddress(ref IPAddress address)
        {
            int[] addr = new int[4];

            addr[0] = System.Convert.ToInt32(GetAddressByte(address, 0));
            addr[1] = System.Convert.ToInt32(GetAddressByte(address, 1));
            addr[2] = System.Convert.ToInt32(GetAddressByte(address, 2));
            addr[3] = System.Convert.ToInt32(GetAddressByte(address, 3));

            if (addr[3] < 255)
            {
                addr[3]++;
            }   
            else
            {
                if (addr[2] < 255)
                {
                    addr[2]++;
                    addr[3] = 0;
                }

                else
                {
                    if (addr[1] < 255)
                    {
                        addr[1]++;
                        addr[2] = 0;
                        addr[3] = 0;
                    }
                    else
                    {
                        if (addr[0] < 255)
                        {
                            addr[0]++;
                            addr[1] = 0;
                            addr[2] = 0;
                            addr[3] = 0;
                        }
                    }
                    
                }
            } // end else

            string newAddress = addr[0].ToString() + "." +
                                addr[1].ToString() + "." +
                                addr[2].ToString() + "." +
                                addr[3].ToString();
            try
            {
                IPAddress newIpAddress = IPAddress.Parse(newAddress);
                address = newIpAddress;
            }
            catch (ArgumentNullException e)
            {
                throw new DiscoveryException("Error occurred in IncrementAddress", e);
            }
            catch (FormatException e)
            {
                throw new DiscoveryException("Error occurred in IncrementAddress", e);
            }
        }

        /// <summary>
        ///  Increment the third byte of the IP Address by 1, keeping the last byte.
        ///  Will wrap to the next higher network byte.  For example, 192.168.255.7
        ///  will become 192.169.0.7.
        /// </summary>
        private void IncrementAddress256(ref IPAddress address)
        {
            int[] addr = new int[4];

            addr[0] = System.Convert.ToInt32( GetAddressByte(address, 0) );
            addr[1] = System.Convert.ToInt32( GetAddressByte(address, 1) );
            addr[2] = System.Convert.ToInt32( GetAddressByte(address, 2) );
            addr[3] = System.Convert.ToInt32( GetAddressByte(address, 3) );

            if (addr[2] < 255)
            {
                addr[2]++;
            }

            else
            {
                if (addr[1] < 255)
                {
                    addr[1]++;
                    addr[2] = 0;
                }
                else
                {
                    if (addr[0] < 255)
                    {
                        addr[0]++;
                        addr[1] = 0;
                        addr[2] = 0;
                    }
                }

            }

            string newAddress = addr[0].ToString() + "." +
                                addr[1].ToString() + "." +
                                addr[2].ToString() + "." +
                                addr[3].ToString();
            try
            {
                IPAddress newIpAddress = IPAddress.Parse(newAddress);
                address = newIpAddress;

            }
            catch (ArgumentNullException e)
            {
                throw new Exception("Error occurred in IncrementAddress", e);
            }
            catch (FormatException e)
            {
                throw new Exception("Error occurred in IncrementAddress", e);
            }
        }

        /// <summary>
        /// Retrieves a byte from the IP address.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        static private byte GetAddressByte(IPAddress address, int index)
        {
            byte[] bytes = address.GetAddressBytes();
            return bytes[index];
        }

        /// <summary>
        /// Returns the count of this IPRange
        /// </summary>
        /// <returns>Count</returns>
        private long GetCount()
        {
            return GetCount(startAddress, endAddress);
        }

        /// <summary>
        /// Returns the count of the IPRange that is in the parameters.
        /// </summary>
        /// <param name="startAddress">Start Address</param>
        /// <param name="endAddress">End Address</param>
        /// <returns>Count</returns>
        static private long GetCount(IPAddress startAddress, IPAddress endAddress)
        {
            long count = 0;

            try
            {
                byte[] startAddrBytes = startAddress.GetAddressBytes();
                byte[] endAddrBytes = endAddress.GetAddressBytes();

                UInt32 start = (UInt32)(startAddrBytes[0] * 256 + startAddrBytes[1]) * 256 * 256 + (UInt32)(startAddrBytes[2] * 256 + startAddrBytes[3]);
                UInt32 end   = (UInt32)(endAddrBytes[0] * 256 + endAddrBytes[1]) * 256 * 256 + (UInt32)(endAddrBytes[2] * 256 + endAddrBytes[3]);

                count = end - start + 1;
            }
            catch (ArgumentOutOfRangeException) { }
            catch (ArithmeticException) { }
            catch (IndexOutOfRangeException) { }
            catch (NullReferenceException) { }
            return count;
        }

        /// <summary>
        /// Returns the size of a class B network.  The size specified minus 2
        /// is the total number of addresses supported in the class B network.
        /// </summary>
        /// <returns>size</returns>
        public static int GetClassBSize()
        {
            int count = ((int)Math.Pow(2, 16) - 2);
            return count;
        }

        /// <summary>
        /// Returns the size of a class A network.  The size specified minus 2
        /// is the total number of addresses supported in the class A network.
        /// </summary>
        /// <returns>size</returns>
        public static int GetClassASize()
        {
            int count = ((int)Math.Pow(2, 24) - 2);
            return count;
        }

        /// <summary>
        /// Static method to verify if the IPRange is a valid range.  Returns
        /// false if either address in invalid or if one address is larger
        /// than the other address.
        /// </summary>
        /// <param name="start"> Start Address of an IP Range </param>
        /// <param name="end"> End Address of an IP Range </param>
        /// <returns> True if valid range.  Otherwise false. </returns>
        static public bool IsValidRange(IPAddress startAddress, IPAddress endAddress)
        {
            if (!IsValidAddress(startAddress) || !IsValidAddress(endAddress))
            {
                return false;
            }

            if (IpRange.Compare(startAddress, endAddress) < 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Static method to check if the address is a valid IPv4
        /// address.
        /// </summary>
        /// <param name="address"> IP Address to check. </param>
        /// <returns> True if valid, otherwise false. </returns>
        static private bool IsValidAddress(IPAddress address)
        {
            if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static method to check if a given IpRange is too large.  Depending on the
        /// allowLargeSubnets flag, IP ranges larger than Class B is considered illegal.  
        /// This is a normal condition because we want to make sure we do not create these
        /// unless the allowLargeSubnet flag is true.  True means that once we get into
        /// Class A or larger we return something either Class B or smaller ranges.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        static public bool IsOutOfRange(IpRange range, bool allowLargeSubnets)
        {
            if (range == null)
            {
                return false;
            }

            return IpRange.IsOutOfRange(IPAddress.Parse(range.StartAddress),
                                        IPAddress.Parse(range.EndAddress),
                                        allowLargeSubnets);
        }

        /// <summary>
        /// Static method to check if a given IpRange is too large.  Depending on the
        /// allowLargeSubnets flag, IP ranges larger than Class B is considered illegal.  
        /// This is a normal condition because we want to make sure we do not create these
        /// unless the allowLargeSubnet flag is true.  True means that once we get into
        /// Class A or larger we return something either Class B or smaller ranges.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        static public bool IsOutOfRange(IPAddress startAddress, IPAddress endAddress, bool allowLargeSubnets)
        {
            int classRangeSize = 0;

            if (startAddress == null || endAddress == null)
            {
                return false;
            }

            if (allowLargeSubnets == false)
            {   // allowLargeSubnet IP ranges must be Class B or smaller
                 classRangeSize = IpRange.GetClassBSize();
            }
            else
            {    // allowLargeSubnet == true so an IP range can be Class A or smaller
                 classRangeSize = IpRange.GetClassASize();
            }

            long count = IpRange.GetCount(startAddress, endAddress);

            if (count > classRangeSize)
            {
                return true;
            }
            return false;
        }
    } // end IpRange class
}

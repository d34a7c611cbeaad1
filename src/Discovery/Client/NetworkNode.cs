using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// Described a device node within a network.  
    /// Contains network addresses of the device (ipv4, ipv6 or hostname), 
    /// discover method, protocol, resolver data and time device was 
    /// discovered first and last.
    /// </summary>
    [Serializable]
    public class NetworkNode
    {
        /// <summary>
        /// This method provides a string representing this instance of the NetworkNode object.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("IP Address: {0}\n", (addressIpv4 == null? "" : addressIpv4.ToString()));
            sb.AppendFormat("Hostname: {0}\n", (hostname==null? "" : hostname));
            sb.AppendFormat("MAC Address: {0}\n", (addressMac == null ? "" : addressMac));
            sb.AppendFormat("Last Discovery Method: {0}\n", (lastDiscoveryMethod));
            sb.AppendFormat("Protocol: {0}\n", (protocol == null? "" : protocol));
            sb.AppendFormat("Data: {0}\n", (data == null ? "" : data));

            if (discoveryMethods != null)
            {
                sb.Append("\nDiscovery Methods:\n");
                foreach (string method in discoveryMethods)
                {
                    sb.AppendFormat("\t{0}\n", method);
                }
            }            

            if (adObjects != null)
            {
                sb.Append("\nActive Directory Objects (only display 10 or less):\n");
                int count = 0;
                foreach (ADObject obj in adObjects)
                {
                    sb.Append(obj.ToString());

                    if (++count >= 10) break;
                }
            }

            return sb.ToString();
        }



        /// <summary>
        /// Copies values form the incoming node to this instance of NetworkNode.
        /// </summary>
        /// <param name="node">node containing values to be copied.</param>
        public void Copy(NetworkNode node)
        {
            this.addressIpv4 = node.AddressIpv4;
            this.addressIpv6GlobalUnicast = node.AddressIpv6GlobalUnicast;
            this.addressIpv6LinkLocal = node.AddressIpv6LinkLocal;
            this.addressIpv6SiteLocal = node.AddressIpv6SiteLocal;
            this.addressMac = node.AddressMac;
            this.discoveryMethods = node.DiscoveryMethods;
            this.lastDiscoveryMethod = node.LastDiscoveryMethod;
            this.guidNetworkNode = node.guidNetworkNode;
            this.guidDiscovery = node.GuidDiscovery;
            this.managedUnitType = node.ManagedUnitType;
            this.resolverMethods = node.ResolverMethods;
            this.protocol = node.Protocol;
            this.hostname = node.Hostname;
            this.timeDiscoveredFirst = node.TimeDiscoveredFirst;
            this.timeDiscoveredLast = node.TimeDiscoveredLast;
            this.timeResolvedFirst = node.TimeResolvedFirst;
            this.timeResolvedLast = node.TimeResolvedLast;
            this.data = node.Data;
            this.adObjects = node.AdObjects;
            this.probeMatch = node.ProbeMatch;
        }


        /// <summary>
        /// Adds a collection of discovery method names to the discoveryMethod.
        /// </summary>
        /// <param name="method">string containing the name of the Discovery Method.</param>
        public void AddDiscoveryMethods(List<string> methods)
        {
            if (methods == null)
            {
                return;
            }

            foreach (string method in methods)
            {
                AddDiscoveryMethod(method);
            }
        }



        /// <summary>
        /// Adds a collection of resolver method names to the resolverMethod list.
        /// </summary>
        /// <param name="method">List containing names of the various resolver Methods.</param>
        public void AddResolverMethods(List<string> methods)
        {
            if (methods == null)
            {
                return;
            }

            foreach (string method in methods)
            {
                AddResolverMethod(method);
            }
        }

        
        /// <summary>
        /// Adds new discovery method to the discovery list
        /// </summary>
        /// <param name="method"> string containing the name of the Discovery Method.</param>
        public void AddDiscoveryMethod(string method)
        {
            if (method == null)
            {
                return;
            }

            if (discoveryMethods == null)
            {
                discoveryMethods = new List<string>();
                discoveryMethods.Add(method);
                return;
            }

            bool bFound = false;
            foreach (string mtd in discoveryMethods)
            {
                if (mtd.Equals(method))
                {
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                discoveryMethods.Add(method);
            }
        }

        
        /// <summary>
        /// Adds a new resolver method to the list of resolver methods
        /// </summary>
        /// <param name="method"> string containing the name of the Resolver Method </param>
        public void AddResolverMethod(string method)
        {
            if (method == null)
            {
                return;
            }

            if (resolverMethods == null)
            {
                resolverMethods = new List<string>();
                resolverMethods.Add(method);
                return;
            }

            bool bFound = false;
            foreach (string mtd in resolverMethods)
            {
                if (mtd.Equals(method))
                {
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                resolverMethods.Add(method);
            }

        }

        
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="node">The NetworkNode object to compare with the current one.</param>
        /// <returns>
        /// <b>true</b> if the specified NetworkNode is equal to the current NetworkNode; otherwise, <b>false</b>.
        /// </returns>
        public bool Equals(NetworkNode node)
        {
            if (Equals(node.AddressIpv4, AddressIpv4) &&
                Equals(node.AddressIpv6GlobalUnicast, AddressIpv6GlobalUnicast) &&
                Equals(node.AddressIpv6LinkLocal, AddressIpv6LinkLocal) &&
                Equals(node.AddressIpv6SiteLocal, AddressIpv6SiteLocal) &&
                Equals(node.AddressMac, AddressMac) &&
                Equals(node.DiscoveryMethods, DiscoveryMethods) &&
                node.GuidDiscovery.Equals(GuidDiscovery) &&
                node.GuidNetworkNode.Equals(GuidNetworkNode) &&
                Equals(node.Hostname, Hostname) &&
                Equals(node.LastDiscoveryMethod, LastDiscoveryMethod) &&
                Equals(node.ManagedUnitType, ManagedUnitType) &&
                Equals(node.Protocol, Protocol) &&
                Equals(node.ResolverMethods, ResolverMethods) &&
                node.TimeDiscoveredFirst.Equals(TimeDiscoveredFirst) &&
                node.TimeDiscoveredLast.Equals(TimeDiscoveredLast) &&
                node.TimeResolvedFirst.Equals(TimeResolvedFirst) &&
                node.TimeResolvedLast.Equals(TimeResolvedLast) &&
                Equals(node.Data, Data) &&
                Equals(node.AdObjects, adObjects) &&
                Equals(node.ProbeMatch, probeMatch))
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Compares StringCollections
        /// </summary>
        /// <returns> <b>true</b> if a match; otherwise false.</returns>
        protected bool Equals(List<string> sc1, List<string> sc2)
        {
            if (sc1 == null || sc2 == null)
            {
                if (sc1 == null && sc2 == null)
                {
                    return true;
                }
                return false;
            }

            if (sc1.Count != sc2.Count)
            {
                return false;
            }

            int index = 0;
            bool match = true;

            foreach (string str1 in sc1)
            {
                if (!str1.Equals(sc2[index]))
                {
                    match = false;
                    break;
                }
                index++;
            }

            return match;
        }

        
        protected bool Equals(ADObjectCollection adoc1, ADObjectCollection adoc2)
        {
            if (adoc1 == null || adoc2 == null)
            {
                if (adoc1 == null && adoc2 == null)
                {
                    return true;
                }
                return false;
            }

            return adoc1.Equals(adoc2);
        }


        protected bool Equals(XmlDocument xml1, XmlDocument xml2)
        {
            if (xml1 == null || xml2 == null)
            {
                if (xml1 == null && xml2 == null)
                {
                    return true;
                }
                return false;
            }

            return Equals(xml1.OuterXml, xml2.OuterXml);
        }

        /// <summary>
        /// Compares IPAddress objects
        /// </summary>
        /// <returns>True if a match, otherwise false</returns>
        protected bool Equals(IPAddress addr1, IPAddress addr2)
        {
            if (addr1 == null || addr2 == null)
            {
                if (addr1 == null && addr2 == null)
                {
                    return true;
                }
                return false;
            }

            return addr1.Equals(addr2);
        }

        protected bool Equals(Type t1, Type t2)
        {
            if (t1 == null || t2 == null)
            {
                if (t1 == null && t2 == null)
                {
                    return true;
                }
                return false;
            }
            return t1.Equals(t2);
        }
        
        protected bool Equals(string str1, string str2)
        {
            if (str1 == null || str2 == null)
            {
                if (str1 == null && str2 == null)
                {
                    return true;
                }
                return false;
            }

            return str1.Equals(str2);
        }


        /// <summary>
        /// Default constructor for class NetworkNode
        /// </summary>
        public NetworkNode()
        {
        }

        /// <summary>
        /// Constructor for class NetworkNode
        /// </summary>
        /// <param name="addrOrHost"> Address or hostname string to be converted into a NetworkNode </param>
        public NetworkNode(string addrOrHost)
        {
            if (addrOrHost == null)
            {
                throw new DiscoveryException("String cannot be NULL");
            }

            UriHostNameType type = Uri.CheckHostName(addrOrHost);

            switch(type)
            {
                case UriHostNameType.IPv4:
                {
                    this.addressIpv4 = IPAddress.Parse(addrOrHost);
                    break;
                }
                case UriHostNameType.Dns:
                {
                    this.hostname = addrOrHost;
                    break;
                }
                default:
                {
                    throw new DiscoveryException("Invalid Address or Hostname format: " + type.ToString());
                }
            }
        }

        /// <summary>
        /// This constructor performs a shadow copy of the incoming node
        /// making this instance an exact replica of the node.
        /// </summary>
        /// <param name="node">node containing values to be copied.</param>
        public NetworkNode(NetworkNode node)
        {
            this.addressIpv4 = node.AddressIpv4;
            this.addressIpv6GlobalUnicast = node.AddressIpv6GlobalUnicast;
            this.addressIpv6LinkLocal = node.AddressIpv6LinkLocal;
            this.addressIpv6SiteLocal = node.AddressIpv6SiteLocal;
            this.addressMac = node.AddressMac;
            this.discoveryMethods = node.DiscoveryMethods;
            this.lastDiscoveryMethod = node.LastDiscoveryMethod;
            this.guidNetworkNode = node.guidNetworkNode;
            this.guidDiscovery = node.GuidDiscovery;
            this.managedUnitType = node.ManagedUnitType;
            this.resolverMethods = node.ResolverMethods;
            this.protocol = node.Protocol;
            this.hostname = node.Hostname;
            this.timeDiscoveredFirst = node.TimeDiscoveredFirst;
            this.timeDiscoveredLast = node.TimeDiscoveredLast;
            this.timeResolvedFirst = node.TimeResolvedFirst;
            this.timeResolvedLast = node.TimeResolvedLast;
            this.data = node.Data;
            this.adObjects = node.AdObjects;
            this.probeMatch = node.ProbeMatch;
        }


        /// <summary>
        /// This attribute is the ipv4 address of the device for this MU instance.
        /// </summary>
        public IPAddress AddressIpv4
        {
            get { return addressIpv4; }
            set { addressIpv4 = value; }
        }

        /// <summary>
        /// This attribute is the ipv6 global unicast address of the network
        /// node for this MU instance.
        /// </summary>
        public IPAddress AddressIpv6GlobalUnicast
        {
            get { return addressIpv6GlobalUnicast; }
            set { addressIpv6GlobalUnicast = value; }
        }

        /// <summary>
        /// This attribute is the ipv6 link local address of the network node
        /// for this MU instance.
        /// </summary>
        public IPAddress AddressIpv6LinkLocal
        {
            get { return addressIpv6LinkLocal; }
            set { addressIpv6LinkLocal = value; }
        }

        /// <summary>
        /// This attribute is the ipv6 site local address of the network node
        /// for this MU instance.
        /// </summary>
        public IPAddress AddressIpv6SiteLocal
        {
            get { return addressIpv6SiteLocal; }
            set { addressIpv6SiteLocal = value; }
        }

        /// <summary>
        /// Mac address of the network node for this MU instance.
        /// </summary>
        public string AddressMac
        {
            get { return addressMac; }
            set {
                if (value == null)
                {
                    addressMac = value;
                }
                else
                {
                    addressMac = value.ToUpper(); 
                }
                
            }
        }

        /// <summary>
        /// This attribute indicates the list of discovery methods that
        /// discovered this network node.
        /// </summary>
        public List<string> DiscoveryMethods
        {
            get { return discoveryMethods; }
            set { discoveryMethods = value; }
        }

        /// <summary>
        /// This attribute indicates the last discovery method
        /// that discovered this network node.
        /// </summary>
        public string LastDiscoveryMethod
        {
            get { return lastDiscoveryMethod; }
            set { lastDiscoveryMethod = value; }
        }

        /// <summary>
        /// Guid of the discovery instance that first discovered this NetworkNode
        /// </summary>
        public Guid GuidDiscovery
        {
            get { return guidDiscovery; }
            set { guidDiscovery = value; }
        }

        /// <summary>
        /// Guid of the NetworkNode
        /// </summary>
        public Guid GuidNetworkNode
        {
            get { return guidNetworkNode; }
            set { guidNetworkNode = value; }
        }

        /// <summary>
        /// Type of the managed unit that resolved this network
        /// node.  type will be null if no resolution
        /// was performed.
        /// </summary>
        public Type ManagedUnitType
        {
            get { return managedUnitType; }
            set { managedUnitType = value; }
        }

        /// <summary>
        /// List of resolver methods that resolved device information
        /// </summary>
        public List<string> ResolverMethods 
        {
            get { return resolverMethods; }
            set { resolverMethods = value; }
        }

        /// <summary>
        /// Dominant protocol used to talk to this network node.
        /// </summary>
        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// Raw hostname
        /// </summary>
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        /// <summary>
        /// Time that this device was first discovered in DateTime format.
        /// </summary>
        public DateTime TimeDiscoveredFirst
        {
            get { return timeDiscoveredFirst; }
            set { timeDiscoveredFirst = value; }
        }

        /// <summary>
        /// Time that this device was last discovered in DateTime format.
        /// </summary>
        public DateTime TimeDiscoveredLast
        {
            get { return timeDiscoveredLast; }
            set { timeDiscoveredLast = value; }
        }

        /// <summary>
        /// Time that this device was first resolved using discovery mechanism.
        /// </summary>
        public DateTime TimeResolvedFirst
        {
            get { return timeResolvedFirst; }
            set { timeResolvedFirst = value; }
        }

        /// <summary>
        /// Time that this device was last resolved using discovery mechanism.
        /// </summary>
        public DateTime TimeResolvedLast
        {
            get { return timeResolvedLast; }
            set { timeResolvedLast = value; }
        }

        /// <summary>
        /// Any data returned from the discovery mechanism.  This data should
        /// be the device xml contained within the Mu response.
        /// </summary>
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Active Directory objects associated with this network node.
        /// </summary>
        public ADObjectCollection AdObjects 
        {
            get {
                return adObjects;
            }
            set
            {
                adObjects = value;
            }
        }

        /// <summary>
        /// XML Node added to NetworkNode from WS-D packet.
        /// </summary>
        // Not serializable, so it can't be remoted.
        [NonSerialized]
        private XmlDocument probeMatch;
        public XmlDocument ProbeMatch
        {
            get { return probeMatch; }
            set { probeMatch = value; }
        }

        /// <summary>
        /// Gloabl System.DateTime variable.
        /// This variable is used so the time will not be distorted on different PC.
        /// This is the base time some time is set to if not used.
        /// </summary>
        public static DateTime BASE_TIME = new DateTime(1969, 4, 15);

        private IPAddress addressIpv4 = null;
        private IPAddress addressIpv6GlobalUnicast = null;
        private IPAddress addressIpv6LinkLocal = null;
        private IPAddress addressIpv6SiteLocal = null;
        private string addressMac = null;
        private List<string> discoveryMethods = new List<string>();
        private string lastDiscoveryMethod = null;
        private Guid guidNetworkNode = Guid.Empty;
        private Guid guidDiscovery = Guid.Empty;
        private Type managedUnitType = null;
        private List<string> resolverMethods = new List<string>();
        private string protocol = null;
        private string hostname = null;
        private DateTime timeDiscoveredFirst = BASE_TIME;
        private DateTime timeDiscoveredLast = BASE_TIME;
        private DateTime timeResolvedFirst = BASE_TIME;
        private DateTime timeResolvedLast = BASE_TIME;
        private string data = null;
        private ADObjectCollection adObjects = null;
    }
}

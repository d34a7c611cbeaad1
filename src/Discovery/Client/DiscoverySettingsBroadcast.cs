using System;
using System.Collections.Generic;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoverySettingsBroadcast : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "IP Broadcast"; }
        }

        private List<IPAddress> broadcastAddresses = new List<IPAddress>();
        /// <summary>
        /// Addresses to broadcast to; when empty, the method uses its own directed broadcast address.
        /// </summary>
        public List<IPAddress> BroadcastAddresses
        {
            get { return broadcastAddresses; }
        }

        private string broadcastAddress;
        /// <summary>
        /// The default broadcast address kept in the method's configuration.
        /// </summary>
        public string BroadcastAddress
        {
            get { return broadcastAddress; }
            set { broadcastAddress = value; }
        }

        public DiscoverySettingsBroadcast()
        {
        }

        public DiscoverySettingsBroadcast(IPAddress broadcastAddress)
        {
            this.broadcastAddress = broadcastAddress?.ToString();
        }
    }
}

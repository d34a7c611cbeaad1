/*
 * Settings of the SLP Multicast discovery method: the managed unit type and the multicast hop
 * limit, both fixed at construction.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoverySettingsSlpMulticast : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "SLP Multicast"; }
        }

        private int ttl;
        /// <summary>
        /// Router hops of the multicast.
        /// </summary>
        public int Ttl
        {
            get { return ttl; }
        }

        /// <summary>
        /// The value is stored without a range check, and Ttl has no setter.
        /// </summary>
        public DiscoverySettingsSlpMulticast(Type managedUnitType, int ttl)
            : base(managedUnitType)
        {
            this.ttl = ttl;
        }
    }
}

/*
 * Settings of the IP Range discovery method: the address ranges to scan, plus the managed unit
 * type held by the base settings.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoverySettingsIpRange : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "IP Range"; }
        }

        private IpRangeCollection ipRanges;
        public IpRangeCollection IpRanges
        {
            get { return ipRanges; }
        }

        /// <summary>
        /// Starts with an empty collection, so IpRanges is not null here. This constructor calls
        /// the base parameterless constructor.
        /// </summary>
        public DiscoverySettingsIpRange()
        {
            ipRanges = new IpRangeCollection();
        }

        public DiscoverySettingsIpRange(IpRangeCollection ipRanges, Type managedUnitType)
            : base(managedUnitType)
        {
            this.ipRanges = ipRanges;
        }
    }
}

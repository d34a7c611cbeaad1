/*
 * Holds the Active Directory search containers for a Domain discovery, together with the managed
 * unit type that the base settings keep.
 */
using System;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// The domains whose computers are listed; each container names one domain.
    /// </summary>
    [Serializable]
    public class DiscoverySettingsDomain : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "Domain"; }
        }

        private ADSearchContainerCollection containers;
        public ADSearchContainerCollection Containers
        {
            get { return containers; }
        }

        /// <summary>
        /// There is no null check, so a null collection is stored as given and returned by
        /// Containers. This constructor is the only place the field is set.
        /// </summary>
        public DiscoverySettingsDomain(ADSearchContainerCollection containers, Type managedUnitType)
            : base(managedUnitType)
        {
            this.containers = containers;
        }
    }
}

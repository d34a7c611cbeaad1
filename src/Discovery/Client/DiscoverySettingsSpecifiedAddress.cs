/*
 * Settings of the Specified Address discovery method: the nodes to probe, given directly, and the
 * managed unit type.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoverySettingsSpecifiedAddress : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "Specified Address"; }
        }

        private NetworkNodeCollection specifiedNodes;
        public NetworkNodeCollection SpecifiedNodes
        {
            get { return specifiedNodes; }
        }

        /// <summary>
        /// The collection is stored as given, null included. SpecifiedNodes has no setter, so only
        /// this constructor sets it.
        /// </summary>
        public DiscoverySettingsSpecifiedAddress(NetworkNodeCollection specifiedNodes, Type managedUnitType)
            : base(managedUnitType)
        {
            this.specifiedNodes = specifiedNodes;
        }
    }
}

/*
 * Active Directory discovery settings: the containers to search and the class of object the search
 * starts from, carried through the base class's string serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class DiscoverySettingsActiveDirectory : DiscoverySettings
    {
        /// <summary>
        /// Set by the field initializer, which runs in every constructor including the
        /// serialization one, so it is never read from the stream.
        /// </summary>
        private String discoveryMethodName = "Active Directory";

        public override String DiscoveryMethodName
        {
            get { return discoveryMethodName; }
        }

        private ADSearchContainerCollection containers;
        public ADSearchContainerCollection Containers
        {
            get { return containers; }
            set { containers = value; }
        }

        private ADClassType searchRootType = ADClassType.Location;
        public ADClassType SearchRootType
        {
            get { return searchRootType; }
            set { searchRootType = value; }
        }

        /// <summary>
        /// Leaves containers null. Only the validating constructors reject a null or empty
        /// collection.
        /// </summary>
        public DiscoverySettingsActiveDirectory()
        {
        }

        public DiscoverySettingsActiveDirectory(ADSearchContainerCollection containers, Type managedUnitType)
            : this(containers, ADClassType.Location, managedUnitType)
        {
            
        }


        public DiscoverySettingsActiveDirectory(ADSearchContainerCollection containers, ADClassType searchRootType, Type managedUnitType)
            : base(managedUnitType)
        {
            // Checked after the base constructor has already stored managedUnitType. An empty
            // collection fails the same way as null.
            if (containers == null || containers.Count == 0) throw new DiscoveryException("Containers cannot be NULL or Empty");
            this.searchRootType = searchRootType;
            this.containers = containers;
        }

        /// <summary>
        /// Required by interface to facilitate serialization
        /// </summary>
        /// <param name="si"></param>
        /// <param name="context"></param>
        protected DiscoverySettingsActiveDirectory(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
            if (si == null) return;
            // Runs after the base constructor has restored ManagedUnitType. The keys match those
            // written in GetObjectData below.
            containers = (ADSearchContainerCollection)si.GetValue("Containers", typeof(ADSearchContainerCollection));
            searchRootType = (ADClassType)si.GetValue("SearchRootType", typeof(ADClassType));
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base values go first, so the stream holds DiscoveryMethodName, ManagedUnitType,
            // Containers and SearchRootType.
            base.GetObjectData(info, context);
            info.AddValue("Containers", containers);
            info.AddValue("SearchRootType", searchRootType);
        }
    }
}

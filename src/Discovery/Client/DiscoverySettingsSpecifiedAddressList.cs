/*
 * Supplies specified addresses in two forms: file names with a subdirectory, and node lists keyed
 * by name. It reports the same method name as DiscoverySettingsSpecifiedAddress.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// Specified addresses given as files of addresses and as named node lists.
    /// </summary>
    [Serializable]
    public class DiscoverySettingsSpecifiedAddressList : DiscoverySettings
    {
        /// <summary>
        /// This is the same text as in DiscoverySettingsSpecifiedAddress, so both kinds of settings
        /// report one method name.
        /// </summary>
        public override String DiscoveryMethodName
        {
            get { return "Specified Address"; }
        }

        private List<string> files;
        public List<string> Files
        {
            get { return files; }
        }

        private string fileSubDirectory;
        public string FileSubDirectory
        {
            get { return fileSubDirectory; }
        }

        private Dictionary<string, NetworkNodeCollection> nodeLists;
        public Dictionary<string, NetworkNodeCollection> NodeLists
        {
            get { return nodeLists; }
        }

        /// <summary>
        /// All three values are stored as given, without null checks. The properties have only
        /// getters, so callers can change the lists' contents but cannot replace the lists.
        /// </summary>
        public DiscoverySettingsSpecifiedAddressList(List<string> files, string fileSubDirectory, Dictionary<string, NetworkNodeCollection> nodeLists, Type managedUnitType)
            : base(managedUnitType)
        {
            this.files = files;
            this.fileSubDirectory = fileSubDirectory;
            this.nodeLists = nodeLists;
        }
    }
}

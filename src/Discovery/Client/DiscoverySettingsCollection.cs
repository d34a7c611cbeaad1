using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// The settings of one discovery run, one a method to run.
    /// </summary>
    [Serializable]
    public class DiscoverySettingsCollection : Collection<DiscoverySettings>
    {
    }
}

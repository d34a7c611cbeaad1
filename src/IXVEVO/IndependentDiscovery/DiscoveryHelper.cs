/*
 * Translates a map of query identifiers, tagged with this agent's identifier kinds, into a new map
 * that uses the device framework's own kind enumeration, keeping every key.
 */
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    internal static class DiscoveryHelper
    {
        /// <summary>
        /// Keys are copied unchanged. Duplicate keys cannot arise because the source is itself a
        /// dictionary.
        /// </summary>
        internal static Dictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> ConvertOidCollection(IDictionary<string, IndependentDiscovery.OidType> oidCollection)
        {
            // Returns null, not an empty dictionary, for null or empty input, so callers must test
            // for null before use.
            if (oidCollection == null || oidCollection.Count == 0)
            {
                return null;
            }

            Dictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> oldOidCollection = new Dictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType>();

            foreach (KeyValuePair<string, IndependentDiscovery.OidType> pair in oidCollection)
            {
                switch (pair.Value)
                {
                    case IndependentDiscovery.OidType.HP:
                        oldOidCollection.Add(pair.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.HP);
                        break;

                    case IndependentDiscovery.OidType.Common:
                        oldOidCollection.Add(pair.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.Common);
                        break;

                    case IndependentDiscovery.OidType.MultiVendor:
                        oldOidCollection.Add(pair.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.MultiVendor);
                        break;

                    case IndependentDiscovery.OidType.MultiVendorHex:
                        oldOidCollection.Add(pair.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.MultiVendorHex);
                        break;

                    // Any value not listed above, such as an integer cast to the enum, falls back
                    // to IXVEVO rather than throwing.
                    default:
                        oldOidCollection.Add(pair.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.HP);
                        break;
                }
            }

            return oldOidCollection;
        }
    }
}

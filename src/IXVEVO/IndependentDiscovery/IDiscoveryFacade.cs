/*
 * Declares what a caller of DiscoveryFacade can set and call. The StartDiscovery overloads choose
 * what to scan: IP ranges, an LDAP tree with a router-hop count and an AD skip flag, or a list of
 * addresses. Each call carries a caller-supplied Guid, credentials and an IDiscoveryObject that
 * receives the results. CancelDiscovery takes a Guid, and CancelAllDiscovery takes no argument.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Public members of DiscoveryFacade.
    /// </summary>
    public interface IDiscoveryFacade
    {
        int NotificationSlice { get; set; }
        bool RefreshConfigurationItems { get; set; }
        int ThreadPoolSize { get; set; }
        bool OneWattCheckNeeded { get; set; }
        bool EnableADMock { get; set; }
        bool EnablePCConnectDiscovery { get; set; }
        void StartDiscovery(Guid discoveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObj);
        /// <summary>
        /// The longer overloads add a map from OID to OidType and a list of model names, the same
        /// pair that both ISnmpResolver methods take.
        /// </summary>
        void StartDiscovery(Guid discoveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObj, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);
        void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials dc, IDiscoveryObject callbackObj);
        void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials dc, IDiscoveryObject callbackObj, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);
        void StartDiscovery(Guid discoveryId, List<string> addresses, DiscoveryCredentials dc, IDiscoveryObject callbackObj);
        void QuickFind(Guid discoveryId, string address, DiscoveryCredentials dc, IDiscoveryObject callbackObj);
        void CancelDiscovery(Guid discoveryId);
        void CancelAllDiscovery();
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Net;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Sdk.Core;
using System.Collections;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using System.Management;
using DiscoveryWCF;
using System.DirectoryServices;

namespace IXVEVO.IndependentDiscovery
{
    #region Discovery Agents

    /// <summary>
    /// Performs an automatic discovery using Active Directory, multicast and broadcast.
    /// </summary>
    internal class AutoDiscoveryAgent : IDiscoveryBase
    {
        #region Fields
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(AutoDiscoveryAgent));

        private DiscoveryAgent _discoAgent;
        private string _ldapTree;
        private bool _skipAD;
        private DiscoveryCredentials _creds;
        private int _numberOfRouterHops;
        private Guid _discoGuid;
        private int _threadPoolSize;
        private bool _isOneWattCheckNeeded;
        private bool _enablePCConnectDiscovery;
        private bool _canceled;
        private IDictionary<string, OidType> _oidCollection;
        private IEnumerable<string> _hpSupportedDeviceModelCollection;
        #endregion

        public bool EnableADMock { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoDiscoveryAgent"/> class.
        /// It accepts a guid parameter which identifies the given discovery operation. 
        /// A callback object can be provided that will be updated when new devices are discovered asynchronously. 
        /// It is also posible to skip the Active Directory step during the discovery.
        /// </summary>        
        /// <param name="ldapTree">The value of the ldap tree specified by the ldap tree option</param>
        /// <param name="skipAd">Specifies if the Active Directory step should be skipped</param>
        /// <param name="numberOfRouterHops">The value of the number of multicast router hops to perform during discovery</param>
        /// <param name="creds">Discovery credentials</param>
        /// <param name="callbackObject">A callback for given discovery operation</param>
        /// <param name="discoGuid">The guid identifying the discovery operation</param>
        /// <param name="slicingInfo">The devices found by discovery will be sent to callbackObject in batch of slicingInfo count</param>
        /// <param name="threadPoolSize">Thread pool size of the discovery manager</param>
        /// <param name="isOneWattCheckNeeded">This variable determines whether need for 1-watt check</param>
        /// <param name="enablePCConnectDiscovery">Enables the PC connect discovery of the resolver manager</param>
        /// <param name="oidCollection">OID vs OidType mapping for the AT MSP query</param>
        /// <param name="hpSupportedDeviceModelCollection">Specifies an array of model names supported by IXVEVO</param>
        public AutoDiscoveryAgent(Guid discoGuid, string ldapTree, bool skipAd, int numberOfRouterHops,
            DiscoveryCredentials creds, IDiscoveryObject callbackObject, int slicingInfo, int threadPoolSize, bool isOneWattCheckNeeded,
            bool enablePCConnectDiscovery, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _discoGuid      = discoGuid;
            _ldapTree       = ldapTree;
            _skipAD         = skipAd;
            _numberOfRouterHops = numberOfRouterHops;
            _creds          = creds;
            _threadPoolSize = threadPoolSize;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            _enablePCConnectDiscovery = enablePCConnectDiscovery;
            _discoAgent     = new DiscoveryAgent(callbackObject, slicingInfo);
            _canceled       = false;
            _oidCollection = oidCollection;
            _hpSupportedDeviceModelCollection = hpSupportedDeviceModelCollection;
        }
        
        public Guid DiscoveryId { get { return _discoGuid; } }
        public DiscoveryAgent Agent { get { return _discoAgent; } }

        /// <summary>
        /// Performs the actual discovery.
        /// </summary>
        public void Discover()
        {
            _tracer.Debug("Discover() - ENTRY");
            DiscoverySettingsCollection discoSettings   = GetDiscoverySettings();
            CredentialList credentialList               = GetCredentialList(_creds);
            IDictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> oidCollection  = DiscoveryHelper.ConvertOidCollection(_oidCollection);

            _discoAgent.DiscoveryInstance.DiscoveryManager.ThreadPoolSize = _threadPoolSize;
            _discoAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoAgent.DiscoveryInstance.ResolverManager.EnablePCConnectDiscovery = _enablePCConnectDiscovery;

            _discoAgent.StartListeningToEvents();
            if (!EnableADMock)
            {
                _discoAgent.DiscoveryInstance.SetADComponent(new ActiveDirectoryComponent());
            }
            else
            {
                _discoAgent.DiscoveryInstance.SetADComponent(new ActiveDirectoryComponentMock());
            }

            if (!_canceled)
            {
                _discoAgent.DiscoveryInstance.DiscoveryManager.StartDiscovery(discoSettings, _discoGuid, credentialList, oidCollection, _hpSupportedDeviceModelCollection);
            }
            else
            {
                _tracer.Debug("Discover() - Request was canceled before starting. Cleanup and start next one.");
                _discoAgent.StopListeningToEvents();
                _discoAgent.SendDiscoveryComplete(_discoGuid, DiscoveryResult.Stopped, 0);
                MultipleRequestsThreadSafe.OnComplete(_discoGuid);
            }
            _tracer.Debug("Discover() - EXIT");
        }

        /// <summary>
        /// Cancels the discovery.
        /// </summary>
        public void Cancel()
        {
            _tracer.Debug("Cancel() - Stopping the discovery");
            _canceled = true;
            _discoAgent.DiscoveryInstance.DiscoveryManager.StopDiscovery(_discoGuid);
        }

        private DiscoverySettingsCollection GetDiscoverySettings()
        {
            DiscoverySettingsActiveDirectory discoSettingActiveDirectory    = null;
            DiscoverySettingsSlpMulticast    discoSettingsSlpMulticast      = null;
            DiscoverySettingsWsDiscovery     discoSettingsWsDiscovery       = null;

            DiscoverySettingsCollection      discoSettings = new DiscoverySettingsCollection();
            if (!_skipAD && !string.IsNullOrEmpty(_ldapTree))
            {
                ADSearchContainerCollection containerCollection = new ADSearchContainerCollection();
                SearchScope ldapSearchScope = SearchScope.Subtree;
                containerCollection.Add(new ADSearchContainer(new ADSearchFilter(_ldapTree), ADClassType.PrintQueue, ldapSearchScope));
                discoSettingActiveDirectory    = new DiscoverySettingsActiveDirectory(containerCollection, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID));
                discoSettings.Add(discoSettingActiveDirectory);
            }
            
            if (_numberOfRouterHops > 0)
            {
                    discoSettingsSlpMulticast      = new DiscoverySettingsSlpMulticast(typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID), _numberOfRouterHops);
                    discoSettings.Add(discoSettingsSlpMulticast);

                    discoSettingsWsDiscovery = new DiscoverySettingsWsDiscovery(
                        typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID),
                        _numberOfRouterHops,
                        true,
                        false);
                    discoSettings.Add(discoSettingsWsDiscovery);
            }

            DiscoverySettingsBroadcast discoSettingBroadcast = new DiscoverySettingsBroadcast();
            discoSettings.Add(discoSettingBroadcast);

            return discoSettings;
        }

        private CredentialList GetCredentialList(DiscoveryCredentials dc)
        {
            CredentialList credentialList = new CredentialList();

            if (dc != null)
            {
                if (!string.IsNullOrEmpty(dc.domainName) && !string.IsNullOrEmpty(dc.userName) && !string.IsNullOrEmpty(dc.password))
                {
                    ActiveDirectoryCredential newADCredential = new ActiveDirectoryCredential();
                    newADCredential.Domain = dc.domainName;
                    newADCredential.DomainUser = dc.userName;
                    newADCredential.Password = dc.password;

                    credentialList.Add(newADCredential);
                }
                if (dc.snmpV1credentials != null)
                {
                    foreach (var item in dc.snmpV1credentials)
                    {
                        SnmpV1GetCredential snmpv1credential = new SnmpV1GetCredential(item);
                        credentialList.Add(snmpv1credential);
                    }
                }

                if (dc.snmpV3credentials != null)
                {
                    foreach (var item in dc.snmpV3credentials)
                    {
                        IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential snmpv3credential = new IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential(item.userName, item.authPassword, item.privPassword, ConvertSNMPAuthenticationProtocolType(item.snmpV3AuthenticationProtocolType), ConvertSNMPV3PrivacyProtocolType(item.snmpV3PrivacyProtocolType), item.contextstring);
                        credentialList.Add(snmpv3credential);
                    }
                }
            }
            return credentialList;
        }

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType ConvertSNMPAuthenticationProtocolType(SnmpV3AuthenticationProtocolType value)
        {
            switch (value)
            {
                case (SnmpV3AuthenticationProtocolType.MD5) :
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
                }
                case (SnmpV3AuthenticationProtocolType.SHA):
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.SHA;
                }
                default:
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
                }
            }
        }

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType ConvertSNMPV3PrivacyProtocolType(SnmpV3PrivacyProtocolType value)
        {
            switch (value)
            {
                case (SnmpV3PrivacyProtocolType.AES):
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.AES;
                }
                case (SnmpV3PrivacyProtocolType.DES):
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
                }
                default:
                {
                    return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
                }
            }
        }
    }

    /// <summary>
    /// Performs an IP Range centric discovery.
    /// </summary>
    internal class IPRangeDiscoveryAgent : IDiscoveryBase
    {
        #region Fields
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(IPRangeDiscoveryAgent));

        private Guid _guidOfOperation;
        private IPRangeCollection _ipRangeCollection;
        private DiscoveryCredentials _deviceCredentials;

        private DiscoveryAgent _discoveryAgent;
        private int _threadPoolSize;
        private bool _isOneWattCheckNeeded;
        private bool _enablePCConnectDiscovery;
        private IDictionary<string, OidType> _oidCollection;
        private IEnumerable<string> _hpSupportedDeviceModelCollection;

        #endregion

        #region Properties
        public Guid DiscoveryId { get { return _guidOfOperation; } }
        public DiscoveryAgent Agent { get { return _discoveryAgent; } }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="IPRangeDiscoveryAgent"/> class. 
        /// An IP Range centric discovery performs a discovery on the specified list of IP address ranges. 
        /// It accepts a guid parameter which identifies the given discovery operation. 
        /// A callback object will be updated when new devices are discovered asynchronously.
        /// </summary>
        /// <param name="discoveryId">Guid of the discovery operation</param>
        /// <param name="ipCollection"> IP Range Collection on which discovery has to be performed</param>
        /// <param name="dc">SNMP credentials</param>
        /// <param name="callbackObject">Callback object for discovery complete</param>
        /// <param name="slicingInfo">The devices found by discovery will be sent to callbackObject in batch of slicingInfo count</param>
        /// <param name="threadPoolSize">Thread pool size of the discovery manager</param>
        /// <param name="isOneWattCheckNeeded">This variable determines whether need for 1-watt check</param>
        /// <param name="enablePCConnectDiscovery">Enables the PC connect discovery of the resolver manager</param>
        /// <param name="oidCollection">OID vs OidType mapping for the AT MSP query</param>
        /// <param name="hpSupportedDeviceModelCollection">Specifies an array of model names supported by IXVEVO</param>
        public IPRangeDiscoveryAgent(Guid discoveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObject, int slicingInfo, int threadPoolSize, bool isOneWattCheckNeeded, bool enablePCConnectDiscovery,
            IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _guidOfOperation = discoveryId;
            _ipRangeCollection = ipCollection;
            _deviceCredentials = dc;
            _threadPoolSize = threadPoolSize;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            _enablePCConnectDiscovery = enablePCConnectDiscovery;
            _discoveryAgent = new DiscoveryAgent(callbackObject, slicingInfo);
            _oidCollection = oidCollection;
            _hpSupportedDeviceModelCollection = hpSupportedDeviceModelCollection;
        }

        /// <summary>
        /// Performs the actual discovery.
        /// </summary>
        public void Discover()
        {
            _tracer.Debug("Discover() - ENTRY");
            DiscoverySettingsCollection discoSettings = new DiscoverySettingsCollection();
            discoSettings.Add(GetDiscoverySettingsIpRange(_ipRangeCollection));

            CredentialList credentialList = GetDeviceCredentialList(_deviceCredentials);
            IDictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> oidCollection = DiscoveryHelper.ConvertOidCollection(_oidCollection);

            _discoveryAgent.DiscoveryInstance.DiscoveryManager.ThreadPoolSize = _threadPoolSize;
            _discoveryAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoveryAgent.DiscoveryInstance.ResolverManager.EnablePCConnectDiscovery = _enablePCConnectDiscovery;
            
            _discoveryAgent.StartListeningToEvents();
            _discoveryAgent.DiscoveryInstance.DiscoveryManager.StartDiscovery(discoSettings, _guidOfOperation, credentialList, oidCollection, _hpSupportedDeviceModelCollection);
            _tracer.Debug("Discover() - EXIT");
        }

        /// <summary>
        /// Cancels the discovery.
        /// </summary>
        public void Cancel()
        {
            if (_discoveryAgent != null)
            {
                _tracer.Debug("Cancel() - Stopping the discovery");
                _discoveryAgent.DiscoveryInstance.DiscoveryManager.StopDiscovery(_guidOfOperation);
            }
        }

        private DiscoverySettingsIpRange GetDiscoverySettingsIpRange(IPRangeCollection ipRangeCollection)
        {
            DiscoverySettingsIpRange discoSetIPRange = new DiscoverySettingsIpRange();
            foreach (IPRange item in ipRangeCollection)
            {
                IpRange range = new IpRange();
                range.StartAddress = item.StartIpAddress;
                range.EndAddress = item.EndIpAddress;
                discoSetIPRange.IpRanges.Add(range);
            }

            return discoSetIPRange;
        }
        private CredentialList GetDeviceCredentialList(DiscoveryCredentials credentials)
        {
            CredentialList credentialList = new CredentialList();

            if (credentials != null)
            {
                if (credentials.snmpV1credentials != null)
                {
                    foreach (var item in credentials.snmpV1credentials)
                    {
                        SnmpV1GetCredential snmpv1credential = new SnmpV1GetCredential(item);
                        credentialList.Add(snmpv1credential);
                    }
                }

                if (credentials.snmpV3credentials != null)
                {
                    foreach (var item in credentials.snmpV3credentials)
                    {
                        IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential snmpv3credential = new IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential(item.userName, item.authPassword, item.privPassword, ConvertSNMPAuthenticationProtocolType(item.snmpV3AuthenticationProtocolType), ConvertSNMPV3PrivacyProtocolType(item.snmpV3PrivacyProtocolType), item.contextstring);
                        credentialList.Add(snmpv3credential);
                    }
                }
            }

            return credentialList;
        }
        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType ConvertSNMPAuthenticationProtocolType(SnmpV3AuthenticationProtocolType value)
        {
            switch (value)
            {
                case (SnmpV3AuthenticationProtocolType.MD5):
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
                    }
                case (SnmpV3AuthenticationProtocolType.SHA):
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.SHA;
                    }
                default:
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
                    }
            }
        }
        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType ConvertSNMPV3PrivacyProtocolType(SnmpV3PrivacyProtocolType value)
        {
            switch (value)
            {
                case (SnmpV3PrivacyProtocolType.AES):
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.AES;
                    }
                case (SnmpV3PrivacyProtocolType.DES):
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
                    }
                default:
                    {
                        return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
                    }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// This is the basic implementation for discovery.
    /// Input: Primary IP or hostname and SnmpV1 credentials            
    /// Output: The discovery complete callback with the result of the lookup
    /// </summary>
    internal class QuickFindDiscoveryAgent : IDiscoveryBase
    {
        #region Fields

        private Guid _discoveryId;
        private DiscoveryAgent _discoveryAgent;
        private bool _isOneWattCheckNeeded;
        private DiscoveryCredentials _creds;
        private string _address;

        #endregion

        #region Properties

        public Guid DiscoveryId { get { return _discoveryId; } }
        public DiscoveryAgent Agent { get { return _discoveryAgent; } }

        #endregion


        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="QuickFindDiscoveryAgent"/> class.
        /// QuickFind performs a unicast discovery for the specified IP address or hostname. 
        /// </summary>
        /// <param name="discoveryId">Guid of the discovery operation</param>
        /// <param name="address">Primary IP address or Hostname</param>
        /// <param name="dc">Device Credentials for SNMP operations.</param>
        /// <param name="callbackObj">discovery complete callback</param>
        /// <param name="isOneWattCheckNeeded">This variable determines whether need for 1-watt check</param>
        public QuickFindDiscoveryAgent(Guid discoveryId, string address, DiscoveryCredentials dc, IDiscoveryObject callbackObj, bool isOneWattCheckNeeded)
        {
            _discoveryId = discoveryId;
            _address = address;
            _creds = dc;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            _discoveryAgent = new DiscoveryAgent(callbackObj, 1);
        }


        /// <summary>
        /// Performs the actual discovery of a printer.
        /// Triggers DiscoveryComplete when finished.
        /// </summary>
        public void Discover()
        {
            CredentialList credentialList = GetDeviceCredentialList(_creds);
            _discoveryAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoveryAgent.StartListeningToEvents();
            IXVEVO.Imaging.Wjp.Discovery.Client.NetworkNode node = null;
            UriHostNameType hostNameType = Uri.CheckHostName(_address);
            switch (hostNameType)
            {
                case UriHostNameType.IPv4:
                    IPAddress ipAddressForDiscovery = IPAddress.Parse(_address);
                    node = _discoveryAgent.DiscoveryInstance.DiscoveryManager.QuickFind(ipAddressForDiscovery, credentialList, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID), _discoveryId);
                    break;
                case UriHostNameType.Dns:
                    node = _discoveryAgent.DiscoveryInstance.DiscoveryManager.QuickFind(_address, credentialList, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID), _discoveryId);
                    break;
                default:
                    throw new EAPDiscoveryException("Invalid ip address or hostname: " + _address);
            }
                   
            DiscoveryResult result = DiscoveryResult.Success;
            int totalCount = 1;
            if (node == null)
            {
                result = DiscoveryResult.Failure;
                totalCount = 0;
            }
            _discoveryAgent.StopListeningToEvents();
            MultipleRequestsThreadSafe.OnComplete(_discoveryId);
            _discoveryAgent.SendDiscoveryComplete(_discoveryId, result, totalCount);
        }

        public void Cancel()
        {
            // Nothing to cancel: the quick find runs synchronously in Discover()
        }

        private CredentialList GetDeviceCredentialList(DiscoveryCredentials credentials)
        {
            CredentialList credentialList = new CredentialList();

            if (credentials != null)
            {
                if (credentials.snmpV1credentials != null)
                {
                    foreach (var item in credentials.snmpV1credentials)
                    {
                        SnmpV1GetCredential snmpv1credential = new SnmpV1GetCredential(item);
                        credentialList.Add(snmpv1credential);
                    }
                }
            }
            return credentialList;
        }
        #endregion

    }
    #endregion
}

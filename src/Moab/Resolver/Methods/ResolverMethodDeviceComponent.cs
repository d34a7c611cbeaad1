/*
 * Resolves a network node into device nodes by trying protocols in a fixed order. WS goes through
 * WSResolver when no OID collection is given and the node carries a probe match. SNMPv3 comes next
 * for nodes marked SnmpV3, then SNMPv1 with the supplied credentials plus the default community,
 * then SNMPv3 as a fallback for other nodes. Each resolved device is stamped, wrapped in an
 * EventDiscoveryDeviceResolved and published through the event router, and only the first is
 * returned. SNMP defaults and skip flags live in the shared ConfigurationHelper store, and a
 * missing item is written back with its default. A shutdown check between stages returns null
 * without publishing.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Device ResolverMethod component.
    /// </summary>
    public class ResolverMethodDeviceComponent : AbstractMoabResolverMethod
    {
        /// <summary>
        /// Device method name.
        /// </summary>
        public static string COMPONENT_NAME = "ResolverMethodDevice";
        
        /// <summary>
        /// Suffix appended to a device's LastDiscoveryMethod to build MoeNameLastDiscoverTime; for
        /// example "X" becomes "X_LASTDISCOVERTIME".
        /// </summary>
        private const string LASTDISCOVERTIME = "_LASTDISCOVERTIME";
        /// <summary>
        /// Holds the timeout, port, retries and default community. GetConfigDefaults and the
        /// DefaultSettings setter overwrite it, and ResolveNodeV1 adds its community to the
        /// credentials it tries.
        /// </summary>
        private ResolverSettingsDevice defSettings = new ResolverSettingsDevice();

        /// <summary>
        /// Built in Initialize from the discovery and transfer services. It handles the WS stage of
        /// ResolveNode.
        /// </summary>
        private WSResolver wsResolver;
        private IDiscoveryManager discoveryManager;
        /// <summary>
        /// Publishes one EventDiscoveryDeviceResolved per resolved device at the end of
        /// ResolveNode.
        /// </summary>
        private IEventRouter eventRouter = null;
        private ISnmpResolver snmpResolver;
        /// <summary>
        /// Read by Initialize when the WSResolver is built. The constructor assigns it before
        /// calling Initialize, so the resolver gets the caller's value and not false.
        /// </summary>
        private bool skipDSSCallforAdaptedProbeMatch;

        #region Config items

        /// <summary>
        /// Configuration keys for the three skip flags. Only a stored value of "yes", in any case,
        /// means the stage is skipped.
        /// </summary>
        private const string SkipSnmpV1String = "ResolverMethodDevice.SkipSnmpV1";
        private const string SkipSnmpV3String = "ResolverMethodDevice.SkipSnmpV3";
        private const string SkipWSString = "ResolverMethodDevice.SkipWS";

        #endregion Config items
        /// <summary>
        /// Stamped as ManagedUnitType on every device that ResolveNode returns or publishes.
        /// </summary>
        private System.Type mut = typeof(NetworkConnectedDeviceID);
        /// <summary>
        /// Records which stage succeeded. It is used only in the final trace message, not to choose
        /// any branch.
        /// </summary>
        private enum DeviceResolveType { None, SnmpV1, SnmpV3, WSMan, WSManAdapted };
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="resolverManagerPlus">ResolverManagerPlus.</param>
        /// <param name="iSnmpResolver">ISnmpResolver.</param>
        /// <param name="iDiscovery">IDiscovery.</param>
        /// <param name="iTransfer">ITransfer.</param>
        /// <param name="iDiscoveryManager">IDiscoveryManager.</param>
        /// <param name="iEventRouter">IEventRouter.</param>
        /// <param name="skipDSSCallforAdaptedProbeMatch">skipDSSCallforAdaptedProbeMatch</param>
        public ResolverMethodDeviceComponent(IResolverManagerPlus resolverManagerPlus,
            ISnmpResolver iSnmpResolver, IDiscovery iDiscovery, ITransfer iTransfer, IDiscoveryManager iDiscoveryManager, IEventRouter iEventRouter, bool skipDSSCallforAdaptedProbeMatch)
            : base(resolverManagerPlus)
        {
            // Must come before Initialize, because Initialize reads this field when it constructs
            // the WSResolver.
            this.skipDSSCallforAdaptedProbeMatch = skipDSSCallforAdaptedProbeMatch;
            Initialize(resolverManagerPlus, iSnmpResolver, iDiscovery, iTransfer, iDiscoveryManager, iEventRouter);
            this.Tracer = InstrumentationFactory.CreateTracer(typeof(ResolverMethodDeviceComponent));
        }

        /// <summary>
        /// Initialize VERY IMPORTANT, make sure it stays in sync with all other constructors.
        /// </summary>
        /// <param name="iResolverManagerPlus">ResolverManagerPlus.</param>
        /// <param name="iSnmpResolver">ISnmpResolver.</param>
        /// <param name="iDiscovery">IDiscovery.</param>
        /// <param name="iTransfer">ITransfer.</param>
        /// <param name="iDiscoveryManager">IDiscoveryManager.</param>
        /// <param name="iEventRouter">IEventRouter.</param>
        private void Initialize(IResolverManagerPlus iResolverManagerPlus,
                                ISnmpResolver iSnmpResolver,
                                IDiscovery iDiscovery, ITransfer iTransfer, IDiscoveryManager iDiscoveryManager, IEventRouter iEventRouter)
        {
            this.Tracer = InstrumentationFactory.CreateTracer(typeof(ResolverMethodDeviceComponent));
            
            // Runs first so the configured timeout, port and retries are in defSettings before
            // registration. A non-integer value throws ConfigurationException here and aborts
            // construction.
            this.GetConfigDefaults();
            
            // Registers through the base helper. It runs before the SNMP resolver, discovery
            // manager and event router fields below are assigned.
            Initialize(iResolverManagerPlus);
            this.snmpResolver = iSnmpResolver;
            this.discoveryManager = iDiscoveryManager;
            this.eventRouter = iEventRouter;

            this.wsResolver = new WSResolver(iDiscovery, iTransfer, true, false, skipDSSCallforAdaptedProbeMatch);
        }

        #region IResolverMethod members

        /// <summary>
        /// Compare To.
        /// </summary>
        /// <param name="obj">Object to compare with.</param>
        /// <returns>Always returns 1.</returns>
        public override int CompareTo(object obj)
        {
            // Returns 1 whatever obj is, including null or this same instance.
            return 1;
        }

        /// <summary>
        /// ManagedUnitType.
        /// </summary>
        public override Type ManagedUnitType { get { return this.mut; } }

        /// <summary>
        /// Protocol used.
        /// </summary>
        public override string Protocol { get { return "SnmpV1/SnmpV3/WS"; } }

        /// <summary>
        /// Name of ResolverMethod.
        /// </summary>
        public override string MethodName { get { return "ResolverMethodDevice"; } }

        /// <summary>
        /// Default ResolverSettings.
        /// </summary>
        public override ResolverSettings DefaultSettings
        {
            // Re-reads the three SNMP values from configuration on every get, so the returned
            // object reflects the current store. It may also write defaults into the store for
            // missing items.
            get
            {
                this.GetConfigDefaults();
                return this.defSettings;
            }
            set
            {
                // Only a ResolverSettingsDevice is accepted; anything else, null included, throws
                // DiscoveryException. An accepted value replaces defSettings and is persisted to
                // configuration at once.
                ResolverSettingsDevice t = value as ResolverSettingsDevice;
                if (t == null)
                {
                    throw new DiscoveryException("DefaultSettings - Not of Type " + typeof(ResolverSettingsDevice).FullName);
                }
                this.defSettings = t;
                this.SetConfigResolverSettings();
            }
        }
        #endregion

        #region ResolveNode

        /// <summary>
        /// Resolve a network node. 
        /// When a network node is resolved, events may be published and processed internally.
        /// </summary>
        /// <param name="node">NetworkNode to resolve.</param>
        /// <param name="credentials">CredentialList.</param>
        /// <returns>A resolved network node, or null if not resolved.</returns>
        public override NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
            return this.ResolveNode(node,
                                    credentials,
                                    null,
                                    null);
        }

        /// <summary>
        /// Resolve a network node. 
        /// When a network node is resolved, events may be published and processed internally.
        /// </summary>
        /// <param name="node">NetworkNode to resolve.</param>
        /// <param name="credentials">CredentialList.</param>
        /// <param name="oidCollection">OidCollection</param>
        /// <param name="hpSupportedDeviceModelCollection">HPSupportedDeviceModelCollection</param>
        /// <returns>A resolved network node, or null if not resolved.</returns>
        public override NetworkNode ResolveNode(NetworkNode node, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<String> hpSupportedDeviceModelCollection)
        {
            // Stages run in the order WS, SNMPv3 for SnmpV3-marked nodes, SNMPv1, then SNMPv3 for
            // the rest. Each later stage runs only while resolvedDevices is still null.
            this.Tracer.Debug("ResolveNode() - ENTRY");
            DeviceResolveType deviceResolveType = DeviceResolveType.None;
            NetworkNodeCollection resolvedDevices = null;

            if (node == null)
            {
                this.Tracer.Debug("ResolveNode() - node is null");
                return null;
            }
            this.Tracer.Debug("ResolveNode() - Trying to ResolveNode " + node.ToString());

            // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
            if (WorkerThreadPool.IsShuttingDown)
            {
                this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-1).");
                return null;
            }
            // The WS stage is skipped whenever the caller supplies a non-empty OID collection. In
            // that case resolution goes straight to SNMP.
            if (oidCollection == null || oidCollection.Count == 0)
            {
                if (!this.SkipWS)
                {
                    if (node.ProbeMatch != null)
                    {
                        // Credentials are passed by reference, so whatever list WSResolver leaves
                        // here is used by the later SNMP stages and attached to the published
                        // events.
                        resolvedDevices = wsResolver.ResolveNode(node, ref credentials);
                        if (resolvedDevices != null)
                        {
                            System.Xml.XmlElement xmlElement = node.ProbeMatch.DocumentElement;
                            // Only the recorded resolve type depends on this check. Both branches
                            // keep the same resolved devices.
                            if (WSHelper.IsHPLedmDevice(xmlElement))
                            {
                                deviceResolveType = DeviceResolveType.WSManAdapted;
                            }
                            else
                            {
                                deviceResolveType = DeviceResolveType.WSMan;
                            }
                        }
                        else
                        {
                            this.Tracer.Debug("ResolveNode() - WS Resolution failed for " + node.AddressIpv4);
                        }
                    }
                }

                // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
                if (WorkerThreadPool.IsShuttingDown)
                {
                    this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-2).");
                    return null;
                }
            }
            // SNMPv3 is tried before SNMPv1 only when the node's Protocol string equals the SnmpV3
            // enum name and the discovery manager has SNMPv3 enabled.
            if (resolvedDevices == null && (!this.SkipSnmpV3))
            {
                if (node.Protocol == IXVEVO.Imaging.Wjp.Discovery.Client.Protocol.SnmpV3.ToString() &&
                    this.V3Enabled())
                {
                    resolvedDevices = ResolveNodeV3(node, ref credentials, oidCollection, hpSupportedDeviceModelCollection);
                    if (resolvedDevices != null)
                        deviceResolveType = DeviceResolveType.SnmpV3;
                }
            }

            // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
            if (WorkerThreadPool.IsShuttingDown)
            {
                this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-3).");
                return null;
            }

            // SNMPv1 runs whenever nothing has resolved yet and it is not skipped, whether or not
            // an OID collection was given.
            if (resolvedDevices == null && (!this.SkipSnmpV1))
            {
                resolvedDevices = ResolveNodeV1(node, ref credentials, oidCollection, hpSupportedDeviceModelCollection);
                if (resolvedDevices != null)
                    deviceResolveType = DeviceResolveType.SnmpV1;
            }

            // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
            if (WorkerThreadPool.IsShuttingDown)
            {
                this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-4).");
                return null;
            }

            // Late SNMPv3 attempt for nodes not marked SnmpV3. A marked node was already tried
            // above and is not retried. For example, a node with Protocol "SnmpV1" whose v1
            // attempt failed gets a v3 attempt here if v3 is enabled.
            if (resolvedDevices == null && this.V3Enabled() &&
                    node.Protocol != IXVEVO.Imaging.Wjp.Discovery.Client.Protocol.SnmpV3.ToString() &&
                    !this.SkipSnmpV3)
            {
                resolvedDevices = ResolveNodeV3(node, ref credentials, oidCollection, hpSupportedDeviceModelCollection);
                if (resolvedDevices != null)
                    deviceResolveType = DeviceResolveType.SnmpV3;
            }

            // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
            if (WorkerThreadPool.IsShuttingDown)
            {
                this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-5).");
                return null;
            }

            #region nodes found
            // An empty collection counts as unresolved, so it falls through to the null return
            // below.
            if (resolvedDevices != null && resolvedDevices.Count > 0)
            {
                foreach (DeviceNode resolvedDev in resolvedDevices)
                {
                    resolvedDev.ManagedUnitType = this.mut;
                    resolvedDev.AddResolverMethod(COMPONENT_NAME);
                    // Derived from LastDiscoveryMethod as it stands on the device when this line
                    // runs.
                    resolvedDev.MoeNameLastDiscoverTime = resolvedDev.LastDiscoveryMethod + LASTDISCOVERTIME;

                    EventDiscoveryDeviceResolved deviceResolvedEvent = new EventDiscoveryDeviceResolved(resolvedDev, credentials);
                    this.Tracer.Debug("ResolveNode() - Device Resolved: " + resolvedDev.ToString());

                    // To improve the shut down response time when shut down is called on EapDiscovery can halt the discovery.
                    if (WorkerThreadPool.IsShuttingDown)
                    {
                        // A shutdown seen partway through the loop returns null, even if devices
                        // earlier in the loop have already been published.
                        this.Tracer.Debug("ResolveNode() - Discovery was stopped for GUID : " + node.GuidDiscovery + ". Return without resolving and posting event (stage-6).");
                        return null;
                    }

                    // Exception when we get a discovery request when in the middle of shutdown.
                    try
                    {
                        // If the router reports it is paused, the same event is published again
                        // with the flag false instead of being dropped. Any other exception leaves
                        // ResolveNode.
                        this.eventRouter.PublishEvent(deviceResolvedEvent, true);
                    }
                    catch (EventRouterPausedException)
                    {
                        this.eventRouter.PublishEvent(deviceResolvedEvent, false);
                    }
                }

                this.Tracer.Debug("ResolveNode() - Completed successfully " + node.AddressIpv4 + " with resolution type " + deviceResolveType.ToString());
                // Every resolved device was published, but only the first is returned to the
                // caller.
                return resolvedDevices[0];

            }
            #endregion nodes found
            this.Tracer.Debug("ResolveNode() - Completed without finding anything - " + node.AddressIpv4);
            return null;
        }

        #endregion ResolveNode

        #region ResolveNodeV1/V3

        /// <summary>
        /// Ensures the default community is among the credentials, then tries each SNMPv1
        /// credential in list order until one resolves. If no v1 credential matches the default
        /// community, a new one is appended to the caller's list. For example, [v1 "private"] with
        /// default "public" becomes ["private", "public"] and is tried in that order.
        /// </summary>
        private NetworkNodeCollection ResolveNodeV1(NetworkNode node, ref CredentialList creds, IDictionary<string, OidType> oidCollection, IEnumerable<String> hpSupportedDeviceModelCollection)
        {
            NetworkNodeCollection res = null;

            bool provided = false;
            // Because creds is passed by reference, the new list replaces the caller's null.
            // ResolveNode then attaches this same list to its events.
            if (creds == null)
            {
                creds = new CredentialList();
            }
            #region snmpv1 device resolution
            foreach (Credential tmpCred in creds)
            {
                SnmpV1GetCredential snmpCred = tmpCred as SnmpV1GetCredential;
                if (snmpCred != null)
                {
                    // Each access to DefaultSettings re-reads configuration, so this lookup
                    // repeats for every v1 credential scanned.
                    ResolverSettingsDevice ds1 = this.DefaultSettings as ResolverSettingsDevice;
                    if (ds1 != null && snmpCred.CommunityName == ds1.DeviceCredential.CommunityName)
                    {
                        provided = true;
                        break;
                    }
                }
            }

            ResolverSettingsDevice ds = this.DefaultSettings as ResolverSettingsDevice;
            if (!provided && ds != null)
            {
                SnmpV1GetCredential cred = new SnmpV1GetCredential(ds.DeviceCredential.CommunityName);
                creds.Add(cred);
            }
            foreach (Credential tmpCred in creds)
            {
                SnmpV1GetCredential snmpCred = tmpCred as SnmpV1GetCredential;
                if (snmpCred != null)
                {
                    /* NOTE:  We call into ISnmpResolver to resolve Snmp.
                     * ResolverMethodDevice does not do the resolution itself.
                     */
                    try
                    {
                        // An ArgumentNullException or DiscoveryException is traced and the next
                        // credential is tried. Any other exception propagates out of ResolveNode.
                        res = this.snmpResolver.ResolveNodeV1(node, snmpCred, oidCollection, hpSupportedDeviceModelCollection);
                    }
                    catch (System.ArgumentNullException ex)
                    {
                        this.Tracer.Warning("ArgumentNullException was caught in ResolveNodeV1()", ex);
                    }
                    catch (DiscoveryException e)
                    {
                        this.Tracer.Warning("DiscoveryException was caught in ResolveNodeV1()", e);
                    }

                    if (res != null)
                    {
                        // Only the credential that produced a result is marked Worked, and no
                        // later credential is tried.
                        tmpCred.State = CredentialState.Worked;
                        break;
                    }
                }
            }
            return res;
            #endregion snmpv1 device resolution
        }

        /// <summary>
        /// Same loop as the v1 path, but no default credential is added. With no SnmpV3Credential
        /// in the list, it returns null without calling the SNMP resolver.
        /// </summary>
        private NetworkNodeCollection ResolveNodeV3(NetworkNode node, ref CredentialList creds, IDictionary<string, OidType> oidCollection, IEnumerable<String> hpSupportedDeviceModelCollection)
        {
            NetworkNodeCollection res = null;
            if (creds == null)
            {
                creds = new CredentialList();
            }

            #region snmpv3 device resolution
            foreach (Credential tmpCred in creds)
            {
                SnmpV3Credential snmpCred = tmpCred as SnmpV3Credential;
                if (snmpCred != null)
                {
                    /* NOTE:  We call into ISnmpResolver to resolve Snmp.
                     * ResolverMethodDevice does not do the resolution itself.
                     */
                    try
                    {
                        res = this.snmpResolver.ResolveNodeV3(node, snmpCred, oidCollection, hpSupportedDeviceModelCollection);
                    }
                    catch (System.ArgumentNullException ex)
                    {
                        this.Tracer.Warning("ArgumentNullException was caught in ResolveNodeV3()", ex);
                    }
                    catch (DiscoveryException e)
                    {
                        this.Tracer.Warning("DiscoveryException was caught in ResolveNodeV3()", e);
                    }

                    if (res != null)
                    {
                        tmpCred.State = CredentialState.Worked;
                        break;
                    }
                }
            }
            return res;
            #endregion snmpv3 device resolution
        }
        #endregion ResolveNodeV1/V3

        /// <summary>
        /// Get whether V3 is enabled
        /// </summary>
        /// <returns>True if V3 is Enabled else false.</returns>
        private bool V3Enabled()
        {
            // Asked again on every call, so a change in the discovery manager's protocol setting
            // affects the next stage check.
            return this.discoveryManager.GetProtocol(IXVEVO.Imaging.Wjp.Discovery.Client.Protocol.SnmpV3);
        }

        #region Config setup

        /// <summary>
        /// Set the Config Item
        /// </summary>
        /// <param name="itemName">itemName</param>
        /// <param name="value">value</param>
        private void SetConfigurationItem(string itemName, string value)
        {
            // Builds a fresh string item for the key and stores it, replacing whatever value that
            // key held in the shared store.
            IConfigurable pd = ConfigurationHelper.Instance;
            ConfigurationItemString cis = new ConfigurationItemString(itemName, null);
            cis.StringValue = value;
            pd.SetConfigurationItem(cis);
        }

        /// <summary>
        /// Get Config Skip Item
        /// </summary>
        /// <param name="itemName">Item Name</param>
        /// <param name="defaultValue">Default Value</param>
        /// <returns>Default if nothing else is specified.</returns>
        private bool GetConfigurationSkipItem(string itemName, bool defaultValue)
        {
            // Returns true only when the stored value equals "yes" ignoring case; for example
            // "YES" gives true and "true" gives false. A missing item or null value stores the
            // default as "yes"/"no" and returns it. If no store exists, it returns the default
            // without writing.
            IConfigurable pd = ConfigurationHelper.Instance;
            if (pd != null)
            {
                ConfigurationItemString cis = pd.GetConfigurationItem(itemName) as ConfigurationItemString;

                if (cis != null && cis.StringValue != null)
                {
                    return "yes".Equals(cis.StringValue.ToLowerInvariant());
                }
                else
                {
                    this.SetConfigurationItem(itemName, defaultValue ? "yes" : "no");
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Get/Set whether or not to Skip V1
        /// </summary>
        public bool SkipSnmpV1
        {
            get
            {
                // Read from configuration on every access, so a flag changed between stages of one
                // ResolveNode call takes effect in the later stages.
                return this.GetConfigurationSkipItem(SkipSnmpV1String, false);
            }
            set
            {
                this.SetConfigurationItem(SkipSnmpV1String, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// Get/Set whether or not to Skip V3
        /// </summary>
        public bool SkipSnmpV3
        {
            get
            {
                return this.GetConfigurationSkipItem(SkipSnmpV3String, false);
            }
            set
            {
                this.SetConfigurationItem(SkipSnmpV3String, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// Get/Set whether or not to Skip WS
        /// </summary>
        public bool SkipWS
        {
            get
            {
                return this.GetConfigurationSkipItem(SkipWSString, false);
            }
            set
            {
                this.SetConfigurationItem(SkipWSString, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// Get Config Defaults
        /// </summary>
        /// <returns>Always true.</returns>
        private bool GetConfigDefaults()
        {
            // Handles timeout, port and retries the same way. A present item is parsed as an
            // integer, and any parse failure becomes ConfigurationException. A missing item is
            // written back from defSettings' current value.
            IConfigurable pd = ConfigurationHelper.Instance;
            ConfigurationItemString timeoutItem = (ConfigurationItemString)pd.GetConfigurationItem("ResolverMethodDevice.DefaultSnmpTimeout");
            if (timeoutItem != null)
            {
                try
                {
                    this.defSettings.SnmpTimeout = System.Convert.ToInt32(timeoutItem.StringValue);
                }
                catch (System.Exception)
                {
                    throw new ConfigurationException("GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpTimeout value expected from DiscoverySettings.config.xml is integer");
                }
            }
            else
            {
                this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpTimeout", this.defSettings.SnmpTimeout.ToString());
            }
            ConfigurationItemString portItem = (ConfigurationItemString)pd.GetConfigurationItem("ResolverMethodDevice.DefaultSnmpPort");
            if (portItem != null)
            {
                try
                {
                    this.defSettings.SnmpPort = System.Convert.ToInt32(portItem.StringValue);
                }
                catch (System.Exception)
                {
                    throw new ConfigurationException("GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpPort value expected from DiscoverySettings.config.xml is integer");
                }
            }
            else
            {
                this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpPort", this.defSettings.SnmpPort.ToString());
            }


            ConfigurationItemString retriesItem = (ConfigurationItemString)pd.GetConfigurationItem("ResolverMethodDevice.DefaultSnmpRetries");
            if (retriesItem != null)
            {
                try
                {
                    this.defSettings.SnmpRetries = System.Convert.ToInt32(retriesItem.StringValue);
                }
                catch (System.Exception)
                {
                    throw new ConfigurationException("GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpRetries value expected from DiscoverySettings.config.xml is integer");
                }
            }
            else
            {
                this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpRetries", this.defSettings.SnmpRetries.ToString());
            }

            // The result is fixed; callers learn about failures only through the exceptions above.
            return true;
        }

        /// <summary>
        /// Set the resolver settings.
        /// </summary>
        private void SetConfigResolverSettings()
        {
            // Persists the three numeric settings as strings. The community name in
            // DeviceCredential is not written to configuration.
            this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpTimeout", this.defSettings.SnmpTimeout.ToString());
            this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpPort", this.defSettings.SnmpPort.ToString());
            this.SetConfigurationItem("ResolverMethodDevice.DefaultSnmpRetries", this.defSettings.SnmpRetries.ToString());
        }
        #endregion
    }
}

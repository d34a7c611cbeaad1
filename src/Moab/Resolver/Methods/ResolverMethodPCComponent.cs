/*
 * Resolves a network node to a PC-connected device by trying up to three resolvers in a fixed
 * order: the WS resolver, the proxy resolver, then the WMI resolver. Every node the WS resolver
 * returns is also wrapped and published as a resolved-device event. Each stage is gated by a skip
 * flag that is read from the shared configuration on every call. The first non-null result is
 * returned, and the proxy stage still runs after a WS hit. Exceptions from each stage are held and
 * logged only when no stage produced a result.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.Collections;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// The ResolverMethodPCComponent extends from AbstractMoabResolverMethod.
    /// Its job is to take a NetworkNode and resolve the PC connected devices behind it
    /// using the WS, IXVEVO proxy and WMI resolvers.
    /// </summary>
    public class ResolverMethodPCComponent : AbstractMoabResolverMethod
    {
        #region Private Data

        public static string COMPONENT_NAME = "ResolverMethodPC";

        /// <summary>
        /// Configuration item names for the three skip flags; SetConfigurationItem stores each one
        /// as the string "yes" or "no".
        /// </summary>
        private const string SkipProxyString = "SkipProxy";
        private const string SkipWMIString = "SkipWMI";
        private const string SkipWSString = "SkipWS";
        /// <summary>
        /// These resolvers are supplied by the constructor and called without null checks; a null
        /// resolver makes its stage throw, which ResolveNode catches and records like any other
        /// failure of that stage.
        /// </summary>
        private ResolverMethodHpProxyComponent hpProxyResolver;
        private ResolverMethodWmiComponent wmiResolver;
        private WSResolver wsResolver;

        private IEventRouter iEventRouter;
        private IDiscoveryManager iDiscoveryManager;

        #endregion

        #region Constructors

        // we need a constructor such that we can pass resolver settings into this component.
        public ResolverMethodPCComponent(IResolverManagerPlus resolverManagerPlus,
            IEventRouter iEventRouter, IDiscoveryManager iDiscoveryManager,
            ResolverMethodHpProxyComponent hpProxyResolver,
            ResolverMethodWmiComponent wmiResolver,
            WSResolver wsResolver) :
            base(resolverManagerPlus)
        {
            Initialize(iEventRouter, iDiscoveryManager, hpProxyResolver, wmiResolver, wsResolver);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// do any special initialization that is specific to this component here.
        /// </summary>
        private void Initialize(IEventRouter iEventRouter, IDiscoveryManager iDiscoveryManager,
            ResolverMethodHpProxyComponent hpProxyResolver,
            ResolverMethodWmiComponent wmiResolver,
            WSResolver wsResolver)
        {
            this.iEventRouter = iEventRouter;

            this.iDiscoveryManager = iDiscoveryManager;
            GetConfigDefaults();

            // Hands the manager given to the base constructor to the base class's own Initialize
            // overload, after the router and discovery manager are stored and before the three
            // resolvers are assigned.
            Initialize(base.resolverManagerPlus);
            this.hpProxyResolver = hpProxyResolver;
            this.wmiResolver = wmiResolver;
            this.wsResolver = wsResolver;
        }

        /// <summary>
        /// Returns 1 for every argument, including this instance itself, so this method always
        /// compares as greater than the other object.
        /// </summary>
        public override int CompareTo(object obj)
        {
            return 1;
        }

        #endregion

        #region Properties
        #region ManagedUnitType

        /// <summary>
        /// property specifies type within the method.
        /// </summary>
        private Type mut = typeof(PCConnectedDeviceID);

        /// <summary>
        /// Reports PCConnectedDeviceID, taken from the field initializer above, as the managed unit
        /// type.
        /// </summary>
        public override Type ManagedUnitType
        {
            get { return mut; }
        }
        #endregion ManagedUnitType

        #region Protocol
        /// <summary>
        /// Names the three techniques this method combines; the order in the string differs from
        /// the order ResolveNode tries them, which is WS, then proxy, then WMI.
        /// </summary>
        public override string Protocol
        {
            get { return "PCProxy/WMI/WS"; }
        }
        #endregion Protocol
        #region ResolverSettings

        /// <summary>
        /// property specifies protocol settings.
        /// </summary>
        public override ResolverSettings DefaultSettings
        {
            // This method has no default settings: the getter returns null and the setter discards
            // the value.
            get { return null; }
            set { }
        }
        #endregion ResolverSettings
        #endregion Properties

        #region Functions
        #region ResolveNode

        /// <summary>
        /// This function will when given a NetworkNode take it and resolve it into a MoabDevice
        /// </summary>
        /// <param name="node"></param>
        /// <param name="credentials">Optional.  Allows the user to specify other credentials to verify this with.</param>
        /// <returns></returns>
        public override NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
            // Delegates to the full overload with no OID collection and no supported-model list;
            // that overload reads neither parameter.
            return ResolveNode(node, credentials, null, null);
        }

        public override NetworkNode ResolveNode(NetworkNode node, CredentialList credentials,
            IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            Tracer.Debug("ResolveNode() - ENTRY");
            // resultsLocal holds the latest stage's result, while results keeps the first non-null
            // one and is what the method returns.
            NetworkNode resultsLocal = null;
            NetworkNode results = null;

            if (node == null)
            {
                Tracer.Debug("ResolveNode() - node is NULL");
                return (null);
            }

            Exception hpProxyResolverException = null;
            Exception ledmProxyResolverException = null;

            // The WS stage runs when SkipWS is not set, and it also runs whenever the node carries
            // a probe match, even if the configuration says to skip WS.
            if (!SkipWS || (node.ProbeMatch != null))
            {
                try
                {
                    Tracer.Debug("ResolveNode() - Trying LEDM Proxy Resolver");
                    // credentials is passed by ref, so the WS resolver may replace the list; the
                    // replacement is what the events below and the proxy and WMI stages then
                    // receive.
                    NetworkNodeCollection ledmProxyResolverLst = wsResolver.ResolveNode(node, ref credentials);
                    if (ledmProxyResolverLst != null && ledmProxyResolverLst.Count > 0)
                    {
                        // Only the first WS node becomes the return value. It is returned as the
                        // WS resolver produced it, not as the wrapped clone that is published
                        // below.
                        resultsLocal = ledmProxyResolverLst[0];
                        if (results == null)
                        {
                            results = resultsLocal;
                        }
                        // Each WS node is wrapped as a PcConnectedDeviceNode (through the
                        // DeviceNode constructor when the node is one) and published with the
                        // current credentials, one event per node.
                        foreach (NetworkNode ledmProxyResult in ledmProxyResolverLst)
                        {
                            DeviceNode ledmProxyResultAsMoabDevice = ledmProxyResult as DeviceNode;

                            PcConnectedDeviceNode pcConnectedDeviceNodeClone;
                            
                            if (ledmProxyResultAsMoabDevice != null)
                            {
                                pcConnectedDeviceNodeClone = new PcConnectedDeviceNode(ledmProxyResultAsMoabDevice);
                            }
                            else
                            {
                                pcConnectedDeviceNodeClone = new PcConnectedDeviceNode(ledmProxyResult);
                            }
                            EventDiscoveryWsPcConnectedDeviceResolved pcConnectedResolved = new EventDiscoveryWsPcConnectedDeviceResolved(pcConnectedDeviceNodeClone, credentials);

                            string resolvedMessage = "ResolveNode() - PC Connected Device Node Resolved: ";
                            Tracer.Debug(resolvedMessage + pcConnectedDeviceNodeClone.ToString());
                            if (pcConnectedDeviceNodeClone.DeviceModel != null)
                            {
                                resolvedMessage += pcConnectedDeviceNodeClone.DeviceModel;
                            }

                            try
                            {
                                iEventRouter.PublishEvent(pcConnectedResolved, true);
                            }
                            catch (EventRouterPausedException)
                            {
                                //we can expect shut-down to pause the event router, so don't wait.
                                iEventRouter.PublishEvent(pcConnectedResolved, false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any WS failure, including one raised while publishing, ends this stage.
                    // Events already published stay published, and results may already hold the
                    // first WS node; the error is logged only if every stage comes up empty.
                    ledmProxyResolverException = ex;
                }
            }
            // The proxy stage runs even when WS already found a node, but its result is used only
            // while results is still null.
            if (!SkipProxy)
            {
                try
                {
                    Tracer.Debug("ResolveNode() - Trying HpProxy Resolver");
                    resultsLocal = hpProxyResolver.ResolveNode(node, credentials);
                    if (results == null)
                    {
                        results = resultsLocal;
                    }
                }
                catch (Exception ex)
                {
                    hpProxyResolverException = ex;
                }
            }

            // if results = null means no hp pcproxy device
            {
                Exception wmiResolverException = null;
                // WMI is tried only when neither earlier stage produced a node. SkipWMI defaults
                // to yes, so this stage stays off until the configuration sets it to no.
                if ((results == null) && (!SkipWMI))
                {
                    try
                    {
                        Tracer.Debug("ResolveNode() - Trying WMI Resolver");
                        resultsLocal = wmiResolver.ResolveNode(node, credentials);
                        if (results == null)
                        {
                            results = resultsLocal;
                        }
                    }
                    catch (Exception ex)
                    {
                        wmiResolverException = ex;
                    }
                }

                if (results != null)
                {
                    Tracer.Debug("ResolveNode() - EXIT");
                    return (results);
                }

                // Reached only when every attempted stage returned null or threw. The stored
                // exceptions are logged here in stage order, so a failing stage is never logged
                // when another stage succeeded.
                Tracer.Info("ResolveNode() - completed without finding anything " + node.ToString());
                if (ledmProxyResolverException != null)
                {
                    Tracer.Error("ResolveNode() - Exception Caught for ledmProxyResolver: " + ledmProxyResolverException.ToString());
                }
                if (hpProxyResolverException != null)
                {
                    Tracer.Error("ResolveNode() - Exception Caught for hpProxyResolver.ResolveNode: " + hpProxyResolverException.ToString());
                }
                if (wmiResolverException != null)
                {
                    Tracer.Error("ResolveNode() - Exception Caught for wmiResolver.ResolveNode: " + wmiResolverException.ToString());
                }

                return (null);
            }
        }
        #endregion ResolveNode

        #region configuration items
        /// <summary>
        /// Set the value of the configuration Item
        /// </summary>
        /// <param name="itemName">Name of the Config Item</param>
        /// <param name="value">Value of the Item to set</param>
        private void SetConfigurationItem(string itemName, string value)
        {
            // Builds a new string item with the given name and value and passes it to the shared
            // ConfigurationHelper instance.
            IConfigurable iConfigurable = ConfigurationHelper.Instance;
            ConfigurationItemString newConfigItemString = new ConfigurationItemString(itemName, null);
            newConfigItemString.StringValue = value;
            iConfigurable.SetConfigurationItem(newConfigItemString);
        }

        /// <summary>
        /// Get the config item, if its not there, set the value to the default
        /// </summary>
        /// <param name="itemName">Name of the Skip Item to get</param>
        /// <param name="defaultValue">Default Value</param>
        /// <returns></returns>
        private bool GetConfigurationSkipItem(string itemName, bool defaultValue)
        {
            // A stored value counts as true only when it equals "yes" in any letter case, so "YES"
            // is true but "true" or "1" are false. A missing item or a null value causes the
            // default to be written back as "yes" or "no" and returned. With no configuration
            // instance, the default is returned and nothing is written.
            IConfigurable iConfigurable = ConfigurationHelper.Instance;
            if (iConfigurable != null)
            {
                ConfigurationItemString newConfigItemString = iConfigurable.
                    GetConfigurationItem(itemName, null) as ConfigurationItemString;
                if (newConfigItemString != null && newConfigItemString.StringValue != null)
                {
                    return "yes".Equals(newConfigItemString.StringValue.ToLowerInvariant());
                }
                else
                {
                    SetConfigurationItem(itemName, defaultValue ? "yes" : "no");
                }
            }
            return (defaultValue);
        }

        /// <summary>
        /// This property will skip the checking of the PC Proxy
        /// </summary>
        public bool SkipProxy
        {
            get
            {
                // Each get reads the configuration again, so a changed item takes effect on the
                // next ResolveNode call; the default is no.
                return (GetConfigurationSkipItem(SkipProxyString, false));
            }
            set
            {
                SetConfigurationItem(SkipProxyString, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// This property will skip the checking of WMI
        /// </summary>
        public bool SkipWMI
        {
            get
            {
                // The default is yes, so WMI resolution is skipped unless the configuration stores
                // no.
                return (GetConfigurationSkipItem(SkipWMIString, true));
            }
            set
            {
                SetConfigurationItem(SkipWMIString, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// This property will skip the checking of WS
        /// </summary>
        public bool SkipWS
        {
            get
            {
                // The default is no; ResolveNode still runs the WS stage when the node has a probe
                // match.
                return (GetConfigurationSkipItem(SkipWSString, false));
            }
            set
            {
                SetConfigurationItem(SkipWSString, value ? "yes" : "no");
            }
        }

        /// <summary>
        /// Get config Defaults
        /// </summary>
        /// <returns>Always TRUE</returns>
        private bool GetConfigDefaults()
        {
            return (true);
        }
        #endregion configuration items
        #endregion Functions
    }
}

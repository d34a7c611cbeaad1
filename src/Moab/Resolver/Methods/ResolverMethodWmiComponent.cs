/*
 * Resolves a node to PC-connected devices over WMI by logging into the node's computer with each
 * WMI credential in turn and discovering its printer ports. For every port found, it builds a
 * PcConnectedDeviceNode that carries the port, the computer's MAC address and this method's type,
 * protocol and name, and publishes it as a WMI resolved event. The first credential that yields at
 * least one port ends the search. The number of WMI connection attempts comes from the shared
 * configuration, which is seeded with the default when the item is absent.
 */
using System;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Resolver Method for WMI
    /// </summary>
    public class ResolverMethodWmiComponent
    {
        #region Private Data

        public static string COMPONENT_NAME = "ResolverMethodWmi";

        /// <summary>
        /// Shared by all instances and reassigned on each constructor call.
        /// </summary>
        private static ITracer Tracer = null;

        private IDns iDns;
        private IEventRouter iEventRouter;
        /// <summary>
        /// Managed unit type stamped on every node this method creates.
        /// </summary>
        private Type mut = typeof(PCConnectedDeviceID);

        #endregion

        #region Constructors
        // we need a constructor such that we can pass resolver settings into this component.
        public ResolverMethodWmiComponent(IDns iDns, IEventRouter iEventRouter)
        {
            this.iDns = iDns;
            this.iEventRouter = iEventRouter;
            Tracer = InstrumentationFactory.CreateTracer(typeof(ResolverMethodWmiComponent));
        }
        #endregion

        #region Properties
        #region Protocol
        public string Protocol
        {
            get { return "WMI"; }
        }
        #endregion Protocol
        #region ResolverSettings

        /// <summary>
        /// property specifies protocol settings.
        /// </summary>
        public ResolverSettings DefaultSettings
        {
            get { return null; }
        }
        #endregion ResolverSettings
        #endregion Properties

        #region Functions
        #region ResolveNode

        /// <summary>
        /// This function will when given a NetworkNode resolve it into a Moab Device
        /// </summary>
        /// <param name="node"></param>
        /// <param name="credentials">Allows the user to specify other credentials to verify this with.</param>
        /// <returns></returns>
        public NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
            Tracer.Debug("ResolveNode() - ENTRY");
            // Returns null without trying anything when credentials or node is null, when the node
            // is already a PcConnectedDeviceNode, or when it has neither an IPv4 address nor a
            // hostname.
            if (credentials == null)
            {
                Tracer.Debug("ResolveNode() - credentials are NULL");
                return (null);
            }

            if (node == null)
            {
                Tracer.Debug("ResolveNode() - node is NULL");
                return (null);
            }

            // if it is a pc connected device then we know it has been resolved (?)
            if (node is PcConnectedDeviceNode)
            {
                Tracer.Debug("ResolveNode() - node is PcConnectedDeviceNode");
                return (null);
            }

            // we need an ip address to test
            if ((node.AddressIpv4 == null) && (node.Hostname == null))
            {
                Tracer.Debug("ResolveNode() - both AddressIPv4 and hostname are null in node");
                return (null);
            }

            // The default is 3 attempts, and a stored WmiComputerRetries string overrides it. A
            // value that does not parse leaves retries at 0 through int.TryParse, and Computer's
            // Retries setter raises that to 1 (anything above 20 is lowered to 20). A missing item
            // causes "3" to be written.
            int retries = 3;
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            if (configHelper != null)
            {
                ConfigurationItemString retriesItem =
                    configHelper.GetConfigurationItem("WmiComputerRetries", null) as ConfigurationItemString;
                if (retriesItem != null && retriesItem.StringValue != null)
                {
                    int.TryParse(retriesItem.StringValue, out retries);
                }
                else
                {
                    retriesItem = new ConfigurationItemString("WmiComputerRetries", null);
                    retriesItem.StringValue = retries.ToString();
                    configHelper.SetConfigurationItem(retriesItem);
                }
            }

            // a node that we will use to return the results.
            PcConnectedDeviceNode newNode = null;
            // Only WmiCredential entries are tried, in list order; other credential types are
            // passed over.
            foreach (Credential credential in credentials)
            {
                WmiCredential wmiCred = credential as WmiCredential;
                if (wmiCred != null)
                {
                    string nodeAddress = null;
                    // The IPv4 address is preferred over the hostname. Computer cuts a hostname to
                    // its first label, so "pc1.corp.local" becomes "pc1", but keeps an IP string
                    // whole.
                    if (node.AddressIpv4 != null)
                    {
                        nodeAddress = node.AddressIpv4.ToString();
                    }
                    else if (node.Hostname != null)
                    {
                        nodeAddress = node.Hostname;
                    }
                    else
                    {
                        continue;   // go to the next credential
                    }

                    Computer comp = new Computer(wmiCred.Domain, nodeAddress,
                        wmiCred.Username, wmiCred.Password, retries, iDns);
                    PortCollection ports = new PortCollection();
                    // Starts as an empty collection, so a failed discovery yields zero ports and
                    // the loop moves on to the next credential.
                    try
                    {
                        ports = comp.DiscoverPorts();
                    }
                    catch (DiscoveryException ex)
                    {
                        // Logs only the inner exception chain, starting below the
                        // DiscoveryException itself; a DiscoveryException with no inner exception
                        // logs nothing.
                        for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                        {
                            Tracer.Warning("ResolveNode() - port discovery on " + nodeAddress + " failed: " + e.Message);
                        }
                    }
                    if (ports == null)
                    {
                        Tracer.Debug("ResolveNode() - Ports is null");
                    }
                    else
                    {

                        // A fresh copy of the input node is built for each port, so each event
                        // describes one port. newNode ends up as the last port's node, and that is
                        // what the method returns.
                        foreach (Port port in ports)
                        {

                            DeviceNode mdn = node as DeviceNode;
                            if (mdn != null)
                            {
                                newNode = new PcConnectedDeviceNode(mdn);
                            }
                            else
                            {
                                newNode = new PcConnectedDeviceNode(node);
                            }
                            // Each node records its port, the PCConnectedDeviceID type, "WMI" as
                            // its protocol and this component's name as its resolver method. Its
                            // MAC is the computer's first adapter MAC with colons removed, so
                            // aa:bb:cc becomes aabbcc.
                            newNode.DirectConnectPort = port;
                            newNode.ManagedUnitType = mut;
                            newNode.Protocol = Protocol;
                            newNode.AddResolverMethod(COMPONENT_NAME);

                            // Normalize mac.
                            newNode.AddressMac = comp.MacAddress.Replace(":", "");

                            EventDiscoveryWmiPcConnectedDeviceResolved resolved =
                                new EventDiscoveryWmiPcConnectedDeviceResolved(newNode, credentials);
                            string resolvedMessage = "ResolveNode() - PC Connected Device Node Resolved: ";
                            // The trace line includes the port's device name when one is known.
                            if (newNode.DirectConnectPort != null && newNode.DirectConnectPort.DeviceName != null)
                            {
                                resolvedMessage += newNode.DirectConnectPort.DeviceName;
                            }
                            Tracer.Debug(resolvedMessage + newNode.ToString());
                            try
                            {
                                iEventRouter.PublishEvent(resolved, true);
                            }
                            catch (EventRouterPausedException)
                            {
                                //we can expect shut-down to pause the event router, so don't wait.
                                iEventRouter.PublishEvent(resolved, false);
                            }
                        }
                        // one success in credentials means we are done
                        if ((ports != null) && (ports.Count > 0))
                        {
                            // no need to keep trying, we have successful credentials;
                            break;
                        }
                    }
                }
            }
            // Returns null when no WMI credential produced a port; otherwise it returns the last
            // node built for the successful credential.
            Tracer.Debug("ResolveNode() - EXIT");
            return (newNode);
        }
        #endregion ResolveNode
        #endregion Functions
    }
}

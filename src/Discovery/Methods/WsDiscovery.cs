/*
 * Runs one WS-Discovery probe pass and turns the replies into network nodes. Start checks that the
 * owning method is not Stopped, reports zero progress, calls SendProbe, reports the node count and
 * 100 percent, and checks the state again. SendProbe sends a probe on each enabled port through
 * IDiscovery and converts every probe match with GetNetworkNodeFromXmlDocument, dropping those
 * that have no IPv4 address.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;

using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    public class WsDiscovery
    {
        private IDiscoveryMethod discoveryMethod;
        private IDiscovery discovery;
        private ITracer tracer;
        /// <summary>
        /// Defaults are read from the static NetMfp values when the object is built, and both
        /// constructors overwrite them with the values they pass.
        /// </summary>
        private int ttl = NetMfp.Ttl;
        private int numberProbeTransmissions = NetMfp.NumberProbeTransmissions;
        private int retransmissionDelay = NetMfp.RetransmissionDelay;
        private int receiveTimeout = NetMfp.ReceiveTimeout;

        private bool useNetworkConnectedWSPort = true;
        private bool usePCConnectedWSPort = true;

        public WsDiscovery(IDiscovery discovery, IDiscoveryMethod discoveryMethod)
            :this(discovery, discoveryMethod, NetMfp.Ttl, NetMfp.ReceiveTimeout, NetMfp.NumberProbeTransmissions, NetMfp.RetransmissionDelay, true, true)
        {
        }

        /// <summary>
        /// No range checks are done here; the values are stored as given.
        /// </summary>
        public WsDiscovery(IDiscovery discovery, IDiscoveryMethod discoveryMethod, int ttl, int receiveTimeout, int numberProbeTransmissions, int retransmissionDelay, bool useNetworkConnectedWSPort, bool usePCConnectedWSPort)
        {

            this.ttl = ttl;
            this.receiveTimeout = receiveTimeout;
            this.numberProbeTransmissions = numberProbeTransmissions;
            this.retransmissionDelay = retransmissionDelay;
            this.discoveryMethod = discoveryMethod;
            this.discovery = discovery;
            this.useNetworkConnectedWSPort = useNetworkConnectedWSPort;
            this.usePCConnectedWSPort = usePCConnectedWSPort;
            this.tracer = InstrumentationFactory.CreateTracer(typeof(WsDiscovery));  
        }

        

        public virtual NetworkNodeCollection Start()
        {
            // discoveryMethod must also implement IDiscoveryMethodPlus, as the component does, or
            // the progress calls below throw InvalidCastException.
            NetworkNodeCollection nodes = new NetworkNodeCollection();

            //send the initial probe
            if (DiscoveryStopped()) return null;

            
            ((IDiscoveryMethodPlus)discoveryMethod).SetNodesDiscovered(nodes.Count);
            ((IDiscoveryMethodPlus)discoveryMethod).SetPercentComplete(0);

            // Replaces the empty collection. SendProbe returns null, not an empty collection, when
            // no node is found.
            nodes = SendProbe();

            ((IDiscoveryMethodPlus)discoveryMethod).SetNodesDiscovered(nodes != null ? nodes.Count : 0);
            ((IDiscoveryMethodPlus)discoveryMethod).SetPercentComplete(100);

            // A stop during the probe discards any nodes found, although their count was already
            // reported.
            if (DiscoveryStopped()) return null;


            return nodes;
        }

        //send a probe out on each enabled port and collect the probe matches
        private NetworkNodeCollection SendProbe()
        {
            NetworkNodeCollection nodes = null;
            if (DiscoveryStopped()) return null;

            List<int> portList = new List<int>();
            // Example: with both flags true and the LEDM proxy port equal to 3702, one probe goes
            // to 3702; different ports give two probes. With both flags false there is no probe
            // and the result is null.
            if (useNetworkConnectedWSPort)
            {
                portList.Add(3702);  // API FAP interface port (3702)
            }
            if (usePCConnectedWSPort)
            {
                int ledmProxyDiscoveryPort = WSHelper.LedmProxyDiscoveryPort;
                if (!portList.Contains(ledmProxyDiscoveryPort))
                {
                    portList.Add(ledmProxyDiscoveryPort); // LEDM proxy interface port
                }
            }
                    
            foreach(int port in portList)
            {
                // Ports are probed one after another. A device that answers on both ports yields
                // two nodes, because nothing here merges duplicates.
                Collection<XmlDocument> probeMatches = discovery.Probe(port,ttl);
                if (probeMatches != null)
                {
                    foreach (XmlDocument probeMatch in probeMatches)
                    {
                        NetworkNode node = GetNetworkNodeFromXmlDocument(probeMatch);
                        if (node != null)
                        {
                            // Created lazily, so the result stays null until the first usable
                            // node.
                            if (nodes == null)
                            {
                                nodes = new NetworkNodeCollection();
                            }
                            nodes.Add(node);
                        }
                    }
                }
            }
            return nodes;
        }

        internal static NetworkNode GetNetworkNodeFromXmlDocument(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                return null;
            }

            NetworkNode node = new NetworkNode();
            // Records the time of parsing, not the time the reply arrived.
            node.TimeDiscoveredFirst = DateTime.Now;

            IPAddress ipv4 = WSHelper.GetIpv4AddressFromProbeMatch(xmlDoc.DocumentElement);
            // Matches without an IPv4 address are dropped rather than returned as partial nodes.
            if (ipv4 == null)
            {
                return null;
            }

            node.AddressIpv4 = ipv4;
            node.DiscoveryMethods.Add(DiscoveryMethodWsDiscoveryComponent.COMPONENT_NAME);
            node.ProbeMatch = xmlDoc;
            node.Protocol = Protocol.WsMan.ToString();
            return node;
        }

        private bool DiscoveryStopped()
        {
            // Only Stopped ends the pass; any other state lets it continue.
            if (discoveryMethod.DiscoveryState == MethodState.Stopped)
            {
                tracer.Debug("Discovery has been Stopped.");
                return true;
            }

            return false;
        }
       
    }
}

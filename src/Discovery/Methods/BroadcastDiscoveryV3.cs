/*
 * Discovers SNMP agents by broadcasting an SNMPv3 Get for sysDescr.0 to UDP port 161 and treating
 * the source of each reply as a device. Start runs SendBroadcast retries plus one times and merges
 * every pass into a Hashtable keyed by IPv4 text, so repeated replies from one address yield one
 * node. Each SendBroadcast call uses a new socket, sends once, and reads until a receive timeout
 * or a stop. All loops poll DiscoveryStopped on the shared discovery method. Unlike
 * BroadcastDiscovery, it takes no community string and reports every socket setup error as
 * DiscoveryException.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    public class BroadcastDiscoveryV3
    {
        /// <summary>
        /// Supplies the method name stamped on each node and the state that DiscoveryStopped
        /// checks.
        /// </summary>
        private IDiscoveryMethod discoveryMethod = null;
        private ISnmp snmp = null;
        private ITracer tracer = null;

        private IPAddress broadcastAddress = IPAddress.Broadcast;
        /// <summary>
        /// Extra passes after the first: 2 gives three broadcasts in total.
        /// </summary>
        private int retries = 2;
        /// <summary>
        /// Receive timeout in milliseconds; a pass ends after this long without a reply.
        /// </summary>
        private int timeout = 3000;
        /// <summary>
        /// Bytes requested for the socket's OS receive buffer, not the size of the per-reply array.
        /// </summary>
        private int receiveBuffer = 1024000;

        #region Constructors
        public BroadcastDiscoveryV3(IDiscoveryMethod discoveryMethod, ISnmp snmp)
            : this(discoveryMethod, snmp, IPAddress.Broadcast, 2, 3000, 1024000)
        {
        }

        /// <summary>
        /// Arguments are stored as given; nothing is validated here.
        /// </summary>
        public BroadcastDiscoveryV3(IDiscoveryMethod discoveryMethod, ISnmp snmp, IPAddress broadcastAddress, int retries, int timeout, int receiveBuffer)
        {
            this.broadcastAddress = broadcastAddress;
            this.retries = retries;
            this.timeout = timeout;
            this.receiveBuffer = receiveBuffer;

            this.discoveryMethod = discoveryMethod;
            this.snmp = snmp;
            // The tracer is created for typeof(BroadcastDiscovery), not this class.
            tracer = InstrumentationFactory.CreateTracer(typeof(BroadcastDiscovery));
        }
        #endregion

        /// <summary>
        /// Start() method.  This is the main execute function.
        /// </summary>
        public NetworkNodeCollection Start()
        {
            NetworkNodeCollection results = null;

            Hashtable hashTableResults = new Hashtable();

            // Inclusive bound: retries + 1 broadcasts, each lasting at least timeout ms.
            for (int i = 0; i <= retries; i++)
            {
                int newDiscovered = 0;

                NetworkNodeCollection nodes = SendBroadcast();
                // While no pass has returned nodes, results is null and this branch seeds it.
                if (results == null)
                {
                    results = nodes;
                    if (results != null)
                    {
                        foreach (NetworkNode node in results)
                        {
                            //interrupt broadcast method
                            if (DiscoveryStopped())
                            {
                                return null;
                            }

                            string ipAddress = node.AddressIpv4.ToString();
                            // A missing Hashtable key reads as null, so only the first node seen
                            // for an address is kept and counted.
                            if (hashTableResults[ipAddress] == null)
                            {
                                hashTableResults.Add(node.AddressIpv4.ToString(), node);
                                newDiscovered++;
                            }
                        }
                    }
                }
                else
                {
                    // Skipping with continue also skips the trace line below for this pass.
                    if (nodes == null)
                    {
                        continue;
                    }

                    foreach (NetworkNode node in nodes)
                    {
                        //interrupt broadcast method
                        if (DiscoveryStopped())
                        {
                            // A stop during merging returns null, not the nodes gathered so far.
                            return null;
                        }

                        string ipAddress = node.AddressIpv4.ToString();
                        if (hashTableResults[ipAddress] == null)
                        {
                            results.Add(node);
                            hashTableResults.Add(ipAddress, node);
                            newDiscovered++;
                        }
                    }
                }

                tracer.Debug("Start() - Discovery Retry " + i.ToString() + ": " + newDiscovered.ToString() + " new nodes discovered.");
            }

            //convert hashtable to NodeCollection
            NetworkNodeCollection discoveredNodes = null;
            if (hashTableResults != null)
            {
                IDictionaryEnumerator discoveryEnumerator = hashTableResults.GetEnumerator();
                // Copies the deduplicated nodes out in Hashtable order, which is not discovery
                // order.
                while (discoveryEnumerator.MoveNext())
                {
                    if (DiscoveryStopped())
                    {
                        return null;
                    }

                    if (discoveredNodes == null)
                    {
                        // Created only when there is at least one node, so an empty result is
                        // null.
                        discoveredNodes = new NetworkNodeCollection();
                    }
                    discoveredNodes.Add((NetworkNode)discoveryEnumerator.Value);
                }
            }

            return discoveredNodes;
        }

        /// <summary>
        /// SendBroadcast() is a method that sends out a single SNMP broadcast message.
        /// This method blocks on the socket receive and returns after timer expiration.
        /// </summary>
        public NetworkNodeCollection SendBroadcast()
        {
            NetworkNodeCollection discoveredNodes = null;

            // Null means the SNMP layer failed to encode; that becomes a DiscoveryException before
            // any socket exists.
            byte[] snmpMsgEncoded = GetSnmpV3BroadcastMsgEncoded();

            if (snmpMsgEncoded == null)
            {
                throw new DiscoveryException("SendBroadcast() - Could not form Snmp Broadcast Message.");
            }

            // Reused for every reply in this pass.
            byte[] receiveBytes = new byte[1500];

            // Binding to port 0 picks an ephemeral port, and agents send their replies back to it.
            IPEndPoint localEnd = new IPEndPoint(IPAddress.Any, 0);

            IPEndPoint senderEnd = new IPEndPoint(IPAddress.Any, 0);
            EndPoint senderRemote = senderEnd;

            // Disposed on every exit path, including the early return and the exceptions below.
            using (Socket broadcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {
                    broadcastSocket.Bind(localEnd);

                    // Set receive buffer, timeout and broadcast socket options.
                    broadcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBuffer);
                    broadcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
                    // Required for SendTo to reach a broadcast address.
                    broadcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                    //Create Endpoint using discovery address and Snmp Port
                    EndPoint endPoint = new IPEndPoint(broadcastAddress, 161);

                    // Send the msg to the specified endpoint.
                    broadcastSocket.SendTo(snmpMsgEncoded, endPoint);
                    if (DiscoveryStopped())
                    {
                        // Returning null here makes Start treat this pass as having no replies.
                        return null;
                    }
                }
                catch (SocketException se)
                {
                    // Every SocketException in setup, including an unusable address, is reported
                    // as DiscoveryException.
                    tracer.Warning("SendBroadcast() - An error occurred binding or sending the socket,SocketErrorCode : " + se.SocketErrorCode, se);
                    throw new DiscoveryException("SendBroadcast() - An error occurred binding or sending the socket", se);
                }

                // Runs until ReceiveFrom throws, usually a timeout after timeout ms of silence, or
                // until a stop is seen.
                while (true)
                {
                    //interrupt broadcast method
                    try
                    {
                        broadcastSocket.ReceiveFrom(receiveBytes, ref senderRemote);

                        if (DiscoveryStopped())
                        {
                            // Breaking returns the nodes already collected in this pass.
                            break;
                        }

                        if (senderRemote != null)
                        {
                            IPEndPoint tempPoint = (IPEndPoint)(senderRemote);
                            string deviceInfo = string.Empty;

                            if (receiveBytes != null)
                            {
                                deviceInfo = Encoding.ASCII.GetString(receiveBytes);

                                if (deviceInfo != null)
                                {
                                    // Builds a string of only letters, digits and punctuation
                                    // after a leading space; "x", a zero byte and "1" become "
                                    // x1".
                                    string filteredInfo = " ";
                                    for (int i = 0; i < deviceInfo.Length; i++)
                                    {
                                        char ch = deviceInfo[i];
                                        if (char.IsLetterOrDigit(ch) || char.IsPunctuation(ch))
                                        {
                                            filteredInfo += ch;
                                        }
                                    }
                                    deviceInfo = filteredInfo;
                                }
                            }

                            NetworkNode tempNode = new NetworkNode();
                            tempNode.TimeDiscoveredFirst = DateTime.Now;
                            // Only the sender's address is kept, parsed into a new IPAddress; the
                            // port is not recorded.
                            tempNode.AddressIpv4 = IPAddress.Parse(tempPoint.Address.ToString());
                            // Marks the node as found through SNMPv3.
                            tempNode.Protocol = Protocol.SnmpV3.ToString();
                            tempNode.DiscoveryMethods.Add(discoveryMethod.MethodName);

                            if (discoveredNodes == null)
                            {
                                discoveredNodes = new NetworkNodeCollection();
                            }
                            discoveredNodes.Add(tempNode);
                        }
                    }
                    catch (SocketException se)
                    {
                        // The normal end of a pass is a receive timeout, so this warning appears
                        // on every pass.
                        tracer.Warning("SendBroadcast() - Socket Exception while receiving,SocketErrorCode : " + se.SocketErrorCode, se);
                        break;
                    }

                }
            }

            return discoveredNodes;
        }

        private byte[] GetSnmpV3BroadcastMsgEncoded()
        {
            // Requests sysDescr.0 from MIB-II; the value is null because a Get carries none.
            SnmpVar snmpVar = new SnmpVar("1.3.6.1.2.1.1.1.0", SnmpValueType.OctetString, null);

            byte[] encodedMsg = null;
            try
            {
                //SNMP/UDP Broadcast message
                encodedMsg = snmp.CreateEncodedSnmpPacket(snmpVar, SnmpRequestType.Get, SnmpVersionType.Version3, string.Empty);
            }
            catch (SnmpException se)
            {
                // Swallowed after logging; the null return is what SendBroadcast checks.
                tracer.Warning("GetSnmpBroadcastMsgEncoded() - Caught SnmpException", se);
            }

            return encodedMsg;
        }

        private bool DiscoveryStopped()
        {
            // Only polled between steps, so a ReceiveFrom already blocked finishes or times out
            // before the stop is noticed.
            if (discoveryMethod.DiscoveryState == MethodState.Stopped)
            {
                tracer.Debug("DiscoveryStopped() - Discovery has been Stopped.");
                return true;
            }

            return false;
        }
    }
}

/*
 * Discovers devices by sending a prebuilt SLP request to the multicast group and treating every
 * sender that answers as a network node. Start runs the request list for retries + 1 passes and
 * calls SendMulticast once per request. It merges the replies into one table keyed by IPv4
 * address, so each address appears once. After each request that gets replies, it reports the
 * running node count and percent complete to the discovery method. It polls the discovery method's
 * state between steps, and once that state is Stopped it abandons the work and returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Text;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// The SLP Multicast Discovery method picks a list of IP Addresses
    /// of devices that have responded to the SLP multicast. 
    /// Additional methods are used to retrieve more information about
    /// the picked devices.
    /// </summary>
    public class SlpMulticastDiscovery
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SlpMulticastDiscovery(IDiscoveryMethod discoveryMethod)
            : this(TTL, TIMEOUT, RETRIES, RECEIVE_BUFFER, discoveryMethod)
        { }

        #endregion // Constructors

        #region Data

        /// <summary>
        /// Defaults for the single-argument constructor. The timeout is in milliseconds and serves
        /// as both the socket receive timeout and the cap on how long one multicast collects
        /// replies. Retries counts extra passes, so 1 means two passes.
        /// </summary>
        private const int TIMEOUT = 10000;
        private const int TTL = 4;
        private const int RETRIES = 1;
        private const int RECEIVE_BUFFER = 1024000;

        /// <summary>
        /// Instance copies set by the constructor; the constructor may replace receiveBuffer with
        /// the default.
        /// </summary>
        private int ttl = TTL;
        private int retries = RETRIES;
        private int timeout = TIMEOUT;
        private int receiveBuffer = RECEIVE_BUFFER;
        /// <summary>
        /// Supplies the stop state read by DiscoveryStopped, the method name stamped on each node,
        /// and progress reporting through IDiscoveryMethodPlus. It must also implement
        /// IDiscoveryMethodPlus, or the casts in Start throw InvalidCastException.
        /// </summary>
        private IDiscoveryMethod discoveryMethod = null;
        /// <summary>
        /// Requests sent in order on every pass; the constructor adds only the default request, so
        /// each pass sends one multicast.
        /// </summary>
        private List<byte[]> attrReqList = new List<byte[]>();
        /// <summary>
        /// Prebuilt request packet that SendMulticast sends as is; it is public, static and
        /// mutable, so any change to its bytes affects every instance.
        /// </summary>
        public static byte[] SLP_ATTR_REQ_DEFAULT ={0x01,0x06,0x00,0x2c,0x00,0x00,0x65,0x6e,0x00,0x03,0x00,0xa2,0x00,0x00,0x00,0x18,
                                              0x73,0x65,0x72,0x76,0x69,0x63,0x65,0x3a,0x78,0x2d,0x68,0x70,0x6e,0x70,0x2d,0x64,
                                              0x69,0x73,0x63,0x6f,0x76,0x65,0x72,0x3a,0x00,0x00,0x00,0x00};
        /// <summary>
        /// A second prebuilt request of the same length; a pass sends only the arrays in
        /// attrReqList.
        /// </summary>
        public static byte[] SLP_ATTR_REQ_ATLANTIS ={0x01,0x06,0x00,0x2c,0x00,0x00,0x65,0x6e,0x00,0x03,0x0b,0x20,0x00,0x00,0x00,0x18,
                                              0x73,0x65,0x72,0x76,0x69,0x63,0x65,0x3a,0x78,0x2d,0x68,0x70,0x70,0x73,0x2d,0x64,
                                              0x69,0x73,0x63,0x6f,0x76,0x65,0x72,0x3a,0x00,0x00,0x00,0x00};            
        private ITracer tracer;

        #endregion // Data

        #region Construction/Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ttl">Value for the IP.Time To Live.</param>
        /// <param name="timeout">Length of time till the receive method should return 
        /// and check for remaining data.</param>
        /// <param name="retries">Number of retries.</param>
        /// <param name="receiveBuffer">Size of the receive buffer used to receive a return from multicast.</param>
        public SlpMulticastDiscovery(int ttl, int timeout, int retries, int receiveBuffer, IDiscoveryMethod discoveryMethod)
        {
            this.ttl = ttl;
            this.retries = retries;
            this.receiveBuffer = receiveBuffer;
            this.timeout = timeout;

            // A receive timeout of zero means ReceiveFrom waits forever, so zero or less is
            // rejected with DiscoveryException.
            if (timeout <= 0)
            {
                throw new DiscoveryException("SlpMulticastDiscovery() - Timeout must be greater than zero.");
            }

            attrReqList.Add(SLP_ATTR_REQ_DEFAULT);

            this.discoveryMethod = discoveryMethod;
            tracer = InstrumentationFactory.CreateTracer(typeof(SlpMulticastDiscovery));

            // Sizes under 128 bytes are replaced after a warning, e.g. 64 becomes 1024000. This
            // check follows the tracer's creation because it logs through it.
            if (this.receiveBuffer < 128)
            {
                tracer.Warning("SlpMulticastDiscovery() - Receive Buffer size of "
                    + this.receiveBuffer.ToString() + " Bytes is too small reset to default value of " + RECEIVE_BUFFER.ToString() + " Bytes");
                this.receiveBuffer = RECEIVE_BUFFER;
            }
        }

        #endregion // Construction/Destruction

        #region Methods

        /// <summary>
        /// Start the sending of a multicast.
        /// </summary>
        /// <returns>the SLP discovered network nodes.</returns>
        public NetworkNodeCollection Start()
        {
            // slpNNC gathers nodes across passes, while discoveredNNs maps each IPv4 string to its
            // first node and is the source of both the result and the reported count.
            NetworkNodeCollection slpNNC = null;
            Hashtable discoveredNNs = new Hashtable();

            // Runs retries + 1 passes, e.g. retries 1 gives passes 0 and 1; a negative value skips
            // the loop, and null is returned.
            for (int retryIndex = 0; retryIndex <= retries; retryIndex++)
            {
                foreach (byte[] curSlpAttrReq in attrReqList)
                {
                    // Each stop check returns null rather than partial results.
                    if (DiscoveryStopped())
                    {
                        return null;
                    }

                    int iNewNodes = 0;
                    NetworkNodeCollection discoveredNNC = null;

                    // A null result (no replies, or stopped inside SendMulticast) skips the merge
                    // and the progress report for this request.
                    discoveredNNC = SendMulticast(curSlpAttrReq);
                    if (discoveredNNC != null)
                    {
                        // The first non-null result becomes slpNNC itself, so later additions go
                        // into the collection SendMulticast returned.
                        if (slpNNC == null)
                        {
                            // first set found
                            slpNNC = discoveredNNC;
                            foreach (NetworkNode node in slpNNC)
                            {
                                if (DiscoveryStopped())
                                {
                                    return null;
                                }

                                string ipAddr = node.AddressIpv4.ToString();
                                // Only the first node for an address enters the table, so two
                                // replies from one device in one pass count once.
                                if (discoveredNNs[ipAddr] == null)
                                {
                                    discoveredNNs.Add(node.AddressIpv4.ToString(), node);
                                    iNewNodes++;
                                }
                            }
                        }
                        else
                        {
                            // Now compare and add entries to complete set
                            if (discoveredNNC != null)
                            {
                                foreach (NetworkNode node in discoveredNNC)
                                {
                                    if (DiscoveryStopped())
                                    {
                                        return null;
                                    }

                                    string ipAddr = node.AddressIpv4.ToString();
                                    if (discoveredNNs[ipAddr] == null)
                                    {
                                        slpNNC.Add(node);
                                        discoveredNNs.Add(ipAddr, node);
                                        iNewNodes++;
                                    }
                                }
                            }
                        }
                        tracer.Debug("Start() - Discovery Retry " + retryIndex.ToString() + ": "
                            + iNewNodes.ToString() + " new nodes discovered.");

                        ((IDiscoveryMethodPlus)discoveryMethod).SetNodesDiscovered(discoveredNNs.Count);
                        // Progress depends only on the pass index: with retries 1 it reports 50
                        // after pass 0 and 100 after pass 1, and every request in a pass reports
                        // the same value.
                        double dPercent = ((double)retryIndex + 1.0) / (retries + 1);
                        ((IDiscoveryMethodPlus)discoveryMethod).SetPercentComplete((int)(dPercent * 100));
                    }
                }
            }
            // The result is rebuilt from the table, so it holds one node per IPv4 address in the
            // Hashtable's enumeration order; if nothing answered, nnc stays null and null is
            // returned.
            NetworkNodeCollection nnc = null;
            if (discoveredNNs != null)
            {
                IDictionaryEnumerator myEnumerator = discoveredNNs.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    if (DiscoveryStopped())
                    {
                        return null;
                    }

                    if (nnc == null)
                    {
                        nnc = new NetworkNodeCollection();
                    }
                    nnc.Add((NetworkNode)myEnumerator.Value);
                }
            }
            
            // The final count and 100 percent are reported before every normal return, even when
            // nothing was found.
            if (discoveredNNs != null)
            {
                ((IDiscoveryMethodPlus)discoveryMethod).SetNodesDiscovered(discoveredNNs.Count);
            }
            ((IDiscoveryMethodPlus)discoveryMethod).SetPercentComplete(100);
                        
            return nnc;
        }

        /// <summary>
        /// Send a multicast on the default port.
        /// </summary>
        /// <param name="slpAttrReq">bytes defines the particular multicast to attempt to discover</param>
        public NetworkNodeCollection SendMulticast(byte[] slpAttrReq)
        {
            // Sends one request and turns every reply into a new node, so one device can appear
            // more than once. Returns null when nothing answered or discovery stopped.
            NetworkNodeCollection discoveredNNs = null;
            // The using block disposes the socket on every exit, including the DiscoveryException
            // path.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                IPEndPoint ipAny = new IPEndPoint(IPAddress.Any, 0);
                EndPoint epAny = ipAny;
                try
                {
                    // The IPAddress.Any and Port 0 let the OS automatically allocate
                    socket.Bind(ipAny);
                    // TTL limits how many router hops the multicast crosses; ReceiveTimeout, in
                    // milliseconds, bounds each ReceiveFrom wait.
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBuffer);

                    // Sent to the SLP multicast group on the standard SLP port 427; replies return
                    // to the ephemeral port bound above.
                    socket.SendTo(slpAttrReq, new IPEndPoint(IPAddress.Parse("224.0.1.60"), 427));
                }
                catch (SocketException e)
                {
                    tracer.Warning("SendMulticast() - An error occurred binding or sending the socket,SocketErrorCode : " + e.SocketErrorCode,e);
                    throw new DiscoveryException("SendMulticast() - An error occurred binding or sending the socket", e);
                }

                if (DiscoveryStopped())
                {
                    return null;
                }

                DateTime dtBegin = DateTime.Now;
                TimeSpan tsTimeout = new TimeSpan(0, 0, timeout / 1000);
                // The loop ends when discovery stops, on any SocketException (including a receive
                // timing out with no reply), or when a reply arrives after the overall timeout.
                // With timeout 10000, a quiet network ends it about 10 seconds after the last
                // reply, and steady replies end it at the first one after 10 seconds.
                while (true)
                {
                    try
                    {
                        // A fresh 1400-byte buffer is used for each datagram.
                        byte[] returnData = new byte[1400];
                      
                        socket.ReceiveFrom(returnData, ref epAny);

                        if (DiscoveryStopped())
                        {
                            break;
                        }

                        DateTime dtEnd = DateTime.Now;
                        TimeSpan tsDuration = dtEnd.Subtract(dtBegin);
                        if (tsDuration.TotalMilliseconds >= timeout)
                        {
                            tracer.Debug("SendMulticast() - Exceeded timeout, ending multicast.");
                            break;
                        }

                        // ReceiveFrom fills epAny with the sender's address, which becomes the
                        // node's identity.
                        if (epAny != null)
                        {
                            //Retrieve information from remote device
                            string ipAddress = ((IPEndPoint)epAny).Address.ToString();

                            string stringData = null;
                            if (returnData != null)
                            {

                                // The whole buffer is decoded as ASCII, so any unused trailing
                                // bytes are included too.
                                stringData = Encoding.ASCII.GetString(returnData);
                                // Replace all delimiters with spaces e.g 0\0\0\0 becomes 0     
                                if (stringData != null)
                                {
                                    stringData = stringData.Replace('\0', ' ');
                                }
                            }
                            NetworkNode networkNode = new NetworkNode();

                            networkNode.TimeDiscoveredFirst = DateTime.Now;

                            networkNode.AddressIpv4 = System.Net.IPAddress.Parse(ipAddress); // store the IP for future discovery attempts
                            // Tags the node with the discovery method's name so callers can see
                            // which method found it.
                            networkNode.DiscoveryMethods.Add(discoveryMethod.MethodName);

                            if (discoveredNNs == null)
                            {
                                discoveredNNs = new NetworkNodeCollection();
                            }

                            discoveredNNs.Add(networkNode);
                        }
                    }
                    catch (SocketException e)
                    {
                        tracer.Warning("SendMulticast() - Socket Exception caught,SocketErrorCode : " + e.SocketErrorCode,e);
                        break;
                    }
                }
            }
            return discoveredNNs;            
        }

        /// <summary>
        /// Determines if Discovery has been stopped
        /// </summary>
        private bool DiscoveryStopped()
        {
            // Polled between steps in Start and SendMulticast. The state belongs to the discovery
            // method, so a stop takes effect at the next poll or after the current ReceiveFrom
            // returns.
            if (discoveryMethod.DiscoveryState == MethodState.Stopped)
            {
                tracer.Debug("DiscoveryStopped() - Discovery has been Stopped.");
                return true;
            }

            return false;
        }

        #endregion // Methods
    
    }
}

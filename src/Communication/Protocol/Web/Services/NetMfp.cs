/*
 * Discovers devices with WS-Discovery probes sent over UDP, and reads their data with WS-Transfer
 * Get calls over WCF channels. Probing runs from the public Probe and MultiProbeAndAdapt methods,
 * through MultiProbe, into SendProbe. SendProbe waits on the shared throttle keyed by the target
 * address, sends the probe NumberProbeTransmissions times and collects the parsed matches.
 * MultiProbeAndAdapt sorts each match as proxied or not and LEDM or not, and may pass LEDM matches
 * to GetAdaptedProbeMatch, which asks the adaptor service for a converted match. The transfer path
 * resolves an endpoint from a probe match, tries each web credential in turn and then falls back
 * to a Get with no credential. Tuning values are static properties backed by WSConfigShared, and
 * each one writes its default back when a read throws ConfigurationException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using IXVEVO.Imaging.Wjp.Sdk.Core;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// An instance holds only the throttle; every tuning value is static, so all instances share
    /// it.
    /// </summary>
    public class NetMfp : AbstractProtocolComponent, IDiscovery, ITransfer
    {
        /// <summary>
        /// Gate keyed by the IP address string. SendProbe waits on it for up to 60 seconds before
        /// sending and releases it in a finally block, so every WaitOne that succeeds is paired
        /// with a Release.
        /// </summary>
        private volatile IThrottle throttle;

        #region Configuration properties

        // ttl
        #region Ttl
        public static Int32 Ttl
        {
            // Reads the multicast TTL from shared configuration. When the read throws
            // ConfigurationException, the default of 4 is stored so that later reads find it.
            get
            {
                try
                {
                    return WSConfigShared.GetTtl();
                }
                catch (ConfigurationException)
                {
                    WSConfigShared.SetTtl(4);
                    return 4;
                }
            }
            set
            {
                // The range 1 to 255 matches the one-byte IP time-to-live field; a value outside
                // it throws before anything is stored.
                if (value < 1 || value > 255)
                    throw new ArgumentException("Must be a value between 1 and 255");

                WSConfigShared.SetTtl(value);
            }
        }
        #endregion

        // config.BufferSize
        #region BufferSize
        public static int BufferSize
        {
            // Size in bytes of the buffer SendProbe allocates for each received datagram. The
            // default is 64000, and it is written back when the read throws
            // ConfigurationException.
            get {
                try
                {
                    return WSConfigShared.GetWSDiscoverySocketBufferSize();
                }
                catch (ConfigurationException)
                {
                    WSConfigShared.SetWSDiscoverySocketBufferSize(64000);
                    return 64000;
                }
            }
            set {
                // Only values below 4096 are rejected, so 4096 itself is accepted.
                if (value < 4096)
                    throw new ArgumentException("Must be a value greater than 4096");

                WSConfigShared.SetWSDiscoverySocketBufferSize(value);
            }
        }
        #endregion

        // config.NumberProbeTransmissions
        #region NumberProbeTransmissions
        public static int NumberProbeTransmissions
        {
            // Number of times SendProbe sends the probe datagram, with a receive loop after each
            // send. The default is 3, written back when the read fails.
            get
            {
                try
                {
                    return WSConfigShared.GetNumberProbeTransmissions();
                }
                catch (ConfigurationException)
                {
                    WSConfigShared.SetNumberProbeTransmissions(3);
                    return 3;
                }
            }
            set
            {
                // A value of zero would make SendProbe's loop send nothing, so values below 1 are
                // rejected.
                if (value < 1)
                    throw new ArgumentException("Must be a value greater than zero");

                WSConfigShared.SetNumberProbeTransmissions(value);
            }
        }
        #endregion

        // config.RetransmissionDelay
        #region RetransmissionDelay
        public static int RetransmissionDelay
        {
            // The default is 50, written back to configuration when the read throws
            // ConfigurationException.
            get
            {
                try
                {
                    return WSConfigShared.GetProbeRetransmissionDelay();
                }
                catch (ConfigurationException)
                {
                    WSConfigShared.SetProbeRetransmissionDelay(50);
                    return 50;
                }
            }
            set
            {
                // Zero is accepted; only negative values throw.
                if (value < 0)
                    throw new ArgumentException("Must be a value greater than zero");

                WSConfigShared.SetProbeRetransmissionDelay(value);
            }
        }
        #endregion

        // config.ReceiveTimeout
        #region ReceiveTimeout
        public static int ReceiveTimeout
        {
            // Socket receive timeout in milliseconds, used in SendProbe. Each blocking ReceiveFrom
            // gives up after this long, which ends the receive loop for the current transmission.
            // The default is 5000.
            get
            {
                try
                {
                    return WSConfigShared.GetProbeReceiveTimeout();
                }
                catch (ConfigurationException)
                {
                    WSConfigShared.SetProbeReceiveTimeout(5000);
                    return 5000;
                }
            }
            set
            {
                // Only negative values throw. Zero is stored, and a socket receive timeout of zero
                // means wait with no limit.
                if (value < 0)
                    throw new ArgumentException("Must be a value greater than zero");

                WSConfigShared.SetProbeReceiveTimeout(value);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Sets the certificate policy before any channel can be created, then keeps the throttle
        /// for SendProbe.
        /// </summary>
        public NetMfp(IThrottle throttle) {
            WSInternalHelper.SetCertificatePolicy();
            this.throttle = throttle;
        }

        /// <summary>
        /// Returns only the first match from SendProbe, or null when none arrived. A null messageId
        /// lets SendProbe generate one.
        /// </summary>
        internal XmlDocument Probe(IPAddress ipAddress, int port, string messageId)
        {
            Collection<XmlDocument> probes = SendProbe(ipAddress, port, messageId, Ttl);
            if (probes != null && probes.Count > 0)
                return probes[0];
            else
                return (null);
        }

        /// <summary>
        /// Sends the same probe as Probe but returns every match. An empty result is turned into
        /// null, so callers test for null rather than Count.
        /// </summary>
        internal Collection<XmlDocument> MultiProbe(IPAddress ipAddress, int port, string messageId)
        {
            Collection<XmlDocument> probes = SendProbe(ipAddress, port, messageId, Ttl);
            if (probes != null && probes.Count > 0)
                return probes;
            else
                return (null);
        }

        internal Collection<XmlDocument> MultiProbe(IPAddress ipAddress, int port)
        {
            return MultiProbe(ipAddress, port, null);
        }

        /// <summary>
        /// Unicast probe to port 3702, the standard WS-Discovery port. Because the port is 3702 and
        /// the address is not the multicast one, SendProbe stops after the first accepted match.
        /// </summary>
        public XmlDocument Probe(IPAddress ipAddress)
        {
            return Probe(ipAddress, 3702, null);
        }

        /// <summary>
        /// Multicast probe to WSHelper.MulticastAddress, using the caller's TTL instead of the
        /// configured Ttl. The target is the multicast address, so SendProbe keeps collecting
        /// matches until each receive times out.
        /// </summary>
        public Collection<XmlDocument> Probe(int port, int ttl)
        {
            Collection<XmlDocument> probes = SendProbe(WSHelper.MulticastAddress, port, ttl);
            if (probes != null && probes.Count > 0)
                return probes;
            else
                return (null);
        }

        /// <summary>
        /// Probes one address on up to two ports and sorts each match. Ports are tried in order:
        /// 3702 when network devices are allowed, then LedmProxyDiscoveryPort when proxy devices
        /// are allowed. The loop stops at the first port that yields a valid device. A match counts
        /// only if its kind is allowed. It is marked valid when it is LEDM and adaptation is
        /// requested and does not throw, or when it is not LEDM and has both a device model and a
        /// NIC model. Results are returned whether valid or not; with both flags false, the list is
        /// empty.
        /// </summary>
        public Collection<WSProbeResult> MultiProbeAndAdapt(IPAddress ipAddress,
                                                            XmlDocument originalProbeMatch,
                                                            Boolean adaptIfLEDM, 
                                                            Boolean allowWSNetworkDevices, 
                                                            Boolean allowWSProxyDevices,
                                                            Boolean skipDSSCallforAdaptedProbeMatch)
        {
            Collection<WSProbeResult> ProbeResults = new Collection<WSProbeResult>();

            // a set of ports to try: the device may respond at either of these
            List<int> ports = new List<int>();

            // will attempt to discover models on the network stack (port 3702) if allowed
            if (allowWSNetworkDevices)
            {
                ports.Add(3702);
            }

            // will attempt to discover models on the hydra stack (only if enabled!)
            if (allowWSProxyDevices)
            {
                // If the proxy port equals 3702 it is not added a second time, so that port is
                // probed only once.
                Int32 hydraPort = WSHelper.LedmProxyDiscoveryPort;

                // ensure we don't add what is already in the list - we should never have two ports be the same
                if (!ports.Contains(hydraPort)) 
                    ports.Add(hydraPort);
            }

            foreach (int portToProbe in ports)
            {
                DateTime probeStart, probeEnd, adaptStart, adaptEnd;
                // results of earlier ports are done; only this port's are checked below
                int firstNewResult = ProbeResults.Count;

                // With no match supplied, this probes the current port and wraps each response in
                // a result. Every match from one probe shares the same ProbeTime, and AdaptTime
                // stays MaxValue until adaptation measures it.
                if (originalProbeMatch == null) // if we don't have an open discovery result, get one via probing
                {
                    probeStart = DateTime.Now;
                    // Null here means no responses, so no results are added for this port.
                    Collection<XmlDocument> allProbeMatches = MultiProbe(ipAddress, portToProbe);
                    probeEnd = DateTime.Now;
                    TimeSpan probeTime = TimeSpan.FromTicks(probeEnd.Ticks - probeStart.Ticks);

                    if (allProbeMatches != null)
                    {
                        foreach (XmlDocument probeMatch in allProbeMatches)
                        {
                            WSProbeResult myResult = new WSProbeResult();
                            myResult.ProbeTime = probeTime;
                            myResult.AdaptTime = System.TimeSpan.MaxValue;
                            myResult.OriginalProbeMatch = probeMatch;
                            ProbeResults.Add(myResult);
                        }
                    }
                }
                else if (firstNewResult == 0) // we have it open - just use it, once for all ports
                {
                    // A supplied match is wrapped only when no results exist yet, that is, on the
                    // first port, so it is checked at most once even if the port loop goes on.
                    // ProbeTime is MaxValue because nothing was probed.
                    WSProbeResult myResult = new WSProbeResult();
                    myResult.ProbeTime = System.TimeSpan.MaxValue;
                    myResult.AdaptTime = System.TimeSpan.MaxValue;
                    myResult.OriginalProbeMatch = originalProbeMatch;

                    ProbeResults.Add(myResult);
                }

                Boolean DeviceFound = false;
                // Skipping earlier results means a match from a previous port is not sorted or
                // adapted again.
                foreach (WSProbeResult probeResult in ProbeResults.Skip(firstNewResult))
                {
                    if (probeResult.OriginalProbeMatch != null)
                    {
                        XmlElement originalProbeMatchEl = probeResult.OriginalProbeMatch.DocumentElement;

                        if (originalProbeMatchEl != null)
                        {
                            // assume that we don't want this device
                            bool skipDevice = true;

                            // Proxied matches are kept only when proxy devices are allowed, and
                            // other matches only when network devices are allowed. IsProxied is
                            // recorded in both cases.
                            if (WSHelper.IsProxiedDevice(originalProbeMatchEl))
                            {
                                probeResult.IsProxied = true;

                                // okay, then we want it.
                                if (allowWSProxyDevices)
                                {
                                    skipDevice = false;
                                }
                            }
                            else
                            {
                                probeResult.IsProxied = false;

                                // consider WS device (vanilla) result
                                if (allowWSNetworkDevices)
                                {
                                    skipDevice = false;
                                }
                            }

                            if (!skipDevice)
                            {
                                //check if LEDM
                                if (WSHelper.IsHPLedmDevice(originalProbeMatchEl))
                                {
                                    tracer.Debug("MultiProbeAndAdapt() - LEDM device present at ip " + ipAddress.ToString());

                                    probeResult.IsLEDMDevice = true;

                                    // If adaptIfLEDM is false, the result keeps IsLEDMDevice set
                                    // but is not marked valid here. DeviceFound stays false, so
                                    // the next port is still tried.
                                    if (adaptIfLEDM)
                                    {
                                        try
                                        {
                                            adaptStart = DateTime.Now;

                                            // only fetch the device model from the device if it is required
                                            if (!skipDSSCallforAdaptedProbeMatch)
                                            {
                                                // When skipDSSCallforAdaptedProbeMatch is set, no
                                                // service call is made. The result is still marked
                                                // valid, with a near-zero AdaptTime and
                                                // AdaptedProbeMatch left unset.
                                                probeResult.AdaptedProbeMatch = this.GetAdaptedProbeMatch(probeResult.OriginalProbeMatch);
                                            }

                                            adaptEnd = DateTime.Now;
                                            probeResult.AdaptTime = TimeSpan.FromTicks(adaptEnd.Ticks - adaptStart.Ticks);
                                            // Validity depends only on the block not throwing. A
                                            // null adapted match, such as when no adaptor URI is
                                            // available, still counts as valid.
                                            probeResult.IsValid = true;
                                            DeviceFound = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure in the adaptor call marks this result
                                            // invalid and clears the adapted match, but the
                                            // remaining results and ports are still processed.
                                            tracer.Warning("MultiProbeAndAdapt() - Caught exception trying to get adapted probe match", ex);
                                            probeResult.IsValid = false;
                                            probeResult.AdaptedProbeMatch = null;
                                        }
                                    }
                                }
                                else // check if IPG WS-Discovery compliant but not LEDM
                                    // we need to verify this on the basis of a non-null model number AND a non-null NIC model
                                    if (WSHelper.GetDeviceModelFromProbeMatch(probeResult.OriginalProbeMatch.DocumentElement) != null && WSHelper.GetNicModelFromProbeMatch(probeResult.OriginalProbeMatch.DocumentElement) != null)
                                    {
                                        // A match that is not LEDM is accepted only when both the
                                        // device model lookup and the NIC model lookup are
                                        // non-null.
                                        tracer.Debug("MultiProbeAndAdapt() - non-LEDM IPG WS-Discovery compliant device present at - " + ipAddress.ToString());
                                        probeResult.IsValid = true;
                                        DeviceFound = true;
                                    }
                                    else
                                    {
                                        // These matches stay in the returned list but do not set
                                        // DeviceFound, so the next port is still probed.
                                        tracer.Debug("MultiProbeAndAdapt() - Device Model OR/AND NIC Model are NULL - Legacy device present at " + ipAddress.ToString());
                                    }
                                    
                            }
                        }
                    }
                }

                // we have found a device - we don't need to check any more ports
                if (DeviceFound)
                {
                    // Only the ports after the one that produced a valid device are skipped;
                    // results from every port tried so far are still returned.
                    break;
                }
            }

            // return the results
            return ProbeResults;
        }

        /// <summary>
        /// Sends the LEDM match's outer XML to the adaptor service at WSHelper.LedmAdaptorUri and
        /// parses the match it returns. Returns null when no adaptor URI is available, when the
        /// response or its match string is null, or when that string is not well-formed XML.
        /// Channel and service errors propagate to the caller.
        /// </summary>
        public XmlDocument GetAdaptedProbeMatch(XmlDocument ledmProbeMatch, WebCredential cred)
        {
            if (ledmProbeMatch == null)
                throw new ArgumentNullException("ledmProbeMatch");

            Uri dssEprUri = WSHelper.LedmAdaptorUri;

            //null uri means adaptor was not found
            if (dssEprUri == null)
            {
                return null;
            }

            EndpointAddress endpointAddress = new EndpointAddress(dssEprUri.ToString());

            DigitalSendingService.GetAdaptedProbeMatchResponse response = null;

            // The binding follows the adaptor URI's scheme. The factory is disposed when the using
            // block ends, after the single request.
            using (ChannelFactory<DigitalSendingService.IDigitalSendingService> channel = new ChannelFactory<DigitalSendingService.IDigitalSendingService>(GetDiscoveryBinding(dssEprUri), endpointAddress))
            {
                // Credentials are applied before Open, because a WCF factory's credentials become
                // read-only once it is opened.
                WSInternalHelper.SetTransportCredentials(channel, cred);
                channel.Open();
                DigitalSendingService.IDigitalSendingService service = channel.CreateChannel();
                //assembe request
                DigitalSendingService.GetAdaptedProbeMatchRequest request = new DigitalSendingService.GetAdaptedProbeMatchRequest(ledmProbeMatch.OuterXml);
                //do request
                response = service.GetAdaptedProbeMatch(request);
            }

            if (response == null || response.WSProbeMatch == null)
                return null;

            XmlDocument result = null;
            try
            {
                result = new XmlDocument();
                // A null resolver stops the parser from fetching external resources that the
                // returned XML refers to.
                result.XmlResolver = null;
                result.LoadXml(response.WSProbeMatch);
            }
            catch (XmlException)
            {
                result = null;
            }

            return result;
        }

        public XmlDocument GetAdaptedProbeMatch(XmlDocument ledmProbeMatch)
        {
            // Overload that passes no credential.
            return (this.GetAdaptedProbeMatch(ledmProbeMatch, null));
        }

        /// <summary>
        /// Picks the binding by URI scheme, compared without regard to case: https gets transport
        /// security and any other scheme gets none. Both bindings are built from IDiscovery's full
        /// type name.
        /// </summary>
        internal static Binding GetDiscoveryBinding(Uri uri)
        {
            if (string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return GetDiscoveryBinding();
            }
            else
            {
                return GetDiscoveryBindingNoSecurity();
            }
        }

        private static Binding GetDiscoveryBinding()
        {
            string name = typeof(IDiscovery).FullName;
            return WSInternalHelper.GetBsiHttpBindingSecurityModeTransport(name);
        }

        private static Binding GetDiscoveryBindingNoSecurity()
        {
            string name = typeof(IDiscovery).FullName;
            return WSInternalHelper.GetBsiHttpBindingSecurityModeNone(name);
        }

        /// <summary>
        /// Passes a null message id, so the core SendProbe generates a fresh one.
        /// </summary>
        private Collection<XmlDocument> SendProbe(IPAddress ipAddress, int port, int ttl)
        {
            return SendProbe(ipAddress, port, null, ttl);
        }

        // Sends a WS-Discovery probe, parses the responses, and adds each response to a collection.
        // Returns the collection of responses.
        private Collection<XmlDocument> SendProbe(IPAddress ipAddress, int port, string messageId, int ttl)
        {
            // An empty collection, not null, is returned on a throttle timeout, a missing probe
            // document or no responses. The wrappers turn empty into null.
            Collection<XmlDocument> probeMatches = new Collection<XmlDocument>();

            // The start time is taken before the throttle wait, so the logged duration includes
            // time spent waiting.
            DateTime startTime = DateTime.Now;
            try
            {
                // Waits up to 60 seconds for this address's throttle slot. On timeout it returns
                // at once; this is outside the try/finally, so Release is not called.
                throttle.WaitOne(ipAddress.ToString(), TimeSpan.FromSeconds(60));
            }
            catch (TimeoutException)
            {
                tracer.Error("SendProbe() - Throttle timed out on IP Address: " + ipAddress.ToString());
                return probeMatches;
            }

            try
            {
                // A generated id is "uuid:" plus a new GUID. The same id is later used to filter
                // responses through MatchesMessageId.
                if (messageId == null)
                    messageId = "uuid:" + Guid.NewGuid().ToString();

                String probeString = WSInternalHelper.GetProbeDocumentString(messageId);
                // With no probe document nothing is sent, but the finally block still releases the
                // throttle.
                if (probeString == null)
                {
                    return (probeMatches);
                }

                // Port 0 lets the operating system choose a free local port on
                // WSHelper.LocalIPAddress; responses come back to that port.
                IPEndPoint localEndPoint = new IPEndPoint(WSHelper.LocalIPAddress, 0);

                ASCIIEncoding asciienc = new ASCIIEncoding();
                // The probe text is encoded as ASCII, so any character outside that range becomes
                // '?'.
                byte[] probeStringAsBytes = asciienc.GetBytes(probeString);

                //open new socket
                Socket socket = null;

                try
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Options are set before Bind. The receive timeout is what ends each receive
                    // loop, and the multicast TTL affects only sends to a multicast address.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, ReceiveTimeout);
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
                    socket.Bind(localEndPoint);

                    IPEndPoint probeEndPoint = new IPEndPoint(ipAddress, port);
                    bool matchFound = false;

                    // Each transmission is followed by receiving until a timeout or other socket
                    // error. With the defaults of 3 sends and a 5000 ms timeout, a probe that gets
                    // no answer takes about 15 seconds.
                    for (int i = 0; i < NumberProbeTransmissions; i++)
                    {
                        socket.SendTo(probeStringAsBytes, probeEndPoint);

                        while (true)
                        {
                            try
                            {
                                //A Client passes byte[] by reference and lets it to be filled in as Server sends appropriate bytes over
                                byte[] receiveBuffer = new byte[BufferSize];

                                //Receiving "EndPoint" by reference
                                EndPoint senderEndPoint = new IPEndPoint(IPAddress.Any, 0);

                                //----------------------- Receive function call is BLOCKING
                                int received = socket.ReceiveFrom(receiveBuffer, ref senderEndPoint);

                                // Only the bytes actually received are decoded, as UTF-8. A
                                // datagram larger than BufferSize makes ReceiveFrom throw a
                                // SocketException, which ends this receive loop the same way a
                                // timeout does.
                                String probeMatchString = Encoding.UTF8.GetString(receiveBuffer, 0, received);

                                if (probeMatchString == null)
                                    continue;

                                XmlDocument probeMatch = new XmlDocument();
                                probeMatch.XmlResolver = null;
                                try
                                {
                                    probeMatch.LoadXml(probeMatchString);
                                }
                                catch (XmlException)
                                {
                                }

                                //if we got something
                                if (probeMatch != null)
                                {
                                    // A response is kept only if it is a probe match, passes
                                    // WSHelper's device check, carries this probe's message id and
                                    // does not duplicate a match already collected. Any other
                                    // response is dropped and the loop reads the next datagram.
                                    if (WSHelper.IsProbeMatch(probeMatch.DocumentElement))
                                    {
                                        //should make sure this is hp printer
                                        if (WSHelper.IsHPDevice(probeMatch.DocumentElement))
                                        {
                                            if (WSHelper.MatchesMessageId(messageId, probeMatch.DocumentElement))
                                            {
                                                //skip if duplicate
                                                if (!WSHelper.IsDuplicateProbeMatch(probeMatches, probeMatch.DocumentElement))
                                                {
                                                    probeMatches.Add(probeMatch);

                                                    // If this is a unicast probe, don't wait for another response
                                                    // as we won't get one.
                                                    if (!ipAddress.ToString().Equals(WSHelper.MulticastAddress.ToString()) && 
                                                        port == 3702)
                                                    {
                                                        // The early stop applies only to a non-multicast
                                                        // address on port 3702. A unicast probe to any other
                                                        // port, such as the proxy discovery port, keeps
                                                        // reading until the receive times out.
                                                        matchFound = true;
                                                        tracer.Debug("Got a probe match for Unicast Address" + ipAddress.ToString() +
                                                            " Dst Port:" + port.ToString());

                                                        // This break leaves the receive loop; matchFound
                                                        // then breaks the transmission loop as well, so no
                                                        // further probes are sent.
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }




                            }
                            catch (SocketException se)
                            {
                                // A receive timeout arrives here as a SocketException. Breaking
                                // moves on to the next transmission, and matches from earlier
                                // transmissions are kept, with repeats filtered by
                                // IsDuplicateProbeMatch.
                                tracer.Debug("SendProbe() - Socket Exception caught,SocketErrorCode : " + se.SocketErrorCode);
                                break;
                            }
                        }
                        if (matchFound)
                        {
                            break;
                        }
                    }
                }

                finally
                {
                    // The socket is closed whether the loops end normally or through an exception
                    // other than SocketException.
                    if (socket != null)
                    {
                        socket.Close();
                        socket = null;
                    }
                }

                //log
                DateTime endTime = DateTime.Now;
                TimeSpan duration = TimeSpan.FromTicks(endTime.Ticks - startTime.Ticks);
                tracer.Info("SendProbe() - Total time in SendProbe is: " + duration.ToString());

                // The return is inside the outer try, so the finally block below releases the
                // throttle after the result is chosen.
                return probeMatches;
            }
            finally
            {
                //release Port
                throttle.Release(ipAddress.ToString());
            }
        }

        #region ITransfer Members

        /// <summary>
        /// Performs a WS-Transfer Get on the transfer endpoint of the specified probe match.
        /// Each web credential in the list is tried until one returns a body; otherwise no credential is used.
        /// </summary>
        /// <param name="xpathProbeMatch">An XPathNavigable</param>
        /// <returns>An XmlElement containing the WSTransfer Body response.</returns>
        public XmlElement Get(IXPathNavigable xpathProbeMatch, CredentialList creds, Boolean isLEDMAdapted)
        {
            // Null input returns null rather than throwing.
            if (xpathProbeMatch == null)
                return null;

            XmlElement body = null;

            //get endpoint
            EndpointAddress endpointAddress = WSHelper.GetIpv4TransferEndpointAddressFromProbeMatch(xpathProbeMatch, isLEDMAdapted);
            // If the match has no IPv4 transfer endpoint, the result is null and no network call
            // is made.
            if (endpointAddress != null)
            {
                Boolean CredentialFound = false;

                //if a list of credentials is passed in, then 
                if (creds != null && creds.Count > 0)
                {

                    //pass each credential until we get a result or run out of credentials
                    foreach (Credential cred in creds)
                    {
                        // Credentials that are not WebCredential are skipped, and their State is
                        // left unchanged.
                        WebCredential webCred = cred as WebCredential;
                        if (webCred != null)
                        {
                            try
                            {
                                body = Get(endpointAddress, null, null, webCred);
                                // A null body is not treated as success: the next credential is
                                // tried, and this credential's State is left unchanged.
                                if (body != null)
                                {
                                    CredentialFound = true;
                                    cred.State = CredentialState.Worked;
                                    break;
                                }
                            }
                            catch (MessageSecurityException)
                            {
                                // Only a MessageSecurityException marks a credential Failed; any
                                // other error just moves on to the next credential.
                                cred.State = CredentialState.Failed;
                                body = null;
                            }
                            catch (Exception)
                            {
                                body = null;
                            }
                        }
                    }
                }

                //if still no body, try with no credentials
                if (CredentialFound == false)
                {
                    // Reached when no credential produced a body, including when the list is null
                    // or empty. Errors here are logged and leave the result null.
                    try
                    {
                        body = Get(endpointAddress, null, null, null);
                    }
                    catch (EndpointNotFoundException ex)
                    {
                        body = null;
                        tracer.Debug("Get() - EndpointNotFoundException caught", ex);
                    }
                    catch (Exception ex)
                    {
                        body = null;
                        tracer.Debug("Get() - Exception caught", ex);
                    }
                }
            }

            return body;
        }

        public XmlElement Get(EndpointAddress endpointAddress, ResourceURI resourceUri, SelectorSet ss, WebCredential cred)
        {
            //check parameters
            if (endpointAddress == null)
            {
                // Unlike the probe-match overload, a null endpoint throws instead of returning
                // null.
                throw new ArgumentNullException("endpointAddress");
            }

            // The binding is chosen from the endpoint's own URI.
            return Get(endpointAddress.Uri, endpointAddress, resourceUri, ss, cred);
        }

        /// <summary>
        /// Uses the same scheme rule as GetDiscoveryBinding, but these bindings are built from
        /// ITransfer's full type name.
        /// </summary>
        private static Binding GetTransferBinding(Uri uri)
        {
            if (string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return GetTransferBinding();
            }
            else
            {
                return GetTransferBindingNoSecurity();
            }
        }

        private static Binding GetTransferBinding()
        {
            string name = typeof(ITransfer).FullName;
            return WSInternalHelper.GetBsiHttpBindingSecurityModeTransport(name);
        }

        private static Binding GetTransferBindingNoSecurity()
        {
            string name = typeof(ITransfer).FullName;
            return WSInternalHelper.GetBsiHttpBindingSecurityModeNone(name);
        }

        private static XmlElement Get(Uri uri, EndpointAddress endpointAddress, ResourceURI resourceUri, SelectorSet ss, WebCredential cred)
        {
            //create body
            XmlElement body = null;

            // The factory is disposed at the end of the using block, after the inner Get has
            // already closed it on success.
            using (ChannelFactory<Resource> channel = new ChannelFactory<Resource>(GetTransferBinding(uri), endpointAddress))
            {
                body = Get(channel, resourceUri, ss, cred);
            }

            return body;
        }

        /// <summary>
        /// Get based on the specified value types
        /// </summary>
        private static XmlElement Get(ChannelFactory<Resource> channel, ResourceURI resourceUri, SelectorSet ss, WebCredential cred)
        {
            //create body
            XmlElement body = null;

            // Credentials are applied before Open, for the same reason as in GetAdaptedProbeMatch.
            WSInternalHelper.SetTransportCredentials(channel, cred);
            channel.Open();

            Resource service = channel.CreateChannel();
            //assembe request
            GetRequest request = new GetRequest();
            // ResourceURI and SelectorSet may be null, as they are on every call from the
            // probe-match overload.
            request.ResourceURI = resourceUri;
            request.SelectorSet = ss;

            //do request
            GetResponse response;

            try
            {
                try
                {
                    // A SecurityNegotiationException on the first attempt triggers exactly one
                    // retry on the same channel; a second failure propagates.
                    response = service.Get(request);
                }
                catch (SecurityNegotiationException)
                {
                    response = service.Get(request);
                }
            }
            finally
            {
                // Runs whether or not the request succeeded. A healthy channel is closed and a
                // faulted one is aborted, because Close on a faulted WCF channel throws.
                IClientChannel clientChannel = (IClientChannel)service;
                if (clientChannel.State != CommunicationState.Faulted)
                    clientChannel.Close();
                else
                    clientChannel.Abort();
            }

            //get body of response
            body = response.Body;

            //close channel
            channel.Close();

            return body;
        }
        #endregion
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// The WS-Discovery Listener class receives WS-Discovery Hello messages from devices on the subnet.
    /// When a supported device's Hello message is received, this class sends a Probe to the device
    /// to retrieve its ProbeMatch document, builds a NetworkNode from it and publishes an
    /// EventDiscoveryNodeDiscovered.
    /// </summary>
    public class WsDiscoveryListener : IListener, IDisposable
    {
        private ITracer tracer = InstrumentationFactory.CreateTracer(typeof(BaseWsDiscoveryListener));
        public static String NAME = typeof(WsDiscoveryListener).Name;
        private static System.Object lockObj = new System.Object();
        private BaseWsDiscoveryListener listener = BaseWsDiscoveryListener.Instance;
        private ListenerState state = ListenerState.Stopped;
        private IDiscovery discovery;
        private IEventRouter eventRouter;

        public WsDiscoveryListener(IDiscovery discovery, IEventRouter eventRouter)
        {
            this.discovery = discovery;
            this.eventRouter = eventRouter;
        }
      

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                State = ListenerState.Stopped;
                if (listener != null)
                {
                    listener.Dispose();
                    listener = null;
                }
            }
        }
       
        /// <summary>
        /// Name identifying the listener
        /// </summary>
        public String Name
        {
            get { return WsDiscoveryListener.NAME; }
        }

        /// <summary>
        /// State of the Listener
        /// </summary>
        public ListenerState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Start the WSDiscovery listener
        /// </summary>
        public void Start()
        {
            tracer.Debug("Start() - Starting WS-Discovery Listener");
            State = ListenerState.Running;
            listener.Subscribe(this.Name, 3702, ProcessMessage);
        }

        /// <summary>
        /// Stop the WSDiscovery listener
        /// </summary>
        public void Stop()
        {
            tracer.Debug("Stop() - Stopping WS-Discvoery Listener");
            State = ListenerState.Stopped;
            listener.Unsubscribe(this.Name, 3702);
        }

        /// <summary>
        /// Starts the LEDM Proxy Listener
        /// </summary>
        public void StartLEDMProxy()
        {
            tracer.Debug("StartLEDMProxy() - Starting WS-Discovery Listener for LEDM Proxy");
            listener.Subscribe(this.Name, WSHelper.LedmProxyListenerPort, ProcessMessage);
        }

        /// <summary>
        /// Stops the LEDM Proxy Listener
        /// </summary>
        public void StopLEDMProxy()
        {
            tracer.Debug("StopLEDMProxy() - Stopping WS-Discvoery Listener for LEDM Proxy");       
            listener.Unsubscribe(this.Name, WSHelper.LedmProxyListenerPort);
        }

        /// <summary>
        /// ProcessMessage
        /// </summary>
        /// <param name="bytesReceived"></param>
        /// <param name="address"></param>
        private void ProcessMessage(Byte[] bytesReceived, IPEndPoint address)
        {
            String stBuffer = Encoding.ASCII.GetString(bytesReceived);
            //we're listening for Hello, check if it is and that our name is in the
            //header
            if(WSHelper.IsHello(stBuffer) && WSHelper.IsHPDevice(stBuffer))
            {
                XmlDocument xmlMessage = discovery.Probe(address.Address); 

                // do some sanity checking on the reply
                if (xmlMessage == null)
                {
                    tracer.Debug("ProcessMessage() - ThreadPoolCallbackProbe: ProbeMatch was NULL!");
                    return;
                }

                NetworkNode node = GetNetworkNodeFromXmlDocument(xmlMessage);
                if (node == null)
                {
                    tracer.Error("ProcessMessage() - ThreadPoolCallbackProbe: GetNetworkNodeFromXmlDocument returned NULL!");
                    return;
                }

                tracer.Debug("ProcessMessage() - ThreadPoolCallbackProbe: sending EventDiscoveryNodeDiscovered");
                EventDiscoveryNodeDiscovered eventDiscoveryNodeDiscovered = new EventDiscoveryNodeDiscovered(node, null, stBuffer);
                eventRouter.PublishEvent(eventDiscoveryNodeDiscovered);
            }
        }

        /// <summary>
        /// Build a NetworkNode object from an xmldocument of type probe match.
        /// </summary>
        /// <param name="probeMatch"></param>
        /// <returns></returns>
        internal static NetworkNode GetNetworkNodeFromXmlDocument(XmlDocument probeMatch)
        {
            if (probeMatch == null){ return null; }

            NetworkNode node = new NetworkNode()
            {
                TimeDiscoveredFirst = DateTime.Now,
                AddressIpv4 = WSHelper.GetIpv4AddressFromProbeMatch(probeMatch.DocumentElement),
                DiscoveryMethods = { (WsDiscoveryListener.NAME) },
                LastDiscoveryMethod = WsDiscoveryListener.NAME,
                GuidDiscovery = new Guid("CB23B5F2-CC7A-4709-A253-C363BC378A45"),
                ManagedUnitType = typeof(MuiID),
                ProbeMatch = probeMatch
            };
            return node.AddressIpv4 != null ? node : null;
        }

    }
}

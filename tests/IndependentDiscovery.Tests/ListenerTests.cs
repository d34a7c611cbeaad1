/*
 * Tests the SLP multicast and WS-Discovery listeners run by the IndyDiscovery singleton.
 * SetListeners writes the listener configuration items and then runs an automatic discovery, so
 * the discovery methods read the new values. The test class subscribes itself to
 * EventDiscoveryNodeDiscovered on the singleton's router and records each node and its text under
 * a lock on nodes. WaitFor blocks on that lock until a matching node arrives. Bound checks whether
 * a UDP port is held, which shows whether a listener has bound its socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Discovery.Methods;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.IndependentDiscovery;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public class ListenerTests : IEventListener
    {
        /// <summary>
        /// Datagrams are sent from this address and the StandIn is told to use it, so the node's
        /// AddressIpv4 can be checked against it.
        /// </summary>
        static readonly IPAddress Local = IPAddress.Parse("198.18.0.1");
        /// <summary>
        /// nodes and texts are filled in step, one entry each per event, and both are guarded by
        /// the lock on nodes.
        /// </summary>
        readonly List<NetworkNode> nodes = new List<NetworkNode>();
        readonly List<string> texts = new List<string>();

        public ListenerTests()
        {
            // xUnit builds a new instance for each test, so these static NetMfp settings are set
            // again before every test.
            NetMfp.NumberProbeTransmissions = 1;
            NetMfp.ReceiveTimeout = 1000;
        }

        void IEventListener.OnEvent(Event evt)
        {
            lock (nodes)
            {
                // The cast holds because the class subscribes only to
                // EventDiscoveryNodeDiscovered.
                nodes.Add(((EventDiscoveryNodeDiscovered)evt).Node);
                texts.Add(((EventDiscoveryNodeDiscovered)evt).Data);
                // Wakes any WaitFor blocked on nodes so that it checks the new entry.
                Monitor.PulseAll(nodes);
            }
        }

        /// <summary>
        /// Sets both ListenerEnabled items (and a short SLP wait); the SLP multicast and WS-Discovery
        /// methods read them when they run, as in an automatic discovery of one router hop.
        /// </summary>
        static void SetListeners(bool enabled)
        {
            // A 1000 SLP timeout and 0 retries keep each discovery run short.
            var items = new Dictionary<string, string> { { "SLPMulticast.ListenerEnabled", enabled.ToString() },
                { "WSDiscovery.ListenerEnabled", enabled.ToString() }, { "SLPMulticast.DefaultTimeout", "1000" }, { "SLPMulticast.Retries", "0" } };
            foreach (var item in items)
            {
                ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(item.Key, null) { StringValue = item.Value });
            }
            Recorder recorder = new Recorder();
            // Wait returns only after the discovery completes. This lets the asserts right after
            // SetListeners check the ports the listeners bound.
            new DiscoveryFacade().StartDiscovery(Guid.NewGuid(), null, true, 1, null, recorder);
            recorder.Wait();
        }

        /// <summary>
        /// Waits in 500 ms slices until any node matches or 20 s have passed. Monitor.Wait releases
        /// the lock while waiting, so OnEvent can add nodes. Returns the first match, or null on
        /// timeout.
        /// </summary>
        NetworkNode WaitFor(Func<NetworkNode, bool> match)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            lock (nodes)
            {
                while (!nodes.Any(match) && DateTime.Now < end) Monitor.Wait(nodes, 500);
                return nodes.FirstOrDefault(match);
            }
        }

        /// <summary>
        /// Tries to bind a fresh UDP socket to the port with ReuseAddress off. A SocketException
        /// means another socket holds the port, so it returns true. A successful bind returns
        /// false, and the socket is closed right away.
        /// </summary>
        static bool Bound(int port)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                try { socket.Bind(new IPEndPoint(IPAddress.Any, port)); return false; }
                catch (SocketException) { return true; }
            }
        }

        [Fact]
        public void EnabledListenersReportAnSlpDatagramAndAWsHelloAndDisabledOnesBindNothing()
        {
            IEventRouter router = IndyDiscovery.Instance.EventRouter;
            SetListeners(true);
            // These are the SLP port 427 and the WS-Discovery port 3702.
            Assert.True(Bound(427) && Bound(3702));
            router.SubscribeEvent(this, typeof(EventDiscoveryNodeDiscovered));
            try
            {
                using (UdpClient client = new UdpClient(new IPEndPoint(Local, 0)))
                {
                    // The longer datagram goes first. If the second one's text carried any bytes
                    // beyond its own 11, it would no longer equal the expected string at 363. The
                    // counts 25 and 11 are the byte lengths of the two strings.
                    client.Send(Encoding.ASCII.GetBytes("slp-standin, a longer one"), 25, new IPEndPoint(IPAddress.Parse("224.0.1.60"), 427));
                    client.Send(Encoding.ASCII.GetBytes("slp-standin"), 11, new IPEndPoint(IPAddress.Parse("224.0.1.60"), 427));
                }
                // The node reported by the SLP listener must carry the sender's address as its
                // IPv4 address.
                Assert.Equal(Local, WaitFor(n => n.LastDiscoveryMethod == "SlpMulticastListener")?.AddressIpv4);
                // Each announcement's text is its own bytes alone.
                WaitFor(n => texts.Count(t => t != null && t.StartsWith("slp-standin")) == 2);
                // The texts must arrive in the order they were sent, and each must be exactly its
                // own string.
                Assert.Equal(new[] { "slp-standin, a longer one", "slp-standin" }, texts.Where(t => t != null && t.StartsWith("slp-standin")));

                // The process launched with these arguments is given the Local address. The node
                // that the WS-Discovery listener reports for it must carry a ProbeMatch.
                using (new StandIn("wsprinter/start.sh", "--addr", "198.18.0.1", "--udp-addr", "198.18.0.1", "--no-multicast", "--hello"))
                {
                    NetworkNode ws = WaitFor(n => n.LastDiscoveryMethod == "WsDiscoveryListener");
                    Assert.NotNull(ws?.ProbeMatch);
                    Assert.Equal(Local, ws.AddressIpv4);
                }
            }
            finally
            {
                // The class unsubscribes before the listeners are disabled, so it adds no events
                // after this test.
                router.UnsubscribeEvent(this, typeof(EventDiscoveryNodeDiscovered));
                SetListeners(false);
            }
            // Waits one second so the disabled listeners can release their sockets before both
            // ports are probed.
            Thread.Sleep(1000);
            Assert.False(Bound(427));
            Assert.False(Bound(3702));
        }

        [Fact]
        public void AMessageOnWhichOneSubscriberLeavesStillReachesTheOthers()
        {
            const int port = 3799;
            BaseWsDiscoveryListener listener = BaseWsDiscoveryListener.Instance;
            string first = null;
            List<string> others = new List<string>();
            // The "once" handler keeps only the first message it sees and then unsubscribes itself
            // from inside the callback. This is the case being tested.
            listener.Subscribe("once", port, (m, a) => { Interlocked.CompareExchange(ref first, Encoding.ASCII.GetString(m), null); listener.Unsubscribe("once", port); });
            listener.Subscribe("other", port, (m, a) => { lock (others) others.Add(Encoding.ASCII.GetString(m)); });
            try
            {
                using (UdpClient client = new UdpClient(new IPEndPoint(Local, 0)))
                {
                    // the listener thread binds the port on its own: send until a message arrives
                    for (int i = 0; i < 50 && first == null; i++)
                    {
                        // Sends up to 50 messages 200 ms apart, about 10 s in all, and stops as
                        // soon as "once" has seen one.
                        byte[] message = Encoding.ASCII.GetBytes("m" + i);
                        client.Send(message, message.Length, new IPEndPoint(Local, port));
                        Thread.Sleep(200);
                    }
                }
                // Gives the "other" handler time to receive the message that "once" took.
                Thread.Sleep(500);
                Assert.NotNull(first);
                // The message on which "once" unsubscribed must also be in others, which shows its
                // delivery to the remaining subscriber went on.
                lock (others) Assert.Contains(first, others);
            }
            finally
            {
                // Unsubscribing both in finally frees the port's subscriptions even when an assert
                // above fails.
                listener.Unsubscribe("once", port);
                listener.Unsubscribe("other", port);
            }
        }

        [Fact]
        public void TheSlpTtlSetAsDefaultOutlastsARun()
        {
            // Single requires exactly one method with this name and throws otherwise.
            AbstractDiscoveryMethod slp = (AbstractDiscoveryMethod)IndyDiscovery.Instance.DiscoveryManager.GetDiscoveryMethods().Single(m => m.MethodName == "SLP Multicast");
            slp.DefaultDiscoverySettings = new DiscoverySettingsSlpMulticast(null, 7);
            // A full discovery run takes place between setting the TTL and reading it back. The
            // TTL must still be 7 afterwards.
            SetListeners(false);
            Assert.Equal(7, ((DiscoverySettingsSlpMulticast)slp.DefaultDiscoverySettings).Ttl);
        }
    }
}

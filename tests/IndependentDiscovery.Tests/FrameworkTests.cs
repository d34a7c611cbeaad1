/*
 * Checks the framework services that discovery is built on, with each test using a different
 * service. The services covered are event routing, configuration items and their file, worker
 * threads, the file vault, DNS look-up, address keys and the per-address throttle. Several tests
 * work through ConfigurationHelper.Instance and the discovery settings file on disk, so they share
 * state with one another and with later tests. The configuration tests therefore remove what they
 * add to the file in a finally block. Asynchronous results are polled for with WaitFor before the
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Methods;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// A two-level event hierarchy lets one subscription name the exact type and another the
        /// base type, with both receiving the same SubEvent.
        /// </summary>
        class BaseEvent : Event { }
        class SubEvent : BaseEvent { }

        /// <summary>
        /// Inside FrameworkTests this nested type hides the namespace's Recorder, so "Recorder"
        /// here means this event collector. Adds and Count both lock the list, so the test thread
        /// can poll counts while another thread delivers events.
        /// </summary>
        class Recorder : IEventListener
        {
            public readonly List<Event> Events = new List<Event>();
            public void OnEvent(Event evt) { lock (Events) Events.Add(evt); }
            public int Count { get { lock (Events) return Events.Count; } }
        }

        /// <summary>
        /// Polls at most 100 times, 50 ms apart (about 5 s), and returns whether or not the
        /// condition became true. The asserts after each call report any shortfall.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
        }

        [Fact]
        public void EventRouterDeliversByTypeAndBaseTypeWithFilterInOrderUntilUnsubscribed()
        {
            // The using block disposes the router at the end of the test.
            using (EventRouter router = new EventRouter())
            {
                Recorder exact = new Recorder(), baseType = new Recorder(), filtered = new Recorder();
                // Only this subscription is kept, so only the exact-type listener can be
                // unsubscribed later.
                IEventSubscription sub = router.SubscribeEvent(exact, typeof(SubEvent));
                router.SubscribeEvent(baseType, typeof(BaseEvent));
                // The filter passes only events whose "kind" property equals "wanted".
                router.SubscribeEvent(filtered, typeof(BaseEvent), EventFilter.Equals("kind", "wanted"));

                List<Event> sent = new List<Event>();
                for (int i = 0; i < 20; i++)
                {
                    SubEvent e = new SubEvent();
                    // Even i gets "wanted" and odd i gets "other", so 10 of the 20 events pass the
                    // filter.
                    e["kind"] = i % 2 == 0 ? "wanted" : "other";
                    sent.Add(e);
                    router.PublishEvent(e);
                }
                // Delivery is awaited rather than assumed, because the asserts below follow
                // without any other wait.
                WaitFor(() => exact.Count == 20 && baseType.Count == 20 && filtered.Count == 10);
                // Comparing whole lists checks the order as well as the count, for both the exact
                // and the base-type subscriber.
                Assert.Equal(sent, exact.Events);
                Assert.Equal(sent, baseType.Events);
                Assert.All(filtered.Events, e => Assert.Equal("wanted", e["kind"]));
                Assert.Equal(10, filtered.Count);

                router.UnsubscribeEvent(sub);
                // The counts are read right after this call with no WaitFor, so the asserts depend
                // on this publish having been delivered before the call returns.
                router.PublishEvent(new SubEvent(), true);
                // The unsubscribed exact listener stays at 20, while the base-type listener still
                // gets the 21st event.
                Assert.Equal(20, exact.Count);
                Assert.Equal(21, baseType.Count);
            }
        }

        [Fact]
        public void ConfigurationItemsAndCommunicationSettingsReadBack()
        {
            // The item is stored in the process-wide ConfigurationHelper singleton and read back
            // by name.
            ConfigurationItemString item = new ConfigurationItemString("Tests.Item", null);
            item.StringValue = "value";
            ConfigurationHelper.Instance.SetConfigurationItem(item);
            Assert.Equal("value", ((ConfigurationItemString)ConfigurationHelper.Instance.GetConfigurationItem("Tests.Item")).StringValue);

            // A name that is new on every run means no value is stored yet, so each getter must
            // return the default it is given: 7 and 3 s.
            CommunicationSettings settings = new CommunicationSettings("Tests" + Guid.NewGuid().ToString("N"));
            Assert.Equal(7, settings.GetIntSetting("Count", 7));
            Assert.Equal(TimeSpan.FromSeconds(3), settings.GetTimeSpanSetting("Wait", TimeSpan.FromSeconds(3)));
            // After these two writes, the same getters must return the stored 12 and 1.5 s instead
            // of their defaults.
            settings.SetSetting("Count", 12);
            settings.SetSetting("Wait", TimeSpan.FromMilliseconds(1500));
            Assert.Equal(12, settings.GetIntSetting("Count", 7));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), settings.GetTimeSpanSetting("Wait", TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void AnElementItemKeepsTheValueElementsOfItsContent()
        {
            // The element is written into a property element by ToPropertyXmlElement and read back
            // by FromPropertyXmlElement. Its outer XML must survive unchanged, and so must UserID.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<list><value>a</value></list>");
            ConfigurationItemElement item = new ConfigurationItemElement { Name = "Tests.Element", UserID = "user", Element = doc.DocumentElement };
            ConfigurationItemElement read = new ConfigurationItemElement();
            read.FromPropertyXmlElement(item.ToPropertyXmlElement(doc));
            Assert.Equal("<list><value>a</value></list>", read.Element.OuterXml);
            Assert.Equal("user", read.UserID);
        }

        /// <summary>
        /// Loads the discovery settings file from the dynamic config directory, applies the edit to
        /// its root and saves it. Only then does it call UpdateConfigurationItems, so the helper
        /// reloads from the edited file and not from the earlier one.
        /// </summary>
        static void EditConfigurationFile(Action<XmlElement> edit)
        {
            string file = DirectoryFinder.GetDynamicConfigDirectory("DiscoverySettings.config.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            edit(doc.DocumentElement);
            doc.Save(file);
            ConfigurationHelper.Instance.UpdateConfigurationItems();
        }

        /// <summary>
        /// Removes every property element whose name attribute equals the given name. Nothing
        /// happens if there is none.
        /// </summary>
        static void RemoveProperty(XmlElement root, string name)
        {
            foreach (XmlElement property in root.SelectNodes("property[@name='" + name + "']"))
            {
                root.RemoveChild(property);
            }
        }

        [Fact]
        public void AnItemDeletedFromTheConfigurationFileIsGoneAfterAnUpdate()
        {
            // The item exists in memory before the edit. The Assert.Null at 120 shows that an
            // update drops items no longer in the file instead of keeping the in-memory copy.
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("Tests.Deleted", null) { StringValue = "x" });
            EditConfigurationFile(root => RemoveProperty(root, "Tests.Deleted"));
            Assert.Null(ConfigurationHelper.Instance.GetConfigurationItem("Tests.Deleted"));
        }

        /// <summary>
        /// The three cases are a type name that does not exist, an element item whose value is
        /// plain text, and a property with no type at all.
        /// </summary>
        [Theory]
        [InlineData("<type>Tests.NoSuchType</type><value>x</value>")]
        [InlineData("<type>IXVEVO.Imaging.Wjp.Sdk.Core.Framework.ConfigurationItemElement</type><value>text, no element</value>")]
        [InlineData("<value>no type</value>")]
        public void AnItemTheConfigurationFileHoldsButCannotBeReadStopsWritesThatWouldDropIt(string content)
        {
            ConfigurationItemString other = new ConfigurationItemString("Tests.Other", null) { StringValue = "x" };
            // A readable item is written first, so that the file exists and holds at least one
            // property.
            ConfigurationHelper.Instance.SetConfigurationItem(other);
            try
            {
                EditConfigurationFile(root =>
                {
                    // Appends the unreadable property straight into the file, then reloads the
                    // items through EditConfigurationFile.
                    XmlElement property = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("property"));
                    property.SetAttribute("name", "Tests.Unreadable");
                    property.InnerXml = content;
                });
                // Writing another item must now throw a ConfigurationException. The check at 140
                // shows the unreadable property is still in the file after that failed write.
                Assert.Throws<ConfigurationException>(() => ConfigurationHelper.Instance.SetConfigurationItem(other));
                Assert.Contains("Tests.Unreadable", File.ReadAllText(DirectoryFinder.GetDynamicConfigDirectory("DiscoverySettings.config.xml")));
            }
            finally
            {
                // Removing the property in finally lets later configuration writes succeed again,
                // even when an assert above fails.
                EditConfigurationFile(root => RemoveProperty(root, "Tests.Unreadable"));
            }
        }

        [Fact]
        public void WorkerThreadPoolRunsQueuedItemsAndWaitsForThem()
        {
            // Ten items of about 20 ms each are queued. Interlocked is used because items may run
            // on several pool threads at once.
            using (WorkerThreadPool pool = new WorkerThreadPool(3, "test"))
            {
                int done = 0;
                for (int i = 0; i < 10; i++)
                {
                    pool.QueueUserWorkItem(delegate { Thread.Sleep(20); Interlocked.Increment(ref done); });
                }
                // WaitForAllItems is given 10000 as its limit and must return true. All 10
                // increments must have happened by the time it does.
                Assert.True(pool.WaitForAllItems(10000));
                Assert.Equal(10, done);
            }
        }

        [Fact]
        public void WorkerThreadPoolTimesAnItemThatThrows()
        {
            // With a single pool thread and an item that throws, WaitForAllItems must still return
            // true. This shows a failing item counts as finished.
            using (WorkerThreadPool pool = new WorkerThreadPool(1, "test"))
            {
                pool.QueueUserWorkItem(delegate { throw new InvalidOperationException("item fails"); });
                Assert.True(pool.WaitForAllItems(10000));
                // Both averages must still come out between 0 and 10000 after the throwing item.
                Assert.InRange(pool.AverageProcessingTime, 0, 10000);
                Assert.InRange(pool.AverageTotalTime, 0, 10000);
            }
        }

        [Fact]
        public void FileVaultAddsListsReadsAndDeletesAFile()
        {
            FileVault vault = new FileVault();
            // A new directory name on every run keeps the vault's a.txt from clashing with files
            // left by earlier runs.
            string dir = "vault" + Guid.NewGuid().ToString("N");
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "content");
            using (FileStream stream = File.OpenRead(source))
            {
                // AddFile copies the open stream into the vault under a.txt and returns true when
                // it succeeds.
                Assert.True(vault.AddFile("a.txt", stream, dir));
            }
            Assert.Contains("a.txt", vault.ListFiles(dir));
            // The StreamReader disposes the stream returned by ReadFile once the content has been
            // read.
            using (StreamReader reader = new StreamReader(vault.ReadFile("a.txt", dir)))
            {
                Assert.Equal("content", reader.ReadToEnd());
            }
            vault.DeleteFile("a.txt", dir);
            Assert.False(vault.FileExists("a.txt", dir));
        }

        /// <summary>
        /// Each Read returns at most 100 bytes. A 3000-byte file therefore needs at least 30 reads,
        /// and a copy that stops after one read would store only 100 bytes.
        /// </summary>
        class StreamReadInPieces : FileStream
        {
            public StreamReadInPieces(string path) : base(path, FileMode.Open, FileAccess.Read) { }
            public override int Read(byte[] array, int offset, int count) { return base.Read(array, offset, Math.Min(count, 100)); }
        }

        [Fact]
        public void FileVaultStoresAllOfAStreamThatReadsInPieces()
        {
            FileVault vault = new FileVault();
            string dir = "vault" + Guid.NewGuid().ToString("N");
            string source = Path.GetTempFileName();
            File.WriteAllText(source, new string('x', 3000));
            using (FileStream stream = new StreamReadInPieces(source))
            {
                Assert.True(vault.AddFile("a.txt", stream, dir));
            }
            // The stored file must hold all 3000 bytes.
            Assert.Equal(3000, new FileInfo(vault.GetFullFilename("a.txt", dir)).Length);
            vault.DeleteFile("a.txt", dir);
        }

        [Fact]
        public void DnsComponentResolvesLocalhostBothWaysAndRejectsUnknownNames()
        {
            // Uses the real DnsComponent, so this test depends on the machine's resolver knowing
            // localhost.
            DnsComponent dns = new DnsComponent();
            Assert.Contains(IPAddress.Loopback, dns.GetHostAddresses("localhost"));
            Assert.Equal("localhost", dns.GetHostEntry(IPAddress.Loopback).HostName);
            // Names under the reserved .invalid top-level domain never resolve, so the forward
            // look-up must throw DnsException.
            Assert.Throws<DnsException>(() => dns.GetHostEntry("no-such-host.invalid"));
        }

        /// <summary>
        /// A dual-stack look-up: the IPv6 address comes first.
        /// </summary>
        class DualStackDns : IDns
        {
            public bool Enabled { get; set; }
            public string GetHostName() { return "localhost"; }
            /// <summary>
            /// The reverse look-up returns null here. This test only needs the forward results.
            /// </summary>
            public IPHostEntry GetHostEntry(IPAddress ipAddr) { return null; }
            public IPHostEntry GetHostEntry(string name) { return new IPHostEntry { HostName = name, AddressList = GetHostAddresses(name) }; }
            /// <summary>
            /// The IPv6 loopback is listed first and the IPv4 loopback second.
            /// </summary>
            public IPAddress[] GetHostAddresses(string name) { return new[] { IPAddress.IPv6Loopback, IPAddress.Loopback }; }
        }

        [Fact]
        public void HostnameResolverTakesTheIpv4AddressOfADualStackName()
        {
            NetworkNode node = new NetworkNode { Hostname = "printer.example" };
            // The IPv4 address comes second in the look-up result, but the resolver must still
            // store it as AddressIpv4.
            new ResolverMethodHostnameComponent(new DualStackDns(), null).ResolveNode(node, null);
            Assert.Equal(IPAddress.Loopback, node.AddressIpv4);
        }

        [Fact]
        public void EqualAddressesAreOneKey()
        {
            // Two IPV4Address objects built from the same text must compare equal and hash alike,
            // so the second one finds the first in the set.
            HashSet<AbstractIPAddress> addresses = new HashSet<AbstractIPAddress> { new IPV4Address("192.0.2.1") };
            Assert.True(addresses.Contains(new IPV4Address("192.0.2.1")));
            // The same address with a port given is a different key.
            Assert.False(addresses.Contains(new IPV4Address("192.0.2.1", JetDirectPort.PORT_1)));
        }

        [Fact]
        public void IPThrottleLetsConcurrentCallersThroughThenTimesOut()
        {
            IPThrottle throttle = new IPThrottle();
            // ConcurrentAccess is how many callers WaitOne lets through at once for one address.
            int allowed = throttle.ConcurrentAccess;
            // A random last octet makes it unlikely that the address matches one used in an
            // earlier run.
            string address = "192.0.2." + new Random().Next(1, 250);
            // Each of these calls takes one slot without any release, which uses up every slot the
            // address allows.
            for (int i = 0; i < allowed; i++)
            {
                throttle.WaitOne(address, TimeSpan.FromMilliseconds(100));
            }
            // With every slot held, one more caller waits 100 ms and then gets a TimeoutException.
            Assert.Throws<TimeoutException>(() => throttle.WaitOne(address, TimeSpan.FromMilliseconds(100)));
            // Releasing one slot lets the next WaitOne through within its 100 ms.
            throttle.Release(address);
            throttle.WaitOne(address, TimeSpan.FromMilliseconds(100));
        }
    }
}

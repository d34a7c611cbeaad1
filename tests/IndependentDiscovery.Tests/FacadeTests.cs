/*
 * Tests DiscoveryFacade requests against one SNMP printer that SinglePortPrinterFixture starts for
 * the class: IP ranges, address lists, quick find, cancellation, logging level, configuration
 * refresh and bounded settings. It also runs model-level checks on IpRange, NetworkNodeCollection
 * and Database. Each request reports to a Recorder, whose Wait blocks until the request ends and
 * returns that recorder for chained assertions. Tests that change ResolverMethodDevice.SkipSnmpV1
 * set it back to no in finally, because the item lives in the shared ConfigurationHelper and would
 * otherwise change later runs. NotificationSliceTests uses a separate two-port printer to check
 * how tickets are batched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using IXVEVO.IndependentDiscovery;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IpRange = IXVEVO.Imaging.Wjp.Discovery.Client.IpRange;
using NetworkNode = IXVEVO.Imaging.Wjp.Discovery.Client.NetworkNode;
using NetworkNodeCollection = IXVEVO.Imaging.Wjp.Discovery.Client.NetworkNodeCollection;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public sealed class SinglePortPrinterFixture : IDisposable
    {
        private readonly StandIn printer = new StandIn("snmpd/start.sh");
        public void Dispose() { printer.Dispose(); }
    }

    public class FacadeTests : IClassFixture<SinglePortPrinterFixture>
    {
        /// <summary>
        /// Builds a one-entry range collection from start and end text without validating it, so
        /// malformed ranges reach the facade, as InvalidRequestsAreRefused needs.
        /// </summary>
        public static IPRangeCollection Range(string start, string end)
        {
            IPRangeCollection ranges = new IPRangeCollection();
            ranges.Add(new IPRange { StartIpAddress = start, EndIpAddress = end });
            return ranges;
        }

        public static DiscoveryCredentials Community(string community)
        {
            // Only the v1 community list is set, and the other credential members keep their
            // defaults.
            return new DiscoveryCredentials { snmpV1credentials = new List<string> { community } };
        }

        [Fact]
        public void IpRangeDiscoveryFindsTheStandInPrinter()
        {
            Guid id = Guid.NewGuid();
            Recorder recorder = new Recorder();
            // The range covers three addresses, but only the first answers, so there is exactly
            // one ticket and a TotalCount of 1.
            new DiscoveryFacade().StartDiscovery(id, Range("127.0.0.1", "127.0.0.3"), Community("public"), recorder);
            recorder.Wait();

            Assert.Equal(DiscoveryResult.Success, recorder.Result);
            Assert.Equal(1, recorder.TotalCount);
            var ticket = Assert.Single(recorder.Tickets);
            Assert.Equal("HP LaserJet P3015", ticket.ModelName);
            Assert.Equal("CNB1A23456", ticket.SerialNumber);
            Assert.Equal("001B78AABBCC", ticket.MacAddress);
            Assert.Equal("127.0.0.1", ticket.IPv4Address);
            Assert.Equal(id, ticket.DiscoveryID);
        }

        [Fact]
        public void IpRangeWalksTheAddressesLastGivenAndEqualsLeavesTheWalkAlone()
        {
            IpRange range = new IpRange(IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.3"));
            range.StartAddress = "10.0.0.2";
            range.EndAddress = "10.0.0.5";
            Assert.Equal(4, range.Count);

            IpRange same = new IpRange(IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.5"));
            Assert.True(range.MoveNext());
            // After one MoveNext, range still equals same, so Equals compares bounds, not walk
            // position. range then moves on to .3, while same, untouched by the comparison, starts
            // at .2.
            Assert.True(range.Equals(same));
            Assert.True(range.MoveNext());
            Assert.Equal(IPAddress.Parse("10.0.0.3"), range.Current);
            Assert.True(same.MoveNext());
            Assert.Equal(IPAddress.Parse("10.0.0.2"), same.Current);
        }

        [Fact]
        public void V3CredentialsAloneFindThePrinter()
        {
            DiscoveryCredentials credentials = new DiscoveryCredentials
            {
                snmpV3credentials = new List<SnmpV3Credential> { new SnmpV3Credential {
                    userName = "printer-sha", authPassword = "shapassword", privPassword = "aespassword",
                    snmpV3AuthenticationProtocolType = SnmpV3AuthenticationProtocolType.SHA,
                    snmpV3PrivacyProtocolType = SnmpV3PrivacyProtocolType.AES } }
            };
            // The device resolver also tries the default community; skipping v1 leaves v3 alone.
            Set("ResolverMethodDevice.SkipSnmpV1", "yes");
            try
            {
                Recorder recorder = new Recorder();
                new DiscoveryFacade().StartDiscovery(Guid.NewGuid(), Range("127.0.0.1", "127.0.0.1"), credentials, recorder);
                // With v1 skipped, only the SHA/AES v3 user can reach the printer, so the serial
                // number proves the v3 path worked.
                Assert.Equal("CNB1A23456", Assert.Single(recorder.Wait().Tickets).SerialNumber);
            }
            finally
            {
                Set("ResolverMethodDevice.SkipSnmpV1", "no");
            }
        }

        [Fact]
        public void InvalidRequestsAreRefused()
        {
            DiscoveryFacade facade = new DiscoveryFacade();
            Recorder recorder = new Recorder();
            // Guid.Empty and a null collection fail as argument errors. An empty collection, an
            // octet above 255, an end below the start and a range starting at 0.x fail as
            // EAPDiscoveryException.
            Assert.Throws<ArgumentException>(() => facade.StartDiscovery(Guid.Empty, Range("127.0.0.1", "127.0.0.1"), null, recorder));
            Assert.Throws<ArgumentNullException>(() => facade.StartDiscovery(Guid.NewGuid(), (IPRangeCollection)null, null, recorder));
            Assert.Throws<EAPDiscoveryException>(() => facade.StartDiscovery(Guid.NewGuid(), new IPRangeCollection(), null, recorder));
            foreach (IPRangeCollection invalid in new[] { Range("300.1.1.1", "300.1.1.2"), Range("10.0.0.9", "10.0.0.1"), Range("0.1.1.1", "0.1.1.2") })
            {
                Assert.Throws<EAPDiscoveryException>(() => facade.StartDiscovery(Guid.NewGuid(), invalid, null, recorder));
            }
            // Cancelling an id that was never started also throws rather than being ignored.
            Assert.Throws<EAPDiscoveryException>(() => facade.CancelDiscovery(Guid.NewGuid()));
        }

        [Fact]
        public void CancelStopsTheRunningRequestAndDropsAQueuedOne()
        {
            DiscoveryFacade facade = new DiscoveryFacade();
            Recorder running = new Recorder(), next = new Recorder(), dropped = new Recorder();
            Guid runningId = Guid.NewGuid(), droppedId = Guid.NewGuid();
            // The 30-address range keeps the first request busy long enough to be cancelled
            // mid-run. The next two requests are queued behind it.
            facade.StartDiscovery(runningId, Range("127.0.0.1", "127.0.0.30"), Community("public"), running);
            facade.StartDiscovery(Guid.NewGuid(), Range("127.0.0.1", "127.0.0.1"), Community("public"), next);
            facade.StartDiscovery(droppedId, Range("127.0.0.1", "127.0.0.1"), Community("public"), dropped);
            // Cancelling a request that is still queued drops it, so it ends Canceled with no
            // tickets.
            facade.CancelDiscovery(droppedId);
            // Monitor.Wait needs the recorder's lock and returns when the recorder is pulsed. The
            // loop rechecks the count after every wake-up, and the assertion fails the test if 120
            // seconds pass without a pulse.
            lock (running)
            {
                while (running.Tickets.Count == 0) Assert.True(Monitor.Wait(running, 120000));
            }
            // Cancelling after the first address has produced its ticket ends the run as Stopped,
            // not Canceled, and the delivered ticket still counts, so TotalCount is 1.
            facade.CancelDiscovery(runningId);

            Assert.Equal(DiscoveryResult.Stopped, running.Wait().Result);
            Assert.Equal(1, running.TotalCount);
            Assert.Equal(DiscoveryResult.Success, next.Wait().Result);
            Assert.Single(next.Tickets);
            Assert.Equal(DiscoveryResult.Canceled, dropped.Wait().Result);
            Assert.Empty(dropped.Tickets);
            // Every request completes exactly once, whether it succeeded, was stopped or was
            // dropped.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { running.Completions, next.Completions, dropped.Completions });
            facade.CancelAllDiscovery();
        }

        [Fact]
        public void SpecifiedAddressesFindThePrinterOnce()
        {
            foreach (string address in new[] { "127.0.0.1", "localhost" })
            {
                Recorder recorder = new Recorder();
                // The address and localhost both reach the printer. The second address never
                // answers and adds nothing, so each run gives one ticket at the loopback address.
                new DiscoveryFacade().StartDiscovery(Guid.NewGuid(), new List<string> { address, "127.0.0.9" }, Community("public"), recorder);
                Assert.Equal(DiscoveryResult.Success, recorder.Wait().Result);
                Assert.Equal("127.0.0.1", Assert.Single(recorder.Tickets).IPv4Address);
            }
        }

        [Fact]
        public void NodeLookUpsFindAReplacedNodeAndPassNodesWithoutAName()
        {
            NetworkNodeCollection nodes = new NetworkNodeCollection { new NetworkNode("192.0.2.1") };
            NetworkNode replacement = new NetworkNode("192.0.2.2");
            // Replacing an element through the indexer must also update the IPv4 look-up: the new
            // node is found, and the old address no longer is.
            nodes[0] = replacement;
            Assert.Same(replacement, nodes.NodeOfIPv4Address(new NetworkNode("192.0.2.2")));
            Assert.Null(nodes.NodeOfIPv4Address(new NetworkNode("192.0.2.1")));

            Database table = new Database();
            table.AddNetworkNode(new NetworkNode("192.0.2.1"));
            NetworkNode named = new NetworkNode("192.0.2.2") { Hostname = "printer01" };
            table.AddNetworkNode(named);
            // The look-up passes over the node without a host name, which would fail on a null
            // name otherwise. It matches printer01 ignoring case.
            Assert.Same(named, table.FindByHostname("PRINTER01"));
        }

        [Fact]
        public void QuickFindFindsOnePrinterOrFails()
        {
            DiscoveryFacade facade = new DiscoveryFacade();
            foreach (string address in new[] { "127.0.0.1", "localhost" })
            {
                Recorder found = new Recorder();
                // One facade serves several QuickFind calls, by address and by host name, and each
                // finds exactly the one printer.
                facade.QuickFind(Guid.NewGuid(), address, Community("public"), found);
                Assert.Equal(DiscoveryResult.Success, found.Wait().Result);
                Assert.Equal(1, found.TotalCount);
                Assert.Equal("CNB1A23456", Assert.Single(found.Tickets).SerialNumber);
            }
            Recorder missing = new Recorder();
            facade.QuickFind(Guid.NewGuid(), "127.0.0.9", Community("public"), missing);
            // An address with no printer does not throw. It ends as Failure with a count of 0,
            // while text that is not an address throws at once.
            Assert.Equal(DiscoveryResult.Failure, missing.Wait().Result);
            Assert.Equal(0, missing.TotalCount);
            Assert.Throws<EAPDiscoveryException>(() => facade.QuickFind(Guid.NewGuid(), "not an address!", Community("public"), new Recorder()));
        }

        [Fact]
        public void LoggingLevelReadsBackAndFiltersWhatIsLogged()
        {
            MemoryAppender appender = new MemoryAppender();
            // The MemoryAppender on the root logger captures events so the test can count what
            // passes each level.
            BasicConfigurator.Configure(appender);
            ITracer tracer = InstrumentationFactory.CreateTracer(typeof(FacadeTests));
            try
            {
                foreach (LogLevel level in new[] { LogLevel.DEBUG, LogLevel.INFO, LogLevel.WARN, LogLevel.ERROR, LogLevel.NONE })
                {
                    DiscoveryFacade.LoggingLevel = level;
                    Assert.Equal(level, DiscoveryFacade.LoggingLevel);
                    appender.Clear();
                    tracer.Debug("debug");
                    tracer.Info("info");
                    tracer.Warning("warn");
                    tracer.Error("error");
                    // DEBUG through NONE must have values 0 to 4, so 4 - level counts the messages
                    // that pass. For example, WARN lets warn and error through, which is 2.
                    Assert.Equal(4 - (int)level, appender.GetEvents().Length);
                }
            }
            finally
            {
                // Restores DEBUG and resets log4net for both assemblies, so neither the level nor
                // the appender carries into other tests.
                DiscoveryFacade.LoggingLevel = LogLevel.DEBUG;
                log4net.LogManager.ResetConfiguration(typeof(Recorder).Assembly);
                log4net.LogManager.ResetConfiguration(typeof(DiscoveryFacade).Assembly);
            }
        }

        [Fact]
        public void RefreshedRunsPickUpAChangedConfigurationFile()
        {
            // RefreshConfigurationItems makes each run reread the configuration, so the file
            // edited between runs takes effect.
            DiscoveryFacade facade = new DiscoveryFacade { RefreshConfigurationItems = true };
            try
            {
                foreach (string skipV1 in new[] { "yes", "no" })
                {
                    // The in-memory item is set to something other than yes or no first, so the
                    // outcome can only come from the value written to the file.
                    Set("ResolverMethodDevice.SkipSnmpV1", "unset");
                    // As an administrator would, in the file itself.
                    string file = DirectoryFinder.GetDynamicConfigDirectory("DiscoverySettings.config.xml");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    foreach (XmlElement property in doc.GetElementsByTagName("property"))
                    {
                        // Only the value child of the property whose name attribute is
                        // ResolverMethodDevice.SkipSnmpV1 is rewritten. All other properties are
                        // saved unchanged.
                        if (property.GetAttribute("name") == "ResolverMethodDevice.SkipSnmpV1") property["value"].InnerText = skipV1;
                    }
                    doc.Save(file);

                    Recorder recorder = new Recorder();
                    facade.StartDiscovery(Guid.NewGuid(), Range("127.0.0.1", "127.0.0.1"), Community("public"), recorder);
                    // With yes, the v1 community is skipped and nothing is found. With no, the
                    // printer gives one ticket.
                    Assert.Equal(skipV1 == "yes" ? 0 : 1, recorder.Wait().TotalCount);
                }
            }
            finally
            {
                Set("ResolverMethodDevice.SkipSnmpV1", "no");
            }
        }

        private static void Set(string name, string value)
        {
            // The item goes into the process-wide ConfigurationHelper, so it stays in force for
            // every facade until it is set again.
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(name, null) { StringValue = value });
        }

        [Fact]
        public void ThreadPoolSizeAndNotificationSliceKeepTheirValueOutsideTheirBounds()
        {
            DiscoveryFacade facade = new DiscoveryFacade { ThreadPoolSize = 200, NotificationSlice = 5 };
            facade.ThreadPoolSize = 127;
            facade.ThreadPoolSize = 1025;
            facade.NotificationSlice = 0;
            facade.NotificationSlice = 1001;
            // Each out-of-range assignment, 127 and 1025 for the pool and 0 and 1001 for the
            // slice, is ignored, so the values 200 and 5 set at construction remain.
            Assert.Equal(200, facade.ThreadPoolSize);
            Assert.Equal(5, facade.NotificationSlice);
        }
    }

    public sealed class TwoPortPrinterFixture : IDisposable
    {
        /// <summary>
        /// Started with twoport, the printer gives two tickets for a single address, which is what
        /// makes batching visible.
        /// </summary>
        private readonly StandIn printer = new StandIn("snmpd/start.sh", "twoport");
        public void Dispose() { printer.Dispose(); }
    }

    public class NotificationSliceTests : IClassFixture<TwoPortPrinterFixture>
    {
        [Theory]
        [InlineData(1, new[] { 1, 1 })]
        [InlineData(2, new[] { 2 })]
        public void TicketsArriveInBatchesOfTheSlice(int slice, int[] batches)
        {
            Recorder recorder = new Recorder();
            new DiscoveryFacade { NotificationSlice = slice }.StartDiscovery(Guid.NewGuid(), FacadeTests.Range("127.0.0.1", "127.0.0.1"), FacadeTests.Community("public"), recorder);
            Assert.Equal(2, recorder.Wait().TotalCount);
            // With a slice of 1, the two tickets arrive in two batches of one. With a slice of 2,
            // they arrive together in one batch.
            Assert.Equal(batches, recorder.Batches.Select(b => b.Count));
        }
    }
}

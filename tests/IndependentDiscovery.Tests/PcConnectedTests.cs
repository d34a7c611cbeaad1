/*
 * Runs full discoveries through DiscoveryFacade against agent processes started by StandIn on the
 * loopback address, and checks the tickets handed back to a Recorder. PcConnectedTests turns
 * PC-connect discovery off and on and checks the proxy tickets for printers behind a PC. It also
 * checks that the proxy resolver uses whatever default settings it holds at the time of the call.
 * OidTests passes a custom map of OIDs with a list of supported models and checks which values
 * each ticket returns. The last test checks the one-watt check on a sleeping agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.IndependentDiscovery;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moab.Resolver.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public class PcConnectedTests
    {
        public PcConnectedTests()
        {
            // xUnit builds a new instance for each test, so these static NetMfp settings are set
            // again before every test.
            NetMfp.NumberProbeTransmissions = 1;
            NetMfp.ReceiveTimeout = 1000;
        }

        /// <summary>
        /// Runs one discovery over a range of just the loopback address, using the community
        /// "public", with PC-connect discovery set by the flag. It returns the recorder once the
        /// discovery has completed and all counted tickets have arrived.
        /// </summary>
        static Recorder Discover(bool pcConnect)
        {
            Recorder recorder = new Recorder();
            new DiscoveryFacade { EnablePCConnectDiscovery = pcConnect }.StartDiscovery(Guid.NewGuid(), FacadeTests.Range("127.0.0.1", "127.0.0.1"), FacadeTests.Community("public"), recorder);
            return recorder.Wait();
        }

        [Fact]
        public void APcsProxyAgentYieldsATicketForThePrinterOnEachConnectedPortOnlyWhenEnabled()
        {
            using (new StandIn("snmpd/start.sh", "pc"))
            {
                // With PC-connect discovery off, the proxy agent yields no tickets at all.
                Assert.Empty(Discover(false).Tickets);
                // Sorting by port makes the asserts below independent of the order in which
                // tickets arrive.
                var tickets = Discover(true).Tickets.OrderBy(t => t.Port).ToList();
                Assert.Equal(new[] { "Example Printer 10", "Example Printer 20" }, tickets.Select(t => t.ModelName));
                Assert.Equal(new[] { "EXPC000001", "EXPC000002" }, tickets.Select(t => t.SerialNumber));
                // Each connected port gives its own ticket: port 1 and port 2, each with its own
                // model and serial.
                Assert.Equal(new[] { 1, 2 }, tickets.Select(t => t.Port));
                Assert.All(tickets, t => Assert.Equal("DEV_HP_PROXY", t.DeviceType));
            }
        }

        [Fact]
        public void APcAnsweringTheProbeOnItsProxyPortYieldsATicketOnlyWhenEnabled()
        {
            using (new StandIn("wsprinter/start.sh", "--port", "27893", "--no-multicast", "--proxied", "--ledm", "--position", "1", "--model", "ExamplePrinter30", "--serial", "EXPC000003"))
            {
                Assert.Empty(Discover(false).Tickets);
                // Assert.Single fails unless exactly one ticket arrives, and it returns that
                // ticket.
                var ticket = Assert.Single(Discover(true).Tickets);
                Assert.Equal("ExamplePrinter30", ticket.ModelName);
                Assert.Equal("EXPC000003", ticket.SerialNumber);
                Assert.Equal("DEV_HP_LEDM_PROXY", ticket.DeviceType);
            }
        }

        [Fact]
        public void APrinterFoundBehindThePcByBothProbesGivesOneTicket()
        {
            // The second process reports the same model and serial as the agent's port-1 printer
            // (see 463 and 464).
            using (new StandIn("snmpd/start.sh", "pc"))
            using (new StandIn("wsprinter/start.sh", "--port", "27893", "--no-multicast", "--proxied", "--ledm", "--model", "Example Printer 10", "--serial", "EXPC000001"))
            {
                var tickets = Discover(true).Tickets.OrderBy(t => t.SerialNumber).ToList();
                // Sorted by serial, port 1's printer appears once, as DEV_HP_LEDM_PROXY, and port
                // 2's once, as DEV_HP_PROXY. That makes two tickets, not three.
                Assert.Equal(new[] { "DEV_HP_LEDM_PROXY", "DEV_HP_PROXY" }, tickets.Select(t => t.DeviceType));
                Assert.Equal(new[] { "EXPC000001", "EXPC000002" }, tickets.Select(t => t.SerialNumber));
            }
        }

        [Fact]
        public void TheProxyResolverAsksAtTheSnmpPortOfNewDefaultSettings()
        {
            using (new StandIn("snmpd/start.sh", "pc"))
            {
                // Builds the proxy resolver directly, with its own router, throttle and DNS
                // component, outside the facade.
                EventRouter router = new EventRouter();
                ResolverMethodHpProxyComponent proxy = new ResolverMethodHpProxyComponent(new Snmp(router, new IPThrottle(), new DnsComponent()), router, null);
                // The defaults in place before the test are saved so the finally block can put
                // them back.
                ResolverSettings saved = proxy.DefaultSettings;
                // With its starting defaults, the resolver must get an answer from the agent.
                Assert.NotNull(proxy.ResolveNode(new NetworkNode("127.0.0.1"), null));
                try
                {
                    // No answer is expected at port 1161, so a null result shows the resolver
                    // takes its port from the new DefaultSettings at call time. The 300 timeout
                    // keeps that failed call short.
                    proxy.DefaultSettings = new ResolverSettingsDevice { SnmpPort = 1161, SnmpTimeout = 300 };
                    Assert.Null(proxy.ResolveNode(new NetworkNode("127.0.0.1"), null));
                }
                finally
                {
                    // Restoring the saved defaults keeps the changed port from carrying over to
                    // later uses of this resolver.
                    proxy.DefaultSettings = saved;
                }
            }
        }
    }

    public class OidTests
    {
        /// <summary>
        /// The resolved keys in the tests below show how each type is answered. The two GetNext
        /// entries come back under the next OID, which has a trailing .0. The multi-vendor entries
        /// come back under the OID as asked, except for a supported model.
        /// </summary>
        static readonly Dictionary<string, OidType> Oids = new Dictionary<string, OidType>
        {
            { "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.2", OidType.HP },     // HP model name, asked with GetNext
            { "1.3.6.1.2.1.1.5", OidType.Common },                   // sysName, asked with GetNext
            { "1.3.6.1.2.1.1.1.0", OidType.MultiVendor },            // sysDescr, asked with Get
            { "1.3.6.1.2.1.2.2.1.6.1", OidType.MultiVendorHex },     // ifPhysAddress, asked with Get
        };

        /// <summary>
        /// Starts the default agent, runs one discovery with Oids and the given supported models,
        /// and returns the ResolvedOids of the single ticket. The agent is stopped when the method
        /// returns.
        /// </summary>
        static Dictionary<string, string> ResolvedOids(params string[] supportedModels)
        {
            using (new StandIn("snmpd/start.sh"))
            {
                Recorder recorder = new Recorder();
                new DiscoveryFacade().StartDiscovery(Guid.NewGuid(), FacadeTests.Range("127.0.0.1", "127.0.0.1"), FacadeTests.Community("public"), recorder, Oids, supportedModels);
                return Assert.Single(recorder.Wait().Tickets).ResolvedOids;
            }
        }

        [Fact]
        public void APrinterOutsideTheSupportedModelsReturnsTheMultiVendorOids()
        {
            // For a model that is not in the list, only the two multi-vendor entries come back,
            // and the MAC keeps its colon separators.
            var oids = ResolvedOids("Example Other Model");
            Assert.Equal("HP ETHERNET MULTI-ENVIRONMENT,ROM none,JETDIRECT,JD153,EEPROM JSI24090012", oids["1.3.6.1.2.1.1.1.0"]);
            Assert.Equal("00:1B:78:AA:BB:CC", oids["1.3.6.1.2.1.2.2.1.6.1"]);
            Assert.Equal(2, oids.Count);
        }

        [Fact]
        public void APrinterOfASupportedModelReturnsTheHpAndCommonOidsAndItsMac()
        {
            // The lower-case entry matches the model name asserted at 550, which shows the match
            // ignores case.
            var oids = ResolvedOids("hp laserjet p3015");
            Assert.Equal("HP LaserJet P3015", oids["1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.2.0"]);
            Assert.Equal("NPI0A1B2C", oids["1.3.6.1.2.1.1.5.0"]);
            // For a supported model, the MAC comes back under the shorter OID without its trailing
            // .1, as bare hex digits. Together with the two GetNext values, that makes three
            // entries.
            Assert.Equal("001B78AABBCC", oids["1.3.6.1.2.1.2.2.1.6"]);
            Assert.Equal(3, oids.Count);
        }

        [Fact]
        public void TheOneWattCheckWakesAndFindsASleepingPrinter()
        {
            using (new StandIn("snmpd/start.sh", "sleeping"))
            {
                Recorder recorder = new Recorder();
                // With OneWattCheckNeeded set, the discovery must still find the agent started as
                // "sleeping" and return its one ticket.
                new DiscoveryFacade { OneWattCheckNeeded = true }.StartDiscovery(Guid.NewGuid(), FacadeTests.Range("127.0.0.1", "127.0.0.1"), FacadeTests.Community("public"), recorder);
                Assert.Equal("CNB1A23456", Assert.Single(recorder.Wait().Tickets).SerialNumber);
            }
        }
    }
}

/*
 * Runs whole auto discoveries through DiscoveryFacade against printers started by StandIns, and
 * checks which tickets broadcast, SLP, WS-Discovery and directory searches each contribute.
 * AutoPrintersFixture keeps one SNMP printer up for the whole class, and each test starts the
 * extra services it needs. Run starts a discovery with a fresh id, waits on a Recorder, and
 * returns sorted address-and-model strings, so results compare regardless of arrival order.
 */
using System;
using System.Linq;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.IndependentDiscovery;
using DiscoveryResult = IXVEVO.IndependentDiscovery.DiscoveryResult;
using Xunit;

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// xUnit creates this once for the class and disposes it after the last test, so the printer is
    /// shared by all tests here.
    /// </summary>
    public sealed class AutoPrintersFixture : IDisposable
    {
        // The stand-in printer, answering also at the addresses of stubs/snmpd/auto.conf.
        private readonly StandIn printer = new StandIn("snmpd/start.sh", "auto");
        public void Dispose() { printer.Dispose(); }
    }

    /// <summary>
    /// Auto discovery always broadcasts; above 0 hops it also multicasts (SLP, WS-Discovery), and with
    /// a directory path it searches the directory's print queues.
    /// </summary>
    public class AutoDiscoveryTests : IClassFixture<AutoPrintersFixture>
    {
        static string[] Run(DiscoveryFacade facade, string ldapTree, bool skipAd, int hops, DiscoveryCredentials credentials)
        {
            Guid id = Guid.NewGuid();
            Recorder recorder = new Recorder();
            facade.StartDiscovery(id, ldapTree, skipAd, hops, credentials, recorder);
            recorder.Wait(240);

            // The TotalCount the facade reports must equal the tickets actually delivered, and
            // every ticket must carry the id this run started with.
            Assert.Equal(DiscoveryResult.Success, recorder.Result);
            Assert.Equal(recorder.Tickets.Count, recorder.TotalCount);
            Assert.All(recorder.Tickets, t => Assert.Equal(id, t.DiscoveryID));
            return recorder.Tickets.Select(t => t.IPv4Address + " " + t.ModelName).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void BroadcastSlpAndWsDiscoveryFindTheirPrinters()
        {
            using (new StandIn("snmpbroadcast/start.sh"))
            using (new StandIn("slp/start.sh"))
            using (new StandIn("wsprinter/start.sh", "--addr", "127.0.0.4"))
            {
                // With 1 hop, multicast runs alongside broadcast. skipAd is true, so no directory
                // is searched. The WS printer answers at its own address.
                Assert.Equal(new[] { "127.0.0.1 HP LaserJet P3015", "127.0.0.3 HP LaserJet P3015", "127.0.0.4 Example LaserPrinter 4000" },
                    Run(new DiscoveryFacade(), null, true, 1, FacadeTests.Community("public")));
            }
        }

        [Fact]
        public void ABroadcastGivenOtherSettingsThrowsAndIsLeftStopped()
        {
            // The broadcast method is taken by name from the shared manager. Given SLP multicast
            // settings, it throws DiscoveryException, and its state must be Stopped afterwards,
            // not left running.
            IDiscoveryMethod broadcast = IndyDiscovery.Instance.DiscoveryManager.GetDiscoveryMethods().Single(m => m.MethodName == "IP Broadcast");
            Assert.Throws<DiscoveryException>(() => broadcast.StartDiscovery(new DiscoverySettingsSlpMulticast(null, 1), null));
            Assert.Equal(MethodState.Stopped, broadcast.DiscoveryState);
        }

        [Fact]
        public void ADirectoryPathAddsItsPrintQueues()
        {
            using (new StandIn("ldap/start.sh", "10389"))
            {
                // With 0 hops and skipAd false, broadcast is joined by the search of ou=Printers.
                // The expected list has one ticket per address.
                Assert.Equal(new[] { "127.0.0.1 HP LaserJet P3015", "127.0.0.2 HP LaserJet P3015" },
                    Run(new DiscoveryFacade(), "LDAP://127.0.0.1:10389/ou=Printers,dc=example,dc=test", false, 0, FacadeTests.Community("public")));
            }
        }

        [Fact]
        public void TheDirectoryMockAddsItsPrintQueues()
        {
            DiscoveryCredentials credentials = new DiscoveryCredentials { domainName = "asiapacific", userName = "mockadmin", password = "PASSWORD_PLACEHOLDER" };
            // EnableADMock sends the directory search to the facade's mock rather than a server.
            // This path and these credentials yield two print queues.
            Assert.Equal(new[] { "203.0.113.51 HP LaserJet P3015", "203.0.113.52 HP LaserJet P3015" },
                Run(new DiscoveryFacade { EnableADMock = true }, "ldap://directorymock.example", false, 0, credentials));
        }
    }
}

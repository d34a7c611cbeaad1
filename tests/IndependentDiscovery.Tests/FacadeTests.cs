using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.IndependentDiscovery;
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
        public static IPRangeCollection Range(string start, string end)
        {
            IPRangeCollection ranges = new IPRangeCollection();
            ranges.Add(new IPRange { StartIpAddress = start, EndIpAddress = end });
            return ranges;
        }

        public static DiscoveryCredentials Community(string community)
        {
            return new DiscoveryCredentials { snmpV1credentials = new List<string> { community } };
        }

        [Fact]
        public void IpRangeDiscoveryFindsTheStandInPrinter()
        {
            Guid id = Guid.NewGuid();
            Recorder recorder = new Recorder();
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
        public void V3CredentialsAloneFindThePrinter()
        {
            DiscoveryCredentials credentials = new DiscoveryCredentials
            {
                snmpV3credentials = new List<SnmpV3Credential> { new SnmpV3Credential {
                    userName = "printer-sha", authPassword = "shapassword", privPassword = "aespassword",
                    snmpV3AuthenticationProtocolType = SnmpV3AuthenticationProtocolType.SHA,
                    snmpV3PrivacyProtocolType = SnmpV3PrivacyProtocolType.AES } }
            };
            Recorder recorder = new Recorder();
            new DiscoveryFacade().StartDiscovery(Guid.NewGuid(), Range("127.0.0.1", "127.0.0.1"), credentials, recorder);
            Assert.Equal("CNB1A23456", Assert.Single(recorder.Wait().Tickets).SerialNumber);
        }

        [Fact]
        public void InvalidRequestsAreRefused()
        {
            DiscoveryFacade facade = new DiscoveryFacade();
            Recorder recorder = new Recorder();
            Assert.Throws<ArgumentException>(() => facade.StartDiscovery(Guid.Empty, Range("127.0.0.1", "127.0.0.1"), null, recorder));
            Assert.Throws<ArgumentNullException>(() => facade.StartDiscovery(Guid.NewGuid(), (IPRangeCollection)null, null, recorder));
            Assert.Throws<EAPDiscoveryException>(() => facade.StartDiscovery(Guid.NewGuid(), new IPRangeCollection(), null, recorder));
            foreach (IPRangeCollection invalid in new[] { Range("300.1.1.1", "300.1.1.2"), Range("10.0.0.9", "10.0.0.1"), Range("0.1.1.1", "0.1.1.2") })
            {
                Assert.Throws<EAPDiscoveryException>(() => facade.StartDiscovery(Guid.NewGuid(), invalid, null, recorder));
            }
            Assert.Throws<EAPDiscoveryException>(() => facade.CancelDiscovery(Guid.NewGuid()));
        }
    }
}

/*
 * Tests the Snmp component and SnmpNetworkDeviceResolver against an agent process on port 161 of
 * the loopback address. The agent is started by a class fixture, which xUnit creates once per test
 * class and disposes after the class's last test. SnmpTests covers raw Get and GetNext, v2c
 * errors, v3 authentication, packet encoding and v1 and v3 device resolution against the two-port
 * agent. OneWattTests runs against an agent started asleep and checks that it is woken and found.
 * Both classes are in the "printer" collection, so their fixtures, each binding port 161, never
 * run at the same time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moab.Resolver.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using Xunit;

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// The stand-in printer (snmpd on 127.0.0.1:161) for the tests of one class.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        /// <summary>
        /// The system description the agent returns, compared against by several tests.
        /// </summary>
        public const string SysDescr = "HP ETHERNET MULTI-ENVIRONMENT,ROM none,JETDIRECT,JD153,EEPROM JSI24090012";
        /// <summary>
        /// The "twoport" argument is what makes v1 resolution report two ports at 738.
        /// </summary>
        private readonly StandIn printer = new StandIn("snmpd/start.sh", "twoport");
        public void Dispose() { printer.Dispose(); }
    }

    [Collection("printer")]
    public class SnmpTests : IClassFixture<PrinterFixture>
    {
        private const string SysDescrOid = "1.3.6.1.2.1.1.1.0";
        /// <summary>
        /// xUnit builds a new SnmpTests instance per test, so every test gets its own Snmp, router
        /// and throttle.
        /// </summary>
        private readonly Snmp snmp = new Snmp(new EventRouter(), new IPThrottle(), new DnsComponent());

        /// <summary>
        /// Fills in the loopback address, a timeout of 1000 and 2 retries, adds each OID in order,
        /// and returns the same args object so that calls can be written inline.
        /// </summary>
        private static T Args<T>(T args, params string[] oids) where T : BaseSnmpArgs
        {
            args.Address = new IPV4Address("127.0.0.1");
            args.Timeout = 1000;
            args.Retries = 2;
            foreach (string oid in oids) args.Add(oid);
            return args;
        }

        [Fact]
        public void GetAndGetNextReturnTheAgentsValuesAndAMissingOidIsNoSuchName()
        {
            // One Get request asks for both OIDs, and each value is looked up by its own OID
            // together with its type.
            SnmpResults get = snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.Get), SysDescrOid, "1.3.6.1.4.1.11.2.4.3.8.3.2.0"));
            Assert.Equal(PrinterFixture.SysDescr, get[SysDescrOid].Value);
            Assert.Equal(SnmpValueType.OctetString, get[SysDescrOid].Type);
            Assert.Equal(1, get["1.3.6.1.4.1.11.2.4.3.8.3.2.0"].Value);
            Assert.Equal(SnmpValueType.Integer, get["1.3.6.1.4.1.11.2.4.3.8.3.2.0"].Type);

            // GetNext on the prefix returns the value filed under the next OID, which is
            // SysDescrOid, not under the OID asked for.
            SnmpResults next = snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.GetNext), "1.3.6.1.2.1.1.1"));
            Assert.Equal(PrinterFixture.SysDescr, next[SysDescrOid].Value);

            // A missing OID makes a v1 Get throw SnmpNoSuchNameException. The same request over
            // v2c at 686 does not throw, and marks the variable's Error as NoSuchName instead.
            Assert.Throws<SnmpNoSuchNameException>(() => snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.Get), "1.3.6.1.2.1.1.1.7")));
            SnmpResults v2 = snmp.SnmpRequest(Args(new Snmpv2cArgs(null, SnmpRequestType.Get), "1.3.6.1.2.1.1.1.7"));
            Assert.Equal(SnmpErrorType.NoSuchName, v2["1.3.6.1.2.1.1.1.7"].Error);
        }

        [Fact]
        public void V3RequestsNeedTheRightPasswords()
        {
            // Args leaves Type unset for v3 args, so the request type is set on the next line.
            Snmpv3Args sha = Args(new Snmpv3Args(), SysDescrOid);
            sha.Type = SnmpRequestType.Get;
            sha.Username = "printer-sha";
            sha.AuthPassword = "shapassword";
            sha.PrivatePassword = "aespassword";
            sha.AuthProtocolType = SnmpV3AuthenticationProtocolType.SHA;
            sha.PrivacyProtocolType = SnmpV3PrivacyProtocolType.AES;
            Assert.Equal(PrinterFixture.SysDescr, snmp.SnmpRequest(sha)[SysDescrOid].Value);

            sha.AuthPassword = "wrongpassword";
            // With a wrong auth password the agent gives no usable answer, so the request ends in
            // SnmpTimeoutException rather than in an authentication error.
            Assert.Throws<SnmpTimeoutException>(() => snmp.SnmpRequest(sha));
        }

        [Theory]
        [InlineData(SnmpVersionType.Version1)]
        [InlineData(SnmpVersionType.Version3)]
        public void EncodedPacketsAreAnswered(SnmpVersionType version)
        {
            // Encodes a Get for SysDescrOid with a null value, using the theory's version and the
            // community "public", and sends it over a plain UdpClient without going through
            // SnmpRequest.
            byte[] packet = snmp.CreateEncodedSnmpPacket(new SnmpVar(SysDescrOid, SnmpValueType.Null, null), SnmpRequestType.Get, version, "public");
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The 3000 ms receive timeout makes Receive throw instead of blocking when no
                // reply comes. Any non-empty reply passes.
                udp.Client.ReceiveTimeout = 3000;
                udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 161));
                IPEndPoint from = null;
                Assert.NotEmpty(udp.Receive(ref from));
            }
        }

        [Fact]
        public void AStringValueThatStartsWithItsEncodingMarkerKeepsOneMarker()
        {
            // Each string already starts with its two marker characters, and the encoded bytes
            // must contain those two once, followed by 'A', with no second pair added.
            Assert.Equal(new byte[] { 0x01, 0x15, (byte)'A' }, new SnmpVar(SysDescrOid, SnmpValueType.OctetString, "\u0001\u0015A").ValueBytes);
            Assert.Equal(new byte[] { 0xFD, 0xE8, (byte)'A' }, new SnmpVar(SysDescrOid, SnmpValueType.OctetString, "\u00FD\u00E8A").ValueBytes);
        }

        private NetworkNodeCollection Resolve(Func<SnmpNetworkDeviceResolver, NetworkNode, NetworkNodeCollection> resolve)
        {
            // Creates a new resolver (1000, 161, 3) on this test's Snmp and hands it, with a node
            // for the loopback address, to the lambda.
            return resolve(new SnmpNetworkDeviceResolver(1000, 161, 3, snmp), new NetworkNode("127.0.0.1"));
        }

        [Fact]
        public void ResolveNodeV1ReturnsTheStandInPrinter()
        {
            NetworkNodeCollection nodes = Resolve((r, n) => r.ResolveNodeV1(n, new SnmpV1GetCredential("public")));
            // The stand-in is a print server of two ports; v1 asks the second with community public.2.
            Assert.Equal(new[] { 1, 2 }, new[] { ((DeviceNode)nodes[0]).Port, ((DeviceNode)nodes[1]).Port });
            // The details below are checked on the port-1 node only.
            DeviceNode device = (DeviceNode)nodes[0];
            Assert.Equal("HP LaserJet P3015", device.DeviceModel);
            Assert.Equal("CNB1A23456", device.SerialNum);
            Assert.Equal("001B78AABBCC", device.AddressMac);
            Assert.Equal("20130703 07.170.0", device.PrinterFirmwareVersion);
            Assert.Equal("DEV_HP_JETDIRECT", device.DeviceType);
            Assert.Equal("PTR_CLASS_PRINTER", device.DeviceClass);
            Assert.Equal("NPI0A1B2C", device.SysName);
            Assert.Equal(PrinterFixture.SysDescr, device.SysDesc);
            Assert.NotNull(device.NicModel);
        }

        [Fact]
        public void ResolveNodeV1WithAWrongCommunityTimesOut()
        {
            // The settings 300 and 1 keep the wait short, since a wrong community gets no answer.
            SnmpNetworkDeviceResolver resolver = new SnmpNetworkDeviceResolver(300, 161, 1, snmp);
            Exception e = Assert.Throws<DiscoveryException>(() => resolver.ResolveNodeV1(new NetworkNode("127.0.0.1"), new SnmpV1GetCredential("private")));
            // The resolver wraps the SNMP timeout in a DiscoveryException, keeping it as the inner
            // exception.
            Assert.IsType<SnmpTimeoutException>(e.InnerException);
        }

        /// <summary>
        /// A device that leaves the first request unanswered, as a slow one does.
        /// </summary>
        private class FirstRequestUnanswered : ISnmp
        {
            /// <summary>
            /// Passes every member through to the wrapped ISnmp, except that the first SnmpRequest
            /// throws SnmpTimeoutException and sets asked. Every later request goes through.
            /// </summary>
            private readonly ISnmp snmp;
            private bool asked;
            public FirstRequestUnanswered(ISnmp snmp) { this.snmp = snmp; }
            public int MaxConcurrentOids { get { return snmp.MaxConcurrentOids; } set { snmp.MaxConcurrentOids = value; } }
            public byte[] CreateEncodedSnmpPacket(SnmpVar var, SnmpRequestType type, SnmpVersionType version, string communityName) { return snmp.CreateEncodedSnmpPacket(var, type, version, communityName); }
            public SnmpResults SnmpRequest(BaseSnmpArgs args)
            {
                if (asked) return snmp.SnmpRequest(args);
                asked = true;
                throw new SnmpTimeoutException();
            }
        }

        [Fact]
        public void ResolveNodeV1WithoutOidsFallsBackWhenTheFirstRequestTimesOut()
        {
            SnmpNetworkDeviceResolver resolver = new SnmpNetworkDeviceResolver(1000, 161, 3, new FirstRequestUnanswered(snmp));
            // Since the first request times out, the resolver returns an empty collection instead
            // of throwing.
            Assert.Empty(resolver.ResolveNodeV1(new NetworkNode("127.0.0.1"), new SnmpV1GetCredential("public")));
        }

        [Fact]
        public void ResolveNodeV3FindsTheSamePrinterWithEitherUserAndNotWithAWrongPassword()
        {
            // The two users use different auth and privacy protocols, and each must resolve to the
            // same single device.
            foreach (SnmpV3Credential cred in new[] {
                new SnmpV3Credential("printer-sha", "shapassword", "aespassword", SnmpV3AuthenticationProtocolType.SHA, SnmpV3PrivacyProtocolType.AES, null),
                new SnmpV3Credential("printer-md5", "md5password", "despassword", SnmpV3AuthenticationProtocolType.MD5, SnmpV3PrivacyProtocolType.DES, null) })
            {
                DeviceNode device = (DeviceNode)Assert.Single(Resolve((r, n) => r.ResolveNodeV3(n, cred)));
                Assert.Equal("HP LaserJet P3015", device.DeviceModel);
                Assert.Equal("CNB1A23456", device.SerialNum);
            }
            // A shorter wait is used because the wrong password is expected to go unanswered.
            SnmpNetworkDeviceResolver resolver = new SnmpNetworkDeviceResolver(300, 161, 1, snmp);
            Assert.Throws<DiscoveryException>(() => resolver.ResolveNodeV3(new NetworkNode("127.0.0.1"),
                new SnmpV3Credential("printer-sha", "wrongpassword", "aespassword", SnmpV3AuthenticationProtocolType.SHA, SnmpV3PrivacyProtocolType.AES, null)));
        }

        [Fact]
        public void AnAwakePrinterIsNotWoken()
        {
            // ProbeAndWake returns false when the agent is already awake.
            Assert.False(new OneWattHelper(snmp).ProbeAndWake(new IPV4Address("127.0.0.1"), false));
        }
    }

    /// <summary>
    /// The stand-in printer asleep (one-watt power state 11).
    /// </summary>
    public sealed class SleepingPrinterFixture : IDisposable
    {
        /// <summary>
        /// The "sleeping" argument starts the agent in the power state described in the summary
        /// above.
        /// </summary>
        private readonly StandIn printer = new StandIn("snmpd/start.sh", "sleeping");
        public void Dispose() { printer.Dispose(); }
    }

    [Collection("printer")]
    public class OneWattTests : IClassFixture<SleepingPrinterFixture>
    {
        [Fact]
        public void ASleepingPrinterIsWokenAndFound()
        {
            Snmp snmp = new Snmp(new EventRouter(), new IPThrottle(), new DnsComponent());
            // ProbeAndWake must return true for the sleeping agent, which shows it had to wake it.
            Assert.True(new OneWattHelper(snmp).ProbeAndWake(new IPV4Address("127.0.0.1"), false));

            SnmpNetworkDeviceResolver resolver = new SnmpNetworkDeviceResolver(1000, 161, 3, snmp);
            // The one-watt check is turned on before resolving, and the woken agent must then
            // resolve to exactly one node.
            resolver.IsOneWattCheckNeeded = true;
            Assert.Single(resolver.ResolveNodeV1(new NetworkNode("127.0.0.1"), new SnmpV1GetCredential("public")));
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Core.Framework;
using Xunit;

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// The stand-in printer (snmpd on 127.0.0.1:161) for the tests of one class.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        public const string SysDescr = "HP ETHERNET MULTI-ENVIRONMENT,ROM none,JETDIRECT,JD153,EEPROM JSI24090012";
        private readonly StandIn printer = new StandIn("snmpd/start.sh");
        public void Dispose() { printer.Dispose(); }
    }

    [Collection("printer")]
    public class SnmpTests : IClassFixture<PrinterFixture>
    {
        private const string SysDescrOid = "1.3.6.1.2.1.1.1.0";
        private readonly Snmp snmp = new Snmp(new EventRouter(), new IPThrottle(), new DnsComponent());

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
            SnmpResults get = snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.Get), SysDescrOid, "1.3.6.1.4.1.11.2.4.3.8.3.2.0"));
            Assert.Equal(PrinterFixture.SysDescr, get[SysDescrOid].Value);
            Assert.Equal(SnmpValueType.OctetString, get[SysDescrOid].Type);
            Assert.Equal(1, get["1.3.6.1.4.1.11.2.4.3.8.3.2.0"].Value);
            Assert.Equal(SnmpValueType.Integer, get["1.3.6.1.4.1.11.2.4.3.8.3.2.0"].Type);

            SnmpResults next = snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.GetNext), "1.3.6.1.2.1.1.1"));
            Assert.Equal(PrinterFixture.SysDescr, next[SysDescrOid].Value);

            Assert.Throws<SnmpNoSuchNameException>(() => snmp.SnmpRequest(Args(new Snmpv1Args(null, SnmpRequestType.Get), "1.3.6.1.2.1.1.1.7")));
            SnmpResults v2 = snmp.SnmpRequest(Args(new Snmpv2cArgs(null, SnmpRequestType.Get), "1.3.6.1.2.1.1.1.7"));
            Assert.Equal(SnmpErrorType.NoSuchName, v2["1.3.6.1.2.1.1.1.7"].Error);
        }

        [Fact]
        public void V3RequestsNeedTheRightPasswords()
        {
            Snmpv3Args sha = Args(new Snmpv3Args(), SysDescrOid);
            sha.Type = SnmpRequestType.Get;
            sha.Username = "printer-sha";
            sha.AuthPassword = "shapassword";
            sha.PrivatePassword = "aespassword";
            sha.AuthProtocolType = SnmpV3AuthenticationProtocolType.SHA;
            sha.PrivacyProtocolType = SnmpV3PrivacyProtocolType.AES;
            Assert.Equal(PrinterFixture.SysDescr, snmp.SnmpRequest(sha)[SysDescrOid].Value);

            sha.AuthPassword = "wrongpassword";
            Assert.Throws<SnmpTimeoutException>(() => snmp.SnmpRequest(sha));
        }

        [Theory]
        [InlineData(SnmpVersionType.Version1)]
        [InlineData(SnmpVersionType.Version3)]
        public void EncodedPacketsAreAnswered(SnmpVersionType version)
        {
            byte[] packet = snmp.CreateEncodedSnmpPacket(new SnmpVar(SysDescrOid, SnmpValueType.Null, null), SnmpRequestType.Get, version, "public");
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Client.ReceiveTimeout = 3000;
                udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 161));
                IPEndPoint from = null;
                Assert.NotEmpty(udp.Receive(ref from));
            }
        }
    }
}

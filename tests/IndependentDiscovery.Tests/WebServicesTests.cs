using System;
using System.Diagnostics;
using System.Net;
using System.Xml;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moab.Resolver.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public class WebServicesTests
    {
        static readonly IPAddress Local = IPAddress.Parse("198.18.0.1");

        public WebServicesTests()
        {
            // xUnit builds a new instance per test, so these statics are set again before each
            // test; ProbeWhereNothingAnswers relies on the 1000 ms timeout.
            NetMfp.NumberProbeTransmissions = 1;
            NetMfp.ReceiveTimeout = 1000;
        }

        static StandIn Printer(params string[] args)
        {
            return new StandIn("wsprinter/start.sh", args);
        }

        [Fact]
        public void MulticastProbeReturnsOnlyTheReplyToItsProbeFromADeviceOfTheType()
        {
            using (Printer("--http-port", "5357"))
            using (Printer("--http-port", "5358", "--wrong-relates-to"))
            using (Printer("--http-port", "5359", "--no-device-type"))
            {
                XmlDocument match = Assert.Single(new NetMfp(new IPThrottle()).Probe(3702, 1));
                Assert.Equal(5357, WSHelper.GetIpv4TransferUriFromProbeMatch(match.DocumentElement).Port);
            }
        }

        [Fact]
        public void UnicastProbeReturnsTheMatchAndMultiProbeAndAdaptMarksOnlyIdentifiedDevicesValid()
        {
            NetMfp netMfp = new NetMfp(new IPThrottle());
            using (Printer("--nic-model", "NIC-7"))
            {
                Assert.Equal("NIC-7", WSHelper.GetNicModelFromProbeMatch(netMfp.Probe(Local).DocumentElement));
                Assert.True(Assert.Single(netMfp.MultiProbeAndAdapt(Local, null, true, true, false, true)).IsValid);
            }
            using (Printer("--no-vendor-extension"))
            {
                Assert.False(Assert.Single(netMfp.MultiProbeAndAdapt(Local, null, true, true, false, true)).IsValid);
                // a given match, no device found on the first of both ports: it is checked and returned once
                Assert.False(Assert.Single(netMfp.MultiProbeAndAdapt(Local, netMfp.Probe(Local), true, true, true, true)).IsValid);
            }
        }

        [Fact]
        public void GetReturnsTheDeviceIdentityOrNothingOnAFault()
        {
            NetMfp netMfp = new NetMfp(new IPThrottle());
            using (Printer("--strict-path", "--manufacturer", "Maker", "--model-number", "M-1", "--serial", "SN-1"))
            {
                // Get takes the probe match's root element and returns the body from which
                // WSHelper reads manufacturer, model number and serial.
                XmlElement body = netMfp.Get(netMfp.Probe(Local).DocumentElement, null, false);
                Assert.Equal("Maker", WSHelper.GetManufacturerFromTransferGet(body));
                Assert.Equal("M-1", WSHelper.GetModelNumberFromTransferGet(body));
                Assert.Equal("SN-1", WSHelper.GetSerialNumberFromTransferGet(body));
            }
            using (Printer("--http-fault"))
            {
                // A fault answer makes Get return null instead of throwing.
                Assert.Null(netMfp.Get(netMfp.Probe(Local).DocumentElement, null, false));
            }
        }

        [Fact]
        public void ProbeWhereNothingAnswersReturnsNothingAfterTheTimeout()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Null(new NetMfp(new IPThrottle()).Probe(IPAddress.Parse("198.18.0.2")));
            Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
        }

        [Fact]
        public void WSResolverMakesADeviceNodeOfTheProbeAndTheGet()
        {
            NetMfp netMfp = new NetMfp(new IPThrottle());
            using (Printer("--manufacturer", "Maker", "--model", "Maker Printer 9", "--serial", "SN-9", "--mac", "00:11:22:33:44:55"))
            {
                NetworkNode node = new NetworkNode();
                node.AddressIpv4 = Local;
                CredentialList credentials = new CredentialList();
                // The same NetMfp fills both of the resolver's first two parameters; the one node
                // ResolveNode yields must be a DeviceNode.
                DeviceNode device = (DeviceNode)Assert.Single(new WSResolver(netMfp, netMfp, true, true, true).ResolveNode(node, ref credentials));
                Assert.Equal("Maker", device.DeviceManufacturer);
                Assert.Equal("Maker Printer 9", device.DeviceModel);
                Assert.Equal("SN-9", device.SerialNum);
                // The MAC given as 00:11:22:33:44:55 comes back with the separators removed.
                Assert.Equal("001122334455", device.AddressMac);
                Assert.Equal("WSMAN", device.Protocol);
            }
        }
    }
}

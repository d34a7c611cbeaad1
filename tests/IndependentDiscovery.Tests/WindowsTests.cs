using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moab.Resolver.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IndyDiscovery = IXVEVO.IndependentDiscovery.IndyDiscovery;
using Xunit;

namespace IndependentDiscovery.Tests
{
    /// <summary>
    /// A discovery run on IndyDiscovery's manager: keeps the devices resolved, the nodes the Domain
    /// method reported and the completion.
    /// </summary>
    public class Run : IEventListener
    {
        static readonly Type[] Events = { typeof(EventDiscoveryComplete), typeof(EventDiscoveryProgress), typeof(EventDiscoveryDeviceResolved) };
        /// <summary>
        /// Events carrying another GuidDiscovery are ignored, so concurrent or earlier runs on the
        /// shared singleton don't add to this run's results.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();
        public readonly List<DeviceNode> Devices = new List<DeviceNode>();
        /// <summary>
        /// Overwritten by each Domain progress event, so it holds the latest NodesDiscovered count,
        /// not a sum.
        /// </summary>
        public int DomainNodes;
        /// <summary>
        /// Stays null until this run's completion event; the constructor's wait loop ends only once
        /// it is set.
        /// </summary>
        public DiscoveryResult? Result;

        public Run(DiscoverySettings settings, params Credential[] credentials)
        {
            IndyDiscovery discovery = IndyDiscovery.Instance;
            // Set on the shared singleton, so PC-connect discovery stays enabled for every later
            // run in the process.
            discovery.ResolverManager.EnablePCConnectDiscovery = true;
            // Subscribing before StartDiscovery lets OnEvent see events raised from the moment the
            // discovery starts.
            foreach (Type type in Events) discovery.EventRouter.SubscribeEvent(this, type);
            CredentialList list = new CredentialList();
            foreach (Credential credential in credentials) list.Add(credential);
            discovery.DiscoveryManager.StartDiscovery(new DiscoverySettingsCollection { settings }, Id, list);
            // Monitor.Wait releases the lock so OnEvent can take it, and each PulseAll wakes the
            // loop to recheck Result. Every wake restarts the 120 s wait, so the assertion fails
            // only after 120 s without any event, not after 120 s in total.
            lock (this)
            {
                while (Result == null) Assert.True(Monitor.Wait(this, TimeSpan.FromSeconds(120)), "no completion in time");
            }
            foreach (Type type in Events) discovery.EventRouter.UnsubscribeEvent(this, type);
        }

        /// <summary>
        /// OnEvent can run on another thread than the constructor, so it takes the same monitor the
        /// constructor waits on.
        /// </summary>
        public void OnEvent(Event evt)
        {
            lock (this)
            {
                if (evt is EventDiscoveryDeviceResolved resolved && resolved.ResolvedDeviceNode.GuidDiscovery == Id) Devices.Add(resolved.ResolvedDeviceNode);
                if (evt is EventDiscoveryProgress progress && progress.GuidDiscovery == Id && progress.MethodName == "Domain") DomainNodes = progress.NodesDiscovered;
                if (evt is EventDiscoveryComplete complete && complete.GuidDiscovery == Id) Result = complete.Result;
                // Pulses on every event, including other runs'; the waiting loop simply rechecks
                // Result and waits again.
                Monitor.PulseAll(this);
            }
        }
    }

    public class WindowsTests
    {
        /// <summary>
        /// One container finds Computer objects in the whole subtree under root; DeviceID is passed
        /// as the settings' type.
        /// </summary>
        static DiscoverySettingsDomain Domain(string root)
        {
            ADSearchContainerCollection containers = new ADSearchContainerCollection();
            containers.Add(new ADSearchContainer(new ADSearchFilter(root), ADClassType.Computer, SearchScope.Subtree));
            return new DiscoverySettingsDomain(containers, typeof(DeviceID));
        }

        [Fact]
        public void ADomainRunListsItsComputersAndResolvesThePrinterAmongThem()
        {
            Environment.SetEnvironmentVariable("NETAPI32_SERVERS", Path.Combine(StandIn.RepoRoot, "stubs", "netapi32", "servers.txt"));
            using (new StandIn("snmpd/start.sh"))
            {
                Run run = new Run(Domain("LDAP://dc=example,dc=test"), new SnmpV1GetCredential("public"));
                Assert.Equal(DiscoveryResult.Success, run.Result);
                // The Domain method reports two nodes, yet only one device resolves over SNMP v1
                // with community public.
                Assert.Equal(2, run.DomainNodes);
                DeviceNode printer = Assert.Single(run.Devices);
                Assert.Equal("CNB1A23456", printer.SerialNum);
                Assert.Equal("127.0.0.1", printer.AddressIpv4.ToString());

                // A domain that can't be found still completes with Success, just with zero nodes
                // and no devices.
                Run unknown = new Run(Domain("NOSUCHDOMAIN"), new SnmpV1GetCredential("public"));
                Assert.Equal(DiscoveryResult.Success, unknown.Result);
                Assert.Equal(0, unknown.DomainNodes);
                Assert.Empty(unknown.Devices);
            }
        }

        static Run Wmi(string password)
        {
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", Path.Combine(StandIn.RepoRoot, "stubs", "wmi"));
            // WMI is skipped unless asked for; no web-services printer answers here, so its probes are skipped.
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("SkipWMI", null) { StringValue = "no" });
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("SkipWS", null) { StringValue = "yes" });
            NetworkNodeCollection nodes = new NetworkNodeCollection { new NetworkNode("127.0.0.1") };
            return new Run(new DiscoverySettingsSpecifiedAddress(nodes, typeof(DeviceID)), new WmiCredential("admin", password, "EXAMPLE"));
        }

        [Fact]
        public void WmiResolvesAPcConnectedPrinterPerPortAndNoneWithAWrongPassword()
        {
            try
            {
                Run run = Wmi("secret");
                Assert.Equal(DiscoveryResult.Success, run.Result);
                // Every resolved device is cast to PcConnectedDeviceNode and sorted by port name,
                // so the check below doesn't depend on arrival order.
                PcConnectedDeviceNode[] printers = run.Devices.Cast<PcConnectedDeviceNode>().OrderBy(p => p.DirectConnectPort.Name).ToArray();
                Assert.Equal(new[] { "DOT4_001", "LPT1", "USB001" }, printers.Select(p => p.DirectConnectPort.Name).ToArray());
                // On the node the MAC has no separators, while Computer.MacAddress in the port
                // test keeps the colon form.
                Assert.All(printers, p => Assert.Equal("001A2B3C4D5E", p.AddressMac));
                Assert.All(printers, p => Assert.Equal("127.0.0.1", p.AddressIpv4.ToString()));
                Assert.All(printers, p => Assert.Equal("localhost", p.Hostname));

                // A failed WMI login is not a failed run: it still completes with Success and
                // simply resolves no device.
                Run denied = Wmi("wrong");
                Assert.Equal(DiscoveryResult.Success, denied.Result);
                Assert.Empty(denied.Devices);
            }
            finally
            {
                // Back to the defaults, for the tests of PC-connected devices.
                ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("SkipWMI", null) { StringValue = "yes" });
                ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("SkipWS", null) { StringValue = "no" });
            }
        }

        [Fact]
        public void PortsComeFromUsbLptAndDot4DeviceIdsAndQueuesOnOtherPortsAreLeftOut()
        {
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", Path.Combine(StandIn.RepoRoot, "stubs", "wmi"));
            Computer pc = new Computer("EXAMPLE", "127.0.0.1", "admin", "secret", 1, new DnsComponent());
            // Ordinal sort of DOT4_001, LPT1 and USB001 puts DOT4 at index 0, LPT at 1 and USB at
            // 2, the indices used below.
            Port[] ports = pc.DiscoverPorts().OrderBy(p => p.Name).ToArray();

            Assert.Equal(new[] { PortType.DOT4, PortType.LPT, PortType.USB }, ports.Select(p => p.PortType).ToArray());
            Assert.Equal(new[] { "VID_03F0&PID_7E11&MI_02&PRINT_HPZ", "HEWLETT-PACKARDLASERJET_4", "HEWLETT-PACKARDHP_LA2B1E" }, ports.Select(p => p.DeviceId).ToArray());
            Assert.Equal("HP Officejet Pro 8500", ports[0].DeviceName);
            // The USB port keeps both of its queues, checked by name after sorting.
            Assert.Equal(new[] { "Front desk", "Front desk (copy 1)" }, ports[2].PrintQueues.Select(q => q.Name).OrderBy(n => n).ToArray());
            Assert.Equal("HP LaserJet 4", ports[1].PrintQueues.Single().Driver);
            Assert.Equal("127.0.0.1", pc.IpAddress);
            Assert.Equal("00:1A:2B:3C:4D:5E", pc.MacAddress);
        }

        [Fact]
        public void AWrongPasswordAndAnUnreachablePcAreErrors()
        {
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", Path.Combine(StandIn.RepoRoot, "stubs", "wmi"));
            // A wrong password surfaces as a DiscoveryException wrapping
            // UnauthorizedAccessException.
            Exception e = Assert.Throws<DiscoveryException>(() => new Computer("EXAMPLE", "127.0.0.1", "admin", "wrong", 1, new DnsComponent()).DiscoverPorts());
            Assert.IsType<UnauthorizedAccessException>(e.InnerException);
            e = Assert.Throws<DiscoveryException>(() => new Computer("EXAMPLE", "192.0.2.1", "admin", "secret", 1, new DnsComponent()).DiscoverPorts());
            Assert.IsType<COMException>(e.InnerException);
        }

        /// <summary>A host whose own name is Pc-Front.</summary>
        class PcFront : IDns
        {
            public bool Enabled { get; set; }
            /// <summary>
            /// Only GetHostName answers; the other members throw, so any call to them fails the
            /// test.
            /// </summary>
            public string GetHostName() { return "Pc-Front.example.test"; }
            public IPHostEntry GetHostEntry(IPAddress ipAddr) { throw new NotSupportedException(); }
            public IPHostEntry GetHostEntry(string hostNameOrAddress) { throw new NotSupportedException(); }
            public IPAddress[] GetHostAddresses(string hostNameOrAddress) { throw new NotSupportedException(); }
        }

        [Fact]
        public void TheLocalPcNamedInOtherLetterCaseIsReachedWithoutTheCredential()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(StandIn.RepoRoot, "stubs", "wmi", "127.0.0.1"), Path.Combine(dir, "PC-FRONT"));
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", dir);
            try
            {
                // PC-FRONT differs only in letter case from the host's own name
                // Pc-Front.example.test; the copied data gives the same three ports as 127.0.0.1.
                Assert.Equal(3, new Computer("EXAMPLE", "PC-FRONT", "domain-admin", "domain-password", 1, new PcFront()).DiscoverPorts().Count);
            }
            finally
            {
                // Runs even when the assertion fails, so the temporary directory never outlives
                // the test.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PcConnectedNodesPortsAndQueuesCompareTheirDataAndTakeMissingNames()
        {
            // Different serial numbers are enough to make two nodes unequal.
            Assert.False(new PcConnectedDeviceNode { SerialNum = "EXPC000001" }.Equals(new PcConnectedDeviceNode { SerialNum = "EXPC000002" }));

            Port usb = new Port("USB001", PortType.USB, "HEWLETT-PACKARDHP_LA2B1E", "HP LaserJet 1020");
            Port unknown = new Port("USB002", PortType.USB);
            unknown.SetDevice(null, null);
            // A port with an id, name and device is not equal to one whose device was set to
            // nulls.
            Assert.False(unknown.Equals(usb));

            // A null on either side of the queue name or driver does not break the comparison, and
            // a different name or driver makes two queues unequal.
            Assert.False(new PrintQueue(usb, null, "HP LaserJet 1020").Equals(new PrintQueue(usb, "Front desk", "HP LaserJet 1020")));
            Assert.False(new PrintQueue(usb, "Front desk", null).Equals(new PrintQueue(usb, "Front desk", "HP LaserJet 1020")));
            // Two queues on the same port with the same name and both drivers null compare equal.
            Assert.True(new PrintQueue(usb, "Front desk", null).Equals(new PrintQueue(usb, "Front desk", null)));
        }
    }
}

/*
 * Exercises the directory component against an LDAP server that a StandIn starts on port 10389,
 * covering print-queue and computer searches, OU listing, filter strings, collection look-ups,
 * credential text and equality, group look-ups and settings serialization. Tests that need the
 * server hold the StandIn in a using block, so it is disposed when the block ends, even after a
 * failed assertion. The filter, collection, credential, group and settings tests run without it.
 * Results are compared through Names, which reads each object's Name attribute and sorts, so no
 * assertion depends on the order in which the server returns entries.
 */
using System;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Manager;
using IXVEVO.Imaging.Wjp.Discovery.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IndyDiscovery = IXVEVO.IndependentDiscovery.IndyDiscovery;
using Xunit;

namespace IndependentDiscovery.Tests
{
    public class ActiveDirectoryTests
    {
        /// <summary>
        /// Every LDAP path below is built on this port. The test about a missing server uses 10388
        /// instead.
        /// </summary>
        const string Port = "10389";
        const string Root = "LDAP://127.0.0.1:" + Port + "/dc=example,dc=test";
        const string Printers = "LDAP://127.0.0.1:" + Port + "/ou=Printers,dc=example,dc=test";
        /// <summary>
        /// This path has a space in an OU name and sits two levels below the root. The
        /// discovery-method test searches only here.
        /// </summary>
        const string SalesPrinters = "LDAP://127.0.0.1:" + Port + "/ou=Sales Printers,ou=Sales,dc=example,dc=test";

        static string Name(ADObject o)
        {
            return o.Attributes.GetAttribute(ADAttributeType.Name).Value;
        }

        static string[] Names(ADObjectCollection objects)
        {
            // Sorting with the default string comparer lets the expected arrays be written
            // alphabetically, whatever order the search returned.
            return objects.Select(Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void PrintQueuesTakeTheAddressFromAnIpPortAndKeepAHostName()
        {
            using (new StandIn("ldap/start.sh", Port))
            {
                ActiveDirectoryComponent ad = new ActiveDirectoryComponent();
                // Subtree scope finds print queues at any depth under ou=Printers. The credential
                // is null here, unlike the test that expects a refusal.
                ADObjectCollection queues = ad.GetObjects(ADClassType.PrintQueue, new ADSearchFilter(Printers), null, SearchScope.Subtree);

                Assert.Equal(new[] { "PRN-FRONT-DESK", "PRN-LAB-1", "PRN-OFFICE-2" }, Names(queues));
                Assert.All(queues, q => Assert.Equal("printQueue", q.ObjectClass));
                // Two queues yield an IPAddress, one for each address. The third has only a host
                // name, so its IpAddress stays null and the name is kept in its DnsHostName
                // attribute.
                Assert.Equal(IPAddress.Parse("127.0.0.1"), queues.Single(q => Name(q) == "PRN-LAB-1").IpAddress);
                Assert.Equal(IPAddress.Parse("127.0.0.2"), queues.Single(q => Name(q) == "PRN-OFFICE-2").IpAddress);
                ADObject byHost = queues.Single(q => Name(q) == "PRN-FRONT-DESK");
                Assert.Null(byHost.IpAddress);
                Assert.Equal("localhost", byHost.Attributes.GetAttribute(ADAttributeType.DnsHostName).Value);

                // Adding a Description attribute to the filter narrows the same search to the
                // queue whose description matches, leaving one of the three.
                ADSearchFilter described = new ADSearchFilter(Printers);
                described.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Description, "Lab printer"));
                Assert.Equal(new[] { "PRN-LAB-1" }, Names(ad.GetObjects(ADClassType.PrintQueue, described, null, SearchScope.Subtree)));
            }
        }

        [Fact]
        public void PrintQueuesSharingAnAddressMakeOneNodeForEachAddress()
        {
            using (new StandIn("ldap/start.sh", Port))
            {
                // A single container searches print queues below the Sales Printers OU. The
                // discovery settings carry this collection to the method.
                ADSearchContainerCollection containers = new ADSearchContainerCollection();
                containers.Add(new ADSearchContainer(new ADSearchFilter(SalesPrinters), ADClassType.PrintQueue, SearchScope.Subtree));
                // The manager and the method are given the same router, taken from the
                // IndyDiscovery singleton.
                IEventRouter router = IndyDiscovery.Instance.EventRouter;
                DiscoveryManagerComponent manager = new DiscoveryManagerComponent(new ResolverManagerComponent(), router, PerformanceTuningSettings.Instance);
                DiscoveryMethodActiveDirectoryComponent method = new DiscoveryMethodActiveDirectoryComponent(new ActiveDirectoryComponent(), new DnsComponent(), manager, router, PerformanceTuningSettings.Instance);

                NetworkNodeCollection nodes = method.StartDiscovery(new DiscoverySettingsActiveDirectory(containers, typeof(DeviceID)), null);
                // Several queues share each of the two addresses. The method merges them into one
                // node per address, and each node keeps both directory objects, so there are two
                // nodes with an AdObjects count of 2 each.
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, nodes.Select(n => n.AddressIpv4.ToString()).OrderBy(a => a).ToArray());
                Assert.All(nodes, n => Assert.Equal(2, n.AdObjects.Count));
            }
        }

        [Fact]
        public void ACredentialsTextLeavesOutThePasswordThatItsEqualityCompares()
        {
            ActiveDirectoryCredential credential = new ActiveDirectoryCredential("DOMAIN\\user", "pass-word");
            Assert.Equal("Domain = DOMAIN\nUsername = user", credential.ToString());
            Assert.NotEqual(new ActiveDirectoryCredential("DOMAIN\\user", "other"), credential);
        }

        [Fact]
        public void AUserInManyGroupsGetsAllOfThem()
        {
            string file = Path.GetTempFileName();
            // There are 80 lines, one local and one global group for jdoe for each i from 1 to 40.
            // The environment variable points the lookups at this file.
            File.WriteAllLines(file, Enumerable.Range(1, 40).SelectMany(i => new[] { "local jdoe Local-Group-" + i, "global jdoe Global-Group-" + i }));
            Environment.SetEnvironmentVariable("NETAPI32_GROUPS", file);
            try
            {
                StringCollection local = new ActiveDirectoryComponent().GetLocalGroupsForDomainUser("EXAMPLE", "jdoe");
                Assert.Equal(40, local.Count);
                // Local groups come back qualified with the machine name and in file order, so the
                // fortieth is at index 39.
                Assert.Equal(Environment.MachineName + "\\Local-Group-40", local[39]);

                // NetUserGetGroupsWrapper is reached by reflection through its full name.
                // GetUserGroups is invoked with a null target, so it is static. Global groups come
                // back unqualified.
                Type global = typeof(ActiveDirectoryComponent).Assembly.GetType("IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory.NetUserGetGroupsWrapper");
                StringCollection groups = (StringCollection)global.GetMethod("GetUserGroups").Invoke(null, new object[] { "EXAMPLE", "jdoe" });
                Assert.Equal(40, groups.Count);
                Assert.Equal("Global-Group-40", groups[39]);
            }
            finally
            {
                // Deleting in finally removes the temporary file even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void ACredentialTheServerRefusesEndsInADException()
        {
            using (new StandIn("ldap/start.sh", Port))
            {
                // Assert.Throws needs the exact type, so the server's refusal of this credential
                // must reach the caller as ADException.
                Assert.Throws<ADException>(() => new ActiveDirectoryComponent().GetObjects(ADClassType.PrintQueue,
                    new ADSearchFilter(Printers), new ActiveDirectoryCredential("DOMAIN\\user", "password"), SearchScope.Subtree));
            }
        }

        [Fact]
        public void GetOUsAndComputersFindTheEntriesAndNoServerEndsInADException()
        {
            using (new StandIn("ldap/start.sh", Port))
            {
                ActiveDirectoryComponent ad = new ActiveDirectoryComponent();
                // GetOUs returns every OU below the root at any depth, including Sales Printers
                // nested under Sales.
                Assert.Equal(new[] { "Printers", "Sales", "Sales Printers", "Workstations" }, Names(ad.GetOUs(Root, null)));

                // GetComputer is given PC0, and the test only checks that the found name starts
                // with it. Domain must equal the root's dc parts joined with a dot.
                ADObject computer = ad.GetComputer("PC0", Root, null);
                Assert.Equal("computer", computer.ObjectClass);
                Assert.StartsWith("PC0", Name(computer));
                Assert.Equal("example.test", computer.Domain);

                ADSearchFilter enabled = new ADSearchFilter(Root);
                // The variable name and the expected result show this attribute excluding disabled
                // accounts. The value 2 is the ACCOUNTDISABLE bit of userAccountControl.
                enabled.Attributes.SetAttribute(new ADAttribute(ADAttributeType.UserAccountControlDisabled, "2"));
                Assert.Equal(new[] { "PC01", "SRV01" }, Names(ad.GetObjects(ADClassType.Computer, enabled, null, SearchScope.Subtree)));

                // Port 10388 has no server from the StandIn, so the failed connection must also
                // surface as ADException.
                Assert.Throws<ADException>(() => ad.GetOUs("LDAP://127.0.0.1:10388/dc=example,dc=test", null));
            }
        }

        [Fact]
        public void FilterJoinsDescriptionEscapesValuesAndKeepsOneAttributeOfAType()
        {
            ADSearchFilter filter = new ADSearchFilter();
            filter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, "old"));
            // A second Name attribute replaces the first instead of adding to it, so "old" is gone
            // from the filter.
            filter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, "a(b)*"));
            // Parentheses in the value are escaped as \\28 and \\29, while the asterisk passes
            // through unescaped.
            Assert.Equal("(name=a\\28b\\29*)", filter.GetLdapFilterString());
            filter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Description, "first"));
            // Attributes of different types are joined in an OR group, in the order they were set.
            Assert.Equal("(|(name=a\\28b\\29*)(description=first))", filter.GetLdapFilterString());
        }

        [Fact]
        public void CollectionLookUpsIgnoreCaseAndMatchAnUnqualifiedName()
        {
            ADObject domain = new ADObject("LDAP://corp.example.com");
            domain.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, "corp.example.com"));
            ADObjectCollection objects = new ADObjectCollection { domain };

            // The two paths differ only in the case of scheme and host, so ContainsAdsPath
            // matches. The full names differ, but CORP matches the part of corp.example.com before
            // its first dot, ignoring case. No ObjectGuid attribute is set on either object, and
            // that look-up is false.
            ADObject other = new ADObject("ldap://CORP.example.com");
            other.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, "CORP"));
            Assert.True(objects.ContainsAdsPath(other));
            Assert.False(objects.ContainsName(other));
            Assert.True(objects.ContainsNameUnqualified(other));
            Assert.False(objects.ContainsObjectGuid(other));
        }

        [Fact]
        public void SettingsReadBackWithTheirSearchRootTypeAndNothingElseIsReadAsSettings()
        {
            ADSearchContainerCollection containers = new ADSearchContainerCollection {
                new ADSearchContainer(new ADSearchFilter(Printers), ADClassType.PrintQueue, SearchScope.Subtree) };
            // Deserialize returns the base type, so the cast checks that the concrete settings
            // type survives. The search root type, container root and managed unit type must
            // survive too.
            DiscoverySettingsActiveDirectory read = (DiscoverySettingsActiveDirectory)DiscoverySettings.Deserialize(
                new DiscoverySettingsActiveDirectory(containers, ADClassType.OU, typeof(ADObject)).Serialize());
            Assert.Equal(ADClassType.OU, read.SearchRootType);
            Assert.Equal(Printers, Assert.Single(read.Containers).SearchFilter.SearchRoot);
            Assert.Equal(typeof(ADObject), read.ManagedUnitType);

            using (MemoryStream other = new MemoryStream())
            {
                // Base64 of a BinaryFormatter stream holding a Version must be refused with
                // SerializationException, so Deserialize checks the type it reads.
                new BinaryFormatter().Serialize(other, new Version(1, 2));
                Assert.Throws<SerializationException>(() => DiscoverySettings.Deserialize(Convert.ToBase64String(other.ToArray())));
            }
        }
    }
}

/*
 * Runs one discovery through DiscoveryFacade and prints the printers it finds:
 *   Discover.exe range START-IP END-IP COMMUNITY...
 *   Discover.exe auto [LDAP-PATH]
 * Auto discovery searches the directory only when a path is given, and always multicasts and
 * broadcasts. The program exits once DiscoveryCompleted has come and every ticket is printed.
 */
using System;
using System.Linq;
using System.Threading;
using DiscoveryWCF;
using IXVEVO.IndependentDiscovery;
using log4net.Config;

namespace Discover
{
    class Program : IDiscoveryObject
    {
        private int _printed;
        private int _total = -1;

        public void NodesResolved(PrinterIdentificationTicketCollection tickets)
        {
            lock (this)
            {
                foreach (PrinterIdentificationTicket ticket in tickets)
                {
                    Console.WriteLine("Printer: model {0}, serial number {1}, MAC {2}, IPv4 {3}, discovery {4}",
                        ticket.ModelName, ticket.SerialNumber, ticket.MacAddress, ticket.IPv4Address, ticket.DiscoveryID);
                }
                _printed += tickets.Count;
                Monitor.PulseAll(this);
            }
        }

        // The last batch of tickets and the completion come on separate threads, in either order.
        public void DiscoveryCompleted(Guid discoveryId, DiscoveryResult result, int totalCount)
        {
            lock (this)
            {
                Console.WriteLine("Discovery {0} completed: {1}, {2} printer(s)", discoveryId, result, totalCount);
                _total = totalCount;
                Monitor.PulseAll(this);
            }
        }

        static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            Program callback = new Program();
            DiscoveryFacade facade = new DiscoveryFacade();
            if (args.Length >= 4 && args[0] == "range")
            {
                IPRangeCollection ranges = new IPRangeCollection();
                ranges.Add(new IPRange { StartIpAddress = args[1], EndIpAddress = args[2] });
                DiscoveryCredentials credentials = new DiscoveryCredentials();
                credentials.snmpV1credentials = args.Skip(3).ToList();
                facade.StartDiscovery(Guid.NewGuid(), ranges, credentials, callback);
            }
            else if ((args.Length == 1 || args.Length == 2) && args[0] == "auto")
            {
                // One router hop keeps the multicast on the local network.
                string ldapPath = args.Length == 2 ? args[1] : null;
                facade.StartDiscovery(Guid.NewGuid(), ldapPath, ldapPath == null, 1, null, callback);
            }
            else
            {
                Console.Error.WriteLine("Usage: Discover.exe range START-IP END-IP COMMUNITY...\n       Discover.exe auto [LDAP-PATH]");
                return 1;
            }

            lock (callback)
            {
                while (callback._total < 0 || callback._printed < callback._total)
                {
                    Monitor.Wait(callback);
                }
            }
            return 0;
        }
    }
}

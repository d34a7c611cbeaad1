using System;
using System.Management;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Main working class.  Controls PnP collect, MAC address and printer ports
    /// </summary>
    [Serializable]
    public class Computer : IEnumerable
    {
        private ITracer tracer = InstrumentationFactory.CreateTracer("WmiResolver");
        private string domainName;
        private string computerName;
        private Hashtable portList = new Hashtable();
        private string ipAddress;
        private string macAddress;
        private IDns iDns;
        private string username;
        private string password;
        private int retries = 3;

        /// <summary>
        /// Domain Name
        /// </summary>
        public string DomainName { get { return domainName; } }

        /// <summary>
        /// Name of the computer
        /// </summary>
        public string Name { get { return computerName; } }

        /// <summary>
        /// Get the Port information with name key
        /// </summary>
        public Port this[string name]
        {
            get { return ((Port)portList[name]); }
        }

        /// <summary>
        /// Return the port count
        /// </summary>
        public int PortCount { get { return portList.Count; } }

        /// <summary>
        /// IP Address of the Computer
        /// </summary>
        public string IpAddress { get { return (ipAddress); } }

        /// <summary>
        /// Get the MAC address of the computer
        /// </summary>
        public string MacAddress { get { return (macAddress); } }

        /// <summary>
        /// The printer count
        /// </summary>
        public int PrinterCount
        {
            get
            {
                int count = 0;
                foreach (Port port in this)
                {
                    count += port.PrinterCount;
                }
                return (count);
            }
        }

        /// <summary>
        /// Print queues for this device
        /// </summary>
        public PrintQueueCollection PrintQueues
        {
            get
            {
                PrintQueueCollection printQs = new PrintQueueCollection();
                foreach (Port port in this)
                {
                    foreach (PrintQueue printQ in port)
                    {
                        printQs.Add(printQ);
                    }
                }
                return (printQs);
            }
        }

        /// <summary>
        /// Port collection of all the ports on the system
        /// </summary>
        public PortCollection Ports
        {
            get
            {
                PortCollection ports = new PortCollection();
                foreach (Port port in this)
                {
                    ports.Add(port);
                }
                return (ports);
            }
        }

        /// <summary>
        /// Username used to login WMI
        /// </summary>
        public string Username
        {
            get { return (username); }
            set { username = value; }
        }

        /// <summary>
        /// Password used to login WMI
        /// </summary>
        public string Password
        {
            get { return (password); }
            set { password = value; }
        }

        /// <summary>
        /// Number of times to try before giving up
        /// </summary>
        public int Retries
        {
            get { return (retries); }
            set
            {
                if (value < 1)
                {
                    tracer.Error("Attempt to set Retries less than 1: " + value.ToString() +
                        ".  Retries set to 1.");
                    retries = 1;
                }
                else if (value > 20)
                {
                    tracer.Error("Attempt to set Retries greater than 20: " + value.ToString() +
                        ".  Retries set to 20.");
                    retries = 20;
                }
                else
                {
                    retries = value;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainName">Domain Name</param>
        /// <param name="computerName">Computer Name</param>
        /// <param name="username">WMI Username</param>
        /// <param name="password">WMI Password</param>
        /// <param name="retries">Retries to Execute for Failure</param>
        /// <param name="iDns">Dns object to get hostname</param>
        public Computer(string domainName, string computerName, string username,
            string password, int retries, IDns iDns)
        {
            this.domainName = GetUnqualifiedName(domainName);
            this.computerName = GetUnqualifiedName(computerName);
            this.username = username;
            this.password = password;
            Retries = retries;
            this.iDns = iDns;
        }

        /// <summary>
        /// Get the enumerator for the class
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return (new ComputerEnumerator(this));
        }

        /// <summary>
        /// Discover the ports on this computer
        /// </summary>
        /// <returns>Port Collection</returns>
        public PortCollection DiscoverPorts()
        {
            int discoverRetries = Retries;
            bool discoverFinished = false;
            bool retry = true;
            do
            {
                try
                {
                    ManagementScope scope = Connect();
                    if (scope != null)
                    {
                        string query = "SELECT IPAddress, MACAddress FROM Win32_NetworkAdapterConfiguration";
                        using (ManagementObjectCollection wmiQueryObjectCollection =
                           GetWmiQuery(scope, query))
                        {
                            foreach (ManagementBaseObject wmiObject in wmiQueryObjectCollection)
                            {
                                WmiNetworkAdapterConfiguration wmiNetworkAdapterConfig =
                                    new WmiNetworkAdapterConfiguration(wmiObject);
                                if (wmiNetworkAdapterConfig.IpAddress != null)
                                {
                                    if (ipAddress == null)
                                    {
                                        ipAddress = wmiNetworkAdapterConfig.IpAddress;
                                    }
                                }
                                if (wmiNetworkAdapterConfig.MacAddress != null)
                                {
                                    if (macAddress == null)
                                    {
                                        macAddress = wmiNetworkAdapterConfig.MacAddress;
                                    }
                                }
                            }
                        }
                        query = "SELECT CreationClassName, Name, DeviceID FROM Win32_PnPEntity";
                        using (ManagementObjectSearcher wmiPnp = new ManagementObjectSearcher(scope,
                            new SelectQuery(query)))
                        {
                            PnPCollection pnpList = new PnPCollection(this, wmiPnp);
                            if (pnpList.Count > 0)
                            {
                                query = "SELECT CreationClassName, Name, DriverName, PortName FROM Win32_Printer";
                                using (ManagementObjectCollection wmiPrinters =
                                       GetWmiQuery(scope, query))
                                {
                                    foreach (ManagementBaseObject wmiPrinterObject in wmiPrinters)
                                    {
                                        WmiPrinter wmiPrinter;
                                        try
                                        {
                                            wmiPrinter = new WmiPrinter(wmiPrinterObject);
                                        }
                                        catch (Win32PrinterException)
                                        {
                                            continue;
                                        }
                                        try
                                        {
                                            WmiPnpEntity pnpPort = pnpList.GetPnPEntity(wmiPrinter.PortName);
                                            Port port = SetPort(pnpPort.PortName, pnpPort.PortType,
                                                pnpPort.DeviceId, pnpPort.DeviceName);
                                            port.SetPrintQueue(wmiPrinter.Name, wmiPrinter.DriverName);
                                        }
                                        catch (DiscoveryException)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        discoverFinished = true;
                    }
                }
                catch (COMException exception)
                {
                    retry = false;
                    string description = "";
                    switch (exception.ErrorCode)
                    {
                        case -2147221164: description = "Class not registered"; break;
                        case -2147023585: description = "No logon servers available"; break;
                        case -2147023174: description = "RPC Unavailable"; break;
                        default: description = "Unknown"; break;
                    }
                    tracer.Info("DiscoverPorts() - could not connect to {0}, error code: {1} ({2})",
                        computerName, exception.ErrorCode.ToString(), description, exception);
                    if (discoverRetries == 1)
                    {
                        throw new DiscoveryException("DiscoverPorts() - no retries left", exception);
                    }
                    else
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        catch
                        {
                            // fall through
                        }
                    }
                }
                catch (ManagementException exc)
                {
                    retry = false;
                    throw new DiscoveryException("DiscoverPorts() - ManagementException caught", exc);
                }
                catch (UnauthorizedAccessException ex)
                {
                    retry = false;
                    throw new DiscoveryException("DiscoverPorts() - UnauthorizedAccessException caught", ex);
                }
                discoverRetries--;
                if (discoverRetries == 0)
                {
                    discoverFinished = true;
                }
            } while (!discoverFinished);
            return (Ports);
        }

        /// <summary>
        /// Get the data out
        /// </summary>
        public void PurgeData()
        {
            portList = new Hashtable();
        }

        /// <summary>
        /// Set the port and other device info (per Port)
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="portType"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceName"></param>
        private Port SetPort(string portName, PortType portType, string deviceId, string deviceName)
        {
            if (portName == null)
            {
                throw new DiscoveryException("SetPort() - PortName cannot be null");
            }
            Port port = (Port)portList[portName];
            if (port == null)
            {
                port = new Port(portName, portType, deviceId, deviceName);
                portList[portName] = port;
            }
            else
            {
                port.SetDevice(deviceId, deviceName);
                port.PortType = portType;
            }
            return (port);
        }

        /// <summary>
        /// A shortcut method to do a WMI query
        /// </summary>
        /// <param name="scope">ManagementScope object</param>
        /// <param name="query">Wmi query string</param>
        /// <returns>An instance of System.Management.ManagementObjectCollection that contains the results
        ///       of the query.</returns>
        private ManagementObjectCollection GetWmiQuery(ManagementScope scope, string query)
        {
            ManagementObjectCollection managementObjectCollection = null;
            using (ManagementObjectSearcher wmiObjectSearcher = new ManagementObjectSearcher(scope,
                   new SelectQuery(query)))
            {
                // Make the query and get the results
                managementObjectCollection = wmiObjectSearcher.Get();
            }
            return (managementObjectCollection);
        }
        /// <summary>
        /// Connect to the computer with the specified username and password
        /// </summary>
        /// <returns>An instance of System.Management.ManagementScope
        /// with all the information to consume the WMI of a remote computer</returns>
        public ManagementScope Connect()
        {
            ConnectionOptions connection = new ConnectionOptions();
            if (IsLocal == false)
            {
                if (string.IsNullOrEmpty(domainName) == true)
                {
                    connection.Username = computerName + @"\" + username;
                }
                else
                {
                    connection.Username = domainName + @"\" + username;
                }
                connection.Password = password;
            }
            connection.Impersonation = ImpersonationLevel.Impersonate;
            connection.Authentication = AuthenticationLevel.PacketPrivacy;
            connection.Timeout = TimeSpan.FromSeconds(5.0);
            ManagementScope scope = new ManagementScope("\\\\" + computerName + @"\root\cimv2", connection);
            scope.Connect();
            return (scope);
        }

        /// <summary>
        /// True when this is the local computer (its name in any letter case), which WMI
        /// connects to without credentials.
        /// </summary>
        internal bool IsLocal
        {
            get { return string.Equals(GetUnqualifiedName(iDns.GetHostName()), computerName, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Checks to see if the name is a FQN and returns the unqualified name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>the unqualified name</returns>
        private string GetUnqualifiedName(string name)
        {
            if (name == null)
            {
                return (name);
            }
            System.Net.IPAddress ip;
            if (System.Net.IPAddress.TryParse(name, out ip) == true)
            {
                return (name);
            }
            string[] labels = name.Split('.');
            return (labels[0]);
        }

        /// <summary>
        /// Internal collection helper
        /// </summary>
        private class ComputerEnumerator : IEnumerator
        {
            private readonly Computer c;
            private int index;
            private ArrayList keys;

            public ComputerEnumerator(Computer c)
            {
                this.c = c;
                Reset();
            }

            /// <summary>
            /// Move the next port 
            /// </summary>
            /// <returns>True while there is a port at the new position.</returns>
            public bool MoveNext()
            {
                index++;
                return (index < keys.Count);
            }

            /// <summary>
            /// Reset the enumerator
            /// </summary>
            public void Reset()
            {
                index = -1;
                keys = new ArrayList(c.portList.Keys);
            }

            /// <summary>
            /// Get the current port
            /// </summary>
            public Object Current
            {
                get { return (c.portList[keys[index]]); }
            }
        }
    }

    /// <summary>
    /// Print monitor ports on the system
    /// </summary>
    public class PnPCollection
    {
        private ArrayList list = new ArrayList();

        /// <summary>
        /// Main constructor which picks out all the PnP for this system
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="pnpList"></param>
        public PnPCollection(Computer computer, ManagementObjectSearcher pnpList)
        {
            using (ManagementObjectCollection moc = pnpList.Get())
            {
                foreach (ManagementBaseObject pnpEntity in moc)
                {
                    try
                    {
                        list.Add(new WmiPnpEntity(computer, pnpEntity, null));
                    }
                    catch (DiscoveryException)
                    { }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Main constructor which picks out all the PnP for this system
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="pnpList"></param>
        /// <param name="scope"></param>
        public PnPCollection(Computer computer, ManagementObjectSearcher pnpList, ManagementScope scope)
        {
            using (ManagementObjectCollection moc = pnpList.Get())
            {
                foreach (ManagementBaseObject pnpEntity in moc)
                {
                    try
                    {
                        list.Add(new WmiPnpEntity(computer, pnpEntity, scope));
                    }
                    catch (DiscoveryException)
                    { }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Get the pnp entity based on the port
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public WmiPnpEntity GetPnPEntity(string portName)
        {
            foreach (WmiPnpEntity entity in list)
            {
                if (entity.PortName == portName)
                {
                    return (entity);
                }
            }
            throw new EntityNotFound();
        }

        /// <summary>
        /// Get the count of the pnp entities
        /// </summary>
        public int Count { get { return (list.Count); } }

        /// <summary>
        /// Return the string name of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (WmiPnpEntity wmiPortEntity in list)
            {
                buffer.Append(wmiPortEntity.DeviceName + "(" + wmiPortEntity.PortName + ") - ");
            }
            return (buffer.ToString());
        }
    }
}

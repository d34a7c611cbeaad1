using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System;
using System.Collections;
using System.Net;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// DiscoveryMethodIpRangeComponent Class : Discovery task used to discovery 
    /// nodes in IP range.
    /// </summary>
    /// <remarks>
    /// <para>Configuration files:</para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// DiscoveryMethodIpRangeComponent.config.xml - default values for ping timeout.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public class DiscoveryMethodIpRangeComponent : AbstractDiscoveryMethod
    {
        private const int DEFAULT_PING_THREAD_COUNT = 30;
        private const int DEFAULT_PING_TIMEOUT = 1000;
        private const int MAX_THREADPOOL_Q_SIZE = 1024;
        private const int DEFAULT_PING_RETRY_COUNT = 1;

        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodIpRangeComponent));

        public static string COMPONENT_NAME = "IP Range";

        private DiscoverySettingsIpRange defaultSettings;
        private SnmpV1GetCredential DEFAULT_CREDENTIAL = new SnmpV1GetCredential("public");
        private SnmpV1GetCredential defaultCredential;
        private PerformanceTuningSettings performanceTuningSettings;
        private object syncRoot = new object();
        private int nodesDiscovered;
        private int percentComplete;

        private int defaultPingThreadCount = DEFAULT_PING_THREAD_COUNT;
        private int defaultPingTimeout = DEFAULT_PING_TIMEOUT;
        private int pingRetryCount = DEFAULT_PING_RETRY_COUNT;

        /// <summary>
        /// Initializes a new instance of the DiscoveryMethodIpRangeComponent class.
        /// </summary>
        public DiscoveryMethodIpRangeComponent(IDiscoveryManagerPlus discoveryManagerPlus,
            IEventRouter eventRouter,
            PerformanceTuningSettings performanceSettings) : base(discoveryManagerPlus, eventRouter)
        {
            performanceTuningSettings = performanceSettings;
            CredentialList credList = new CredentialList();
            credList.AddToHead(DEFAULT_CREDENTIAL);
            defaultSettings = new DiscoverySettingsIpRange(null, null);
            OnStart();
        }

        /// <summary>
        /// Gets the name of the discovery method.
        /// </summary>
        public override String MethodName
        {
            get
            {
                return COMPONENT_NAME;
            }
        }

        /// <summary>
        /// Gets or sets the default discovery settings for the discovery method.
        /// </summary>
        public override DiscoverySettings DefaultDiscoverySettings
        {
            get
            {
                return defaultSettings;
            }
            set
            {
                defaultSettings = (DiscoverySettingsIpRange)value;
                SetConfigDefaultSettings();
            }
        }

        /// <summary>
        /// Gets the number of nodes discovered thus far.
        /// </summary>
        public override int NodesDiscovered
        {
            get
            {
                return nodesDiscovered;
            }
        }

        /// <summary>
        /// Gets the number approximate percent complete of discovery method.
        /// </summary>
        public override int PercentComplete
        {
            get
            {
                return percentComplete;
            }
        }

        /// <summary>
        /// Starts the discovery method.
        /// </summary>
        /// <param name="settings">The discovery settings for the discovery method.</param>
        /// <param name="credentials">The credentials for the discovery method.</param>
        /// <returns>List of discovery results.</returns>
        public override NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials)
        {
            Tracer.Debug("StartDiscovery - ENTRY");

            // parse default settings
            if (!GetConfigDefaultSettings())
            {
                defaultSettings = new DiscoverySettingsIpRange(null, null);
                defaultCredential = DEFAULT_CREDENTIAL;

                defaultPingThreadCount = DEFAULT_PING_THREAD_COUNT;
                defaultPingTimeout = DEFAULT_PING_TIMEOUT;
                pingRetryCount = DEFAULT_PING_RETRY_COUNT;

                SetConfigDefaultSettings();
            }

            DiscoverySettingsIpRange ipRangeSettings = settings as DiscoverySettingsIpRange;
            DiscoverySettingsSpecifiedAddress specifiedAddressSettings = settings as DiscoverySettingsSpecifiedAddress;

            if (ipRangeSettings == null || specifiedAddressSettings != null)
            {
                Tracer.Debug("StartDiscovery - Settings must be IP Range.");
                throw new DiscoveryException("Settings must be IP Range.");
            }

            // Get "Include Large Subnet Discovery" setting.
            bool isLargeSubnetEnabled = discoveryManagerPlus.GetProtocol(Protocol.LargeSubnetDiscovery);

            NetworkNodeCollection ret = new NetworkNodeCollection();

            lock (syncRoot)
            {
                SetDiscoveryState(MethodState.Running);
                nodesDiscovered = 0;
                percentComplete = 0;

                // Calculate total number of IP Addresses.
                long ipCount = 0;        // total number of ip's in enumeration.
                long ipCountProcessed = 0;    // total number of ip's already processed.

                foreach (IpRange ipRange in ipRangeSettings.IpRanges)
                {
                    ipCount += ipRange.Count;
                }

                int indexIpRange = 0;

                // Start pinging a range of IP addresses to discover valid NetworkNodes.
                foreach (IpRange ipRange in ipRangeSettings.IpRanges)
                {
                    // check for discovery running state.
                    if (DiscoveryState != MethodState.Running)
                        break;

                    if (isLargeSubnetEnabled.Equals(false) && ipRange.IsLargeRange == true)
                    {
                        // Publish a warning that the large range is ignored.
                        EventDiscoveryIgnoreLargeSubnetRangeWarning evWarn = new EventDiscoveryIgnoreLargeSubnetRangeWarning(ipRange);
                        eventRouter.PublishEvent(evWarn);
                    }
                    else
                    {
                        // Process valid IP range.
                        ++indexIpRange;

                        // determine ping thread count.
                        long pingThreadCount = DetermineThreadPoolSize(ipRange);
                        WorkerThreadPool ipRangeThreadPool = null;

                        try
                        {
                            // check again
                            if (DiscoveryState != MethodState.Running)
                                break;

                            ipRangeThreadPool = new PerformanceWorkerThreadPool((int)pingThreadCount, "IpRangePingThreadPool" + indexIpRange.ToString());

                            IEnumerator ipEnumerator = ipRange;
                            while (ipEnumerator.MoveNext())
                            {
                                IPAddress ip = (IPAddress)ipEnumerator.Current;

                                // check throttle the queue to make sure there are not too many work items in the work queue.
                                while (ipRangeThreadPool.NumWorkItemsInQueue > MAX_THREADPOOL_Q_SIZE)
                                {
                                    // check for running state.  If shutting down, break.
                                    if (DiscoveryState != MethodState.Running)
                                        break;
                                    Thread.Sleep(DEFAULT_PING_TIMEOUT);
                                }

                                // Note that the thread could be waiting to exit one of the loops, so we once again
                                // check the running state before continuing.
                                if (DiscoveryState != MethodState.Running)
                                    break;

                                // If the node is a valid node, add it to the ret collection.
                                IpRangeData data = new IpRangeData(ret, ip, settings);

                                ipRangeThreadPool.QueueUserWorkItem(new WaitCallback(DoIpValidationWorkItem), data);

                                ipCountProcessed++;
                                nodesDiscovered = ret.Count;
                                percentComplete = (int)(((double)(ipCountProcessed - ipRangeThreadPool.NumWorkItemsRunning - ipRangeThreadPool.NumWorkItemsInQueue) / (double)ipCount) * 100);
                            }

                            // wait for worker thread pool to finish processing items.
                            do
                            {
                                // check for running state.  If shutting down, break.
                                if (DiscoveryState != MethodState.Running)
                                    break;

                                // update progress.
                                nodesDiscovered = ret.Count;
                                percentComplete = (int)(((double)(ipCountProcessed - ipRangeThreadPool.NumWorkItemsRunning - ipRangeThreadPool.NumWorkItemsInQueue) / (double)ipCount) * 100);
                            }
                            while (ipRangeThreadPool.WaitForAllItems(500) == false);
                        }

                        catch (Exception ex)
                        {
                            SetDiscoveryState(MethodState.Stopped);
                            Tracer.Debug("StartDiscovery - caught exception : " + ex.ToString());
                            throw;
                        }

                        finally
                        {
                            if (ipRangeThreadPool != null)
                            {
                                ipRangeThreadPool.ShutDown(defaultPingTimeout * 2);
                                ipRangeThreadPool.Dispose();
                                ipRangeThreadPool = null;
                            }
                        }
                    }
                }

                nodesDiscovered = ret.Count;
                percentComplete = 100;
                SetDiscoveryState(MethodState.Stopped);
            }
            Tracer.Debug("StartDiscovery - EXIT");
            return ret;
        }

        /// <summary>
        /// determines the thread pool size
        /// </summary>
        /// <param name="range">the range</param>
        /// <returns></returns>
        private long DetermineThreadPoolSize(IpRange range)
        {

            long threadCount = defaultPingThreadCount;

            //Adjust the thread pool if the range count is smaller than the thread pool count.

            if (range.Count < defaultPingThreadCount)
            {
                threadCount = range.Count;
            }

            return threadCount;

        }

        /// <summary>
        /// Pings the specified ip.  If ip is a valid node, add to list of valid nodes.
        /// </summary>
        /// <param name="data">IpRangeData data.</param>
        private void DoIpValidationWorkItem(Object data)
        {
            // Get data from Object parameter.
            IpRangeData dataIpRange = (IpRangeData)data;

            // Skip the work item when the pool is shutting down.
            if (WorkerThreadPool.IsShuttingDown == true)
            {
                return;
            }

            // Ping device.
            bool isValidIP = true;

            try
            {

                int attempt = 1;

                do
                {
                    // Ping device.
                    isValidIP = IXVEVO.Imaging.Wjp.Communication.ICMP.Ping(dataIpRange.IpAddress, defaultPingTimeout);

                    if (isValidIP)
                    {
                        break;//we succeded
                    }

                    attempt++;  //failed
                
                }
                while (attempt <= pingRetryCount);

            }

            catch (System.Net.NetworkInformation.PingException)
            {
                isValidIP = false;
            }


            // If not valid, go on to the next one.
            if (isValidIP)
            {
                // Valid IP address, add to list of Valid nodes.
                NetworkNode node = new NetworkNode();
                node.AddressIpv4 = dataIpRange.IpAddress;
                node.TimeDiscoveredFirst = DateTime.Now;
                node.DiscoveryMethods.Add(dataIpRange.Settings.DiscoveryMethodName);

                NetworkNodeCollection nodes = dataIpRange.ValidNodes;

                lock (nodes)
                {
                    dataIpRange.ValidNodes.Add(node);
                    Tracer.Debug("DoIpValidationWorkItem() - Valid Node : " + dataIpRange.IpAddress);
                }
            }
            else
            {
                Tracer.Debug("DoIpValidationWorkItem() - Invalid Node (ping failed) : " + dataIpRange.IpAddress);
            }
        }

        /// <summary>
        /// <para>Determines whether ip address is a reserved address.</para>
        /// <para>Reserved addresses end in 0 or 255.</para>
        /// </summary>
        /// <param name="ipAddr">IP Address.</param>
        /// <returns>bool indicating whether the IP Address is reserved or not.</returns>
        private bool IsReservedAddress(IPAddress ipAddr)
        {
            if (ipAddr == null) return false;

            byte[] addrBytes = ipAddr.GetAddressBytes();
            byte fourthByte = addrBytes[3];

            Byte byte255 = Convert.ToByte(255);
            Byte byte0 = Convert.ToByte(0);

            if (fourthByte.Equals(byte255) || fourthByte.Equals(byte0))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets and parses configurable settings from configuration object.
        /// </summary>
        /// <returns>True if successful. False if an error occurred.</returns>
        private bool GetConfigDefaultSettings()
        {           

            try
            {
                // Get config object.
                ConfigurationHelper config = ConfigurationHelper.Instance;
                
                this.defaultPingThreadCount = performanceTuningSettings.GetIntConfigItem(COMPONENT_NAME, "PingThreadCount", DEFAULT_PING_THREAD_COUNT);

                ConfigurationItemString ipRangeDefaultPingTimeout = (ConfigurationItemString)config.GetConfigurationItem("IPRange.PingTimeout");

                if (ipRangeDefaultPingTimeout != null && ipRangeDefaultPingTimeout.StringValue != null)
                {
                    try
                    {
                        defaultPingTimeout = System.Convert.ToInt32(ipRangeDefaultPingTimeout.StringValue);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException("GetConfigDefaultSettings() - IPRange.PingTimeout value expected from DiscoverySettings.config.xml is integer");
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - PingTimeout not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return false;
                }

                ConfigurationItemString ipRangeDefaultPingRetryCount = (ConfigurationItemString)config.GetConfigurationItem("IPRange.PingRetryCount");

                if (ipRangeDefaultPingRetryCount != null && ipRangeDefaultPingRetryCount.StringValue != null)
                {
                    try
                    {
                        pingRetryCount = System.Convert.ToInt32(ipRangeDefaultPingRetryCount.StringValue);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException("GetConfigDefaultSettings() - IPRange.PingRetryCount value expected from DiscoverySettings.config.xml is integer");
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - PingRetryCount not found in config file: " + COMPONENT_NAME + ".config.xml.");
                    return false;
                }
            }
            catch (ConfigurationException ex)
            {
                Tracer.Warning("GetConfigDefaultSettings() - Error occurred in GetConfigDefaultSettings", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets configurable settings from configuration object and saves back file.
        /// </summary>
        private void SetConfigDefaultSettings()
        {
            try
            {
                // Get config object.
                ConfigurationHelper config = ConfigurationHelper.Instance;                

                // Update config object -- Default Ping Timeout.
                ConfigurationItemString ipRangeDefaultPingTimeout = new ConfigurationItemString("IPRange.PingTimeout", null);
                ipRangeDefaultPingTimeout.StringValue = defaultPingTimeout.ToString();

                // Update config object -- Ping Retry Count.
                ConfigurationItemString ipRangeDefaultPingRetryCount = new ConfigurationItemString("IPRange.PingRetryCount", null);
                ipRangeDefaultPingRetryCount.StringValue = pingRetryCount.ToString();

                // Save configuration file.
                config.SetConfigurationItem(ipRangeDefaultPingTimeout);
                config.SetConfigurationItem(ipRangeDefaultPingRetryCount);
            }
            catch (ConfigurationException ex)
            {
                throw new DiscoveryException("SetConfigDefaultSettings() - Unable to Set Config Settings.", ex);
            }
        }

        /// <summary>
        /// Data class used to pass to threads.
        /// </summary>
        private class IpRangeData
        {
            private NetworkNodeCollection validNodes;
            private IPAddress ipAddress;
            private DiscoverySettings settings;

            public NetworkNodeCollection ValidNodes
            {
                get
                {
                    return this.validNodes;
                }
            }

            public IPAddress IpAddress
            {
                get
                {
                    return this.ipAddress;
                }
            }

            public DiscoverySettings Settings
            {
                get
                {
                    return this.settings;
                }
            }

            public IpRangeData(NetworkNodeCollection validNodes, IPAddress ipAddress, DiscoverySettings settings)
            {
                this.validNodes = validNodes;
                this.ipAddress = ipAddress;
                this.settings = settings;
            }
        }

    }
}

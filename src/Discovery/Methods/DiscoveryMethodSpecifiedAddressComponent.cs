/*
 * Finds which addresses in a given list answer a ping, running the pings on a worker pool and
 * collecting the nodes that reply. StartDiscovery accepts either a single node list or a
 * list-of-sources setting. ConvertToSpecifiedSettings flattens the second kind by reading address
 * files through the file store and merging the node lists without duplicates. Each address is
 * wrapped with the shared result collection and queued to DoIpValidationWorkItem, which pings with
 * retries and adds a new node under a lock on that collection. StartDiscovery throttles queueing,
 * refreshes the progress counters while it waits, and holds syncRoot through the ping phase, so
 * concurrent runs happen one at a time.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Communication;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// Base discovery method for specified node / node list discovery 
    /// </summary>
    public class DiscoveryMethodSpecifiedAddressComponent : AbstractDiscoveryMethod
    {
        #region member variables

        /// <summary>
        /// Returned as the method name and used as the section key when GetConfigSettings reads
        /// PingThreadCount from the performance tuning settings.
        /// </summary>
        public static string COMPONENT_NAME = "Specified Address";

        public static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodSpecifiedAddressComponent));

        /// <summary>
        /// Held by StartDiscovery for the whole ping phase, so a second concurrent call waits until
        /// the first has finished and reset the counters.
        /// </summary>
        private object syncRoot = new Object();

        /// <summary>
        /// These defaults hold until GetConfigSettings overrides them; pingThreadCount caps the
        /// pool size computed in StartDiscovery, and DEFAULT_PING_TIMEOUT is also the Thread.Sleep
        /// interval while the queue is too long.
        /// </summary>
        private const int DEFAULT_PING_THREAD_COUNT = 30;
        private int pingThreadCount = DEFAULT_PING_THREAD_COUNT;
        private const int DEFAULT_PING_TIMEOUT = 1000;
        private int pingTimeout = DEFAULT_PING_TIMEOUT;
        /// <summary>
        /// StartDiscovery stops queueing while more than this many items wait, and resumes once the
        /// queue holds 1024 or fewer.
        /// </summary>
        private const int MAX_THREADPOOL_Q_SIZE = 1024;
        /// <summary>
        /// This is the total number of ping attempts per address, not extra retries: 1 means a
        /// single ping, and 0 or less still gives one attempt because the loop is a do-while.
        /// </summary>
        private const int DEFAULT_PING_RETRY_COUNT = 1;
        private int pingRetryCount = DEFAULT_PING_RETRY_COUNT;

        private DiscoverySettingsSpecifiedAddress defaultSettings = null;

        /// <summary>
        /// Progress values read through NodesDiscovered and PercentComplete while StartDiscovery
        /// updates them; they are reset to 0 at the start of each run and set to final values at
        /// the end.
        /// </summary>
        private int nodesDiscovered = 0;
        private int percentComplete = 0;

        /// <summary>
        /// Source of the address files read by ReadFile; the constructor rejects null.
        /// </summary>
        private IFileStore fileStore;
        private PerformanceTuningSettings performanceTuningSettings = null;

        #endregion member variables

        /// <summary>
        /// convenient class to wrap data needed to handle specified node
        /// </summary>
        private class SpecifiedAddressData
        {
            /// <summary>
            /// One work item's input: the result collection shared by every item of the run, the
            /// address text to ping, and the caller's original settings, whose DiscoveryMethodName
            /// is recorded on each node found.
            /// </summary>
            private NetworkNodeCollection validNodes;
            private string ipAddressOrHostname;
            private DiscoverySettings settings;

            public NetworkNodeCollection ValidNodes
            {
                get { return validNodes; }
            }

            public string Address
            {
                get { return ipAddressOrHostname; }
            }

            public DiscoverySettings Settings
            {
                get { return settings; }
            }

            public SpecifiedAddressData(
                NetworkNodeCollection validNodes,
                string ipAddressOrHostname,
                DiscoverySettings settings)
            {
                this.validNodes = validNodes;
                this.ipAddressOrHostname = ipAddressOrHostname;
                this.settings = settings;
            }
        }

        #region constructor

        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        /// <param name="eventRouter"></param>
        public DiscoveryMethodSpecifiedAddressComponent(
            IDiscoveryManagerPlus discoveryManagerPlus,
            IEventRouter eventRouter,
            IFileStore fileStore,
            PerformanceTuningSettings perfSettings) : base(discoveryManagerPlus, eventRouter)
        {
            Guard.ArgumentNotNull(fileStore, "fileStore");

            this.fileStore = fileStore;
            this.performanceTuningSettings= perfSettings;
            OnStart();
        }

        #endregion constructor

        #region public methods

        /// <summary>
        /// Get the name of this discovery method.
        /// </summary>
        override public string MethodName
        {
            get { return COMPONENT_NAME; }
        }

        override public DiscoverySettings DefaultDiscoverySettings
        {
            get { return defaultSettings; }
            // The cast means that assigning any other DiscoverySettings type throws
            // InvalidCastException.
            set { defaultSettings = (DiscoverySettingsSpecifiedAddress) value; }
        }

        override public int NodesDiscovered
        {
            get { return nodesDiscovered; }
        }

        override public int PercentComplete
        {
            get { return percentComplete; }
        }

        /// <summary>
        /// Start discovery and return any nodes discovered
        /// </summary>
        /// <returns></returns>
        override public NetworkNodeCollection StartDiscovery(
            DiscoverySettings settings,
            CredentialList credentials
        )
        {
            Tracer.Debug("StartDiscovery - ENTRY");

            // Tuning values are reloaded before every run, so configuration changes apply to the
            // next discovery; if loading fails, the values set before the failure stay in use.
            GetConfigSettings();

            DiscoverySettingsSpecifiedAddress specifiedAddressSettings = null;

            // A list-of-sources setting is flattened into one node list first; any other settings
            // type is rejected before the method state changes.
            if (settings is DiscoverySettingsSpecifiedAddress)
            {
                specifiedAddressSettings = (DiscoverySettingsSpecifiedAddress) settings;
            }
            else if (settings is DiscoverySettingsSpecifiedAddressList)
            {
                specifiedAddressSettings = ConvertToSpecifiedSettings((DiscoverySettingsSpecifiedAddressList)settings);
            }
            else
            {
 		        Tracer.Debug( "StartDiscovery - Settings must be Specified Address settings." );
                throw new DiscoveryException("Settings must be Specified Address settings.");
            }

            NetworkNodeCollection nodes = new NetworkNodeCollection();
            lock (syncRoot)
            {
                // Five workers per 256 addresses, at least five, capped by pingThreadCount: 100
                // nodes gives max(0,1)*5 = 5, 1000 nodes gives 3*5 = 15, and 2000 nodes gives 7*5
                // = 35, which the default cap cuts to 30.
                int workerCount = Math.Max( ( specifiedAddressSettings.SpecifiedNodes.Count / 256 ), 1 ) * 5;
                if (workerCount > pingThreadCount)
                    workerCount = pingThreadCount;

                using (PerformanceWorkerThreadPool workerThreadPool = new PerformanceWorkerThreadPool(workerCount, "SpecifiedAddressPingThreadPool"))
                {
                    try
                    {
                        SetDiscoveryState(MethodState.Running);

                        nodesDiscovered = 0;
                        percentComplete = 0;

                        long totalNodes = specifiedAddressSettings.SpecifiedNodes.Count;
                        long totalTasked = 0;

                        // Do all predefined addresses
                        foreach (NetworkNode specifiedNode in specifiedAddressSettings.SpecifiedNodes)
                        {
                            // DiscoveryState is checked before each address and again after any
                            // throttling sleep, so a change away from Running stops further
                            // queueing.
                            if (DiscoveryState != MethodState.Running) break;

                            try
                            {
                                // Prevent queueing too many items on the thread pool
                                // due to the fact that the specified address list is 
                                // prepopulated. For example a /24 subnet would cause
                                // the worker thread queue to accumulate 254 objects
                                // before the thread pool could handle them in the pool.
                                // Causing pingTimeouts to expire.
                                while ((DiscoveryState == MethodState.Running) && (workerThreadPool.NumWorkItemsInQueue > MAX_THREADPOOL_Q_SIZE))
                                {
                                    Thread.Sleep(DEFAULT_PING_TIMEOUT);
                                }

                                if (DiscoveryState != MethodState.Running) break;

                                SpecifiedAddressData data = null;

                                // A hostname takes precedence over an IPv4 address; the data
                                // carries the caller's settings object rather than the converted
                                // one, so the recorded method name comes from what was passed in.
                                if (specifiedNode.Hostname != null)
                                {
                                    data = new SpecifiedAddressData(nodes, specifiedNode.Hostname, settings);
                                }
                                else
                                {
                                    data = new SpecifiedAddressData(nodes, specifiedNode.AddressIpv4.ToString(), settings);
                                }
                                workerThreadPool.QueueUserWorkItem(new WaitCallback(DoIpValidationWorkItem), data);

                                totalTasked++;

                                // Items that are neither running nor queued count as done: with
                                // 200 nodes, 50 tasked, 5 running and 10 queued, temp =
                                // (50-5-10)/200*100 = 17.5, stored as 17.
                                nodesDiscovered = nodes.Count;
                                double temp = totalTasked - workerThreadPool.NumWorkItemsRunning - workerThreadPool.NumWorkItemsInQueue;
                                temp /= totalNodes;
                                temp *= 100;
                                percentComplete = (int)temp;
                            }
                            catch (Exception e)
                            {
                                // A failure while queueing stops the run and rethrows; the outer
                                // catch then sets Stopped again and rethrows as well.
                                SetDiscoveryState(MethodState.Stopped);
                                Tracer.Debug("StartDiscovery - caught exception : " + e.ToString());
                                throw;
                            }
                        }

                        // This loop calls WaitForAllItems(500) until it returns true, refreshing
                        // the counters between calls; a state change away from Running leaves it
                        // early.
                        do
                        {
                            if (DiscoveryState != MethodState.Running) { break; }
                            nodesDiscovered = nodes.Count;
                            double temp = totalTasked - workerThreadPool.NumWorkItemsRunning - workerThreadPool.NumWorkItemsInQueue;
                            temp /= totalNodes;
                            temp *= 100;
                            percentComplete = (int)temp;

                        } while (!workerThreadPool.WaitForAllItems(500));

                    }
                    catch (Exception e)
                    {
                        SetDiscoveryState(MethodState.Stopped);
                        Tracer.Debug("StartDiscovery - caught exception : " + e.ToString());
                        throw;
                    }
                    finally
                    {
                        // Gives pings still in flight up to twice the ping timeout to finish
                        // before the pool is disposed, whether the run completed, stopped or
                        // threw.
                        workerThreadPool.ShutDown(pingTimeout * 2);
                    }
                }

                // This point is also reached after an early stop, so PercentComplete then reads
                // 100 and the node count is whatever had been found by then.
                nodesDiscovered = nodes.Count;
                percentComplete = 100;

                SetDiscoveryState(MethodState.Stopped);
            }

            Tracer.Debug("StartDiscovery - EXIT");
            return nodes;
        }

        #endregion

        #region private methods

        private DiscoverySettingsSpecifiedAddress ConvertToSpecifiedSettings(DiscoverySettingsSpecifiedAddressList settings)
        {
            // File contents are merged first and then the in-settings node lists, keeping the
            // first occurrence of each node as judged by NetworkNodeCollection.Contains; the
            // result keeps the list's ManagedUnitType.
            NetworkNodeCollection nodeCollection = new NetworkNodeCollection();

            // Read IP Addresses from external files
            foreach (string filePath in settings.Files)
            {
                // Determine our fully qualified path.
                string edittedPath = System.IO.Path.Combine(settings.FileSubDirectory, filePath);

                // ReadFile splits the path again into a file name and a directory for the file
                // store; an entry in Files that is already rooted replaces FileSubDirectory,
                // because Path.Combine returns a rooted second argument unchanged.
                foreach (NetworkNode node in ReadFile(edittedPath))
                {
                    if (!nodeCollection.Contains(node))
                    {
                        nodeCollection.Add(node);
                    }
                }
            }

            // Read our network nodes from settings.
            foreach (NetworkNodeCollection collection in settings.NodeLists.Values)
            {
                foreach (NetworkNode node in collection)
                {
                    if (!nodeCollection.Contains(node))
                    {
                        nodeCollection.Add(node);
                    }
                }
            }

            DiscoverySettingsSpecifiedAddress settingToReturn = new DiscoverySettingsSpecifiedAddress(nodeCollection, settings.ManagedUnitType);
            return settingToReturn;
        }

        private NetworkNodeCollection ReadFile(string filePath)
        {
            NetworkNodeCollection nodes = new NetworkNodeCollection();

            // Make FileStore request to see if file is in cache.
            string filename = Path.GetFileName(filePath);
            string directory = Path.GetDirectoryName(filePath);
            FileStream fileStream = fileStore.ReadFile(filename, directory);

            // Disposing the StreamReader also closes the file stream returned by the file store.
            using (StreamReader sr = new StreamReader(fileStream))
            {
                while (!sr.EndOfStream)
                {
                    // Lines are trimmed before the comment check, so indented comments and
                    // blank-looking lines are skipped too.
                    string line = sr.ReadLine().Trim();

                    // Ignore comlments.
                    if (!(line.StartsWith(";") || line.StartsWith("#") || String.IsNullOrEmpty(line)))
                    {
                        // Parse columns.
                        string[] lineColumns = line.Split(new char[] { ' ', '\t' });

                        // Does string contain hostname or IPv4 addr?
                        UriHostNameType nameType = Uri.CheckHostName(lineColumns[0]);

                        // Entries that Uri.CheckHostName classifies as neither IPv4 nor DNS, such
                        // as IPv6 addresses, are logged and dropped.
                        if (nameType == UriHostNameType.IPv4 || nameType == UriHostNameType.Dns)
                        {
                            // Duplicates within one file are kept here; ConvertToSpecifiedSettings
                            // drops them when merging.
                            nodes.Add(new NetworkNode(lineColumns[0]));
                        }
                        else
                        {
                            Tracer.Debug("ReadFile() - Address {0} is not a supported netType {1}", lineColumns[0], nameType);
                        }
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// pings the ip address
        /// adds directory to the file system 
        /// creates ManagedUnit and sets in parent directory 
        /// adds ManagedUnit to discovered nodes
        /// notifies directory update
        /// </summary>
        /// <param name="data"></param>
        private void DoIpValidationWorkItem(Object data)
        {
            SpecifiedAddressData specifiedAddressData = data as SpecifiedAddressData;
            if (specifiedAddressData == null)
            {
                throw new DiscoveryException("DoIpValidationWorkItem() - passed an invalid object.  Must be of type SpecifiedAddressData");
            }
            // Items that start after the pool has begun shutting down return without pinging.
            if (WorkerThreadPool.IsShuttingDown)
                return;

            bool pingSuccess = true;
            try
            {
                // Attempts stop at the first reply; with pingRetryCount 3 and no replies, pings
                // run with i = 1, 2 and 3, each waiting up to pingTimeout. A PingException ends
                // all attempts for the address at once and counts as a failure.
                int i = 1;
                do
                {
                    pingSuccess = ICMP.Ping(specifiedAddressData.Address, pingTimeout);

                    if (pingSuccess)
                        break;

                    ++i;
                } while (i <= pingRetryCount);
            }
            catch (PingException)
            {
                pingSuccess = false;
            }

            if( pingSuccess == true )
            {
                NetworkNode networkNode = new NetworkNode();
                IPAddress ipAddr;
                // An address that parses as an IP address is stored as AddressIpv4, and anything
                // else is stored as Hostname, so a node built from a hostname carries no IP
                // address here.
                if (IPAddress.TryParse(specifiedAddressData.Address, out ipAddr))
                {
                    networkNode.AddressIpv4 = ipAddr;
                }
                else
                {
                    networkNode.Hostname = specifiedAddressData.Address;
                }
                networkNode.TimeDiscoveredFirst = DateTime.Now;
                networkNode.DiscoveryMethods.Add(specifiedAddressData.Settings.DiscoveryMethodName);

                // Many pool threads append to the same collection, so each add is serialized by
                // locking the collection itself.
                lock (specifiedAddressData.ValidNodes)
                {
                    specifiedAddressData.ValidNodes.Add(networkNode);

                    Tracer.Debug("DoIpValidationWorkItem() - Valid Node : " + specifiedAddressData.Address);
                }
            }
            else
            {
                Tracer.Debug("DoIpValidationWorkItem() - Invalid Node (ping failed) : " + specifiedAddressData.Address);
            }
        }

        /// <summary>
        /// Returns false when a present value is not an integer, and values loaded earlier in the
        /// call stay set. Missing timeout or retry entries are filled with defaults and written
        /// back to the configuration.
        /// </summary>
        private bool GetConfigSettings()
        {
            try
            {
                // first try configuration manager settings 
                ConfigurationHelper configHelper = ConfigurationHelper.Instance;

                // The thread count comes from the performance tuning settings under
                // COMPONENT_NAME, while the timeout and retry count come from ConfigurationHelper
                // keys.
                pingThreadCount = performanceTuningSettings.GetIntConfigItem( COMPONENT_NAME, "PingThreadCount", DEFAULT_PING_THREAD_COUNT );

                ConfigurationItemString pingTimeoutItem = (ConfigurationItemString)configHelper.GetConfigurationItem("SpecifiedAddress.PingTimeout");
                if (pingTimeoutItem != null && pingTimeoutItem.StringValue != null)
                {
                    // Any parse failure, such as "1s", is rethrown as a ConfigurationException,
                    // which the outer catch turns into a false return.
                    try
                    {
                        pingTimeout = Convert.ToInt32(pingTimeoutItem.StringValue);
                        
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException("GetConfigSettings() - SpecifiedAddress.PingTimeout value expected from DiscoverySettings.config.xml is integer");
                    }

                }
                else
                {
                    Tracer.Debug("GetConfigSettings() - PingTimeout not found in config file: " + COMPONENT_NAME + ".config.xml.  Setting default");
                    pingTimeout = DEFAULT_PING_TIMEOUT;
                    pingTimeoutItem = new ConfigurationItemString("SpecifiedAddress.PingTimeout", null);
                    pingTimeoutItem.StringValue = pingTimeout.ToString();
                    configHelper.SetConfigurationItem(pingTimeoutItem);
                }

                ConfigurationItemString pingRetryCountItem = (ConfigurationItemString)configHelper.GetConfigurationItem("SpecifiedAddress.PingRetryCount");
                if (pingRetryCountItem != null && pingRetryCountItem.StringValue != null)
                {
                    try
                    {
                        pingRetryCount = Convert.ToInt32(pingRetryCountItem.StringValue);

                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException("GetConfigSettings() - SpecifiedAddress.PingRetryCount value expected from DiscoverySettings.config.xml is integer");
                    }

                }
                else
                {
                    Tracer.Debug("GetConfigSettings() - PingRetryCount not found in config file: " + COMPONENT_NAME + ".config.xml.  Setting default");
                    pingRetryCount = DEFAULT_PING_RETRY_COUNT;
                    pingRetryCountItem = new ConfigurationItemString("SpecifiedAddress.PingRetryCount", null);
                    pingRetryCountItem.StringValue = pingRetryCount.ToString();
                    configHelper.SetConfigurationItem(pingRetryCountItem);
                }
            }
            catch (ConfigurationException e)
            {
                Tracer.Warning("GetConfigSettings() - ConfigurationException caught", e);

                return false;
            }

            return true;
        }
        #endregion private methods
    }

}

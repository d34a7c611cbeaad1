/*
 * Runs one network discovery job on its own thread. Each configured discovery method runs in turn
 * on a background thread, and its nodes are merged by IPv4 address. Host names are then resolved
 * through a worker pool, addressed nodes are written to the database, and a second worker pool
 * resolves each node further before those results are stored too. Start, progress and completion
 * are reported through the event router, keyed by the discovery Guid. State is the shared stop
 * signal: the job's loops and waits poll it, and setting it to anything but Running from another
 * thread makes the job publish a Stopped result and return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    //Threads for discovering nodes
    public class DiscoveryThread : IDisposable
    {
        /// <summary>
        /// Default worker count for the per-node resolver pool, used when the performance settings
        /// hold no "NumResolverThreads" value.
        /// </summary>
        private const int NUM_RESOLVER_THREADS = 10;
        /// <summary>
        /// Default worker count for the host name pool, used when "NumHostIpResolverThreads" is not
        /// configured.
        /// </summary>
        private const int NUM_HOSTNAME_RESOLVER_THREADS = 30;
        /// <summary>
        /// Static, so the lock in Run is shared by every instance: only one job body runs at a time
        /// in the process, and a second started job blocks on the lock before it publishes its
        /// start event.
        /// </summary>
        private static object syncRoot = new object ();
        /// <summary>
        /// Set to the manager component's name; the performance lookups below pass that name
        /// directly rather than reading this field.
        /// </summary>
        public static string CONFIG_FILE = DiscoveryManagerComponent.COMPONENT_NAME;

        private ITracer tracer;
        private DiscoverySettingsCollection settings;
        /// <summary>
        /// Searched by MethodName for each setting; a setting whose name matches none of them is
        /// logged and skipped.
        /// </summary>
        private List<IDiscoveryMethod> discoveryMethods;
        private IResolverManager resolverManager;
        private Guid guidDiscovery;

        private Thread discoveryThread;
        private bool disposed = false;
        /// <summary>
        /// Handed to every discovery method thread; resolver work items each get their own list
        /// holding the same entries.
        /// </summary>
        internal CredentialList credentials;
        private IEventRouter eventRouter;
        private DbWrapper dbWrapper;
        private DnsResolver dnsResolver;
        /// <summary>
        /// Starts as Stopped; Run sets it to Running and, after a full pass, to Completed. Other
        /// threads stop the job through the State setter.
        /// </summary>
        private DiscoveryState state = DiscoveryState.Stopped;
        // Performance settings
        private PerformanceTuningSettings performanceTuningSettings;
        // OIDs to get from the SNMP device
        internal IDictionary<string, OidType> oidCollection = null;
        // IXVEVO supported device model names
        internal IEnumerable<string> hpSupportedDeviceModelCollection = null;
        // Performance settings
        private int threadPoolSize = 512;
        public DiscoverySettingsCollection DiscoverySettings { get { return settings; } }
        /// <summary>
        /// Not a thread count: both pools compare their waiting work item count against it and
        /// pause queuing while it is exceeded, so with the default 512 a queue holds at most about
        /// 513 items.
        /// </summary>
        public int ThreadPoolSize
        {
            get { return threadPoolSize; }
            set { threadPoolSize = value; }
        }
        
        public Guid DiscoveryId { get { return guidDiscovery; } }
        /// <summary>
        /// Setting any value other than Running while Run executes acts as a stop request; Start
        /// also reads it and does not start the thread when it is already Running.
        /// </summary>
        public DiscoveryState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// All dependencies except the OID collection and the supported model list are required;
        /// those two may be null and are only passed on to the resolver manager. An empty Guid is
        /// rejected because the Guid identifies the job in every event and on every node.
        /// </summary>
        public DiscoveryThread(List<IDiscoveryMethod> testMethods, DiscoverySettingsCollection settings, Guid id, CredentialList credentials, IEventRouter eventRouter, IResolverManager resolverMgr, DnsResolver dnsResolver, DbWrapper dbWrapper, PerformanceTuningSettings performanceTuningSettings, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            Guard.ArgumentNotNull(testMethods, "testMethods");
            Guard.ArgumentNotNull(settings, "settings");
            Guard.ArgumentNotNull(credentials, "credentials");
            Guard.ArgumentNotNull(eventRouter, "eventRouter");
            Guard.ArgumentNotNull(resolverMgr, "resolverMgr");
            Guard.ArgumentNotNull(performanceTuningSettings, "performanceTuningSettings");
            Guard.ArgumentNotNull(dbWrapper, "database");
            Guard.ArgumentNotNull(dnsResolver, "dnsResolver");
            this.eventRouter = eventRouter;
            this.resolverManager = resolverMgr;
            this.discoveryMethods = testMethods;
            this.tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryThread));
            if (id.Equals(Guid.Empty))
                throw new DiscoveryException("Invalid Guid: " + id.ToString());
            this.settings = settings;
            this.guidDiscovery = id;
            this.credentials = credentials;
            this.performanceTuningSettings = performanceTuningSettings;
            this.dbWrapper = dbWrapper;
            this.dnsResolver = dnsResolver;
            this.oidCollection = oidCollection;
            this.hpSupportedDeviceModelCollection = hpSupportedDeviceModelCollection;
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when the object was never disposed, so a thread still
        /// running at that moment may be joined for up to two seconds on the finalizer thread.
        /// </summary>
        ~DiscoveryThread()
        {
            Dispose(true);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Joins the discovery thread for at most 2000 ms if it is running. It does not change
        /// State, so a caller that wants the job to end sets State away from Running first. The
        /// disposed flag prevents later calls from joining again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((!disposed) && (discoveryThread != null) && discoveryThread.ThreadState.Equals(ThreadState.Running))
                {
                    discoveryThread.Join(2000);
                }
                disposed = true;
            }

        }

        /// <summary>
        /// The thread object is created only on the first call and named with the type name plus
        /// the discovery Guid. It is started unless State is already Running. Start failures are
        /// logged and rethrown as DiscoveryException, with the original as inner exception.
        /// </summary>
        public void Start()
        {
            if (discoveryThread == null)
            {
                discoveryThread = new Thread(new ThreadStart(this.Run));
                discoveryThread.Name = typeof(DiscoveryThread).FullName + DiscoveryId.ToString();
            }
            if (this.State != DiscoveryState.Running)
            {
                try
                {
                    discoveryThread.Start();
                }
                catch (ThreadStartException e)
                {
                    tracer.Error("ThreadStartException occurred in DiscoveryThread.Start()", e);
                    throw new DiscoveryException("ThreadStartException occurred in DiscoveryThread.Start()", e);
                }
                catch (System.Security.SecurityException e)
                {
                    tracer.Error("SecurityException occurred in DiscoveryThread.Start()", e);
                    throw new DiscoveryException("SecurityException occurred in DiscoveryThread.Start()", e);
                }
                catch (OutOfMemoryException e)
                {
                    tracer.Error("OutOfMemoryException occurred in DiscoveryThread.Start()", e);
                    throw new DiscoveryException("OutOfMemoryException occurred in DiscoveryThread.Start()", e);
                }
            }
        }
        /// <summary>
        /// Groups credentials by their runtime type and returns one "FullName: count" line per
        /// type, each ending in a newline. For example, two credentials of one type and one of
        /// another give two lines, with counts 2 and 1. A null or empty list yields an empty
        /// string.
        /// </summary>
        private static string CountNumCreds(CredentialList creds)
        {
            // Iterate over the credentials list and count the types of credentials
            Dictionary<Type, int> CountCred = new Dictionary<Type, int>();
            if (creds != null)
            {
                foreach (Credential cred in creds)
                {
                    if (CountCred.ContainsKey(cred.GetType()))
                    {
                        CountCred[cred.GetType()] += 1;
                    }
                    else
                    {
                        CountCred.Add(cred.GetType(), 1);
                    }
                }
            }

            // Build up a "key: value" line for all of the types of credentials
            string CredCount = "";
            foreach (KeyValuePair<Type, int> kvp in CountCred)
            {
                CredCount += "" + kvp.Key.FullName + ": " + kvp.Value.ToString() + "\n";
            }
            return CredCount;
        }
        /// <summary>
        /// Thread body. Order matters: nodes are gathered, host names resolved, nodes with an IPv4
        /// address stored, and only then does the slower per-node resolution run, with its results
        /// stored afterwards. Each stop check publishes a Stopped completion and returns, and any
        /// exception publishes Failure, so listeners see a completion event whether the job
        /// finishes, stops or fails.
        /// </summary>
        private void Run()
        {

            try
            {
                // The whole job, including its sleeps and pool waits, runs inside the static lock,
                // so another job is held back for this job's full duration.
                lock (DiscoveryThread.syncRoot)
                {
                    this.state = DiscoveryState.Running;
                    eventRouter.PublishEvent(new EventDiscoveryStarted(guidDiscovery));

                    // For each discovery method to run, do the discovery and load the nodes
                    NetworkNodeCollection nodes = this.DoDiscoveryMethods(settings);
                    tracer.Debug("Run() - TOTAL nodes discovered with all discovery methods : " + nodes.Count);

                    //Check to see if the discovery was stopped
                    if (this.State != DiscoveryState.Running || nodes == null)
                    {
                        eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Stopped));
                        return;
                    }

                    //Check if we have any nodes to discover. If we don't have any node to discover, return success as discovery result
                    if (nodes.Count == 0)
                    {
                        eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Success));
                        return;
                    }
                    //Get the IP Hostname for all the discovered nodes
                    this.DoIpHostnameResolution(nodes);

                    // The count is read once. The stop check comes before the bound check, so a
                    // stop request is noticed even after the last node.
                    int count = nodes.Count;
                    for (int i = 0; ; i++)
                    {
                        if (this.State != DiscoveryState.Running)
                        { //Check to see if the discovery was stopped
                            eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Stopped));
                            return;
                        }
                        if (i >= count)
                            break;

                        NetworkNode node = nodes[i];
                        // Nodes without an IPv4 address are not stored here, but they are still
                        // passed to resolution below.
                        if (node.AddressIpv4 != null)
                        {
                            // Duplicate method names are dropped while keeping the order in which
                            // each name first appears.
                            List<string> finalDiscMethods = new List<string>();

                            // Get the discovery methods removing any duplicates
                            foreach (string discMethod in nodes[i].DiscoveryMethods)
                            {
                                if (!finalDiscMethods.Contains(discMethod))
                                {
                                    finalDiscMethods.Add(discMethod);
                                }
                            }
                            //Add node to database
                            dbWrapper.FindNodeSetProperties(ref node);
                            node.DiscoveryMethods.Clear();
                            node.DiscoveryMethods = finalDiscMethods;
                            dbWrapper.AddNodeDatabase(node);
                        }
                    }

                    //Do all the resolver methods on the discovered nodes
                    NetworkNodeCollection resolvedNodes = this.DoResolverMethods(nodes);
                    tracer.Debug("Run() - TOTAL resolved nodes : " + resolvedNodes.Count);
                    if (this.State != DiscoveryState.Running)
                    {//Check to see if the discovery was stopped
                        eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Stopped));
                        return;
                    }

                    // Resolved nodes are stored one by one, with a stop check after each write.
                    foreach (NetworkNode node in resolvedNodes)
                    {
                        dbWrapper.AddNodeDatabase(node);
                        // Check to see if the discovery was stopped
                        if (this.State != DiscoveryState.Running)
                        {
                            eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Stopped));
                            return;
                        }
                    }

                    // Slow down the completion update by putting in a short sleep
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight 250 ms sleeps give a two-second pause before completion. Splitting
                        // the pause means a stop request still yields a Stopped result within
                        // about a quarter second.
                        if (this.State != DiscoveryState.Running)
                        {//Check to see if the discovery was stopped
                            eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Stopped));
                            return;
                        }
                        Thread.Sleep(250);
                    }            

                    // Completed is set before the event, so listeners reacting to it already see
                    // the final state.
                    this.state = DiscoveryState.Completed;

                    tracer.Debug("Run() - post EventDiscoveryComplete");

                    eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery));
                }
            }
            catch (DiscoveryException de)
            {
                // The three handlers differ only in log text: each publishes Failure and leaves
                // State unchanged.
                tracer.Warning("Run() - DiscoveryException caught", de);
                eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Failure));
            }
            catch (DiscoveryDatabaseException de)
            {
                tracer.Warning("Run() - DiscoveryDatabaseException caught", de);
                eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Failure));
            }
            catch (Exception e)
            {
                tracer.Warning("Run() - Exception caught", e);
                eventRouter.PublishEvent(new EventDiscoveryComplete(guidDiscovery, DiscoveryResult.Failure));
            }
        }

        /// <summary>
        /// Input for one resolver work item: the shared output collection, the node to resolve and
        /// that item's own credential list. The output collection is the same object for every
        /// item, and workers lock it when adding.
        /// </summary>
        internal class ResolverData
        {
            private NetworkNodeCollection resolvedNodesList;
            private NetworkNode discoveredNode;
            private CredentialList credentials;

            public NetworkNodeCollection ResolvedNodesList
            {
                get { return resolvedNodesList; }
            }
            public NetworkNode DiscoveredNode
            {
                get { return discoveredNode; }
            }
            public CredentialList Credentials
            {
                get { return credentials; }
            }
            public ResolverData(NetworkNodeCollection resolvedNodesList, NetworkNode discoveredNode, CredentialList credentials)
            {
                this.resolvedNodesList = resolvedNodesList;
                this.discoveredNode = discoveredNode;
                this.credentials = credentials;
            }
        }
        #region Resolver Thread methods
        /// <summary>
        /// Queues one work item per node onto a pool of GetNumResolverThreads workers, pausing
        /// while the queue exceeds ThreadPoolSize. It then waits in 500 ms steps until every item
        /// is done or the job is stopped. Progress events are sent only on change, and a final 100
        /// percent event is always sent, even after a stop.
        /// </summary>
        internal NetworkNodeCollection DoResolverMethods(NetworkNodeCollection newNodesToResolve)
        {
            // Get the thread pool size for this method
            int numResolverThreads = this.GetNumResolverThreads();
            tracer.Debug("DoResolverMethods() - Number of Threads for Resolution = " + numResolverThreads.ToString());

            NetworkNodeCollection resolvedNodesList = new NetworkNodeCollection();
            using (WorkerThreadPool pool = new PerformanceWorkerThreadPool(numResolverThreads, "ResolverMethodThread"))
            {

                double oldPercentComplete = -1;
                int oldCount = -1;
                int curCount = 0;
                int numQueued = 0;

                foreach (NetworkNode discoveredNode in newNodesToResolve)
                {
                    // Queuing is held back while more than ThreadPoolSize items wait, checking
                    // once a second. The inner break only leaves this wait; the stop check after
                    // it leaves the node loop.
                    while (pool.NumWorkItemsInQueue > this.ThreadPoolSize)
                    {
                        if (this.State != DiscoveryState.Running)
                            break;
                        Thread.Sleep(1000);
                    }

                    if (this.State != DiscoveryState.Running)
                        break;

                    // Each item gets a new list holding the same credential entries, so resolvers
                    // running in parallel never share one list object.
                    CredentialList localCredentials = new CredentialList ();
                    if (credentials != null)
                    {
                        foreach (Credential deviceCredential in credentials)
                        {
                            localCredentials.Add (deviceCredential);
                        }
                    }
                    ResolverData resolverData = new ResolverData(resolvedNodesList, discoveredNode, localCredentials);
                    pool.QueueUserWorkItem(new WaitCallback(this.DoResolverMethodsWorkItem), resolverData);

                    // Update Percent thresholds
                    numQueued++;
                    // Items neither waiting nor running are finished, so this is the done count;
                    // for example, 40 queued with 5 waiting and 10 running gives 25.
                    curCount = numQueued - pool.NumWorkItemsInQueue - pool.NumWorkItemsRunning;
                    double percentComplete = 0;
                    if (newNodesToResolve.Count > 0)
                    {
                        // Scaled to 99 so that 100 is reserved for the final event; 25 done of 200
                        // nodes gives 12.375, sent as 12 after the int cast.
                        percentComplete = ((double)curCount / (double)newNodesToResolve.Count) * 99.0;
                    }

                    // Nothing is published when neither the done count nor the percentage changed
                    // since the last event.
                    if ((oldPercentComplete != percentComplete) || (oldCount != curCount))
                    {
                        eventRouter.PublishEvent(new EventResolutionProgress(guidDiscovery, newNodesToResolve.Count, curCount, (int)percentComplete));
                        oldPercentComplete = percentComplete;
                        oldCount = curCount;
                    }
                }

                tracer.Debug("DoResolverMethods() - Finished Queuing all Nodes to Resolve");

                // The loop repeats while WaitForAllItems(500) returns false, refreshing progress
                // about twice a second; a stop breaks out without waiting for items still running.
                do
                {
                    // Step 5 - Check if we were asked to terminate the discovery process. 
                    if (this.State != DiscoveryState.Running)
                        break;
                    // Update Percent complete
                    curCount = numQueued - pool.NumWorkItemsInQueue - pool.NumWorkItemsRunning;
                    double percentComplete = 0;
                    if (newNodesToResolve.Count > 0)
                    {
                        percentComplete = ((double)curCount / (double)newNodesToResolve.Count) * 99.0;
                    }

                    if ((oldPercentComplete != percentComplete) || (oldCount != curCount))
                    {
                        eventRouter.PublishEvent(new EventResolutionProgress(guidDiscovery, newNodesToResolve.Count, curCount, (int)percentComplete));
                        oldPercentComplete = percentComplete;
                        oldCount = curCount;
                    }
                }
                while (!pool.WaitForAllItems(500));


                //Shut down the pool if the user stopped the discovery process. As far as this writing, this case happens, when using commandline discovery executable
                //Shutdown the pool => so, discovery will finish immediately
                if (this.State != DiscoveryState.Running)
                {
                    // Items may still be queued or running here. Work items check
                    // WorkerThreadPool.IsShuttingDown before resolving and return without doing
                    // work when it is set.
                    tracer.Debug("DoResolverMethods() - Discovery Stopped for " + guidDiscovery + ": Shutting down the pool..");
                    pool.ShutDown(1000);
                }
                // Sent on every exit from the pool, so listeners see 100 percent even when the job
                // was stopped.
                eventRouter.PublishEvent(new EventResolutionProgress(guidDiscovery, newNodesToResolve.Count, newNodesToResolve.Count, 100));
            }
            return resolvedNodesList;
        }

        /// <summary>
        /// Runs on a pool thread for one node. A null result is dropped, and exceptions are logged
        /// and swallowed, so a failing node only loses its own result.
        /// </summary>
        internal void DoResolverMethodsWorkItem(object data)
        {
            try
            {
                ResolverData resolverData = (ResolverData)data;

                NetworkNode discoveredNode = resolverData.DiscoveredNode;
                NetworkNodeCollection resolvedNodesList = resolverData.ResolvedNodesList;
                CredentialList credentials = resolverData.Credentials;

                NetworkNode resolvedNode = null;

                //If the thread pool is closed, don't process work item anymore
                if (WorkerThreadPool.IsShuttingDown)
                    return;

                // The OID collection and supported model list go to every item unchanged; either
                // may be null.
                resolvedNode = resolverManager.ResolveNode(discoveredNode, credentials, this.oidCollection, this.hpSupportedDeviceModelCollection);
                if (resolvedNode != null)
                {
                    // Many workers add concurrently, so each add locks the collection itself; this
                    // class reads the collection only after the pool is disposed.
                    lock (resolvedNodesList)
                    {
                        resolvedNodesList.Add(resolvedNode);
                    }
                }
            }
            catch (DiscoveryException de)
            {
                tracer.Warning("DoResolverMethodsWorkItem() - DiscoveryException caught", de);
            }
            catch (Exception e)
            {
                tracer.Warning("DoResolverMethodsWorkItem() - Exception caught", e);
            }
            return;
        }

        #endregion

        /// <summary>
        /// Wraps the node handed to one host name work item.
        /// </summary>
        private class IpHostnameData
        {
            private NetworkNode ipHostnameNode;
            public NetworkNode IpHostnameNode
            {
                get { return ipHostnameNode; }
            }
            public IpHostnameData (NetworkNode ipHostnameNode)
            {
                this.ipHostnameNode = ipHostnameNode;
            }
        }
        #region Hostname Resolver Method
        /// <summary>
        /// Uses the same queuing and back-pressure as DoResolverMethods, but with
        /// GetNumHostResolverThreads workers and no progress events. Nothing is returned or read
        /// back, so Run relies on what the DNS resolver does to the node objects in place.
        /// </summary>
        private void DoIpHostnameResolution(NetworkNodeCollection newNodesToResolve)
        {

            // This loop will block as long as there are items in the queue or 
            // as long as the Workerthreads in the pool are busy.
            tracer.Debug("DoIpHostnameResolution() - Starting IP Hostname Resolution");

            int numHostIpResolverThreads = this.GetNumHostResolverThreads();

            // Get the thread pool size for this method
            using (WorkerThreadPool pool = new PerformanceWorkerThreadPool(numHostIpResolverThreads, "ResolverMethodIpHostnameThread"))
            {

                foreach (NetworkNode ipHostnameNode in newNodesToResolve)
                {
                    // Same wait as in DoResolverMethods: the break here only leaves the sleep
                    // loop, and the check below leaves the node loop.
                    while (pool.NumWorkItemsInQueue > this.ThreadPoolSize)
                    {
                        if (this.State != DiscoveryState.Running)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }

                    if (this.State != DiscoveryState.Running)
                    {
                        break;
                    }

                    IpHostnameData resolverData = new IpHostnameData(ipHostnameNode);
                    pool.QueueUserWorkItem(new WaitCallback(this.DoIpHostnameResolverWorkItem), resolverData);

                }

                tracer.Debug("DoIpHostnameResolution() - Finished Queuing all Nodes for IP Hostname Resolution");

                // Unlike the resolver pool, a stop here leaves the loop and disposes the pool
                // without a ShutDown call.
                do
                {
                    // Step 5 - Check if we were asked to terminate the discovery process. 
                    if (this.State != DiscoveryState.Running)
                        break;
                }
                while (!pool.WaitForAllItems(500));
            }
            tracer.Debug("DoIpHostnameResolution() - Finished IP Hostname Resolution");
        }
        /// <summary>
        /// Uses the same shutdown guard and logging as the resolver item. If DNS resolution fails,
        /// the node stays in the collection with whatever values it already had.
        /// </summary>
        private void DoIpHostnameResolverWorkItem(object data)
        {

            try
            {
                IpHostnameData resolverData = (IpHostnameData)data;

                //If the thread pool is closed, don't process work item anymore
                if (WorkerThreadPool.IsShuttingDown)
                    return;

                dnsResolver.ResolveNode(resolverData.IpHostnameNode);

            }
            catch (DiscoveryException de)
            {
                tracer.Warning("DoIpHostnameResolverWorkItem() - DiscoveryException caught", de);
            }
            catch (Exception e)
            {
                tracer.Warning("DoIpHostnameResolverWorkItem() - Exception caught", e);
            }
            return;
        }
        #endregion

        #region Discovery Thread methods
        /// <summary>
        /// Runs each setting's method one after another, in settings order, and merges the nodes
        /// into one collection keyed by IPv4 address. A DiscoveryException, including one for an
        /// unknown method name, is logged and the next setting is tried; other exception types
        /// propagate to Run. A stop returns the nodes gathered so far.
        /// </summary>
        internal NetworkNodeCollection DoDiscoveryMethods(DiscoverySettingsCollection settings)
        {

            NetworkNodeCollection nodes = new NetworkNodeCollection();

            foreach (DiscoverySettings setting in settings)
            {
                NetworkNodeCollection newNodes = null;

                //Step 1 - Do the discovery method
                try
                {
                    newNodes = DoDiscoveryMethod(setting);
                }
                catch (DiscoveryException e)
                {
                    tracer.Warning(e.ToString(), e);
                    // Step 5 - Check if we were asked to terminate the discovery process. 
                    if (this.State != DiscoveryState.Running)
                        break;
                    else
                        continue;
                }
                // Step 5 - Check if we were asked to terminate the discovery process. 
                if (this.State != DiscoveryState.Running)
                    break;

                // A null collection from the method is skipped.
                if (newNodes == null)
                    continue;


                tracer.Info("DoDiscoveryMethods() - TOTAL NUMBER of discovered nodes in method " + setting.DiscoveryMethodName + " = " + newNodes.Count.ToString());

                // Need to add the method name to the nodes of each new nodes collection as the lastdiscoveryMethod member
                //  and add the nodes to the nodes container
                // There may be duplicate nodes here...don't want to query the same node multiple times - 
                //  as the discovery methods may have added more properties

                foreach (NetworkNode node in newNodes)
                {
                    // Step 5 - Check if we were asked to terminate the discovery process. 
                    if (this.State != DiscoveryState.Running)
                        break;

                    // Tags are applied to every incoming node before the duplicate check.
                    node.GuidDiscovery = this.guidDiscovery;

                    node.ManagedUnitType = setting.ManagedUnitType;

                    //Set the last discovery method here for now.  That way we will have it for all nodes
                    // even if find duplicates
                    node.LastDiscoveryMethod = setting.DiscoveryMethodName;


                    // Lookup is by IPv4 address, so the first setting to find an address keeps its
                    // node object in the collection. A later find is copied into it when it brings
                    // a probe match the existing node lacks; otherwise, only its method names are
                    // added.
                    NetworkNode oldNode = nodes.NodeOfIPv4Address(node);
                    if (oldNode == null)
                    {
                        nodes.Add(node);
                    }
                    else
                    {
                        if ((oldNode.ProbeMatch == null) && (node.ProbeMatch != null))
                        {
                            // If new discovered node has probe match and old node doesnt 
                            // Add new node to old node
                            oldNode.Copy(node);
                        }
                        else
                        {
                            oldNode.AddDiscoveryMethods(node.DiscoveryMethods);
                        }
                    }

                }//foreach (NetworkNode node in newNodes)
            }//foreach (DiscoverySettings setting in settings)
            return nodes;
        }

        /// <summary>
        /// Does a specific discovery method and returns an NetworkNodeCollection.
        /// 
        /// Throws Exception if runtime error
        /// </summary>
        /// <param name="setting">Discovery setting</param>
        /// <returns>NetworkNodeCollection</returns>
        private NetworkNodeCollection DoDiscoveryMethod(DiscoverySettings setting)
        {
            // Declared outside the try so the finally can join the thread and the result can be
            // read afterwards.
            Thread t = null;
            IDiscoveryMethod dm = null;
            DiscoveryMethodThread dmt = null;

            if (discoveryMethods != null)
            {
                // The first method whose MethodName equals the setting's name wins; string ==
                // makes the match case-sensitive.
                foreach (IDiscoveryMethod ndm in discoveryMethods)
                {
                    if (ndm.MethodName == setting.DiscoveryMethodName)
                    {
                        dm = ndm;
                        break;
                    }
                }
            }
            if (dm == null)
                throw new DiscoveryException("DoDiscoveryMethod() - Discovery Method was not found : " + setting.DiscoveryMethodName);


            //TryFinally - ensure thread will stop if parent thread is stopped
            try
            {
                // Instantiate a discovery method thread and 
                //  create a delegate that uses DiscoveryMethodThread.Start to run the
                //  thread - start it and wait until the thread is finished.
                dmt = new DiscoveryMethodThread(dm, setting, credentials);
                t = new Thread(new ThreadStart(dmt.Start));
                // Background, so a method thread still running after the two-second join below
                // does not keep the process alive.
                t.IsBackground = true;                
                t.Name = typeof(DiscoveryMethodThread).FullName;

                t.Start();


                int oldPercentComplete = -1;
                int oldNumNodesDiscovered = -1;
                // Polls every 250 ms, reading the counters straight from the IDiscoveryMethod
                // while its thread runs. Leaving because of a stop skips the Finished check, which
                // is why State is tested again below.
                while (this.State == DiscoveryState.Running)
                {//Loop while discovery current active (not stopped)

                    Thread.Sleep(250);

                    // Step: Check to see if the discovery method finished or failed
                    if ((dmt.Finished) || (dmt.Exception))
                    {
                        break;
                    }

                    // Step: Get the percent complete and nodes discovered for this method and publish an event
                    if (dm.NodesDiscovered != oldNumNodesDiscovered || dm.PercentComplete != oldPercentComplete)
                    {
                        // Published only when the node count or the percentage moved since the
                        // last poll.
                        eventRouter.PublishEvent(new EventDiscoveryProgress(guidDiscovery, setting.DiscoveryMethodName, dm.NodesDiscovered, dm.PercentComplete));
                    }
                    oldPercentComplete = dm.PercentComplete;
                    oldNumNodesDiscovered = dm.NodesDiscovered;
                }//while

                // StopDiscovery is called only when the job was stopped and the method has not
                // reported Finished.
                if (this.State != DiscoveryState.Running)
                {
                    if (dmt.Finished == false)
                    {
                        // Stopped while this DM was running so stop it
                        dm.StopDiscovery();
                    }
                }

                // Do a final progress event
                eventRouter.PublishEvent(new EventDiscoveryProgress(guidDiscovery, dm.MethodName, dm.NodesDiscovered, dm.PercentComplete));
            }
            catch (SocketException se)
            {
                // Socket errors are rewrapped as DiscoveryException with the socket error code in
                // the message; DoDiscoveryMethods logs that and moves on to the next setting.
                throw new DiscoveryException("DoDiscoveryMethod() - Error received SocketException in DoDiscoveryMethod()," +
                    "SocketErrorCode : " + se.SocketErrorCode,
                        se);
            }
            catch (DiscoveryException)
            {
                throw;
            }
            finally
            {
                // Waits up to 2000 ms for the method thread on every exit, including a stop or an
                // exception. If the thread is still alive after that, only a warning is logged.
                if (t != null && t.IsAlive)
                {
                    if (!t.Join(2000))
                    {
                        tracer.Warning("DoDiscoveryMethod() - DiscoveryMethodThread did not terminate on Join()");
                    }
                }
            }
            // The method's nodes are returned even when it set its Exception flag or was stopped,
            // so a partial result is still merged.
            if (dmt != null)
                return dmt.DiscoveredNodes;
            return null;
        }
        #endregion

        #region Performance settings

        /// <summary>
        /// Reads the worker count from the performance settings under the manager component's name,
        /// falling back to 10.
        /// </summary>
        private int GetNumResolverThreads()
        {
            return performanceTuningSettings.GetIntConfigItem(DiscoveryManagerComponent.COMPONENT_NAME, "NumResolverThreads", NUM_RESOLVER_THREADS);
        }

        /// <summary>
        /// Same lookup for the host name pool, defaulting to 30.
        /// </summary>
        private int GetNumHostResolverThreads() {
            return performanceTuningSettings.GetIntConfigItem(DiscoveryManagerComponent.COMPONENT_NAME, "NumHostIpResolverThreads", NUM_HOSTNAME_RESOLVER_THREADS);
        }
        #endregion
    }

}

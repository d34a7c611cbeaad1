/*
 * Discovers network nodes from Active Directory. It searches each configured container, turns
 * every returned directory object into a NetworkNode on a worker thread pool, then merges print
 * queues that share an IP address. StartDiscovery tries each supplied ActiveDirectoryCredential in
 * turn and stops at the first one that yields any result, falling back to a search with no
 * credential if none did. Each object is wrapped in an ADResolutionData and handed to
 * DoADWorkItem. That method may requery the object through GetAttributeObject, resolve a missing
 * print-queue address through DNS, and add the node to a shared collection under a lock. The
 * inherited DiscoveryState is polled throughout, and any check that finds it no longer Running
 * ends the run with a null result.
 */
namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
    using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
    using IXVEVO.Imaging.Wjp.Core.Framework;
    using Utility = IXVEVO.Imaging.Wjp.Core.Framework.Utility;
    using IXVEVO.Imaging.Wjp.Discovery.Client;
    using IXVEVO.Imaging.Wjp.Discovery.Library;
    using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

    /// <summary>
    /// ActiveDirectory Discovery Method
    /// </summary>
    public class DiscoveryMethodActiveDirectoryComponent : AbstractDiscoveryMethod
    {
        // Constants

        /// <summary>
        /// The string identifier for this component.
        /// </summary>
        public static string COMPONENT_NAME = "Active Directory";

        // Static members

        private static ITracer Tracer;

        // Private vars

        private DiscoverySettingsActiveDirectory defaultSettings;
        /// <summary>
        /// Can be replaced after construction through SetADComponent. It is used both for the
        /// container searches and for the requery in GetAttributeObject.
        /// </summary>
        private IActiveDirectory iAD;
        private IDns dns;
        /// <summary>
        /// Supplies the size of the worker pool used for address resolution.
        /// </summary>
        private PerformanceTuningSettings performanceSettings;

        /// <summary>
        /// Held for the whole of StartDiscovery, so two calls on one instance run one after the
        /// other instead of interleaving their progress counters.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// Written by StartDiscovery while work items are still running, and reset to zero at the
        /// start of each run.
        /// </summary>
        private int nodesDiscovered;
        private int percentComplete;
        /// <summary>
        /// Passed to the performance settings as the section under which the thread count is looked
        /// up.
        /// </summary>
        private string name = COMPONENT_NAME;

        /// <summary>
        /// Initializes a new instance of the DiscoveryMethodActiveDirectoryComponent class.
        /// </summary>
        /// <param name="iAD">The IActiveDirectory object to use for discovery.</param>
        /// <param name="dns">The IDns object used to resolve hostnames.</param>
        /// <param name="discoveryManagerPlus">The IDiscoveryManagerPlus object used to call back into the discovery manager.</param>
        /// <param name="eventRouter">The IEventRouter object to which the DiscoveryMethodComponent sends events.</param>
        /// <param name="performanceSettings">Peformance settings for tuning this method.</param>
        public DiscoveryMethodActiveDirectoryComponent(
            IActiveDirectory iAD,
            IDns dns,
            IDiscoveryManagerPlus discoveryManagerPlus,
            IEventRouter eventRouter,
            PerformanceTuningSettings performanceSettings)
            : base(discoveryManagerPlus, eventRouter)
        {
            Utility.Guard.ArgumentNotNull(iAD, "iAD");
            Utility.Guard.ArgumentNotNull(dns, "dns");
            Utility.Guard.ArgumentNotNull(discoveryManagerPlus, "discoveryManagerPlus");
            Utility.Guard.ArgumentNotNull(eventRouter, "eventRouter");
            Utility.Guard.ArgumentNotNull(performanceSettings, "performanceSettings");

            this.iAD = iAD;
            this.dns = dns;
            this.performanceSettings = performanceSettings;

            this.name = COMPONENT_NAME;

            // Tracer is static, so each construction replaces the one tracer shared by every
            // instance of this class.
            DiscoveryMethodActiveDirectoryComponent.Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodActiveDirectoryComponent));

            this.OnStart();
        }

        /// <summary>
        /// Gets the method name of this discovery method provider.
        /// </summary>
        public override string MethodName
        {
            get
            {
                return COMPONENT_NAME;
            }
        }

        /// <summary>
        /// Gets and sets the default discovery settings associated with this discovery method.
        /// </summary>
        public override DiscoverySettings DefaultDiscoverySettings
        {
            get
            {
                return this.defaultSettings;
            }

            set
            {
                // A value of any other DiscoverySettings type makes this cast throw
                // InvalidCastException, while null is stored as null.
                this.defaultSettings = (DiscoverySettingsActiveDirectory)value;
            }
        }

        /// <summary>
        /// Gets the number of nodes currently discovered by this discovery method.
        /// </summary>
        public override int NodesDiscovered
        {
            get
            {
                return this.nodesDiscovered;
            }
        }

        /// <summary>
        /// Gets the percentage complete of this discovery method. 47.5% would return 47.
        /// </summary>
        public override int PercentComplete
        {
            get
            {
                return this.percentComplete;
            }
        }

        /// <summary>
        /// The calling of Start... indicates that the component should proceed to discovery devices and then upon
        /// discovery of each device post a NetworkNodeDiscoveredBroadcast-Response. Depending on the implementation
        /// it may return a collection, or it may simply send response events; please refer to the documentation of
        /// the concrete implementation used.
        /// </summary>
        /// <param name="settings">DiscoverySettings object.</param>
        /// <param name="credentials">Credential list used during discovery.</param>
        /// <returns>
        /// A network node collection which may be null.
        /// </returns>
        public override NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials)
        {
            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - ENTRY");

            // Null or wrongly typed settings throw DiscoveryException before the state is touched.
            // The method only enters Running once it holds syncRoot.
            if (settings == null)
            {
                DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery Settings cannot be null");
                throw new DiscoveryException("Discovery Settings cannot be null");
            }

            DiscoverySettingsActiveDirectory settingsAd = settings as DiscoverySettingsActiveDirectory;
            if (settingsAd == null)
            {
                DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - settings is not of Type DiscoverySettingsActiveDirectory");
                throw new DiscoveryException("settings is not of Type DiscoverySettingsActiveDirectory");
            }

            ADObjectCollection adObjects = null;
            NetworkNodeCollection networkNodes = new NetworkNodeCollection();
            try
            {
                lock (this.syncRoot)
                {
                    // Counters are reset only after the lock is taken, so a second caller waiting
                    // on the lock cannot clear the figures of a run in progress.
                    this.SetDiscoveryState(MethodState.Running);
                    this.nodesDiscovered = 0;
                    this.percentComplete = 0;

                    // Credentials are tried in list order. Entries that are not
                    // ActiveDirectoryCredential are skipped without any message.
                    if (credentials != null)
                    {
                        foreach (Credential c in credentials)
                        {
                            ActiveDirectoryCredential adCred = c as ActiveDirectoryCredential;
                            if (adCred != null)
                            {
                                if (this.DiscoveryState != MethodState.Running)
                                {
                                    DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 1");
                                    return null;
                                }

                                // Every container is searched with this credential. A failed
                                // search in one container is logged, and the next container is
                                // still tried.
                                foreach (ADSearchContainer container in settingsAd.Containers)
                                {
                                    try
                                    {
                                        if (this.DiscoveryState != MethodState.Running)
                                        {
                                            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 2");
                                            return null;
                                        }

                                        if (container.ClassType == ADClassType.Computer)
                                        {
                                            // Computer containers get the
                                            // UserAccountControlDisabled attribute with value "2"
                                            // added to their search filter. The filter belongs to
                                            // the container in the settings passed in, so this
                                            // line changes the caller's settings object.
                                            container.SearchFilter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.UserAccountControlDisabled, "2"));
                                        }

                                        // A null result adds nothing for this container and leaves
                                        // adObjects unchanged.
                                        ADObjectCollection objs = this.iAD.GetObjects(container.ClassType, container.SearchFilter, adCred, container.Scope);
                                        if (objs != null)
                                        {
                                            // Created lazily so that null keeps meaning that no
                                            // search returned a collection at all. Even an empty
                                            // collection makes it non-null.
                                            if (adObjects == null)
                                            {
                                                adObjects = new ADObjectCollection();
                                            }

                                            foreach (ADObject obj in objs)
                                            {
                                                if (this.DiscoveryState != MethodState.Running)
                                                {
                                                    DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 3");
                                                    return null;
                                                }

                                                // Each object remembers the credential that found
                                                // it, so GetAttributeObject can requery with that
                                                // same credential.
                                                obj.ADCred = adCred;

                                                // Objects that come back without a class take the
                                                // container's class type name, since later steps
                                                // compare ObjectClass as a string.
                                                if (obj.ObjectClass == null)
                                                {
                                                    obj.ObjectClass = container.ClassType.ToString();
                                                }

                                                adObjects.Add(obj);
                                            }
                                        }
                                    }
                                    catch (ActiveDirectoryAuthenticationException adex)
                                    {
                                        DiscoveryMethodActiveDirectoryComponent.Tracer.Warning("StartDiscovery - caught ActiveDirectoryAuthenticationException", adex);
                                    }
                                    catch (ADException adex)
                                    {
                                        DiscoveryMethodActiveDirectoryComponent.Tracer.Warning("StartDiscovery - caught ADException", adex);
                                    }
                                }

                                // Stops at the first credential for which any container returned a
                                // collection, even an empty one. Later credentials are not tried,
                                // and objects found by different credentials are never combined.
                                if (adObjects != null)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Reached when there were no credentials, none of the Active Directory type,
                    // or every search with them failed or returned null.
                    if (adObjects == null)
                    {
                        DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Credentials failed or no AD Objects Found. Try Default Credentials");

                        if (this.DiscoveryState != MethodState.Running)
                        {
                            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 4");
                            return null;
                        }

                        foreach (ADSearchContainer container in settingsAd.Containers)
                        {
                            try
                            {
                                if (this.DiscoveryState != MethodState.Running)
                                {
                                    DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 5");
                                    return null;
                                }

                                if (container.ClassType == ADClassType.Computer)
                                {
                                    container.SearchFilter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.UserAccountControlDisabled, "2"));
                                }

                                // The same search as above but with a null credential. ADCred is
                                // not assigned on these objects, so a later requery in
                                // GetAttributeObject passes whatever the object already carries.
                                ADObjectCollection objs = this.iAD.GetObjects(container.ClassType, container.SearchFilter, null, container.Scope);
                                if (objs != null)
                                {
                                    if (adObjects == null)
                                    {
                                        adObjects = new ADObjectCollection();
                                    }

                                    foreach (ADObject obj in objs)
                                    {
                                        if (this.DiscoveryState != MethodState.Running)
                                        {
                                            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 6");
                                            return null;
                                        }

                                        if (obj.ObjectClass == null)
                                        {
                                            obj.ObjectClass = container.ClassType.ToString();
                                        }

                                        adObjects.Add(obj);
                                    }
                                }
                            }
                            catch (ActiveDirectoryAuthenticationException adex)
                            {
                                DiscoveryMethodActiveDirectoryComponent.Tracer.Warning("StartDiscovery - caught ActiveDirectoryAuthenticationException", adex);
                            }
                            catch (ADException adex)
                            {
                                DiscoveryMethodActiveDirectoryComponent.Tracer.Warning("StartDiscovery - caught ADException", adex);
                            }
                        }
                    }

                    // Now resolve ip addresses
                    if (adObjects != null && adObjects.Count > 0)
                    {
                        // The thread count comes from the performance settings under this
                        // component's name, with 100 supplied as the third argument.
                        int numThreads = this.performanceSettings.GetIntConfigItem(this.name, "ActiveDirectoryResolutionThread", 100);

                        // The using block disposes the pool both when all work has finished and
                        // when one of the stop checks returns early.
                        using (WorkerThreadPool localThreadPool = new PerformanceWorkerThreadPool(numThreads, "ActiveDirectoryResolutionThread"))
                        {
                            foreach (ADObject adObject in adObjects)
                            {
                                if (this.DiscoveryState != MethodState.Running)
                                {
                                    DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 7");
                                    return null;
                                }

                                // Wait while the worker queue is full.
                                while (localThreadPool.NumWorkItemsInQueue > 2048)
                                {
                                    if (this.DiscoveryState != MethodState.Running)
                                    {
                                        DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 8");
                                        return null;
                                    }

                                    // While more than 2048 items wait in the queue, queuing pauses
                                    // in one-second steps and checks for a stop each time, which
                                    // keeps the queue from growing with very large result sets.
                                    System.Threading.Thread.Sleep(1000);
                                }

                                // Every work item receives the same networkNodes collection, which
                                // the workers fill. The settings' ManagedUnitType is copied into
                                // each node.
                                ADResolutionData data = new ADResolutionData(networkNodes, adObject, settings.ManagedUnitType);
                                localThreadPool.QueueUserWorkItem(this.DoADWorkItem, data);

                                // Compute progress
                                double p = ((double)networkNodes.Count) / ((double)adObjects.Count) * 100.0;
                                // For example, 47 nodes built so far out of 100 objects gives
                                // 47.0, and the cast yields 47. While queuing, this figure lags
                                // because workers add nodes later, and objects whose work item
                                // fails never add one.
                                this.percentComplete = (int)p;
                                this.nodesDiscovered = networkNodes.Count;
                            }

                            // Polls in 500 ms waits until WaitForAllItems reports every item done,
                            // refreshing progress on each pass. A stop breaks out early, and the
                            // state check after the pool is disposed then returns null.
                            do
                            {
                                if (this.DiscoveryState != MethodState.Running)
                                {
                                    break;
                                }

                                // Compute progress
                                double p = ((double)networkNodes.Count) / ((double)adObjects.Count) * 100.0;
                                this.percentComplete = (int)p;
                                this.nodesDiscovered = networkNodes.Count;
                            }
                            while (localThreadPool.WaitForAllItems(500) == false);
                        }

                        if (this.DiscoveryState != MethodState.Running)
                        {
                            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - Discovery stopped - return 9");
                            return null;
                        }

                        // FilterPrintQueues returns null only when the run was stopped during
                        // filtering.
                        networkNodes = this.FilterPrintQueues(networkNodes);
                        if (networkNodes == null)
                        {
                            return null;
                        }

                        // After merging, the count can be lower than the number of nodes built,
                        // because print queues sharing an address collapse into one node.
                        this.nodesDiscovered = networkNodes.Count;
                    }

                    // Also reached when no objects were found at all. In that case the run ends
                    // with an empty collection at 100 percent.
                    this.percentComplete = 100;
                    this.SetDiscoveryState(MethodState.Stopped);
                }
            }
            finally
            {
            }

            DiscoveryMethodActiveDirectoryComponent.Tracer.Debug("StartDiscovery - EXIT");
            return networkNodes;
        }

        /// <summary>
        /// Expose a method to set the ADComponent after this class has been constructed.
        /// </summary>
        /// <param name="adComponent">The Active Directory communication protocol IActiveDirectory implementation object.</param>
        public void SetADComponent(IActiveDirectory adComponent)
        {
            // Null is ignored, so the current component is kept.
            if (adComponent != null)
            {
                this.iAD = adComponent;
            }
        }

        /// <summary>
        /// Filter Print Queue objects for IP address. This finds the IP addresses within the network node
        /// list and associates them with the proper printer object so information can be collected
        /// from each object.
        /// </summary>
        /// <param name="nodes">Network nodes.</param>
        /// <returns> Network node collection. </returns>
        private NetworkNodeCollection FilterPrintQueues(NetworkNodeCollection nodes)
        {
            NetworkNodeCollection coll = new NetworkNodeCollection();
            NetworkNodeCollection printCol = new NetworkNodeCollection();

            // Sorting pass: nodes without AdObjects are dropped, print queues without an IP
            // address are dropped, and every other node is kept unchanged. It reads index 0, which
            // holds the single object DoADWorkItem put there.
            foreach (NetworkNode n in nodes)
            {
                if (this.DiscoveryState != MethodState.Running)
                {
                    return null;
                }

                if (n.AdObjects != null)
                {
                    ADObject adObj = n.AdObjects[0];
                    if (adObj.ObjectClass.ToLower().Equals("printqueue"))
                    {
                        if (adObj.IpAddress != null)
                        {
                            printCol.Add(n);
                        }
                    }
                    else
                    {
                        coll.Add(n);
                    }
                }
            }

            // Merges print queues that share an address. For nodes A and B at the same address and
            // C at another, the first pass moves B's object into A's list and removes B. The
            // second pass finds no pair and ends, leaving A holding two objects, plus C.
            for (bool done = false; !done; )
            {
                done = true;
                foreach (NetworkNode p in printCol)
                {
                    if (this.DiscoveryState != MethodState.Running)
                    {
                        return null;
                    }

                    ADObject pObj = p.AdObjects[0];
                    bool match = false;
                    foreach (NetworkNode pInner in printCol)
                    {
                        if (this.DiscoveryState != MethodState.Running)
                        {
                            return null;
                        }

                        ADObject innerObj = pInner.AdObjects[0];
                        // The Equals test skips pairing a node's object with itself, since the
                        // inner loop also visits the outer node.
                        if (pObj.IpAddress.Equals(innerObj.IpAddress) && pObj.Equals(innerObj) == false)
                        {
                            match = true;
                            p.AdObjects.Add(innerObj);
                            // Removing from printCol while it is being enumerated is followed at
                            // once by breaks out of both loops. The for loop then starts a fresh
                            // pass, so each merge costs a full rescan.
                            printCol.Remove(pInner);
                            break;
                        }
                    }

                    if (match)
                    {
                        done = false;
                        break;
                    }
                }
            }

            // Merged print queues are appended after all the other nodes.
            foreach (NetworkNode n in printCol)
            {
                if (this.DiscoveryState != MethodState.Running)
                {
                    return null;
                }

                coll.Add(n);
            }

            return coll;
        }

        /// <summary>
        /// Returns the object whose attributes the node will use. A print queue lacking PortName,
        /// or a computer lacking Name, is fetched again. Any other class is looked up as
        /// TrustedDomain but never requeried, because the condition only covers the two classes.
        /// </summary>
        private ADObject GetAttributeObject(ADObject adObj)
        {
            ADClassType classType = ADClassType.TrustedDomain;
            if (adObj.ObjectClass.ToLower().Equals(ADClassType.Computer.ToString().ToLower()))
            {
                classType = ADClassType.Computer;
            }
            else if (adObj.ObjectClass.ToLower().Equals(ADClassType.PrintQueue.ToString().ToLower()))
            {
                classType = ADClassType.PrintQueue;
            }

            ADObject attrObj = adObj;

            // The requery only happens when the path contains "GC:". Paths without it return the
            // original object unchanged.
            if ((classType == ADClassType.PrintQueue && adObj.Attributes.GetAttribute(ADAttributeType.PortName) == null) || 
                (classType == ADClassType.Computer && adObj.Attributes.GetAttribute(ADAttributeType.Name) == null))
            {
                // we need to requery using the shown path...
                if (adObj.AdsPath.Contains("GC:"))
                {
                    // we can replace
                    adObj.AdsPath = adObj.AdsPath.Replace("GC:", "LDAP:");

                    // The path on adObj is rewritten before this call. If the requery throws, the
                    // exception is discarded and the original object is returned, carrying the
                    // LDAP path.
                    try
                    {
                        // A base-scope lookup of the exact path, following all referrals, with the
                        // credential recorded on the object.
                        attrObj = this.iAD.GetObject(classType, new ADSearchFilter(adObj.AdsPath), adObj.ADCred, System.DirectoryServices.SearchScope.Base, System.DirectoryServices.ReferralChasingOption.All);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return attrObj;
        }

        /// <summary>
        /// Runs on a pool thread for one object, building at most one node. Any exception is logged
        /// and the object then contributes no node.
        /// </summary>
        private void DoADWorkItem(object data)
        {
            try
            {
                ADResolutionData adData = (ADResolutionData)data;
                NetworkNodeCollection nodeList = adData.NodeList;
                ADObject adObject = adData.AdObject;

                // Once the pool is shutting down, items still queued return without building a
                // node.
                if (WorkerThreadPool.IsShuttingDown)
                {
                    return;
                }

                ADObject attributeObj = this.GetAttributeObject(adObject);
                NetworkNode node = new NetworkNode();

                // IXVEVO printers in AD seem to differ in structure; sometimes IP address in the attribute is not populated.
                // Verify for print queue objects only.. we may need to track this for non print queue objects as well
                // check that there is an ip address and try to resolve it if there isn't...
                if (attributeObj.ObjectClass != null && attributeObj.ObjectClass.ToLower().Equals(ADClassType.PrintQueue.ToString().ToLower()) && attributeObj.IpAddress == null)
                {
                    // there is no ipaddress, so lets try to resolve the address based on the dnshostname
                    ADAttribute hostnameAttr = attributeObj.Attributes.GetAttribute(ADAttributeType.DnsHostName);
                    // Only print queues with no address try DNS. A missing DnsHostName attribute,
                    // a failed lookup, or a null entry leaves the address null.
                    if (hostnameAttr != null)
                    {
                        string host = hostnameAttr.Value;
                        System.Net.IPHostEntry ipHost = null;
                        try
                        {
                            ipHost = this.dns.GetHostEntry(host);
                            if (ipHost != null)
                            {
                                // Only the first resolved address is used. An empty address list
                                // throws, which the catch below suppresses, leaving the address
                                // null.
                                attributeObj.IpAddress = ipHost.AddressList[0];
                            }
                        }
                        catch (Exception)
                        {
                            // Supress
                        }
                    }
                }
                
                // May be null for objects whose address could not be found. FilterPrintQueues
                // later drops such print queues.
                node.AddressIpv4 = attributeObj.IpAddress;

                // only grab the name for computer object class
                if (attributeObj.ObjectClass != null && attributeObj.ObjectClass.ToLower().Equals(ADClassType.Computer.ToString().ToLower()))
                {
                    ADAttribute hostnameAttr = attributeObj.Attributes.GetAttribute(ADAttributeType.Name);
                    if (hostnameAttr != null)
                    {
                        // Only computer objects get a hostname, taken from the Name attribute.
                        node.Hostname = hostnameAttr.Value;
                    }
                }

                node.TimeDiscoveredFirst = DateTime.Now;
                node.DiscoveryMethods.Add(this.MethodName);
                node.ManagedUnitType = adData.ManagedUnitType;
                // Holds the object's path, which after a requery in GetAttributeObject is the LDAP
                // form.
                node.Data = attributeObj.AdsPath;

                ADObjectCollection adCol = new ADObjectCollection();
                adCol.Add(attributeObj);
                // A one-object collection. FilterPrintQueues reads index 0 and appends merged
                // print-queue objects after it.
                node.AdObjects = adCol;

                // Many workers add to this shared collection at once, so each add is made under a
                // lock on the collection itself.
                lock (nodeList)
                {
                    nodeList.Add(node);
                }
            }
            catch (Exception ex)
            {
                DiscoveryMethodActiveDirectoryComponent.Tracer.Warning("DoADWorkItem() - An error occurred in DoADWorkItem", ex);
            }
        }

        /// <summary>
        /// Carries the shared node collection, the object and the managed unit type to DoADWorkItem
        /// through the pool's single object argument. It is never modified after construction.
        /// </summary>
        private class ADResolutionData
        {
            private NetworkNodeCollection nodeList;
            private ADObject adObject;
            private Type managedUnitType;

            public NetworkNodeCollection NodeList
            {
                get
                {
                    return this.nodeList;
                }
            }

            public ADObject AdObject
            {
                get
                {
                    return this.adObject;
                }
            }

            public Type ManagedUnitType
            {
                get
                {
                    return this.managedUnitType;
                }
            }

            public ADResolutionData(NetworkNodeCollection nodeList, ADObject adObject, Type managedUnitType)
            {
                this.nodeList = nodeList;
                this.adObject = adObject;
                this.managedUnitType = managedUnitType;
            }
        }
    }
}

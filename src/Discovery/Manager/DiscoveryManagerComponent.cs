/*
 * Keeps the discovery methods that register themselves and runs discoveries: each StartDiscovery
 * starts one DiscoveryThread for its discovery id and returns at once, and the thread publishes
 * the run's progress and its one EventDiscoveryComplete. QuickFind resolves a single node on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    public class DiscoveryManagerComponent : IDiscoveryManager, IDiscoveryManagerPlus, IDisposable
    {
        public static string COMPONENT_NAME = "DiscoveryManager";

        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryManagerComponent));

        private readonly IResolverManager resolverManager;
        private readonly IEventRouter eventRouter;
        private readonly PerformanceTuningSettings performanceTuningSettings;
        private readonly ProtocolHelper protocolHelper = new ProtocolHelper();
        private readonly DnsResolver dnsResolver = new DnsResolver(new DnsComponent());
        private readonly DbWrapper dbWrapper = new DbWrapper();
        private readonly List<IDiscoveryMethod> methods = new List<IDiscoveryMethod>();
        private readonly Dictionary<Guid, DiscoveryThread> discoveries = new Dictionary<Guid, DiscoveryThread>();

        public DiscoveryManagerComponent(IResolverManager resolverManager, IEventRouter eventRouter, PerformanceTuningSettings performanceTuningSettings)
        {
            this.resolverManager = resolverManager;
            this.eventRouter = eventRouter;
            this.performanceTuningSettings = performanceTuningSettings;
            ThreadPoolSize = 512;
        }

        /// <summary>
        /// Most nodes a run queues for resolution before it waits for the queue to drain.
        /// </summary>
        public int ThreadPoolSize { get; set; }

        public void Register(IDiscoveryMethod method)
        {
            lock (methods)
            {
                methods.Add(method);
            }
        }

        public List<IDiscoveryMethod> GetDiscoveryMethods()
        {
            lock (methods)
            {
                return new List<IDiscoveryMethod>(methods);
            }
        }

        public bool GetProtocol(Protocol protocol)
        {
            return protocolHelper.GetProtocol(protocol);
        }

        public void StartDiscovery(DiscoverySettingsCollection settings, Guid discoveryId, CredentialList credentials)
        {
            StartDiscovery(settings, discoveryId, credentials, null, null);
        }

        /// <summary>
        /// Starts the run and returns at once. A run that cannot start publishes its
        /// EventDiscoveryComplete with Failure before the exception is thrown.
        /// </summary>
        public void StartDiscovery(DiscoverySettingsCollection settings, Guid discoveryId, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            try
            {
                DiscoveryThread discovery = new DiscoveryThread(GetDiscoveryMethods(), settings, discoveryId, credentials, eventRouter, resolverManager, dnsResolver, dbWrapper, performanceTuningSettings, oidCollection, hpSupportedDeviceModelCollection);
                discovery.ThreadPoolSize = ThreadPoolSize;
                lock (discoveries)
                {
                    discoveries[discoveryId] = discovery;
                }
                discovery.Start();
            }
            catch (Exception e)
            {
                tracer.Warning("StartDiscovery() - discovery " + discoveryId + " did not start", e);
                eventRouter.PublishEvent(new EventDiscoveryComplete(discoveryId, DiscoveryResult.Failure));
                throw;
            }
        }

        /// <summary>
        /// Stops the run of this id, which then publishes its EventDiscoveryComplete with Stopped.
        /// </summary>
        public void StopDiscovery(Guid discoveryId)
        {
            lock (discoveries)
            {
                DiscoveryThread discovery;
                if (discoveries.TryGetValue(discoveryId, out discovery))
                {
                    discovery.State = DiscoveryState.Stopped;
                    discoveries.Remove(discoveryId);
                }
            }
        }

        public NetworkNode QuickFind(IPAddress address, CredentialList credentials, Type managedUnitType, Guid discoveryId)
        {
            NetworkNode node = new NetworkNode();
            node.AddressIpv4 = address;
            return QuickFind(node, credentials, managedUnitType, discoveryId);
        }

        public NetworkNode QuickFind(string hostname, CredentialList credentials, Type managedUnitType, Guid discoveryId)
        {
            return QuickFind(new NetworkNode(hostname), credentials, managedUnitType, discoveryId);
        }

        /// <summary>
        /// Resolves the node's address and name, then the node itself; null when nothing resolves it.
        /// </summary>
        private NetworkNode QuickFind(NetworkNode node, CredentialList credentials, Type managedUnitType, Guid discoveryId)
        {
            node.ManagedUnitType = managedUnitType;
            node.GuidDiscovery = discoveryId;
            if (dnsResolver.ResolveNode(node) == null)
            {
                return null;
            }
            return resolverManager.ResolveNode(node, credentials, null, null);
        }

        public void Dispose()
        {
            lock (discoveries)
            {
                foreach (DiscoveryThread discovery in discoveries.Values)
                {
                    discovery.State = DiscoveryState.Stopped;
                    discovery.Dispose();
                }
                discoveries.Clear();
            }
        }
    }
}

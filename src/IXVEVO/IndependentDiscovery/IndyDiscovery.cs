/*
 * Builds, on first use, the single set of discovery and resolution components that discovery runs
 * share. The private constructor first creates the shared pieces: resolver manager, IP throttle,
 * DNS, event router and discovery manager. It passes them into every SNMP, resolver and
 * discovery-method component, so all of these report through the same event router and discovery
 * manager. Many components are created into locals only, and the Active Directory method is later
 * found again through DiscoveryManager.GetDiscoveryMethods. Dispose releases the manager, the
 * router and the SLP multicast and WS-Discovery methods it keeps in fields.
 */
using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Manager;
using IXVEVO.Imaging.Wjp.Moab.Resolver;
using IXVEVO.Imaging.Wjp.Moab.Resolver.Methods;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi;
using IXVEVO.Imaging.Wjp.Discovery.Methods;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;


namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// IndyDiscovery class.
    /// This class makes the singleton Indy Discovery object.
    /// </summary>
    public class IndyDiscovery : IDisposable
    {
        /// <summary>
        /// Represents the DiscoveryManagerComponent object.
        /// This object is used to start and stop discovery
        /// </summary>
        public DiscoveryManagerComponent DiscoveryManager { get; private set; }

        /// <summary>
        /// Represents the EventRouter object. 
        /// All the events published by an agent are handled by the EventRouter
        /// </summary>
        public IEventRouter EventRouter { get; private set; }

        /// <summary>
        /// Represents the SnmpResolver object. 
        /// </summary>
        public ISnmpResolver SnmpResolver { get; private set; }

        /// <summary>
        /// Represents the Resolver Manager object. 
        /// </summary>
        public IResolverManager ResolverManager { get; private set; }

        /// <summary>
        /// Set only by Dispose(true); the finalizer path leaves it false.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Kept in fields so that Dispose can release them; the other method components stay in
        /// locals of the constructor.
        /// </summary>
        private DiscoveryMethodSlpMulticastComponent slpMulticast;
        private DiscoveryMethodWsDiscoveryComponent wsDiscovery;
        private IDns iDns;
        private NetMfp netMfp;
        private ISnmp iSnmp;

        private ResolverManagerComponent resolverManager;

        /// <summary>
        /// Assigned only inside the Instance getter, on its first read, and never replaced
        /// afterwards.
        /// </summary>
        private static IndyDiscovery _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Gets the static singleton for the class, creating it if necessary.
        /// </summary>
        public static IndyDiscovery Instance
        {
            get
            {
                // The instance is built lazily, so the whole component graph is constructed by the
                // first read of Instance; the lock lets only one thread build it.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new IndyDiscovery();
                    }
                    return _instance;
                }
            }
        }

        private IndyDiscovery()
        {
            resolverManager = new ResolverManagerComponent();
            // One throttle is shared by NetMfp and Snmp, so both draw on the same IP throttling.
            IPThrottle throttle = new IPThrottle();
            iDns = new DnsComponent();

            PerformanceTuningSettings perfSettings = PerformanceTuningSettings.Instance;

            EventRouter = new EventRouter();
            netMfp = new NetMfp(throttle);
            // DiscoveryManager needs the resolver manager, the event router and the tuning
            // settings, so those are created first; every method component below takes this
            // manager.
            DiscoveryManager = new DiscoveryManagerComponent(resolverManager, EventRouter, perfSettings);

            // snmp
            iSnmp = new Snmp(EventRouter, throttle, iDns);
            // 161 is the standard SNMP port, and the resolver works through the Snmp component
            // just built.
            SnmpResolver = new SnmpNetworkDeviceResolver(1000, 161, 3, iSnmp);
            
            ResolverManager = resolverManager;

            bool pcConnectDiscoveryEnabled = true;
            // Must run after resolverManager, iDns, EventRouter, DiscoveryManager, netMfp and
            // iSnmp are assigned, because it reads those fields. It is called unconditionally
            // here, and the flag passed to the device resolver is always true.
            RegisterPCConnectedDiscoveryAndResolutionMethods();

            // device discovery
            ResolverMethodDeviceComponent pobjDevice = new ResolverMethodDeviceComponent(resolverManager, SnmpResolver, netMfp, netMfp, DiscoveryManager, EventRouter, pcConnectDiscoveryEnabled);
            slpMulticast = new DiscoveryMethodSlpMulticastComponent(DiscoveryManager, EventRouter);
            DiscoveryMethodIpRangeComponent ipRange = new DiscoveryMethodIpRangeComponent(DiscoveryManager, EventRouter, perfSettings);
            wsDiscovery = new DiscoveryMethodWsDiscoveryComponent(DiscoveryManager, EventRouter, netMfp);
            DiscoveryMethodBroadcastComponent broadcast = new DiscoveryMethodBroadcastComponent(DiscoveryManager, EventRouter, iSnmp);

            FileVault vault = new FileVault();
            DiscoveryMethodSpecifiedAddressComponent pobjSpecifiedAddress = new DiscoveryMethodSpecifiedAddressComponent(DiscoveryManager, EventRouter, vault, perfSettings);
            
            IActiveDirectory adComponent = new ActiveDirectoryComponent();
            // The AD component created here can be replaced later through SetADComponent.
            DiscoveryMethodActiveDirectoryComponent pobjAD = new DiscoveryMethodActiveDirectoryComponent(adComponent, iDns, DiscoveryManager, EventRouter, perfSettings);
        }

        /// <summary>
        /// Enables discovery of PC-Connected devices.
        /// </summary>
        public void RegisterPCConnectedDiscoveryAndResolutionMethods()
        {
            //Resolver Methods
            ResolverMethodHpProxyComponent proxy = new ResolverMethodHpProxyComponent(iSnmp, EventRouter, DiscoveryManager);
            ResolverMethodWmiComponent wmi = new ResolverMethodWmiComponent(iDns, EventRouter);
            WSResolver soap = new WSResolver(netMfp, netMfp, true, true, true);
            // Not stored in any field; the proxy, WMI and SOAP resolvers built above are passed to
            // it.
            new ResolverMethodPCComponent(resolverManager, EventRouter, DiscoveryManager, proxy, wmi, soap);

            //Discovery Methods
            INetApi netApi = new NetApiComponent();
            new DiscoveryMethodDomainComponent(DiscoveryManager, EventRouter, netApi);
        }

        /// <summary>
        /// Sets internal AD component.
        /// </summary>
        /// <param name="adComponent"></param>
        public void SetADComponent(IActiveDirectory adComponent)
        {
            // Methods are matched by a MethodName of Active Directory, and every match is updated.
            // The as cast yields null for a match of another type, and the next call would then
            // throw NullReferenceException.
            foreach (IDiscoveryMethod method in DiscoveryManager.GetDiscoveryMethods())
            {
                if (method.MethodName == "Active Directory")
                {
                    DiscoveryMethodActiveDirectoryComponent activeDirectoryComponent =  method as DiscoveryMethodActiveDirectoryComponent;
                    activeDirectoryComponent.SetADComponent(adComponent);
                }
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~IndyDiscovery()
        {
            // The finalizer path passes false, and Dispose(bool) does nothing in that case.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the Indy Discovery object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the Indy Discovery object
        /// </summary>
        /// <param name="disposing">
        /// Indicates if deterministic dispose is taking place.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Only deterministic disposal releases anything. Each member is disposed once and then
            // nulled, and the disposed flag keeps a second Dispose from repeating the work.
            if (disposing)
            {
                if (!disposed)
                {
                    if (null != DiscoveryManager)
                    {
                        DiscoveryManager.Dispose();
                        DiscoveryManager = null;
                    }

                    // EventRouter is held as IEventRouter, so it is cast to the concrete
                    // EventRouter to be disposed.
                    if (null != EventRouter)
                    {
                        ((EventRouter)EventRouter).Dispose();
                        EventRouter = null;
                    }

                    if (null != slpMulticast)
                    {
                        slpMulticast.Dispose();
                        slpMulticast = null;
                    }

                    if (null != wsDiscovery)
                    {
                        wsDiscovery.Dispose();
                        wsDiscovery = null;
                    }
                }

                disposed = true;
            }
        }
    }
}

/*
 * Resolves a network node into PC-connected device nodes over SNMP v1, trying community
 * credentials one at a time through an SnmpHpProxyResolver and publishing a resolved event for
 * each device found. The constructor loads SNMP timeout, port and retries from configuration into
 * defSettings, writes the current defaults back if any item is missing or invalid, and then builds
 * the resolver from those values. Assigning DefaultSettings persists the new values and rebuilds
 * the resolver. ResolveNode hands the credentials to ResolveNodeV1, which records the first
 * credential that yields a collection in validCreds, and every published event carries that list.
 */
using System;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;


namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
    using IXVEVO.Imaging.Wjp.Discovery.Client;
	using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
    using IXVEVO.Imaging.Wjp.Moabdevice.Client;
    using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;

    public class ResolverMethodHpProxyComponent
    {
        /// <summary>
        /// Registered on every resolved device through AddResolverMethod.
        /// </summary>
        private const string COMPONENT_NAME = "ResolverMethodHpProxy";
        /// <summary>
        /// Suffix appended to a device's LastDiscoveryMethod to build its MoeNameLastDiscoverTime.
        /// </summary>
        private const string LASTDISCOVERTIME = "_LASTDISCOVERTIME";
        /// <summary>
        /// Starts as a fresh settings object; GetConfigDefaults overwrites its timeout, port and
        /// retries when configuration supplies them.
        /// </summary>
        ResolverSettingsDevice defSettings = new IXVEVO.Imaging.Wjp.Moabdevice.Client.ResolverSettingsDevice();
        /// <summary>
        /// Assigned as ManagedUnitType on each device this component resolves.
        /// </summary>
        private System.Type mut = typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.PCConnectedDeviceID);
        /// <summary>
        /// Static, so all instances share one tracer and each constructor replaces it.
        /// </summary>
        private static ITracer Tracer = null;
        
        private SnmpHpProxyResolver snmpResolver;
        private ISnmp iSnmp;
        
        private IEventRouter iEventRouter;                    // SDK EventRouter
        private IDiscoveryManager iDiscoveryManager = null;
        public ResolverMethodHpProxyComponent( ISnmp iSnmp, IEventRouter iEventRouter, IDiscoveryManager iDiscoveryManager)
        {            
            // Only the event router is checked; iSnmp and iDiscoveryManager are stored as given.
            Guard.ArgumentNotNull( iEventRouter, "iEventRouter" );
            // The tracer must exist before GetConfigDefaults and SetConfigDefaults run, because
            // both log through it.
            Tracer = InstrumentationFactory.CreateTracer(typeof(ResolverMethodHpProxyComponent));

            // Get defaults from config file
            // if not found, set defaults
            if( !this.GetConfigDefaults() ) 
                this.SetConfigDefaults();

            this.iEventRouter = iEventRouter;
            this.iDiscoveryManager = iDiscoveryManager;
            this.iSnmp = iSnmp;
            // The resolver receives the settings values current at this point, which is why the
            // DefaultSettings setter rebuilds it after a change.
            snmpResolver = new SnmpHpProxyResolver(defSettings.SnmpTimeout, defSettings.SnmpPort, defSettings.SnmpRetries, iSnmp);
        }

        public ResolverSettings DefaultSettings
        {
            get 
            { 
                return defSettings; 
            }
            set
            {
                // Anything other than a ResolverSettingsDevice is rejected with a
                // DiscoveryException, and the previous settings stay in place.
                IXVEVO.Imaging.Wjp.Moabdevice.Client.ResolverSettingsDevice valueDevice = value as IXVEVO.Imaging.Wjp.Moabdevice.Client.ResolverSettingsDevice;
                if( valueDevice == null )
                    throw new DiscoveryException( "Not of Type " + typeof(ResolverSettingsDevice).FullName );

                defSettings = valueDevice; 

                // The new values are written to configuration first, then the resolver is rebuilt
                // so the next ResolveNode uses them; a failed write is only logged, since the
                // return value is ignored.
                this.SetConfigDefaults(); 
                snmpResolver = new SnmpHpProxyResolver(defSettings.SnmpTimeout, defSettings.SnmpPort, defSettings.SnmpRetries, iSnmp);
            }
        }
        
        /// <summary>
        /// Resolve Node PC Connected Devices
        /// using the valid Snmp V1 credentials.
        /// </summary>
        /// <param name="node">node gets resolved</param>
        /// <param name="credentials">gatewayCredentials</param>
        /// <returns>
        /// Returns the last resolved PC connected device node, or null
        ///</returns>
        public NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
			Tracer.Debug( "ResolveNode() - ENTRY");
            NetworkNodeCollection deviceNodeCollection = null;
            // Filled by ResolveNodeV1 with at most one credential, the first that produced a
            // collection, and shared by every event raised below.
            CredentialList validCreds = new CredentialList();

          
            if (deviceNodeCollection == null)
            {
                  deviceNodeCollection = this.ResolveNodeV1(node, credentials, validCreds);
            }
            

            // An empty collection is handled like null: nothing is published and null is returned.
            if (deviceNodeCollection != null && deviceNodeCollection.Count > 0)
            {
                PcConnectedDeviceNode rnode = null;
                // Items are cast to DeviceNode by the foreach, so an item of another type would
                // throw InvalidCastException.
                foreach(DeviceNode device in deviceNodeCollection)
                {

                    device.ManagedUnitType = this.mut;
                    device.AddResolverMethod(COMPONENT_NAME);
                    // For example, a LastDiscoveryMethod of "X" gives "X_LASTDISCOVERTIME".
                    device.MoeNameLastDiscoverTime = device.LastDiscoveryMethod + LASTDISCOVERTIME;


                    // rnode is replaced on each pass, so after the loop it holds only the last
                    // device's node.
                    rnode = new PcConnectedDeviceNode(device);

                    // Create event that has the final disocvered device
                    EventDiscoverySnmpPcConnectedDeviceResolved devicefoundEvent = 
                        new EventDiscoverySnmpPcConnectedDeviceResolved(rnode, validCreds);
                    
                    string tracerString = "ResolveNode() - PC Connected Device Node Resolved: ";
                    if (rnode.DeviceModel != null)
                        tracerString += rnode.DeviceModel + " ";
                    Tracer.Debug( tracerString + rnode.ToString() );

                    // If the router reports it is paused, the same event is published again with
                    // the second argument false instead of true.
                    try
                    {
                        iEventRouter.PublishEvent(devicefoundEvent, true);
                    }
                    catch(EventRouterPausedException)
                    {
                        iEventRouter.PublishEvent(devicefoundEvent, false);
                    }
                }

                Tracer.Debug( "ResolveNode() - EXIT");
                // Only the last device's node is returned, although an event was published for
                // every device.
                return rnode;
            }


            Tracer.Debug( "ResolveNode() - EXIT - Resolved nothing");
            return null;
        }
        
        private NetworkNodeCollection ResolveNodeV1(NetworkNode node, CredentialList creds, CredentialList validCreds)
        {
            NetworkNodeCollection deviceNodeCollection = null;          
            // GetV1Creds always adds the default community when none of the given credentials
            // matches it, so this loop runs at least once even for a null or empty list.
            CredentialList v1Creds = this.GetV1Creds(creds);
            // The cast is valid because GetV1Creds adds only SnmpV1GetCredential objects.
            foreach (SnmpV1GetCredential cred in v1Creds)
            {
                try
                {
                    // If this call throws, deviceNodeCollection keeps its earlier value, which is
                    // still null because the loop breaks as soon as a collection is returned.
                    deviceNodeCollection = snmpResolver.ResolveNodeV1(node, cred);
                }
                catch( ArgumentNullException ane )
                {
                    Tracer.Warning( "ResolveNodeV1() - ArgumentNullException was caught", ane );
                }
                catch( DiscoveryException de )
                {
                    // A DiscoveryException does not stop the loop; the next credential is tried.
                    System.Exception innerException = de.InnerException;
                    while( innerException != null )
                    {
                        innerException = innerException.InnerException;
                    }                    
                }

                // The first credential that returns any collection, even an empty one, is recorded
                // as valid and ends the search.
                if( deviceNodeCollection != null )
                {
                    validCreds.Add(cred);
                    break;
                }
            }
            return deviceNodeCollection;
        }
        
        /// <summary>
        /// Works like ResolveNodeV1 but over SNMP v3 credentials only, adds no default credential,
        /// and returns null at once when the list contains none.
        /// </summary>
        private NetworkNodeCollection ResolveNodeV3(NetworkNode node, CredentialList creds, CredentialList validCreds)
        {
            NetworkNodeCollection deviceNodeCollection = null;            
            CredentialList v3Creds = this.GetV3Creds( creds );
            // GetV3Creds returns null, not an empty list, when there are no v3 credentials.
            if( v3Creds == null )
            {
                return null;
            }
            
            foreach (SnmpV3Credential cred in v3Creds)
            {
                try
                {
                    deviceNodeCollection = snmpResolver.ResolveNodeV3(node, cred);
                }
                catch( ArgumentNullException ane )
                {
                    Tracer.Warning( "ResolveNodeV3() - ArgumentNullException was caught", ane);
                }
                catch( DiscoveryException de )
                {
                    System.Exception innerException = de.InnerException;
                    while( innerException != null )
                    {
                        innerException = innerException.InnerException;
                    }
                }

                if( deviceNodeCollection != null )
                {
                    validCreds.Add( cred );
                    break;
                }
            }
            return deviceNodeCollection;
        }
        
        /// <summary>
        /// Asks the discovery manager whether SNMP v3 is enabled; the constructor does not check
        /// iDiscoveryManager for null.
        /// </summary>
        private bool V3Enabled()
        {
            return iDiscoveryManager.GetProtocol(Protocol.SnmpV3);
        }        
        
        /// <summary>
        /// If a global credential set is missing any v1 credentials, 
        /// the default settings object is added to the credential list.
        /// <returns>credential list</returns>
        /// </summary>
        CredentialList GetV1Creds( CredentialList credList )
        {
            // Keeps only the v1 credentials in their input order, then appends the default
            // community at the end if none matched it. For example, input [v3 credential, v1 "a"]
            // with a default community "b" gives ["a", "b"], while input [v1 "b"] gives just
            // ["b"].
            CredentialList credV1List = new CredentialList();
            bool defaultCommunityString = false;
            // A null list yields only the default-community credential.
            if (credList!= null)
            {
                foreach(Credential cred in credList)
                {
                    SnmpV1GetCredential snmpV1Cred = cred as SnmpV1GetCredential;
                    if(snmpV1Cred!=null)
                    {
                        if( snmpV1Cred.CommunityName == defSettings.DeviceCredential.CommunityName )
                        {
                            defaultCommunityString = true;
                        }
                        credV1List.Add( cred );
                    }
                }
            }

            if( !defaultCommunityString )
            {
                credV1List.Add(new SnmpV1GetCredential(defSettings.DeviceCredential.CommunityName));
            }

            return credV1List;
        }

        /// <summary>
        /// <returns>v3 credential list</returns>
        /// </summary>
        CredentialList GetV3Creds( CredentialList credList )
        {
            // Stays null until the first v3 credential is seen, so a list without v3 credentials
            // returns null.
            CredentialList credV3List = null;
            if( credList!= null )
            {
                foreach(Credential cred in credList)
                {
                    if(cred as SnmpV3Credential != null)
                    {
                        if( credV3List == null )
                        {
                            credV3List = new CredentialList();
                        }
                        credV3List.Add( cred );
                    }
                }
            }

            return credV3List;
        }

        /// <summary>
        /// Reads timeout, port and retries in that order and returns false at the first missing
        /// item; values already read stay applied to defSettings and are then written back by
        /// SetConfigDefaults in the constructor.
        /// </summary>
        bool GetConfigDefaults()
        {
            try
            {
                ConfigurationHelper config = ConfigurationHelper.Instance;
                if( config == null )
                {
                    throw new ConfigurationException( "GetConfigDefaults() - Error trying create ConfigurationHelper." );
                }

                ConfigurationItemString citem = 
                    (ConfigurationItemString)config.GetConfigurationItem( "ResolverMethodDevice.DefaultSnmpTimeout" );

                if( citem != null )
                {
                    try
                    {
                        defSettings.SnmpTimeout = Convert.ToInt32( citem.StringValue );
                    }
                    catch( Exception )
                    {
                        // A non-integer value becomes a ConfigurationException, caught at the
                        // bottom of this method, which logs it and returns false.
                        throw new ConfigurationException( "GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpTimeout value expected from DiscoverySettings.config.xml is integer" );
                    }
                }
                else
                {
                    Tracer.Debug( "GetConfigDefaults() - DefaultSnmpTimeout not found in config file: ResolverMethodHpProxy.config.xml");
                    return false;
                }

                ConfigurationItemString snmpPortItem = 
                    (ConfigurationItemString)config.GetConfigurationItem( "ResolverMethodDevice.DefaultSnmpPort" );

                if( snmpPortItem != null )
                {
                    try
                    {                        
                        defSettings.SnmpPort = Convert.ToInt32( snmpPortItem.StringValue );
                    }
                    catch( Exception )
                    {
                        throw new ConfigurationException( "GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpPort value expected from DiscoverySettings.config.xml is integer" );
                    }
                }
                else
                {
                    Tracer.Debug( "GetConfigDefaults() - DefaultSnmpPort not found in config file: ResolverMethodHpProxy.config.xml");
                    return false;
                }

                ConfigurationItemString snmpRetriesItem =
                    (ConfigurationItemString)config.GetConfigurationItem("ResolverMethodDevice.DefaultSnmpRetries");

                if( snmpRetriesItem != null )
                {
                    try
                    {
                        defSettings.SnmpRetries = Convert.ToInt32( snmpRetriesItem.StringValue );
                    }
                    catch( Exception )
                    {
                        throw new ConfigurationException( "GetConfigDefaults() - ResolverMethodDevice.DefaultSnmpRetries value expected from DiscoverySettings.config.xml is integer" );
                    }
                }
                else
                {
                    Tracer.Debug( "GetConfigDefaults() - DefaultSnmpRetries not found in config file: ResolverMethodHpProxy.config.xml");
                    return false;
                }

                // True only when all three items were present and parsed.
                return true;
            }
            catch( ConfigurationException c )
            {
                Tracer.Warning( "GetConfigDefaults() - Error in Config for ResolverMethodHpProxy", c );
                return false;
            }
        }

        /// <summary>
        /// Builds all four items first and then stores them; only a ConfigurationException is
        /// caught and turned into false.
        /// </summary>
        bool SetConfigDefaults()
        {
            try
            {
                ConfigurationHelper config = ConfigurationHelper.Instance;
                if( config == null )
                {
                    throw new ConfigurationException( "SetConfigDefaults() - Error trying create ConfigurationHelper." );
                }

                ConfigurationItemString timeout = new ConfigurationItemString( "ResolverMethodDevice.DefaultSnmpTimeout", null );
                timeout.StringValue = defSettings.SnmpTimeout.ToString();

                ConfigurationItemString port = new ConfigurationItemString( "ResolverMethodDevice.DefaultSnmpPort", null );
                port.StringValue = defSettings.SnmpPort.ToString();

                // The community name is stored here under its own key, but GetConfigDefaults never
                // reads it back.
                ConfigurationItemString comm = new ConfigurationItemString( "DefaultCommunityName", null );
                comm.StringValue = defSettings.DeviceCredential.CommunityName;

                ConfigurationItemString snmpRetriesItem = new ConfigurationItemString( "ResolverMethodDevice.DefaultSnmpRetries", null );
                snmpRetriesItem.StringValue = defSettings.SnmpRetries.ToString();

                config.SetConfigurationItem(timeout);
                config.SetConfigurationItem(port);
                config.SetConfigurationItem(comm);
                config.SetConfigurationItem(snmpRetriesItem);

                return true;
            }
            catch( ConfigurationException c )
            {
                Tracer.Warning( "SetConfigDefaults() - Error in Config for ResolverMethodHpProxy", c );
                return false;
            }
        }


    }


}

/*
 * Runs WS-Discovery for the discovery manager and owns a listener for unsolicited device messages.
 * Construction creates the listener without starting it. Each StartDiscovery first syncs the two
 * listener switches from configuration, writing the current value as the default when a key is
 * missing. It then checks the settings type, builds a WsDiscovery and runs it under a lock, with
 * the method state set to Running for the probe and back to Stopped afterwards, on failure as
 * well. WsDiscovery reports progress back through SetNodesDiscovered and SetPercentComplete, and
 * DefaultDiscoverySettings also pushes its timing values into the static NetMfp values.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    public class DiscoveryMethodWsDiscoveryComponent : AbstractDiscoveryMethod, IDiscoveryMethodPlus, IListenerDiscovery, IDisposable
    {
        /// <summary>
        /// Public and writable. WsDiscovery stamps this string into each node it builds, so
        /// changing it changes what nodes record as their discovery method.
        /// </summary>
        public static String COMPONENT_NAME =  "WS Discovery";
        private DiscoverySettingsWsDiscovery defaultSettings;
        /// <summary>
        /// Guards a whole StartDiscovery run, so concurrent calls run one at a time and do not
        /// reset each other's counters.
        /// </summary>
        private object syncRoot = new object();

        #region Properties

        private bool listenerEnabled;
        public bool ListenerEnabled
        {
            get { return listenerEnabled; }
            set
            {
                // Acts only on a change, so assigning the current value neither restarts nor stops
                // the listener. wsListener must already exist, which holds once the constructor
                // has run.
                if (listenerEnabled != value)
                {
                    listenerEnabled = value;
                    if (listenerEnabled) wsListener.Start();
                    else                 wsListener.Stop();
                }
            }
        }

        private bool _ledmProxyListenerEnabled;
        public bool LedmProxyListenerEnabled
        {
            get { return _ledmProxyListenerEnabled; }
            set
            {
                // Same change-only rule as ListenerEnabled, applied to the LEDM proxy port
                // subscription.
                if (_ledmProxyListenerEnabled != value)
                {
                    _ledmProxyListenerEnabled = value;                 
                    if (_ledmProxyListenerEnabled)
                    {
                        wsListener.StartLEDMProxy();
                    }
                    else
                    {
                        wsListener.StopLEDMProxy();
                    }
                }
                
            }
        }

        public ListenerState ListenerState
        {
            get { return wsListener.State; }
        }

        public String ListenerName
        {
            get { return wsListener.Name; }
        }

        /// <summary>
        /// The same value is stamped as GuidDiscovery on the nodes that WsDiscoveryListener builds.
        /// </summary>
        private Guid listenerGuid = new Guid("CB23B5F2-CC7A-4709-A253-C363BC378A45");
        public Guid ListenerGuid
        {
            get { return listenerGuid; }
        }
        #endregion

        #region IDiscoveryMethod methods
        public DiscoveryMethodWsDiscoveryComponent
            (IDiscoveryManagerPlus discoveryManagerPlus, 
            IEventRouter eventRouter,
            IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.IDiscovery discovery)
            : base(discoveryManagerPlus, eventRouter)
        {
        
            this.discovery = discovery;
            defaultSettings = new DiscoverySettingsWsDiscovery();
            // OnStart comes from the base class, and the listener is created after it. Both
            // switches are still false at this point, so nothing is started yet.
            OnStart();
            OnStartBackgroundProcessing();
        }

        private WsDiscoveryListener wsListener;

        protected void OnStartBackgroundProcessing()
        {
            //create the Listener
            wsListener = new WsDiscoveryListener(this.discovery, eventRouter);

            // check it the listener should be running and start it
            if (ListenerEnabled)        wsListener.Start();
            // Starts nothing when called from the constructor, because both switches are still
            // false there.
            if (LedmProxyListenerEnabled) wsListener.StartLEDMProxy();
        }

        protected void OnStop()
        {
            // Unsubscribes both ports whatever the switches say, and leaves the switch values
            // unchanged.
            wsListener.Stop();
            wsListener.StopLEDMProxy();
        }

        public override String MethodName
        {
            get { return COMPONENT_NAME; }
        }

        #endregion

        public override DiscoverySettings DefaultDiscoverySettings
        {
            get
            {
                return defaultSettings;
            }
            set
            {
                // A null value and a settings object of another type both fail this cast and throw
                // the same ArgumentException.
                DiscoverySettingsWsDiscovery castSettings = (value as DiscoverySettingsWsDiscovery);
                if (castSettings == null)
                {
                    throw new System.ArgumentException("DefaultDiscoverySettings - Default Settings Cannot be Null");
                }

                // save old values in case an exception was thrown and the input DiscoverySettings were corrupt
                int oldTTL = NetMfp.Ttl;
                // NetMfp holds static values that WsDiscovery also reads as its own defaults, so a
                // partial update has to be undone.
                int oldReceiveTimeout = NetMfp.ReceiveTimeout;
                int oldNumberProbeTransmissions = NetMfp.NumberProbeTransmissions;
                int oldRetransmissionDelay = NetMfp.RetransmissionDelay;

                try
                {
                    // All of the NetMFP setters throw an ArgumentException
                    // if their values are out of range, we do all 4 here
                    // and then save the DiscoverySettingsWsDiscovery so
                    // it will not be corrupt if any are out of range.
                    NetMfp.Ttl = castSettings.Ttl;
                    NetMfp.ReceiveTimeout = castSettings.ReceiveTimeout;
                    NetMfp.NumberProbeTransmissions = castSettings.NumberProbeTransmissions;
                    // Example: if Ttl is accepted but ReceiveTimeout is out of range, Ttl has
                    // already changed, so the catch below writes all four old values back.
                    NetMfp.RetransmissionDelay = castSettings.RetransmissionDelay;
                }
                catch (ArgumentException)
                {
                    // something wrong in the DiscoverySettings--reset to the 
                    // old values
                    NetMfp.Ttl = oldTTL;
                    NetMfp.ReceiveTimeout = oldReceiveTimeout;
                    NetMfp.NumberProbeTransmissions = oldNumberProbeTransmissions;
                    NetMfp.RetransmissionDelay = oldRetransmissionDelay;

                    // rethrow it up the chain so the caller knows there was a problem
                    throw;
                }

                // Reached only when all four values were accepted, so a rejected object never
                // becomes the default.
                defaultSettings = castSettings;                
            }
        }

        private int nodesDiscovered;
        /// <summary>
        /// The number of nodes that have been discovered
        /// </summary>
        public override int NodesDiscovered
        {
            get
            {
                return nodesDiscovered;
            }
        }

        private int percentComplete;
        /// <summary>
        /// The amount of time remaining expressed as percentage
        /// </summary>
        public override int PercentComplete 
        {
            get
            {
                return percentComplete;
            }
        }

        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodWsDiscoveryComponent));

        IDiscovery discovery;

        public override NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials)
        {
            Tracer.Debug("StartDiscovery - ENTRY");

            #region check the configuration to see if the ListenerEnabled setting exists, and use it if it does

            // This call can throw a ConfigurationException -- adding a try/catch
            // to check for ConfigurationException, and if one, add a default  
            // entry
            try
            {
                // Assigning the property starts or stops the listener at once if the configured
                // value differs from the current one. A missing key, a null value or text that
                // Convert.ToBoolean cannot parse all raise ConfigurationException.
                ListenerEnabled = GetConfigListenerEnabled("WSDiscovery.ListenerEnabled");                            
            }                                
            catch (IXVEVO.Imaging.Wjp.Sdk.Core.Framework.ConfigurationException)
            {
                Tracer.Debug("StartDiscovery - Listener Enabled Config setting doesn't exist; calling SetConfigListenerEnabled() to add default setting.");
                // Writes the current value as the default. A failure here comes back as
                // DiscoveryException, which this catch does not handle, so it ends StartDiscovery.
                SetConfigListenerEnabled("WSDiscovery.ListenerEnabled", listenerEnabled);                  
            }

            // This call can throw a ConfigurationException -- adding a try/catch
            // to check for ConfigurationException, and if one, add a default  
            // entry
            try
            {
                LedmProxyListenerEnabled = GetConfigListenerEnabled("WSDiscovery.LedmProxyListenerEnabled");
            }                                
            catch (IXVEVO.Imaging.Wjp.Sdk.Core.Framework.ConfigurationException)
            {
                Tracer.Debug("StartDiscovery - LedmProxyListenerEnabled Enabled Config setting doesn't exist; calling SetConfigListenerEnabled() to add default setting.");
                SetConfigListenerEnabled("WSDiscovery.LedmProxyListenerEnabled", _ledmProxyListenerEnabled);                  
            }

            #endregion

            #region retrieve the discovery settings

            // Checked after the listener switches, so a call with the wrong settings type still
            // applies the configured listener states before it throws.
            DiscoverySettingsWsDiscovery dSettings = (settings as DiscoverySettingsWsDiscovery);
            if (dSettings == null)
            {
                Tracer.Debug("StartDiscovery - settings must be WS-Discovery settings.");
                throw new DiscoveryException("settings must be WS-Discovery settings.");
            }            

            Tracer.Debug("StartDiscovery - TTL = " + dSettings.Ttl);
            Tracer.Debug("StartDiscovery - Receive Timeout (ms) = " + dSettings.ReceiveTimeout);
            Tracer.Debug("StartDiscovery - Number of Probe Transmissions = " + dSettings.NumberProbeTransmissions);
            Tracer.Debug("StartDiscovery - Transmsission Delay (ms) = " + dSettings.RetransmissionDelay);

            WsDiscovery wsDiscovery = new WsDiscovery(
                discovery,
                this,
                dSettings.Ttl,
                dSettings.ReceiveTimeout,
                dSettings.NumberProbeTransmissions,
                dSettings.RetransmissionDelay,
                dSettings.UseNetworkConnectedWSPort,
                dSettings.UsePCConnectedWSPort);


            #endregion

            NetworkNodeCollection nodes = null;
            lock (syncRoot)
            {
                // The counters are reset inside the lock, so readers of NodesDiscovered and
                // PercentComplete see the new run start from zero.
                nodesDiscovered = 0;
                percentComplete = 0;
                // WsDiscovery checks this state before and after probing and returns null when it
                // is Stopped, so it must be Running first.
                SetDiscoveryState(MethodState.Running);

                Tracer.Debug("StartDiscovery - " + DateTime.Now.ToString() + " Start WsDiscovery Method.");
                try
                {
                    // May return null: when no probe match yields a node, when neither port is
                    // enabled, or when the state became Stopped during the run.
                    nodes = wsDiscovery.Start();
                }
                catch
                {
                    // a failed run does not stay Running
                    SetDiscoveryState(MethodState.Stopped);
                    throw;
                }
                Tracer.Debug("StartDiscovery - " + DateTime.Now.ToString() + " End WsDiscovery Method.");
                // A null or empty result keeps the count that WsDiscovery reported, which is zero
                // unless the run was stopped after nodes were found.
                if (nodes != null && nodes.Count > 0)
                {
                    nodesDiscovered = nodes.Count;
                }

                // Forced to 100 whatever WsDiscovery reported, since the run has ended.
                percentComplete = 100;

                SetDiscoveryState(MethodState.Stopped);
            }
            Tracer.Debug("StartDiscovery - EXIT");
            // Can be null, so callers must check it before using the collection.
            return nodes;
        }


        /// <summary>
        /// Called by WsDiscovery during a run on the thread that holds the lock in StartDiscovery.
        /// No bounds are checked.
        /// </summary>
        public void SetNodesDiscovered(int nodesDiscovered)
        {
            this.nodesDiscovered = nodesDiscovered;
        }

        public void SetPercentComplete(int percentComplete)
        {
            this.percentComplete = percentComplete;
        }

        private bool GetConfigListenerEnabled(string key)
        {
            ConfigurationHelper config = ConfigurationHelper.Instance;
            // The cast throws InvalidCastException, not ConfigurationException, if the item stored
            // under the key is not a ConfigurationItemString.
            ConfigurationItemString item = (ConfigurationItemString)config.GetConfigurationItem(key);
            bool listenerEnabled;
            if (item != null && item.StringValue != null)
            {
                try
                {                  
                    // Convert.ToBoolean accepts true or false in any letter case, with surrounding
                    // spaces. Anything else is rethrown as ConfigurationException so the caller's
                    // fallback applies.
                    listenerEnabled = Convert.ToBoolean(item.StringValue);
                }
                catch (Exception)
                {
                    throw new ConfigurationException(String.Format("GetConfigListenerEnabled() - {0} value expected from DiscoverySettings.config.xml are either true or false", key));
                }
            }
            else
            {
                throw new ConfigurationException(String.Format("GetConfigListenerEnabled() - Could not retrieve {0}", key));
            }

            return listenerEnabled;
        }

        private void SetConfigListenerEnabled(string key, bool listenerEnabled)
        {
            try
            {
                ConfigurationHelper config = ConfigurationHelper.Instance;
                ConfigurationItemString item = new ConfigurationItemString(key, null);
                // bool.ToString gives True or False, which GetConfigListenerEnabled can read back.
                item.StringValue = listenerEnabled.ToString();
                config.SetConfigurationItem(item);
            }
            catch (ConfigurationException ex)
            {
                throw new DiscoveryException(String.Format("SetConfigListenerEnabled() - Unable to Set {0}", key), ex);
            }
        }

        #region IDispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check makes a second Dispose do nothing. OnStop runs first, so both
                // ports are unsubscribed before the listener is disposed.
                if (wsListener != null)
                {
                    OnStop();
                    wsListener.Dispose();
                    wsListener = null;
                }
            }
        }
        #endregion
    }
}

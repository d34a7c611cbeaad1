using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// DiscoveryMethodSlpMulticastComponent Class : Discovery task to 
    /// discover nodes using the SLP Multicast method.
    /// </summary>
    /// <remarks>
    /// <para>SlpMulticastListener are coded to run at multiple intervals.
    /// Please refer to DiscoverySettings.config.xml to view the SLPMulticast.ListenerEnabled
    /// settings.  If SLPMulticast.ListenerEnabled is set to true, then a
    /// SlpMulticastListener will be registered and loaded.  Otherwise, 
    /// SlpMulticastListener will not run.</para>
    /// <para>Configuration files:</para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// DiscoverySettings.config.xml - specifies whether the SLP Multicast Listener
    /// thread is loaded or not.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public class DiscoveryMethodSlpMulticastComponent : AbstractDiscoveryMethod, IListenerDiscovery, IDiscoveryMethodPlus, IDiscoveryMethod, IDisposable
    {
        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodSlpMulticastComponent));

        public static string COMPONENT_NAME = "SLP Multicast";
        private DiscoverySettingsSlpMulticast defaultSettings;
        private bool listenerEnabled = false;

        //Listener and SlpMulticastListener
        private ListenerThread listenerThread = null;
        private SlpMulticastListener slpListener;

        private object syncRoot = new object();
        private SnmpV1GetCredential defaultCredential = new SnmpV1GetCredential("public");

        private int defaultTtl = 4;
        private int defaultTimeout = 10000;
        private int defaultReceiveBuffer = 1024000;
        private int nodesDiscovered;
        private int percentComplete;
        private Guid listenerGuid = new Guid("d34b01bf-7b2d-4bbd-8542-ef113664395a");
        private int retries = 1;

        /// <summary>
        /// Gets or sets whether listener is enabled.
        /// </summary>
        public bool ListenerEnabled
        {
            get
            {
                return listenerEnabled;
            }
            set
            {
                listenerEnabled = value;
                
                if (listenerEnabled)
                    listenerThread.Start();
                else
                    listenerThread.Stop();
            }
        }

        /// <summary>
        /// Gets the listener state.
        /// </summary>
        public ListenerState ListenerState
        {
            get
            {
                return slpListener.State;
            }
        }

        /// <summary>
        /// Gets the listener name.
        /// </summary>
        public String ListenerName
        {
            get
            {
                return slpListener.Name;
            }
        }

        /// <summary>
        /// Gets the listener Guid;
        /// </summary>
        public Guid ListenerGuid
        {
            get
            {
                return listenerGuid;
            }
        }

        /// <summary>
        /// Initializes a new instance of the DiscoveryMethodSlpMulticastComponent class.
        /// </summary>
        public DiscoveryMethodSlpMulticastComponent(IDiscoveryManagerPlus discoveryManagerPlus,
            IEventRouter iEventRouter) : base(discoveryManagerPlus, iEventRouter)
        {
            slpListener = new SlpMulticastListener(defaultReceiveBuffer, eventRouter);
            listenerThread = new ListenerThread(slpListener);
            OnStart();
            OnStartBackgroundProcessing();
        }

        /// <summary>
        /// On Start Background Processing.
        /// </summary>
        protected void OnStartBackgroundProcessing()
        {
            if (listenerEnabled)
                listenerThread.Start();
        }

        /// <summary>
        /// On Stop.
        /// </summary>
        protected void OnStop()
        {
            listenerThread.Shutdown();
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
                // Save settings to config file.
                SetConfigDefaultSettings(value);

                // Set settings.
                defaultSettings = (DiscoverySettingsSlpMulticast)value;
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
        /// Starts Discovery.
        /// </summary>
        /// <param name="settings">The discovery settings for the discovery method.</param>
        /// <param name="credentials">The credentials for the discovery method.</param>
        /// <returns>List of discovery results.</returns>
        public override NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials)
        {
            Tracer.Debug("StartDiscovery - ENTRY");

            //Load Default Settings
            defaultSettings = GetConfigDefaultSettings();
            if (defaultSettings == null)
            {
                //Load hard-coded failover defaults
                CredentialList defaultCredList = new CredentialList();
                defaultCredList.AddToHead(defaultCredential);
                defaultSettings = new DiscoverySettingsSlpMulticast(null, defaultTtl);
                SetConfigDefaultSettings(defaultSettings);
            }

            // Get Listener Configuration
            try
            {
                ListenerEnabled = GetConfigListenerEnabled();
            }
            catch (ConfigurationException)
            {
                Tracer.Debug("StartDiscovery - Listener Enabled Config setting doesn't exist; calling SetConfigListenerEnabled() to add default setting.");
                SetConfigListenerEnabled(listenerEnabled);
            }

            // Parse discovery settings.
            DiscoverySettingsSlpMulticast slpSettings = settings as DiscoverySettingsSlpMulticast;

            if (slpSettings == null)
            {
                Tracer.Debug("StartDiscovery - settings must be SLP Multicast settings.");
                throw new DiscoveryException("settings must be SLP Multicast settings.");
            }

            Tracer.Debug("StartDiscovery - TTL = " + slpSettings.Ttl.ToString());
            Tracer.Debug("StartDiscovery - Default Timeout = " + defaultTimeout.ToString());
            Tracer.Debug("StartDiscovery - Default Retries = " + retries.ToString());

            // SLP Multicast discovery.
            SlpMulticastDiscovery slpMulticastDisc = new SlpMulticastDiscovery(slpSettings.Ttl, defaultTimeout, retries, defaultReceiveBuffer, this);


            NetworkNodeCollection ret = null;

            // Start discovery.
            lock (syncRoot)
            {
                nodesDiscovered = 0;
                percentComplete = 0;

                SetDiscoveryState(MethodState.Running);
                Tracer.Debug("StartDiscovery - " + System.DateTime.Now.ToString() + " Start SlpMulticastDiscovery Method.");

                ret = slpMulticastDisc.Start();

                Tracer.Debug("StartDiscovery - " + System.DateTime.Now.ToString() + " End SlpMulticastDiscovery Method.");

                SetDiscoveryState(MethodState.Stopped);
            }

            Tracer.Debug("StartDiscovery - EXIT");
            return ret;
        }

        /// <summary>
        /// Set Nodes Discovered
        /// </summary>
        /// <param name="nodesDiscovered">nodes discovered</param>
        public void SetNodesDiscovered(int nodesDiscovered)
        {
            this.nodesDiscovered = nodesDiscovered;
        }

        /// <summary>
        /// Set Percentage Completed
        /// </summary>
        /// <param name="percentComplete">percentage completed</param>
        public void SetPercentComplete(int percentComplete)
        {
            this.percentComplete = percentComplete;
        }

        /// <summary>
        /// Start Listener.
        /// </summary>
        private void StartListener()
        {
            listenerThread.Start();
        }

        /// <summary>
        /// Stop Listener.
        /// </summary>
        private void StopListener()
        {
            listenerThread.Stop();
        }

        /// <summary>
        /// Gets and parses configurable settings from configuration object.
        /// </summary>
        /// <returns>Discovery Settings for this method, from the configuration file.</returns>
        private DiscoverySettingsSlpMulticast GetConfigDefaultSettings()
        {
            CredentialList defaultCredList = new CredentialList();
            defaultCredList.AddToHead(defaultCredential);

            // default values
            DiscoverySettingsSlpMulticast settings = new DiscoverySettingsSlpMulticast(null, defaultTtl);


            try
            {
                // Get config object.
                ConfigurationHelper config = ConfigurationHelper.Instance;

                ConfigurationItemString slpDefaultTimeout = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.DefaultTimeout");

                if (slpDefaultTimeout != null && slpDefaultTimeout.StringValue != null)
                    defaultTimeout = System.Convert.ToInt32(slpDefaultTimeout.StringValue);
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - DefaultTimeout not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString slpRetries = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.Retries");

                if (slpRetries != null && slpRetries.StringValue != null)
                    retries = System.Convert.ToInt32(slpRetries.StringValue);
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - Retries not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString slpReceiveBuffer = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.ReceiveBuffer");

                if (slpReceiveBuffer != null && slpReceiveBuffer.StringValue != null)
                    defaultReceiveBuffer = System.Convert.ToInt32(slpReceiveBuffer.StringValue);
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - ReceiveBuffer not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString slpMulticastListenerEnabled = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.ListenerEnabled");

                if (slpMulticastListenerEnabled != null && slpMulticastListenerEnabled.StringValue != null)
                {
                    try
                    {
                        listenerEnabled = System.Convert.ToBoolean(slpMulticastListenerEnabled.StringValue);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException("GetConfigDefaultSettings() - SLPMulticast.ListenerEnabled value expected from DiscoverySettings.config.xml are either true or false");
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - ListenerEnabled not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString slpTtl = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.Ttl");

                if (slpTtl != null && slpTtl.StringValue != null)
                {
                    defaultTtl = System.Convert.ToInt32(slpTtl.StringValue);
                    settings = new DiscoverySettingsSlpMulticast(null, defaultTtl);
                }

            }
            catch (ConfigurationException ex)
            {
                Tracer.Warning("GetConfigDefaultSettings() - ConfigurationException caught", ex);
            }
            return settings;
        }

        /// <summary>
        /// Sets configurable settings from configuration object and saves back file.
        /// </summary>
        /// <param name="settings">Discovery settings.</param>
        private void SetConfigDefaultSettings(DiscoverySettings settings)
        {
            DiscoverySettingsSlpMulticast slpSettings = settings as DiscoverySettingsSlpMulticast;

            if (slpSettings == null)
            {
                throw new DiscoveryException("SetConfigDefaultSettings() - Not valid DiscoverySettingsSlpMulticast type.");
            }

            try
            {
                // Get config object.
                ConfigurationHelper config = ConfigurationHelper.Instance;

                // Update config object -- Default Timeout.
                ConfigurationItemString slpDefaultTimeout = new ConfigurationItemString("SLPMulticast.DefaultTimeout", null);
                slpDefaultTimeout.StringValue = defaultTimeout.ToString();

                // Update config object -- Retries.
                ConfigurationItemString slpRetries = new ConfigurationItemString("SLPMulticast.Retries", null);
                slpRetries.StringValue = retries.ToString();

                // Update config object -- ReceiveBuffer.
                ConfigurationItemString slpReceiveBuffer = new ConfigurationItemString("SLPMulticast.ReceiveBuffer", null);
                slpReceiveBuffer.StringValue = defaultReceiveBuffer.ToString();

                // Update config object -- TTL.
                ConfigurationItemString slpTtl = new ConfigurationItemString("SLPMulticast.Ttl", null);
                defaultTtl = slpSettings.Ttl;
                slpTtl.StringValue = defaultTtl.ToString();

                // Save configuration file.
                config.SetConfigurationItem(slpRetries);
                config.SetConfigurationItem(slpDefaultTimeout);
                config.SetConfigurationItem(slpReceiveBuffer);
                config.SetConfigurationItem(slpTtl);
            }
            catch (ConfigurationException ex)
            {
                throw new DiscoveryException("SetConfigDefaultSettings() - Unable to Set Default Settings.", ex);
            }
        }

        /// <summary>
        /// Gets whether the listener is enabled from the configuration object.
        /// </summary>
        /// <returns>Whether the listener is enabled, from the configuration file.</returns>
        private bool GetConfigListenerEnabled()
        {
            // Get config object.
            ConfigurationHelper config = ConfigurationHelper.Instance;

            ConfigurationItemString slpMulticastListenerEnabled = (ConfigurationItemString)config.GetConfigurationItem("SLPMulticast.ListenerEnabled");
            if (slpMulticastListenerEnabled != null && slpMulticastListenerEnabled.StringValue != null)
            {
                try
                {
                    return System.Convert.ToBoolean(slpMulticastListenerEnabled.StringValue);
                }
                catch (Exception)
                {
                    throw new ConfigurationException("GetConfigListenerEnabled() - SLPMulticast.ListenerEnabled value expected from DiscoverySettings.config.xml are either true or false");
                }
            }
            else
            {
                throw new ConfigurationException("GetConfigListenerEnabled() - Could not retrieve listener enabled.");
            }
        }

        /// <summary>
        /// Sets configurable settings from configuration object and saves back file.
        /// </summary>
        /// <param name="listenerEnabled">Whether listener is enabled.</param>
        private void SetConfigListenerEnabled(bool listenerEnabled)
        {
            try
            {
                // Get config object.
                ConfigurationHelper config = ConfigurationHelper.Instance;

                // Update config object -- Listener Enabled.
                ConfigurationItemString slpListenerEnabled = new ConfigurationItemString("SLPMulticast.ListenerEnabled", null);
                slpListenerEnabled.StringValue = listenerEnabled.ToString();

                // Save configuration file.
                config.SetConfigurationItem(slpListenerEnabled);
            }
            catch (ConfigurationException ex)
            {
                throw new DiscoveryException("SetConfigListenerEnabled() - Unable to Set ListenerEnabled.", ex);
            }
        }

        /// <summary>
        /// Releases the resources used by the method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the listener and releases resources.
        /// </summary>
        /// <param name="disposing">specifies whether or not to release managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnStop();
                if (slpListener != null)
                {
                    slpListener.Dispose();
                    slpListener = null;
                }
            }
        }

    }
}

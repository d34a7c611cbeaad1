/*
 * Keeps two discovery switches as cached booleans: SNMPv3 use and large-subnet discovery. Each is
 * backed by a string item in the shared ConfigurationHelper singleton. The constructor loads both,
 * and when one is absent or not a valid boolean it falls back to a default and writes that default
 * back, so the configuration holds it from then on. GetProtocol rereads the configuration on every
 * call and refreshes the cache, while SetProtocol updates the cache and persists the new value.
 * Both go through the private GetConfig and SetConfig, which map each Protocol member to its
 * configuration key.
 */
namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    using System;
    using IXVEVO.Imaging.Wjp.Discovery.Client;
    using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

    public class ProtocolHelper
    {
        // Configuration default value if none found in settings file
        private const bool DEFAULT_SNMPV3_ENABLED = true;
        /// <summary>
        /// Defaults are used only when the stored value is missing or cannot be parsed: SNMPv3
        /// starts on and large-subnet discovery starts off.
        /// </summary>
        private const bool DEFAULT_LARGE_SUBNET_DISCOVERY = false;

        // Internal values for protocols
        private bool snmpv3Enabled;
        /// <summary>
        /// Cached copies that GetProtocol overwrites from configuration on each read, so they only
        /// hold the last value read or written.
        /// </summary>
        private bool largeSubnetDiscovery;

        // Public

        public ProtocolHelper()
        {
            // GetConfig throws ConfigurationException both for a missing item and for text that is
            // not a boolean, so either case takes the default-and-persist branch.
            try
            {
                this.snmpv3Enabled = this.GetConfig(Protocol.SnmpV3);
            }
            catch (ConfigurationException)
            {
                this.snmpv3Enabled = DEFAULT_SNMPV3_ENABLED;

                // Write new value to configuration file.
                this.SetProtocol(Protocol.SnmpV3, this.snmpv3Enabled);
            }

            try
            {
                this.largeSubnetDiscovery = this.GetConfig(Protocol.LargeSubnetDiscovery);
            }
            catch (ConfigurationException)
            {
                this.largeSubnetDiscovery = DEFAULT_LARGE_SUBNET_DISCOVERY;

                // Write new value to configuration file.
                this.SetProtocol(Protocol.LargeSubnetDiscovery, this.largeSubnetDiscovery);
            }
        }

        /// <summary>
        /// A missing or malformed stored value raises ConfigurationException to the caller here,
        /// because only the constructor falls back to defaults. Any Protocol member other than the
        /// two handled ones returns false.
        /// </summary>
        public bool GetProtocol(Protocol protocol)
        {
            bool enabled = false;
            switch (protocol)
            {
                case Protocol.SnmpV3:
                    this.snmpv3Enabled = this.GetConfig(Protocol.SnmpV3);
                    enabled = this.snmpv3Enabled;
                    break;
                case Protocol.LargeSubnetDiscovery:
                    this.largeSubnetDiscovery = this.GetConfig(Protocol.LargeSubnetDiscovery);
                    enabled = this.largeSubnetDiscovery;
                    break;
            }

            return enabled;
        }

        /// <summary>
        /// The cache is updated before the write, so the field changes even if persisting fails.
        /// Protocol members other than the two handled ones are ignored and nothing is stored.
        /// </summary>
        public void SetProtocol(Protocol protocol, bool enabled)
        {
            switch (protocol)
            {
                case Protocol.SnmpV3:
                    this.snmpv3Enabled = enabled;
                    this.SetConfig(Protocol.SnmpV3, this.snmpv3Enabled);
                    break;
                case Protocol.LargeSubnetDiscovery:
                    this.largeSubnetDiscovery = enabled;
                    this.SetConfig(Protocol.LargeSubnetDiscovery, this.largeSubnetDiscovery);
                    break;
            }
        }

        // Private methods

        private void SetConfig(Protocol protocol, bool enabled)
        {
            // The singleton is shared, so a value written here is what the next GetConfig call on
            // any instance reads back.
            ConfigurationHelper config = ConfigurationHelper.Instance;
            ConfigurationItemString configValue = null;

            switch (protocol)
            {
                case Protocol.SnmpV3:
                    configValue = new ConfigurationItemString("DiscoveryManagerComponent.Snmpv3Enabled", null);
                    // bool.ToString yields "True" or "False", which Convert.ToBoolean in GetConfig
                    // parses back regardless of case.
                    configValue.StringValue = enabled.ToString();
                    config.SetConfigurationItem(configValue);
                    break;

                case Protocol.LargeSubnetDiscovery:
                    configValue = new ConfigurationItemString("DiscoveryManagerComponent.LargeSubnetDiscovery", null);
                    configValue.StringValue = enabled.ToString();
                    config.SetConfigurationItem(configValue);
                    break;
            }
        }

        /// <summary>
        /// A null item, a null string, or text that Convert.ToBoolean rejects all surface as
        /// ConfigurationException, which lets the constructor treat an unset value and a bad value
        /// alike. An unhandled Protocol member returns false.
        /// </summary>
        private bool GetConfig(Protocol protocol)
        {
            ConfigurationHelper config = ConfigurationHelper.Instance;
            bool val = false;
            ConfigurationItemString configValue = null;
            switch (protocol)
            {
                case Protocol.SnmpV3:
                    configValue = (ConfigurationItemString)
                        config.GetConfigurationItem("DiscoveryManagerComponent.Snmpv3Enabled");

                    if (configValue != null && configValue.StringValue != null)
                    {
                        try
                        {
                            // Convert.ToBoolean on a string accepts only "true" or "false"
                            // ignoring case. Anything else throws, and that exception is rewrapped
                            // just below.
                            val = Convert.ToBoolean(configValue.StringValue);
                        }
                        catch (Exception)
                        {
                            throw new ConfigurationException("DiscoveryManagerComponent.Snmpv3Enabled value expected from DiscoverySettings.config.xml are either true or false");
                        }
                    }
                    else
                    {
                        throw new ConfigurationException("Snmpv3Enabled Not Set");
                    }

                    break;

                case Protocol.LargeSubnetDiscovery:
                    configValue = (ConfigurationItemString)
                        config.GetConfigurationItem("DiscoveryManagerComponent.LargeSubnetDiscovery");

                    if (configValue != null && configValue.StringValue != null)
                    {
                        try
                        {
                            val = Convert.ToBoolean(configValue.StringValue);
                        }
                        catch (Exception)
                        {
                            throw new ConfigurationException("DiscoveryManagerComponent.LargeSubnetDiscovery value expected from DiscoverySettings.config.xml are either true or false");
                        }
                    }
                    else
                    {
                        throw new ConfigurationException("LargeSubnetDiscovery Not Set");
                    }

                    break;
            }

            return val;
        }
    }
}

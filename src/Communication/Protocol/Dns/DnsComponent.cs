/*
 * Wraps System.Net DNS lookups behind an on/off switch kept in configuration under the key
 * Dns.IDns.DnsEnabled. The constructor loads the switch into the enabled field. If the key is
 * missing or not a boolean, the constructor writes the current value (true by default) back, so
 * later reads succeed. Each lookup method tests the cached field first and throws DnsException
 * when it is off. Otherwise it calls System.Net.Dns and rewraps the socket and argument exceptions
 * it catches as DnsException, keeping the original as the inner exception. The Enabled getter
 * re-reads configuration into the field, and the setter updates both the field and configuration.
 */
using System;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using net = System.Net;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Dns
{
    /// <summary>
    /// Component wrapper for Dns methods of the System.Net namespace. 
    /// </summary>
    public class DnsComponent : IDns
    {
        /// <summary>
        /// Static, so one tracer serves every instance; here it only records construction.
        /// </summary>
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DnsComponent));

        #region Member Variables

        /// <summary>
        /// Starts true so that, when configuration holds no usable value, the constructor persists
        /// true as the default.
        /// </summary>
        private bool enabled = true;

        #endregion

        #region IDns Mandated Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public DnsComponent()
        {
            tracer.Info("DnsComponent() - Constructor");
            try
            {
                this.enabled = GetConfigDnsEnabled();
            }
            catch (ConfigurationException ex)
            {
                // A missing or unparseable value lands here, and writing the field's default back
                // repairs the entry. If that write fails, the constructor throws DnsException
                // instead.
                tracer.Debug("DnsComponent() - Caught EXPECTED ConfigurationException", ex);
                SetConfigDnsEnabled(this.enabled);
            }
        }

        /// <summary>
        /// To Enable or Disable DnsComponent Operation
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Only this getter and the setter refresh the field. The lookup methods test the
                // cached field, so a value changed in configuration after construction is ignored
                // until Enabled is read. A bad value throws ConfigurationException from this
                // getter.
                this.enabled = GetConfigDnsEnabled();
                return this.enabled;
            }
            set
            {
                // The field is assigned before the write. If SetConfigDnsEnabled throws, this
                // instance uses the new value while configuration keeps the old one.
                this.enabled = value;
                SetConfigDnsEnabled(this.enabled);
            }
        }

        /// <summary>
        /// Wrapper for the System.Net.Dns GetHostName method
        /// <example>
        /// For Example;
        /// <code>string hostname = dns.GetHostName()</code>
        /// </example>
        /// </summary>
        /// <returns>Host Name</returns>
        public String GetHostName()
        {
            // A disabled component fails before any network call, passing false as the first
            // DnsException argument, whereas the wrapped-exception cases below pass true.
            if (!enabled)
            {
                throw new DnsException(false, "GetHostName() - DNS Not Enabled");                
            }

            try
            {
                return net.Dns.GetHostName();
            }
            catch (SocketException e)
            {
                throw new DnsException(true, "SocketException occurred in GetHostName(),SocketErrorCode : "
                    + e.SocketErrorCode, e);
            }
        }

        /// <summary>
        /// Wrapper for the GetHostByAddress method.
        /// <example>
        /// For Example;
        /// <code>IPHostEntry entry = dns.GetHostEntry(ipAddr)</code>
        /// </example>
        /// </summary>
        /// <param name="ipAddr">IPAddress</param>
        /// <returns>IPHostEntry</returns>
        public net.IPHostEntry GetHostEntry(net.IPAddress ipAddr)
        {
            if (!enabled)
            {
                throw new DnsException(false, "GetHostEntry() - DNS Not Enabled");
            }

            // ArgumentNullException is caught before ArgumentException because it derives from it;
            // swapping the two catch blocks would not compile.
            try
            {
                return net.Dns.GetHostByAddress(ipAddr);
            }
            catch (SocketException e)
            {
                throw new DnsException(true, "SocketException occurred in GetHostEntry(),SocketErrorCode : "
                    + e.SocketErrorCode, e);
            }
            catch (ArgumentNullException ane)
            {
                throw new DnsException(true, "ArgumentNullException occurred in GetHostEntry()", ane);
            }
            catch (ArgumentException ae)
            {
                throw new DnsException(true, "ArgumentException occurred in GetHostEntry()", ae);
            }
        }

        /// <summary>
        /// Wrapper for the GetHostEntry method.
        /// <example>
        /// For Example;
        /// <code>IPHostEntry entry = dns.GetHostEntry(hostNameOrAddress)</code>
        /// </example>
        /// </summary>
        /// <param name="hostNameOrAddress">Host Name or IP Address</param>
        /// <returns>IPHostEntry</returns>
        public net.IPHostEntry GetHostEntry(string hostNameOrAddress)
        {
            if (!enabled)
            {
                throw new DnsException(false, "GetHostEntry() - DNS Not Enabled");
            }
            try
            {
                net.IPAddress ipAddress;
                if (net.IPAddress.TryParse(hostNameOrAddress, out ipAddress))
                {
                    return net.Dns.GetHostByAddress(ipAddress);
                }
                else
                {
                    return net.Dns.GetHostEntry(hostNameOrAddress);
                }
                
            }
            catch (SocketException e)
            {
                throw new DnsException(true, "SocketException occurred in GetHostEntry(),SocketErrorCode : "
                    + e.SocketErrorCode, e);
            }
            catch (ArgumentNullException ane)
            {
                throw new DnsException(true, "ArgumentNullException occurred in GetHostEntry()", ane);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                // Dns.GetHostEntry throws this for a host name longer than 255 characters. Like
                // ArgumentNullException, it must be caught ahead of its base ArgumentException.
                throw new DnsException(true, "ArgumentOutOfRangeException occurred in GetHostEntry()", aore);
            }
            catch (ArgumentException ae)
            {
                throw new DnsException(true, "ArgumentException occurred in GetHostEntry()", ae);
            }
        }

        /// <summary>
        /// Wrapper for the GetHostAddresses method 
        /// <example>
        /// For Example;
        /// <code>IPAddress[] addresses = dns.GetHostAddresses(hostNameOrAddress)</code>
        /// </example>
        /// </summary>
        /// <param name="hostNameOrAddress">Host Name or IP Address</param>
        /// <returns>Array of IPAddress</returns>
        public net.IPAddress[] GetHostAddresses(string hostNameOrAddress)
        {
            if (!this.enabled)
            {
                throw new DnsException(false, "GetHostAddresses() - DNS Not Enabled");
            }

            try
            {
                // Unlike GetHostEntry(string), an address string is not reverse-resolved here;
                // System.Net returns the parsed address itself.
                return net.Dns.GetHostAddresses(hostNameOrAddress);
                
            }
            catch (SocketException e)
            {
                throw new DnsException(true, "SocketException occurred in GetHostAddresses(),SocketErrorCode : " + e.SocketErrorCode, e);
            }
            catch (ArgumentNullException ane)
            {
                throw new DnsException(true, "ArgumentNullException occurred in GetHostAddresses()", ane);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new DnsException(true, "ArgumentOutOfRangeException occurred in GetHostAddresses()", aore);
            }
            catch (ArgumentException ae)
            {
                throw new DnsException(true, "ArgumentException occurred in GetHostAddresses()", ae);
            }
        }

        #endregion

        #region Config Methods

        /// <summary>
        /// Called to retrieve the "Enabled" property from the 
        /// CMDS config file.
        /// </summary>
        /// <returns></returns>
        private bool GetConfigDnsEnabled()
        {
            ConfigurationHelper confHelper = ConfigurationHelper.Instance;

            // A null item or a null StringValue counts as missing and ends in
            // ConfigurationException.
            ConfigurationItemString confItem = (ConfigurationItemString)confHelper.GetConfigurationItem("Dns.IDns.DnsEnabled");

            bool dnsEnabled;

            if (confItem != null && confItem.StringValue != null)
            {
                try
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case, so the
                    // "True" or "False" written by SetConfigDnsEnabled reads back. Any other text
                    // becomes ConfigurationException, which the constructor treats like a missing
                    // key.
                    dnsEnabled = System.Convert.ToBoolean(confItem.StringValue);
                }
                catch (Exception)
                {
                    throw new ConfigurationException("GetConfigDnsEnabled() - Dns.IDns.DnsEnabled value expected from DiscoverySettings.config.xml are either true or false");
                }
            }
            else
            {
                throw new ConfigurationException("GetConfigDnsEnabled() - Could not retrieve listener enabled.");
            }

            return dnsEnabled;
        }

        /// <summary>
        /// Called to set the "Enabled" property in the CMDS config file.
        /// </summary>
        /// <param name="dnsEnabled">bool</param>
        /// <exception cref="DnsException">"Unable to set the Config value 'DnsEnabled' to {0}"</exception>
        private void SetConfigDnsEnabled(bool dnsEnabled)
        {
            try
            {
                ConfigurationHelper confHelper = ConfigurationHelper.Instance;
                
                // A new item carrying only the key and the value is passed to
                // SetConfigurationItem. bool.ToString yields "True" or "False".
                ConfigurationItemString confItem = new ConfigurationItemString("Dns.IDns.DnsEnabled", null);
                confItem.StringValue = dnsEnabled.ToString();
                confHelper.SetConfigurationItem(confItem);
            }
            catch (ConfigurationException ex)
            {
                // Configuration write failures are rewrapped, so callers of the constructor and
                // the Enabled setter see DnsException, with dnsEnabled passed as its flag.
                throw new DnsException(dnsEnabled, "SetConfigDnsEnabled() - Unable to Set DnsEnabled.", ex);
            }
        }

        #endregion Config Methods

    }
}

using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
    /// <summary>
    /// ResolverMethodDevice Settings.
    /// </summary>
    public class ResolverSettingsDevice : ResolverSettings
    {
        private SnmpV1GetCredential deviceCredential = new SnmpV1GetCredential("public");
        private int snmpTimeout = 1000;
        private int snmpPort = 161;
        private int snmpRetries;

        /// <summary>
        /// ResolverMethodDevice
        /// </summary>
        public override string ResolverMethod { get { return "ResolverMethodDevice"; } }

        /// <summary>
        /// Snmp Get Community name.
        /// </summary>
        public SnmpV1GetCredential DeviceCredential
        {
            get
            {
                return deviceCredential;
            }

            set
            {
                deviceCredential = value;
            }
        }

        #region Snmp settings
        /// <summary>
        /// Snmp timeout in milliseconds.
        /// </summary>
        public int SnmpTimeout
        {
            get
            {
                return snmpTimeout;
            }
            set
            {
                snmpTimeout = value;
            }
        }

        /// <summary>
        /// Snmp retries.
        /// </summary>
        public int SnmpRetries
        {
            get
            {
                return snmpRetries;
            }
            set
            {
                snmpRetries = value;
            }
        }

        /// <summary>
        /// Snmp port.
        /// </summary>
        public int SnmpPort
        {
            get
            {
                return snmpPort;
            }
            set
            {
                snmpPort = value;
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResolverSettingsDevice()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceCredential">Snmp Get Community</param>
        /// <param name="snmpTimeout">Snmp Timeout (in ms)</param>
        /// <param name="snmpRetries">Snmp Retries</param>
        /// <param name="snmpPort">Snmp Port #</param>
        public ResolverSettingsDevice(SnmpV1GetCredential deviceCredential, int snmpTimeout, int snmpRetries, int snmpPort)
        {
            this.deviceCredential = deviceCredential;
            this.snmpTimeout = snmpTimeout;
            this.snmpRetries = snmpRetries;
            this.snmpPort = snmpPort;
        }
    }
}

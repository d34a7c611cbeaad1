/*
 * Settings of the WS Discovery probe. The timing fields take their values from NetMfp in their
 * initializers when an instance is built. The full constructor replaces only the hop limit and the
 * two port switches, so the receive timeout, the probe transmission count and the retransmission
 * delay keep the NetMfp values read at construction.
 */
using System;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// WS-Discovery probe settings; those not given are the configured NetMfp values.
    /// </summary>
    [Serializable]
    public class DiscoverySettingsWsDiscovery : DiscoverySettings
    {
        public override String DiscoveryMethodName
        {
            get { return "WS Discovery"; }
        }

        private int ttl = NetMfp.Ttl;
        public int Ttl
        {
            get { return ttl; }
        }

        private int receiveTimeout = NetMfp.ReceiveTimeout;
        public int ReceiveTimeout
        {
            get { return receiveTimeout; }
        }

        private int numberProbeTransmissions = NetMfp.NumberProbeTransmissions;
        public int NumberProbeTransmissions
        {
            get { return numberProbeTransmissions; }
        }

        private int retransmissionDelay = NetMfp.RetransmissionDelay;
        public int RetransmissionDelay
        {
            get { return retransmissionDelay; }
        }

        /// <summary>
        /// Network-connected ports are on unless the full constructor turns them off. PC-connected
        /// ports are off, the bool default, unless it turns them on.
        /// </summary>
        private bool useNetworkConnectedWSPort = true;
        public bool UseNetworkConnectedWSPort
        {
            get { return useNetworkConnectedWSPort; }
        }

        private bool usePCConnectedWSPort;
        public bool UsePCConnectedWSPort
        {
            get { return usePCConnectedWSPort; }
        }

        /// <summary>
        /// Keeps every initializer value and calls the base parameterless constructor.
        /// </summary>
        public DiscoverySettingsWsDiscovery()
        {
        }

        /// <summary>
        /// The ttl given here replaces the NetMfp.Ttl set by the field initializer.
        /// </summary>
        public DiscoverySettingsWsDiscovery(Type managedUnitType, int ttl, bool useNetworkConnectedWSPort, bool usePCConnectedWSPort)
            : base(managedUnitType)
        {
            this.ttl = ttl;
            this.useNetworkConnectedWSPort = useNetworkConnectedWSPort;
            this.usePCConnectedWSPort = usePCConnectedWSPort;
        }
    }
}

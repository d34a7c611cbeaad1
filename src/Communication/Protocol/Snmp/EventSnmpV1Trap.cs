/*
 * Holds the fields of a received SNMPv1 trap (enterprise OID, generic trap type, specific trap
 * code and timestamp) on top of the address and port kept by EventBaseSnmpTrap. All four are plain
 * read-write properties with no validation.
 */
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    public class EventSnmpV1Trap : EventBaseSnmpTrap
    {
        private string enterprise;
        private SnmpGenericTrapType genericTrap;
        private int specificTrap;
        private long timestamp;

        /// <summary>
        /// Leaves the four trap fields at their defaults: a null enterprise, the zero-valued
        /// generic type, and zero for the specific code and timestamp. A caller fills them in later
        /// through the properties.
        /// </summary>
        public EventSnmpV1Trap(AbstractAddress address, int port) : base(address, port)
        {
        }

        public EventSnmpV1Trap(AbstractAddress address, int port, string enterprise, SnmpGenericTrapType generic, int specific, long time) : base(address, port)
        {
            this.enterprise = enterprise;
            genericTrap = generic;
            specificTrap = specific;
            timestamp = time;
        }


        public string EnterpriseOid
        {
            get { return enterprise; }
            set { enterprise = value; }
        }

        public SnmpGenericTrapType GenericTrap
        {
            get { return genericTrap; }
            set { genericTrap = value; }
        }

        public int SpecificTrap
        {
            get { return specificTrap; }
            set { specificTrap = value; }
        }

        public long TimeStamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
    }
}

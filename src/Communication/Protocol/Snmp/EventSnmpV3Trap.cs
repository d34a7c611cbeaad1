/*
 * Holds the error index, error status and request ID reported with an SNMPv3 trap, beside the
 * address and port passed to EventBaseSnmpTrap. Values are stored as given and stay settable.
 */
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    public class EventSnmpV3Trap : EventBaseSnmpTrap
    {
        private int errorIndex;
        private SnmpErrorType errorStatus;
        private int requestID;

        /// <summary>
        /// Unlike the v1 event, this class has no constructor that leaves these fields unset.
        /// </summary>
        public EventSnmpV3Trap(AbstractAddress address, int port, int errorIndex, SnmpErrorType error, int requestID) : base(address, port)
        {
            this.errorIndex = errorIndex;
            errorStatus = error;
            this.requestID = requestID;
        }

        public int ErrorIndex
        {
            get { return errorIndex; }
            set { errorIndex = value; }
        }

        public SnmpErrorType ErrorStatus
        {
            get { return errorStatus; }
            set { errorStatus = value; }
        }

        public int RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }
    }
}

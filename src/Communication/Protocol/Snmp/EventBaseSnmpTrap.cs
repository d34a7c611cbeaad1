using System.Linq;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// The class that will be deserialized from the xml data
    /// that will cause Snmp action to occur in the Communication
    /// system.
    /// </summary>
    public abstract class EventBaseSnmpTrap : IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Event
    {
        SnmpResults variables;
        AbstractAddress address;
        int port;

        /// <summary>
        /// Creates an instance of the
        /// Event class.
        /// </summary>
        private EventBaseSnmpTrap()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">Address to accept traps from, null or empty string to accept from
        /// all addresses.</param>
        /// <param name="port">Port to accept traps from</param>
        public EventBaseSnmpTrap(AbstractAddress address, int port)
        {
            variables = new SnmpResults();
            this.address = address;
            this.port = port;
        }

        /// <summary>
        /// Gets the variables that the trap contained.
        /// </summary>
        public SnmpResults Variables
        {
            get { return variables; }
        }

        /// <summary>
        /// Gets/Sets the address that the listener should add listiners for based on this event.
        /// </summary>
        public AbstractAddress Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Gets/Sets the port that the listener should add listiners for based on this event.
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value;}
        }



    }
}

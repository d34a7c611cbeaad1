using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// Base class for the individual SnmpArgs ie the Snmpv1Args and Snmpv3Args classes.
    /// </summary>
    public abstract class BaseSnmpArgs : KeyedCollection<string, SnmpVar>
    {
        /// <summary>
        /// Address for which this operation is requesting to occur on.
        /// </summary>
        AbstractAddress address;

        /// <summary>
        ///  Port for which this operation is requesting to occur on.
        /// </summary>
        int port;

        /// <summary>
        /// The snmp request type.
        /// </summary>
        SnmpRequestType pduType;

        /// <summary>
        /// The timeout to use when making the request. 
        /// </summary>
        int timeout;

        /// <summary>
        /// The number of times to retry the request.
        /// </summary>
        int retries;

        /// <summary>
        /// If set to true when making there are more than one snmp variable the process will stop
        /// on error when
        /// </summary>
        bool stopOnError;

        /// <summary>
        /// Creates an instance of the BaseSnmpArgs class.
        /// </summary>
        public BaseSnmpArgs()
        {
            address = null;
            pduType = SnmpRequestType.Get;
            port = 0;
            timeout = 0;
            retries = 0;
            stopOnError = false;
        }

        /// <summary>
        /// Adds an SnmpVar containing an empty value with the default type (Null) using
        /// the given key (oid).
        /// </summary>
        /// <param name="key">The oid this SnmpVar pertains too. (ie the key)</param>
        public void Add(string key)
        {
            Add(new SnmpVar(key));
        }

        /// <summary>
        /// Gets/Sets the address to use for the snmp transaction.
        /// </summary>
        public AbstractAddress Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Gets/Sets the port to use for the snmp transaction.
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Gets/Sets the type of transaction to do.
        /// </summary>
        public SnmpRequestType Type
        {
            get { return pduType; }
            set { pduType = value; }
        }

        /// <summary>
        /// Gets/Sets the timeout for waiting for each response.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Gets/Sets the number times that a transaction is resent to the device before
        /// aborting and throwing an exception.
        /// </summary>
        public int Retries
        {
            get { return retries; }
            set { retries = value; }
        }

        /// <summary>
        /// Gets/Sets true if an error occurs to stop transacting from happening.
        /// </summary>
        public bool StopOnError
        {
            get { return stopOnError; }
            set { stopOnError = value; }
        }

        /// <summary>
        /// Used by the KeyedCollection to get the key for an item being set into the collection.
        /// </summary>
        /// <param name="item">The item in question if want the key for.</param>
        /// <returns>The key (oid) for the item, null if key could not be determined.</returns>
        protected override string GetKeyForItem(SnmpVar item)
        {
            return item.Oid;
        }

        public abstract BaseSnmpArgs Clone(SnmpVar item);


        protected BaseSnmpArgs Clone(BaseSnmpArgs clone, SnmpVar item)
        {
            clone.address = address;
            clone.pduType = pduType;
            clone.port = port;
            clone.retries = retries;
            clone.stopOnError = stopOnError;
            clone.timeout = timeout;
            clone.Add(new SnmpVar(item.Oid, item.Type, item.Value));
            return clone;
        }
       /// <summary>
        /// Gets an SnmpVar using the inxed operator. This function searching for the variable
        /// with the given oid.
       /// </summary>
        /// <param name="key">The index of the SnmpVar to get based on the oid of SnmpVar being asked for.</param>
        /// <returns></returns>
        public SnmpVar this[string key]
        {
            get { return base[new SnmpVar(key).Oid]; }
        }
    }
}

/*
 * In-memory table of discovered nodes, one per IPv4 address, held in a Dictionary keyed by
 * IPAddress. Every read and write takes syncLock, so callers on different threads see whole adds
 * and removes. Lookups by address go straight to the row, lookups by host name scan every row, and
 * adding a node whose address is already present replaces the older entry.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Collections.Generic;

using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;

namespace IXVEVO.Imaging.Wjp.Discovery.Library
{
	public class Database 
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Database ()
		{
            lock (syncLock)
            {
                this.ipAddress2NetworkNode = new Dictionary<IPAddress, NetworkNode>();
            }
		}

        #region Helper Methods
        /// <summary>
        /// Add or Replace a database row.
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <param name="node"></param>
        private void AddNetworkNodePrivate (IPAddress ipAddr, NetworkNode node)
        {
            Guard.ArgumentNotNull(ipAddr, "ipAddr");
            Guard.ArgumentNotNull(node, "node");

            lock (syncLock)
            {
                if (this.ipAddress2NetworkNode.ContainsKey(ipAddr))
                {
                    this.ipAddress2NetworkNode.Remove(ipAddr);
                }

                this.ipAddress2NetworkNode.Add(ipAddr, node);
            }
        }
        #endregion

        public void AddNetworkNode (NetworkNode node)
        {
            if(node == null)
            {
                throw new DiscoveryDatabaseException ("NetworkNode cannot be null."); 
            }

            // The row key is the node's AddressIpv4, so a node needs an address before it can be
            // stored; a null address is handed to Guard.ArgumentNotNull.
            this.AddNetworkNodePrivate (node.AddressIpv4, node);
        }

        public void AddNetworkNodes (NetworkNodeCollection nodes)
        {
            if(nodes == null)
            {
                throw new DiscoveryDatabaseException ("No NetworkNodeCollection was specified.");
            }

            // Each node takes the lock separately, so another thread can see the collection only
            // partly added. A later node with the same address replaces an earlier one.
            foreach (NetworkNode node in nodes)
            {
                AddNetworkNodePrivate (node.AddressIpv4, node);
            }
        }

        public void DeleteNetworkNode (System.Net.IPAddress ipv4Addr)
        {
            lock (syncLock)
            {
                // Removing an address that has no row does nothing.
                if (this.ipAddress2NetworkNode.ContainsKey(ipv4Addr))
                {
                    this.ipAddress2NetworkNode.Remove(ipv4Addr);
                }
            }
        }

        private NetworkNode FindByIpv4AddressPrivate(System.Net.IPAddress ipv4Addr)
        {
            lock (syncLock)
            {
                if (this.ipAddress2NetworkNode.ContainsKey(ipv4Addr))
                {
                    return this.ipAddress2NetworkNode[ipv4Addr];
                }
            }

            // Null means the address has no row.
            return null;
        }

        public NetworkNode FindByIpv4Address (IPAddress ipv4Address)
        {
            if(ipv4Address == null)
            {
                throw new DiscoveryDatabaseException ("IPAddress cannot be null");
            }

            return FindByIpv4AddressPrivate (ipv4Address);
        }
        
        public NetworkNode FindByHostname (string hostname)
        {
            if(hostname == null)
            {
                throw new DiscoveryDatabaseException ("Hostname cannot be null");
            }

            return FindByHostnamePrivate (hostname);
        }

        private NetworkNode FindByHostnamePrivate(string hostname)
        {
            lock (syncLock)
            {
                foreach (NetworkNode node in this.ipAddress2NetworkNode.Values)
                {
                    // Both sides are upper-cased, so "Printer01" and "PRINTER01" match. If several
                    // nodes share a name, the first in dictionary enumeration order is returned.
                    // A node without a host name matches no name.
                    if(node.Hostname != null && node.Hostname.ToUpper().Equals(hostname.ToUpper()))
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        public int GetNumRows ()
        {
            lock (syncLock)
            {
                return this.ipAddress2NetworkNode.Count;
            }
        }

        public NetworkNodeCollection GetNetworkNodes ()
        {
            // The list is filled under the lock and returned after it, so it records which rows
            // existed at that moment; its entries are the same node instances held in the table.
            NetworkNodeCollection nodeList = new NetworkNodeCollection();
            
            lock (syncLock)
            {
                foreach (NetworkNode node in this.ipAddress2NetworkNode.Values)
                {
                    nodeList.Add(node);
                }
            }

            return nodeList;
        }

        public void DeleteAllRows ()
        {
            lock(syncLock)
            {
                // DeleteAllRows and DeleteTables do the same thing: swap in a new empty dictionary
                // under the lock.
                this.ipAddress2NetworkNode = new Dictionary<IPAddress, NetworkNode>();
            }
        }

        public void DeleteTables ()
        {
            lock (syncLock)
            {
                this.ipAddress2NetworkNode = new Dictionary<IPAddress, NetworkNode>();
            }
        }

        #region Member
        /// <summary>
        /// Dictionary to hold List of NetworkNode
        /// </summary>
        private Dictionary<IPAddress, NetworkNode> ipAddress2NetworkNode;
        /// <summary>
        /// Private lock object guarding every access to ipAddress2NetworkNode; the dictionary
        /// itself is never locked.
        /// </summary>
        private volatile object syncLock = new object();

		#endregion
	}
}

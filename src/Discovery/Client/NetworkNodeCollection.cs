using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class NetworkNodeCollection : Collection<NetworkNode>
    {
        protected override void InsertItem(int index, NetworkNode item)
        {
            base.InsertItem(index, item);

            // Add to hashs
            if (item != null && item.AddressIpv4 != null && !ipV4Hash.ContainsKey(item.AddressIpv4))
            {
                ipV4Hash.Add(item.AddressIpv4, item);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            ipV4Hash.Clear();
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] != null && this[index].AddressIpv4 != null &&
                ipV4Hash.ContainsKey(this[index].AddressIpv4) && ipV4Hash[this[index].AddressIpv4] == this[index])
            {
                ipV4Hash.Remove(this[index].AddressIpv4);
            }

            base.RemoveItem(index);
        }

        protected override void SetItem(int index, NetworkNode item)
        {
            if (this[index] != null && this[index].AddressIpv4 != null &&
                ipV4Hash.ContainsKey(this[index].AddressIpv4) && ipV4Hash[this[index].AddressIpv4] == this[index])
            {
                ipV4Hash.Remove(this[index].AddressIpv4);
            }

            base.SetItem(index, item);

            if (item != null && item.AddressIpv4 != null && !ipV4Hash.ContainsKey(item.AddressIpv4))
            {
                ipV4Hash.Add(item.AddressIpv4, item);
            }
        }
        
        /// <summary>
        /// Returns whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns><b>true</b> if the specified System.Object is equal to the current System.Object; <b>false</b> otherwise. </returns>
        public override bool Equals(object obj)
        {
            bool isEqual = true;
            NetworkNodeCollection nodes2 = obj as NetworkNodeCollection;

            if (nodes2 == null)
            {
                return false;
            }

            if (Count != nodes2.Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if (this[i] == null || nodes2[i] == null ? this[i] != nodes2[i] : !this[i].Equals(nodes2[i]))
                {
                    isEqual = false;
                    break;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// This method returns the hashcode for this instance of NetworkNodeCollection.
        /// </summary>
        /// <returns>Hashcode of this instance.</returns>
        public override int GetHashCode()
        {
            return Count;
        }


        /// <summary>
        /// This method provides the NetworkNode from the current collection
        /// with matching IPv4 address in the incoming node.
        /// </summary>
        /// <param name="node">node containing IOv4 address.</param>
        /// <returns>NetworkNode matching the incoming node, NULL if one doesn't exist.</returns>
        public NetworkNode NodeOfIPv4Address(NetworkNode node)
        {
            if (node == null ||
                node.AddressIpv4 == null )
            {
                return null;
            }

            if ( ipV4Hash.ContainsKey(node.AddressIpv4) )
            {
                return (ipV4Hash[node.AddressIpv4]);
            }
            return null;
        }

        private Dictionary<IPAddress, NetworkNode> ipV4Hash = new Dictionary<IPAddress, NetworkNode>();


    }
}

using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;

namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    /// <summary>
    /// The discovery manager's table of the nodes its runs have found, one per IPv4 address.
    /// </summary>
    public class DbWrapper
    {
        private readonly Database database = new Database();

        /// <summary>
        /// Where the table already holds a node of this address, the new node's properties are set
        /// on it and it takes the new node's place.
        /// </summary>
        public void FindNodeSetProperties(ref NetworkNode node)
        {
            NetworkNode known = database.FindByIpv4Address(node.AddressIpv4);
            if (known != null)
            {
                known.Copy(node);
                node = known;
            }
        }

        public void AddNodeDatabase(NetworkNode node)
        {
            database.AddNetworkNode(node);
        }
    }
}

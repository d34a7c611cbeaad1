using DiscoveryWCF;

namespace IXVEVO.IndependentDiscovery
{
    internal partial class DiscoveryAgent
    {
        /// <summary>
        /// Binds the agent to the shared discovery instance, starts empty ticket lists and points
        /// both delegates at the client callback.
        /// </summary>
        private void Initialize()
        {
            _discovery = IndyDiscovery.Instance;
            _tickets = new PrinterIdentificationTicketCollection();
            _ticketsCopy = new PrinterIdentificationTicketCollection();
            _nodesResolvedDelegate = new NodesResolved(_callBackObject.NodesResolved);
            _discoveryCompletedDelegate = new DiscoveryCompleted(_callBackObject.DiscoveryCompleted);
        }
    }
}

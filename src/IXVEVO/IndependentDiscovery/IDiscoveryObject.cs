using System;
using DiscoveryWCF;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Callback of the caller of DiscoveryFacade: receives the tickets in batches of
    /// NotificationSlice and then the end of the discovery.
    /// </summary>
    public interface IDiscoveryObject
    {
        void NodesResolved(PrinterIdentificationTicketCollection tickets);
        void DiscoveryCompleted(Guid discoveryId, DiscoveryResult result, int totalCount);
    }
}

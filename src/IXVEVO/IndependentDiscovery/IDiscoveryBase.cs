using System;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// A queued discovery request: MultipleRequestsThreadSafe and DiscoveryFacade start and cancel
    /// it by its id.
    /// </summary>
    internal interface IDiscoveryBase
    {
        Guid DiscoveryId { get; }
        DiscoveryAgent Agent { get; }
        void Discover();
        void Cancel();
    }
}

using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// A node has been resolved with the given credentials.
    /// </summary>
    [Serializable]
    public class EventDiscoveryNodeResolved : Event
    {
        public EventDiscoveryNodeResolved(NetworkNode node, CredentialList credentials)
        {
            ResolvedNode = node;
            Credentials = credentials;
        }

        public NetworkNode ResolvedNode { get; private set; }

        public CredentialList Credentials { get; private set; }
    }
}

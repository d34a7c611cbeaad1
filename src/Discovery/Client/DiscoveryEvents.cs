using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// Base of the events of one discovery run.
    /// </summary>
    [Serializable]
    public abstract class EventDiscovery : Event
    {
        protected EventDiscovery(Guid guidDiscovery)
        {
            GuidDiscovery = guidDiscovery;
        }

        public Guid GuidDiscovery { get; private set; }
    }

    [Serializable]
    public class EventDiscoveryStarted : EventDiscovery
    {
        public EventDiscoveryStarted(Guid guidDiscovery) : base(guidDiscovery) { }
    }

    /// <summary>
    /// A discovery run has ended; each run publishes it once.
    /// </summary>
    [Serializable]
    public class EventDiscoveryComplete : EventDiscovery
    {
        public EventDiscoveryComplete(Guid guidDiscovery) : this(guidDiscovery, DiscoveryResult.Success) { }

        public EventDiscoveryComplete(Guid guidDiscovery, DiscoveryResult result) : base(guidDiscovery)
        {
            Result = result;
        }

        public DiscoveryResult Result { get; private set; }
    }

    /// <summary>
    /// Progress of one discovery method of a run.
    /// </summary>
    [Serializable]
    public class EventDiscoveryProgress : EventDiscovery
    {
        public EventDiscoveryProgress(Guid guidDiscovery, string methodName, int nodesDiscovered, int percentComplete) : base(guidDiscovery)
        {
            MethodName = methodName;
            NodesDiscovered = nodesDiscovered;
            PercentComplete = percentComplete;
        }

        public string MethodName { get; private set; }
        public int NodesDiscovered { get; private set; }
        public int PercentComplete { get; private set; }
    }

    /// <summary>
    /// Progress of the resolution of a run's nodes.
    /// </summary>
    [Serializable]
    public class EventResolutionProgress : EventDiscovery
    {
        public EventResolutionProgress(Guid guidDiscovery, int nodesToResolve, int nodesResolved, int percentComplete) : base(guidDiscovery)
        {
            NodesToResolve = nodesToResolve;
            NodesResolved = nodesResolved;
            PercentComplete = percentComplete;
        }

        public int NodesToResolve { get; private set; }
        public int NodesResolved { get; private set; }
        public int PercentComplete { get; private set; }
    }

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

    /// <summary>
    /// A listener has heard a node announce itself; Data is the announcement as received.
    /// </summary>
    [Serializable]
    public class EventDiscoveryNodeDiscovered : Event
    {
        public EventDiscoveryNodeDiscovered(NetworkNode node, CredentialList credentials, string data)
        {
            Node = node;
            Credentials = credentials;
            Data = data;
        }

        public NetworkNode Node { get; private set; }
        public CredentialList Credentials { get; private set; }
        public string Data { get; private set; }
    }

    /// <summary>
    /// A listener has failed.
    /// </summary>
    [Serializable]
    public class EventDiscoveryListenerError : Event
    {
        public EventDiscoveryListenerError(string listenerName, Exception error)
        {
            ListenerName = listenerName;
            Error = error;
        }

        public string ListenerName { get; private set; }
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// A range was skipped because it is larger than a subnet and large subnet discovery is off.
    /// </summary>
    [Serializable]
    public class EventDiscoveryIgnoreLargeSubnetRangeWarning : Event
    {
        public EventDiscoveryIgnoreLargeSubnetRangeWarning(IpRange ipRange)
        {
            IpRange = ipRange;
        }

        public IpRange IpRange { get; private set; }
    }
}

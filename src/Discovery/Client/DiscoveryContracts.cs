using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    /// <summary>
    /// What resolvers ask of the discovery manager.
    /// </summary>
    public interface IDiscoveryManager
    {
        bool GetProtocol(Protocol protocol);
    }

    /// <summary>
    /// What discovery methods ask of the discovery manager.
    /// </summary>
    public interface IDiscoveryManagerPlus
    {
        void Register(IDiscoveryMethod method);
        bool GetProtocol(Protocol protocol);
    }

    /// <summary>
    /// One way of finding nodes, run by a discovery for the settings named after it.
    /// </summary>
    public interface IDiscoveryMethod
    {
        string MethodName { get; }
        NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials);
        int NodesDiscovered { get; }
        int PercentComplete { get; }
        MethodState DiscoveryState { get; }
        void StopDiscovery();
    }

    /// <summary>
    /// Progress reporting of a discovery method, set by the helpers that do its work.
    /// </summary>
    public interface IDiscoveryMethodPlus
    {
        void SetNodesDiscovered(int nodesDiscovered);
        void SetPercentComplete(int percentComplete);
    }

    /// <summary>
    /// A listener for devices that announce themselves, driven by ListenerThread.
    /// </summary>
    public interface IListener : IDisposable
    {
        string Name { get; }
        ListenerState State { get; set; }
        void Start();
    }

    /// <summary>
    /// A discovery method that also listens for announcements.
    /// </summary>
    public interface IListenerDiscovery
    {
        bool ListenerEnabled { get; set; }
        ListenerState ListenerState { get; }
        string ListenerName { get; }
        Guid ListenerGuid { get; }
    }

    /// <summary>
    /// Resolves discovered nodes through the registered resolver methods.
    /// </summary>
    public interface IResolverManager
    {
        bool EnablePCConnectDiscovery { get; set; }
        NetworkNode ResolveNode(NetworkNode node, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);
    }

    /// <summary>
    /// What resolver methods ask of the resolver manager.
    /// </summary>
    public interface IResolverManagerPlus
    {
        void Register(IResolverMethod resolverMethod);
    }

    /// <summary>
    /// One way of resolving a node of a managed unit type into devices.
    /// </summary>
    public interface IResolverMethod
    {
        string MethodName { get; }
        Type ManagedUnitType { get; }
        NetworkNode ResolveNode(NetworkNode node, CredentialList credentials, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);
    }

    /// <summary>
    /// A resolver method for devices.
    /// </summary>
    public interface IMoabResolverMethod : IResolverMethod
    {
    }

    /// <summary>
    /// Resolves a node into the devices it stands for, updating the credentials that worked.
    /// </summary>
    public interface IDeviceMUMResolver
    {
        NetworkNodeCollection ResolveNode(NetworkNode node, ref CredentialList creds);
    }

    public enum DiscoveryState
    {
        Stopped,
        Running,
        Completed
    }

    public enum MethodState
    {
        Stopped,
        Running
    }

    public enum ListenerState
    {
        Stopped,
        Running,
        Started = Running,
        Error
    }

    public enum DiscoveryResult
    {
        Success,
        Failure,
        Stopped
    }

    /// <summary>
    /// Protocols a node is found by, and switches of the discovery manager.
    /// </summary>
    public enum Protocol
    {
        SnmpV1,
        SnmpV3,
        SnmpV1AndV3,
        WsMan,
        LargeSubnetDiscovery
    }
}

/*
 * Defines the discovery exceptions raised while matching WMI classes and Plug and Play entities to
 * printer ports, each with a fixed message.
 */
using System.Management;
using IXVEVO.Imaging.Wjp.Discovery.Client;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    public class WrongWmiClassException : IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryException
    {
        public WrongWmiClassException(string expectedClass) : base("Expected Class = " + expectedClass) { }
    }
    public class NotAnEntity : IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryException
    {
        public NotAnEntity() : base("Not an Entity") { }
    }
    public class WrongKindOfEntity : IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryException
    {
        public WrongKindOfEntity() : base("Wrong Kind of Entity") { }
    }
    /// <summary>
    /// Thrown by PnPCollection.GetPnPEntity when no entity has the requested port name;
    /// DiscoverPorts catches it and skips that printer.
    /// </summary>
    public class EntityNotFound : IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryException
    {
        public EntityNotFound() : base("Entity Not Found") { }
    }
}

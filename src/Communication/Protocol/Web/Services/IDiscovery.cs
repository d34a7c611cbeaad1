/*
 * WS-Discovery contract: a unicast probe to one address, a multicast probe on a port with a hop
 * limit, and a combined probe-and-adapt returning one result per probe match.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// WS-Discovery: probes devices and adapts their probe matches.
    /// </summary>
    public interface IDiscovery
    {
        XmlDocument Probe(IPAddress ipAddress);
        Collection<XmlDocument> Probe(int port, int ttl);
        Collection<WSProbeResult> MultiProbeAndAdapt(IPAddress ipAddress, XmlDocument originalProbeMatch, Boolean adaptIfLEDM,
                                                     Boolean allowWSNetworkDevices, Boolean allowWSProxyDevices, Boolean skipDSSCallforAdaptedProbeMatch);
    }
}

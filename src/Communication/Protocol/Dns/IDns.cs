/*
 * Contract for host-name and address resolution behind an Enabled switch, so callers resolve
 * through an interchangeable implementation.
 */
using System;
using net = System.Net;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Dns
{
    public interface IDns
    {
        bool Enabled { get; set; }
        String GetHostName();
        net.IPHostEntry GetHostEntry(net.IPAddress ipAddr);
        net.IPHostEntry GetHostEntry(string hostNameOrAddress);
        net.IPAddress[] GetHostAddresses(string hostNameOrAddress);
    }
}

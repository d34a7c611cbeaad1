/*
 * Picks one local IPv4 address. It scans the interfaces in the order the system reports them,
 * skips any that is not up or lacks IPv4 support, and returns the first non-loopback IPv4 unicast
 * address found. It returns null when no interface qualifies. The subnet mask is not consulted, so
 * the result can differ from the one IPTools chooses.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    public class IPV4AddressResolver
    {

        #region Public Methods

        public static IPAddress GetLocalIPv4Address()
        {
            // Get network information
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces == null || networkInterfaces.Length == 0)
            {
                // Nothing here, so return
                return null;
            }

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                {
                    IPInterfaceProperties interfaceProperties = networkInterface.GetIPProperties();
                    if (interfaceProperties.UnicastAddresses != null)
                    {
                        foreach (UnicastIPAddressInformation ipAddress in interfaceProperties.UnicastAddresses)
                        {
                            // The InterNetwork check filters out IPv6 addresses on dual-stack
                            // interfaces.
                            if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipAddress.Address))
                            {
                                // This is an IPv4 address
                                return ipAddress.Address;
                            }
                        }
                    }
                }
            }

            // We didn't find an IPv4 address
            return null;
        }

        #endregion
    }
}

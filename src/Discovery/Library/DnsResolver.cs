/*
 * Fills in a NetworkNode's missing half through an injected IDns: a reverse lookup when the IPv4
 * address is known, a forward lookup when only the host name is. The node passed in is changed in
 * place and returned, or null is returned when the lookup fails. String helpers also split a host
 * name at its first dot, or qualify one through the same forward lookup.
 */
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

using System;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Discovery.Library
{
	/// <summary>
	/// Resolves a NetworkNode copmonents.
	/// </summary>
	public class DnsResolver 
    {
        public DnsResolver(IDns iDns)
        {
            // Validate assumptions.
            Guard.ArgumentNotNull(iDns, "iDns");

            Dns = iDns;
        }

        /// <summary>
        /// This resolver is fully initialized with a completed iDns.
        /// </summary>
        private IDns Dns { get; set; }
        private ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DnsResolver));

        /// <summary>
        /// Loads the NetworkNode with its Hostname and IP Address.
        /// </summary>
        /// <returns>returns null for failure.</returns>
        
        public NetworkNode ResolveNode (NetworkNode node)
        {
            Tracer.Debug("ResolveNode() - ENTRY");

            // The address wins: when both address and name are set, the name is overwritten by the
            // reverse lookup.
            if (node.AddressIpv4 == null)
            {
                if (node.Hostname == null)
                {
                    Tracer.Debug("ResolveNode() - both Address and Hostname are null");
                    return null;
                }
                else
                {
                    // On success ResolveHostNameIp writes both fields, swapping the given name for
                    // the one DNS returns and setting the first IPv4 address.
                    ResolveHostNameIp(node);
                    if (node.AddressIpv4 == null)
                    {
                        Tracer.Debug("ResolveNode() - Could not resolve IP address for Hostname " + node.Hostname);
                        return null;
                    }
                }
            }
            else
            {
                node.Hostname = ResolveIpHostName(node.AddressIpv4);

                if (string.IsNullOrEmpty(node.Hostname))
                {
                    // An empty name is stored as null. The node has already been changed when null
                    // is returned, so the caller's object loses its old host name even on failure.
                    node.Hostname=null;
                    if (node.AddressIpv4 != null)
                    {
                        Tracer.Debug("ResolveNode() - Could not resolve Hostname for IP: " + node.AddressIpv4.ToString());
                    }
                    else
                    {
                        Tracer.Debug("ResolveNode() - Could not resolve Hostname");
                    }
                    return null;
                }
            }

            Tracer.Debug ("ResolveNode() - EXIT");
            return node;
        }

        public bool IsFullyQualifiedHostname (string hostname)
        {
            if (null == hostname)
            {
                return false;
            }

            // True only when a dot appears after the first character: "host.sub" is qualified,
            // "host" and ".sub" are not.
            if (hostname.IndexOf(".") > 0)
            {
                return true;
            }

            return false;
        }

        public string GetUnqualifiedHostname(string hostname)
        {
            if (null == hostname)
            {
                return null;
            }

            string unqualifiedHostname = null;
            // Cuts at the first dot: "host1.sub.domain" gives "host1". A name with no dot, or one
            // starting with a dot, is returned unchanged.
            int idx = hostname.IndexOf (".");

            if (idx > 0)
            {
                unqualifiedHostname = hostname.Substring (0, idx);
            }
            else
            {
                unqualifiedHostname = hostname;
            }

            return unqualifiedHostname;
        }

        public string GetQualifiedHostname(string unqualifiedHostname)
        {
            if (null == unqualifiedHostname)
            {
                return null;
            }

            // Resolve the hostname and check for error
            NetworkNode newNode = new NetworkNode ();
            newNode.Hostname = unqualifiedHostname;
            ResolveHostNameIp (newNode);

            // On failure ResolveHostNameIp leaves Hostname as given, and a null name from DNS also
            // falls through, so either way the caller gets back the unqualified name.
            if (newNode.Hostname != null)
            {
                return newNode.Hostname;
            }

            return unqualifiedHostname;
        }

        private IPAddress GetHostIPV4Address (IPHostEntry receiverHost)
        {
            try
            {
                IPEndPoint hostEndpoint = new IPEndPoint(IPAddress.Any, 0);
                for(int tmp = 0; tmp < receiverHost.AddressList.Length; ++tmp)
                {
                    hostEndpoint = new IPEndPoint ( receiverHost.AddressList[tmp], 0);
                    if(hostEndpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        hostEndpoint.Address = receiverHost.AddressList[tmp];
                        break;
                    }
                    hostEndpoint.Address = null;
                }

                return hostEndpoint.Address;
            }
            catch (Exception exe)
            {
                Tracer.Debug("Exception caught from GetHostIPV4Address() ", exe);
                // Any failure is rethrown as FormatException with the original as the inner
                // exception.
                throw new System.FormatException("Error occurred in GetHostIPV4Address", exe);
            }
        }

        private void ResolveHostNameIp (NetworkNode node)
        {
            IPHostEntry receiverHost = null;

            // Only DnsException is caught. Other exceptions propagate, but the finally block runs
            // first and still sets or clears the address.
            try
            {
                receiverHost = Dns.GetHostEntry (node.Hostname);
            }
            catch (DnsException de)
            {
                Tracer.Debug("ResolveHostNameIp() - DnsException caught from IDns.GetHostEntry() ", de);
            }
            finally
            {
                if (null != receiverHost && null != receiverHost.AddressList && receiverHost.AddressList.Length > 0)
                {
                    node.AddressIpv4 = GetHostIPV4Address (receiverHost);
                    node.Hostname = receiverHost.HostName;
                }
                else
                {
                    // A missing or empty entry clears AddressIpv4, which ResolveNode treats as
                    // failure.
                    node.AddressIpv4 = null;
                }
            }
        }

        /// <summary>
        /// Looks up a hostname for an IP address.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>returns null if no hostname is found.</returns>
        private string ResolveIpHostName (IPAddress ipAddress)
        {
            IPHostEntry receiverHost = null;
            string hostname = null;

            try
            {
                receiverHost = Dns.GetHostEntry (ipAddress);
            }
            catch (DnsException de)
            {
                Tracer.Debug("ResolveIpHostName() - DnsException caught from IDns.GetHostEntry() for " + ipAddress.ToString(), de);
            }
            finally
            {
                if (null != receiverHost)
                {
                    // A HostName equal to the address text is treated as no name at all.
                    if ((null != receiverHost.HostName) && !receiverHost.HostName.Equals(ipAddress.ToString()))
                    {
                        string[] hostnameSplits = receiverHost.HostName.Split(new char[] { '.' });
                        string hostnameWithNoDNSSuffix = hostnameSplits[0];
                        // The result is dropped when the first label of the local name from
                        // IDns.GetHostName equals the first label of the resolved name. For example,
                        // a resolved "scan01.sub" with local name "scan01" returns null.
                        if (!Dns.GetHostName().Split(new char[] { '.' })[0].Equals(hostnameWithNoDNSSuffix))
                        {
                            hostname = receiverHost.HostName;
                        }
                    }
                }
            }

            return hostname;
        }
    }
}

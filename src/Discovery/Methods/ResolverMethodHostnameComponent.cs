namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    using System.Collections.Generic;
    using System.Net;
    using System;

    using Communication.Protocol.Dns;
    using Discovery.Client;
    using Discovery.Library;
    using Sdk.Core.Framework;


    /// <summary>
    ///     Hostname ResolverMethod component.
    /// </summary>
    public class ResolverMethodHostnameComponent : AbstractResolverMethod
    {
        /// <summary>
        ///     Hostname Component name.
        /// </summary>
        private const string COMPONENT_NAME = "ResolverMethodHostname";

        /// <summary>
        ///     IDns instance.
        /// </summary>
        private IDns iDns = null;

        /// <summary>
        ///     Mui type.
        /// </summary>
        private Type mut = typeof(MuiID);

        /// <summary>
        ///     Initializes a new instance of the <see cref="ResolverMethodHostnameComponent"/> class.
        /// </summary>
        /// <param name="iDns">
        ///     Idns.
        /// </param>
        /// <param name="resolverManagerPlus">
        ///     Instance of resolverManagerPlus.
        /// </param>
        public ResolverMethodHostnameComponent(IDns iDns, IResolverManagerPlus resolverManagerPlus)
            : base(resolverManagerPlus)
        {
            this.iDns = iDns;
        }

        #region ResolverMethod members

        /// <summary>
        ///     Gets ManagedUnitType.
        /// </summary>
        public override Type ManagedUnitType { get { return this.mut; } } 

        /// <summary>
        /// Gets Protocol.
        /// </summary>
        public override string Protocol { get { return "DNS"; } }

        /// <summary>
        ///     Default Settings.
        /// </summary>
        public override ResolverSettings DefaultSettings
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        #endregion

        /// <summary>
        ///     Compare To, optional.
        /// </summary>
        /// <remarks>
        ///     This method is needed by IResolverMethod, but since we are not taking lists.
        ///     Any ArrayList on this class should have one object - so we probably don't need implementation
        /// </remarks>
        /// <param name="obj">
        ///     Object to compare with.
        /// </param>
        /// <returns>
        ///     Always returns -1.
        /// </returns>
        public override int CompareTo(object obj)
        {
            // Only one member in the list - do nothing.
            return -1;
        }

        /// <summary>
        /// The resolve node.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <returns>
        /// The <see cref="NetworkNode"/>.
        /// </returns>
        public override NetworkNode ResolveNode(NetworkNode node, CredentialList credentials)
        {
            return this.ResolveNode(node, credentials, null, null);
        }

        /// <summary>
        /// The resolve node.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        /// <param name="oidCollection">
        /// The oid collection.
        /// </param>
        /// <param name="hpSupportedDeviceModelCollection">
        /// The hp supported device model collection.
        /// </param>
        /// <returns>
        /// The <see cref="NetworkNode"/>.
        /// </returns>
        public override NetworkNode ResolveNode(
            NetworkNode node, 
            CredentialList credentials, 
            IDictionary<string, OidType> oidCollection, 
            IEnumerable<String> hpSupportedDeviceModelCollection)
        {
            if (node.AddressIpv4 == null)
            {
                if (node.Hostname == null)
                {
                    return null;
                }

                this.ResolveHostNameIp(node);
                if (node.AddressIpv4 == null)
                {
                    this.Tracer.Warning("Could not resolve IP address for Hostname " + node.Hostname);
                    return null;
                }
            }
            else
            {
                node.Hostname = this.ResolveIpHostName(node.AddressIpv4);
                if (string.IsNullOrEmpty(node.Hostname))
                {
                    node.Hostname = null;
                    if (node.AddressIpv4 != null)
                    {
                        this.Tracer.Warning("Could not resolve Hostname for IP: " + node.AddressIpv4.ToString());
                    }
                    else
                    {
                        this.Tracer.Warning("Could not resolve Hostname");
                    }

                    return null;
                }
            }
            
            if (node != null)
            {
                node.AddResolverMethod(COMPONENT_NAME);
            }

            return node;
        }

        /// <summary>
        /// The resolve host name ip.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        private void ResolveHostNameIp(NetworkNode node)
        {
            IPHostEntry ipHostEnt = null;
            try
            {
                ipHostEnt = this.iDns.GetHostEntry(node.Hostname);
            }
            catch (DnsException dnse)
            {
                this.Tracer.Warning("Error occurred in ResolveHostNameIp()", dnse);
            }
            finally
            {
                if (ipHostEnt != null && ipHostEnt.AddressList != null && ipHostEnt.AddressList.Length > 0)
                {
                    node.AddressIpv4 = Array.Find(ipHostEnt.AddressList, a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    node.Hostname = ipHostEnt.HostName;
                }
                else
                {
                    node.AddressIpv4 = null;
                }
            }
        }

        /// <summary>
        /// The resolve IP host name.
        /// </summary>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <returns>
        /// The resolve Ip host name.
        /// </returns>
        private string ResolveIpHostName(IPAddress ipAddress)
        {
            IPHostEntry ipHostEnt = null;
            String hostname = null;
            try
            {
                ipHostEnt = this.iDns.GetHostEntry(ipAddress);
            }
            catch (DnsException dnse)
            {
                this.Tracer.Warning("Error occurred in ResolveIpHostName()", dnse);
            }
            finally
            {
                if (ipHostEnt != null && ipHostEnt.HostName != null && !ipHostEnt.HostName.Equals(ipAddress.ToString()))
                {
                    hostname = ipHostEnt.HostName;
                }
            }

            return hostname;
        }
    }
}

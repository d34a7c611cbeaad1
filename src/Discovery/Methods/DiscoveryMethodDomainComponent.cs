/*
 * Finds hosts by asking the network API for the servers of each domain named in the settings'
 * Active Directory containers, then returns one NetworkNode per distinct host name. For each
 * container, StartDiscovery reduces the search root to a short domain name through GetDomainString
 * and then GetUnqualifiedName, calls NetServerEnum, and gathers names into one list without
 * duplicates. It updates nodesDiscovered and percentComplete as it goes. The work runs under a
 * lock, and if DiscoveryState leaves Running at any check, the method returns null and drops
 * everything gathered. The default settings are kept only in memory.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// Discovery method which retrieves a list of computers on the network using the NET API.
    /// </summary>
    public class DiscoveryMethodDomainComponent : AbstractDiscoveryMethod
    {
        // Name of Discovery Method Instance
        public static string COMPONENT_NAME = "Domain";

        /// <summary>
        /// One tracer shared by all instances of this class.
        /// </summary>
        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodDomainComponent));

        /// <summary>
        /// Held during enumeration and node building so two discoveries on the same instance run
        /// one after the other.
        /// </summary>
        private object syncRoot = new object();
        private DiscoverySettingsDomain defaultSettings;
        private int nodesDiscovered;
        private int percentComplete;
        /// <summary>
        /// Must not be null; the constructor rejects null through Guard.ArgumentNotNull.
        /// </summary>
        private INetApi netApi;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="netApi">INetApi used to enumerate the servers of a domain.</param>
        public DiscoveryMethodDomainComponent(IDiscoveryManagerPlus discoveryManagerPlus, IEventRouter eventRouter, INetApi netApi)
            : base(discoveryManagerPlus, eventRouter)
        {
            Guard.ArgumentNotNull(netApi, "netApi");

            this.netApi = netApi;

            OnStart();
        }

        #region Interface IDiscoveryMethod Implementation
        /// <summary>
        /// Get Discovery Method Component Name
        /// </summary>
        public override string MethodName
        {
            get
            {
                return COMPONENT_NAME;
            }
        }

        /// <summary>
        /// Get/Set Default Discovery settings for this instance.
        /// </summary>
        public override DiscoverySettings DefaultDiscoverySettings
        {
            get
            {
                return this.defaultSettings;
            }
            set
            {
                // Stored in memory only. A non-domain settings object makes the cast throw
                // InvalidCastException, while null is stored as null.
                this.defaultSettings = (DiscoverySettingsDomain)value;
            }
        }

        /// <summary>
        /// Total number of non-uniquifed network nodes that Discovery Method has found since last start.
        /// </summary>
        public override int NodesDiscovered
        {
            get
            {
                return this.nodesDiscovered;
            }
        }

        /// <summary>
        /// Percent completion of current discovery.
        /// </summary>
        public override int PercentComplete
        {
            get
            {
                return this.percentComplete;
            }
        }

        /// <summary>
        /// Starts method to discover devices. Method is synchronous.
        /// </summary>
        /// <param name="settings">Required settings to run discovery.</param>
        /// <param name="credentials">Credentials to attempt to validate node against.</param>
        /// <returns>Collection of discovered devices.</returns>
        public override NetworkNodeCollection StartDiscovery(DiscoverySettings settings, CredentialList credentials)
        {
            Tracer.Debug("StartDiscovery - ENTRY");

            // A null argument and a wrong settings type both end in DiscoveryException.
            DiscoverySettingsDomain domainSettings = settings as DiscoverySettingsDomain;
            if (domainSettings == null)
            {
                Tracer.Debug("StartDiscovery - Settings must be Domain settings.");
                throw new DiscoveryException("Settings must be Domain settings.");
            }

            // Returns before the lock, so the state and counters are left as they were.
            if (domainSettings.Containers == null)
            {
                Tracer.Debug("StartDiscovery - DiscoverySettingsDomain.Contains was NULL. Returning NULL.");
                return null;
            }

            NetworkNodeCollection ret = null;

            // This lock is here because we need to assure that a second discovery can't be
            // run while the first is working.
            lock (this.syncRoot)
            {
                SetDiscoveryState(MethodState.Running);

                this.nodesDiscovered = 0;
                this.percentComplete = 0;
                int progress = 0;

                List<string> hostnames = new List<string>();

                // All the Domain Containers    
                foreach (ADSearchContainer con in domainSettings.Containers)
                {
                    // Returning here discards the host names already gathered; the counters keep
                    // their last values.
                    if (DiscoveryState != MethodState.Running)
                    {
                        Tracer.Debug("StartDiscovery - Discovery stopped - return 1");
                        return null;
                    }

                    progress++;


                    String fullDomain = con.SearchFilter.SearchRoot;
                    String domain = GetUnqualifiedName(GetDomainString(fullDomain));

                    //Get all the servers in the GIVEN domain
                    ServerInfo101[] items = null;
                    try
                    {
                        // A failure is logged and this container is treated as having no servers;
                        // it still counts toward progress.
                        items = this.netApi.NetServerEnum(ServerType.SV_TYPE_ALL, domain);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error("StartDiscovery - NetServerEnum threw an Exception", ex);
                    }

                    //Update the PercentComplete

                    if (domainSettings.Containers.Count > 1)
                    {
                        // Runs only when there are two or more containers. With 4 containers,
                        // after the second one the value is 2/4 × 100 = 50; with a single
                        // container it stays 0 until the final 100.
                        double percent = ((double)progress) / ((double)domainSettings.Containers.Count) * 100.0d;
                        this.percentComplete = (int)percent;
                    }

                    if (items != null)
                    {
                        // Loop through all the servers in the GIVEN domain
                        foreach (ServerInfo101 server in items)
                        {
                            if (DiscoveryState != MethodState.Running)
                            {
                                Tracer.Debug("StartDiscovery - Discovery stopped - return 2");
                                return null;
                            }

                            // Null names are skipped. List.Contains compares with case-sensitive
                            // string equality, so names differing only in case are both kept.
                            if (server.Sv101Name != null && !hostnames.Contains(server.Sv101Name))
                            {
                                hostnames.Add(server.Sv101Name);
                            }

                            // Counts distinct names so far across all containers, not raw server
                            // entries.
                            this.nodesDiscovered = hostnames.Count;
                        }
                    }
                }

                // Convert this list into a NetworkNodeCollection and use that as the return value instead.
                if (hostnames.Count > 0)
                {
                    foreach (string hostname in hostnames)
                    {
                        if (DiscoveryState != MethodState.Running)
                        {
                            Tracer.Debug("StartDiscovery - Discovery stopped - return 3");
                            return null;
                        }

                        // Each node carries only the host name, the local discovery time, this
                        // method's name and the unit type from the settings; no address is set.
                        NetworkNode nn = new NetworkNode();
                        nn.Hostname = hostname;
                        nn.TimeDiscoveredFirst = System.DateTime.Now;
                        nn.DiscoveryMethods.Add(this.MethodName);
                        nn.ManagedUnitType = domainSettings.ManagedUnitType;

                        if (ret == null)
                        {
                            ret = new NetworkNodeCollection();
                        }
                        ret.Add(nn);
                    }
                }
            } // lock

            // Make sure we end at 100% complete and update the count
            this.percentComplete = 100;
            // Outside the lock, the run finishes at 100 percent with the count set to the number
            // of returned nodes, or 0 when none were found.
            if (ret != null)
            {
                this.nodesDiscovered = ret.Count;
            }
            else
            {
                this.nodesDiscovered = 0;
            }
            Tracer.Debug("StartDiscovery - EXIT");
            return ret;

        }
        #endregion
        /// <summary>
        /// Paths starting with "LDAP" in any case give the value of the first "dc=" component up to
        /// the next comma. Without one, they give the text between "//" and the next "/". Other
        /// strings are returned unchanged. An LDAP path with neither part, or any exception, gives
        /// null.
        /// </summary>
        private String GetDomainString(String adsPath)
        {
            if (adsPath == null)
                return null;

            String domainStr = null;
            try
            {
                if (adsPath.ToUpper().StartsWith("LDAP"))
                {
                    int i = adsPath.ToLower().IndexOf("dc=");

                    if (i != -1)
                    {
                        i = i + 3;
                        int k = adsPath.IndexOf(',', i);
                        if (k == -1)
                        {
                            domainStr = adsPath.Substring(i);
                        }
                        else
                        {
                            domainStr = adsPath.Substring(i, k - i);
                        }
                    }
                    else
                    {
                        int ii = adsPath.IndexOf("//");

                        if (ii != -1)
                        {
                            ii = ii + 2;
                            int k = adsPath.IndexOf("/", ii);
                            if (k == -1)
                            {
                                domainStr = adsPath.Substring(ii);
                            }
                            else
                            {
                                domainStr = adsPath.Substring(ii, k - ii);
                            }
                        }
                    }
                }
                else
                {
                    return adsPath;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("GetDomainString() - Exception caught", ex);
            }

            return domainStr;
        }//end GetDomainString()

        /// <summary>
        /// Returns the text before the first dot, so "corp.example.com" becomes "corp". A name
        /// without a dot comes back unchanged, and a leading dot gives an empty string.
        /// </summary>
        private String GetUnqualifiedName(String name)
        {
            if (name == null)
                return null;

            String newname = null;

            try
            {
                int i = 0;
                if ((i = name.IndexOf(".")) != -1)
                {
                    newname = name.Substring(0, i);
                }
                else
                {
                    newname = name;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("GetUnqualifiedName() - Exception caught", ex);
            }

            return newname;

        }//end GetUnqualifiedName()

    }
}

/*
 * Finds SNMP agents on the network by sending SNMP broadcasts to one or more broadcast addresses
 * and merging every responder into one node collection, with one entry per IPv4 address.
 * StartDiscovery first calls GetConfigDefaultSettings to reload the default address, retries and
 * timeout from configuration, and writes defaults back when any of them is missing. Then, under a
 * lock, it sends one SNMPv1 broadcast per community string to each address, plus an SNMPv3
 * broadcast when the manager reports SnmpV3 enabled. It updates the node count and percent
 * complete after each address. The retries, timeout and receiveBuffer fields are shared by the
 * configuration read and write and by both broadcast helpers. A change of DiscoveryState away from
 * Running, made outside this method, ends the address loop early.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Discovery.Library;
using IXVEVO.Imaging.Wjp.Communication;
using IXVEVO.Imaging.Wjp.Communication.Library;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;

namespace IXVEVO.Imaging.Wjp.Discovery.Methods
{
    /// <summary>
    /// Discovery Method which sends an SNMP broadcast to network and collects responding nodes.
    /// </summary>
    public class DiscoveryMethodBroadcastComponent : AbstractDiscoveryMethod, IDiscoveryMethodPlus
    {
        /// <summary>
        /// Name of Discovery Method Instance
        /// </summary>
        public static string COMPONENT_NAME = "IP Broadcast";

        #region members
        /// <summary>
        /// One tracer shared by all instances of this class.
        /// </summary>
        private static ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodBroadcastComponent));

        /// <summary>
        /// Lock object held for the whole StartDiscovery body, so two calls on the same instance
        /// run one after the other and do not reset each other's counters mid-run.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// Reassigned at the start of every StartDiscovery, either to the values read from
        /// configuration or to fresh defaults built from the computed broadcast address.
        /// </summary>
        private DiscoverySettingsBroadcast defaultSettings;
        /// <summary>
        /// Written through SetNodesDiscovered and read through NodesDiscovered; readers are not
        /// locked, so they see whatever value the running discovery last stored.
        /// </summary>
        private int nodesDiscovered;
        /// <summary>
        /// Written through SetPercentComplete, in the range 0 to 100, and reset to 0 at each start.
        /// </summary>
        private int percentComplete;
        /// <summary>
        /// Handed unchanged to every BroadcastDiscovery and BroadcastDiscoveryV3 instance this
        /// class creates.
        /// </summary>
        private ISnmp snmp;

        // default SNMP credentials to use for discovery.
        private SnmpV1GetCredential defaultCredentialPublic = new SnmpV1GetCredential("public");
        /// <summary>
        /// GetCredentialsBroadcastV1 always puts "public" and then "internal" first, and drops
        /// caller credentials that use either of these community names.
        /// </summary>
        private SnmpV1GetCredential defaultCredentialInternal = new SnmpV1GetCredential("internal");

        // default discovery settings. read from config file upon init
        private int retries = 2;
        /// <summary>
        /// Along with retries above, this is overwritten by GetConfigDefaultSettings when
        /// configuration holds an integer, passed to both broadcast helpers, and written back by
        /// SetConfigDefaultSettings; retries also sets the minimum length of the v1 credential
        /// list.
        /// </summary>
        private int timeout  = 3000;
        /// <summary>
        /// Never read from or written to configuration, so this value is always the one passed to
        /// the broadcast helpers.
        /// </summary>
        private int receiveBuffer = 1024000;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="snmp">ISnmp impleemntation used by SNMP broadcast discovery</param>
        public DiscoveryMethodBroadcastComponent(IDiscoveryManagerPlus discoveryManagerPlus, IEventRouter eventRouter, ISnmp snmp) 
            : base(discoveryManagerPlus, eventRouter)
        {
            this.snmp = snmp;

            // Called only after snmp is stored, so the dependency is already in place when OnStart
            // runs.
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
        /// Broadcast address
        /// </summary>
        public IPAddress BroadcastAddress
        {
            get
            {
                return GetDirectedBroadcastAddress();
            }
        }

        /// <summary>
        /// Get/Set Default Discovery settings for this instance.
        /// </summary>
        public override DiscoverySettings DefaultDiscoverySettings
        {
            get
            {
                return defaultSettings;
            }
            set
            {
                // Persists first: SetConfigDefaultSettings throws DiscoveryException for any
                // non-broadcast settings, so the cast below runs only on the right type and the
                // field is left unchanged on failure.
                SetConfigDefaultSettings(value);
                defaultSettings = (DiscoverySettingsBroadcast)value;
            }
        }

        /// <summary>
        /// Total number of non-uniquifed network nodes that Discovery Method has found since last start.
        /// </summary>
        public override int NodesDiscovered
        {
            get
            {
                return nodesDiscovered;
            }
        }

        /// <summary>
        /// Percent completion of current discovery.
        /// </summary>
        public override int PercentComplete
        {
            get
            {
                return percentComplete;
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
            // Reloads configuration on every run, which can also change retries and timeout; the
            // result is null when any of the three configuration keys is missing or invalid.
            defaultSettings = GetConfigDefaultSettings();

            // Add the standard SNMP credentials to the list, if we're using
            // the defaults
            CredentialList creds;
            // Configuration was incomplete, so the computed broadcast address and the current
            // retries and timeout are written back for the next run to find.
            if (defaultSettings == null)
            {
                creds = new CredentialList();
                creds.AddToHead(defaultCredentialPublic);

                // write out the defaults
                defaultSettings = new DiscoverySettingsBroadcast(BroadcastAddress);
                SetConfigDefaultSettings(defaultSettings);
            }

            NetworkNodeCollection ret = null;

            // This lock is here because we need to assure that a second discovery can't be
            // run while the first is working.
            lock (syncRoot)
            {
                // Every early return or throw inside this lock sets the state back to Stopped
                // before leaving.
                SetDiscoveryState(MethodState.Running);
                Tracer.Debug("StartDiscovery - " + System.DateTime.Now.ToString() + "Start Broadcast Discovery.");

                nodesDiscovered = 0;
                percentComplete = 0;

                DiscoverySettingsBroadcast broadcastSettings = null;
                // A null settings argument also fails this type test and ends in the exception
                // below.
                if (settings is DiscoverySettingsBroadcast)
                {
                    broadcastSettings = (DiscoverySettingsBroadcast)settings;
                }
                else
                {
                    Tracer.Debug("StartDiscovery - settings must be Broadcast settings.");
                    SetDiscoveryState(MethodState.Stopped);
                    throw new DiscoveryException("settings must be Broadcast settings.");
                }

                // A null address list ends the run with a null result.
                if (broadcastSettings.BroadcastAddresses == null)
                {
                    Tracer.Error("StartDiscovery - The List of Broadcast Addresses is NULL");
                    SetDiscoveryState(MethodState.Stopped);
                    return ret;
                }

                // An empty list gets the computed directed broadcast address added to it, so one
                // broadcast round still takes place.
                if (broadcastSettings.BroadcastAddresses.Count == 0)
                {
                    if (BroadcastAddress != null)
                    {
                        broadcastSettings.BroadcastAddresses.Add(BroadcastAddress);
                    }
                    else
                    {
                        Tracer.Error("StartDiscovery - The directed broadcast address is NULL");
                        SetDiscoveryState(MethodState.Stopped);
                        return ret;
                    }
                }

                // Built once and reused for every address, so each address gets one v1 broadcast
                // per list entry.
                List<SnmpV1GetCredential> v1Credentials = this.GetCredentialsBroadcastV1(credentials);
                for (int i = 0; i < broadcastSettings.BroadcastAddresses.Count; i++)
                {
                    // Checked before each address so that a stop request skips the rest of the
                    // list.
                    if (DiscoveryState != MethodState.Running)
                    {
                        break;
                    }
                    try
                    {
                        // ret is passed by reference, so the first v1 response creates the
                        // collection and later responses merge into it.
                        foreach (SnmpV1GetCredential cred in v1Credentials)
                        {
                            this.DoV1Broadcast(broadcastSettings.BroadcastAddresses[i], ref ret, cred);
                            if (DiscoveryState != MethodState.Running)
                            {
                                break;
                            }
                            // Refreshes the count after each credential so readers see progress
                            // within a single address.
                            SetNodesDiscovered(ret == null ? 0 : ret.Count);
                        }

                        if (DiscoveryState != MethodState.Running)
                        {
                            break;
                        }
                        // Runs after all v1 broadcasts for this address, so DoV3Broadcast can mark
                        // nodes already found by v1 as SnmpV1AndV3.
                        if (discoveryManagerPlus.GetProtocol(Protocol.SnmpV3))
                        {
                            this.DoV3Broadcast(broadcastSettings.BroadcastAddresses[i], ref ret);
                        }
                    }
                    catch (InvalidAddressException)
                    {
                        // Only this address is skipped; the loop moves on and progress still
                        // advances for it.
                        Tracer.Warning("StartDiscovery: IP Address " + broadcastSettings.BroadcastAddresses[i].ToString() + " is invalid.");
                    }
                    catch (Exception)
                    {
                        // Any other exception, including the DiscoveryException wrapping socket or
                        // communication errors, stops the method and propagates; the lock
                        // statement releases syncRoot.
                        SetDiscoveryState(MethodState.Stopped);
                        throw;
                    }

                    SetNodesDiscovered(ret == null ? 0 : ret.Count);
                    // Progress is the share of addresses done. With 3 addresses, i = 0 gives 1/3 ×
                    // 100 = 33.3, stored as 33, and i = 2 gives 100.
                    double addressCount = broadcastSettings.BroadcastAddresses.Count;
                    double increment = ((double)(i + 1)) / addressCount;
                    increment = increment * 100;
                    if (increment < 0 || increment > 100)
                        increment = 0;
                    SetPercentComplete((int)increment);
                }

                SetNodesDiscovered(ret == null ? 0 : ret.Count);
                // Set to 100 even when the loop ended early because the state changed.
                SetPercentComplete(100);
                SetDiscoveryState(MethodState.Stopped);
                Tracer.Debug("StartDiscovery - " + System.DateTime.Now.ToString() + "End Broadcast Discovery.");
            } // end lock

            Tracer.Debug("StartDiscovery - EXIT");
            // Null when no address produced any response.
            return ret;

        }
        #endregion

        #region public method
        /// <summary>
        /// set nodeDiscovered count.
        /// </summary>
        /// <param name="nodesDiscovered"></param>
        public void SetNodesDiscovered(int nodesDiscovered)
        {
            // Public and unchecked; any int is stored as is.
            this.nodesDiscovered = nodesDiscovered;
        }

        /// <summary>
        /// set Percent Complete
        /// </summary>
        /// <param name="percentComplete"></param>
        public void SetPercentComplete(int percentComplete)
        {
            // Public and unchecked; StartDiscovery itself passes only values from 0 to 100.
            this.percentComplete = percentComplete;
        }
        #endregion

        #region private members
        private IPAddress GetDirectedBroadcastAddress()
        {
            IPAddress ret = null;
            try
            {
                IPTools ipTools = new IPTools();
                System.Net.IPAddress subnetMask = ipTools.SubnetMask;
                System.Net.IPAddress ip = ipTools.IPAddress;
                IPAddress networkAddress = this.GetNetworkAddress(ip, subnetMask);
                ret = GetDirectedBroadcastAddress(networkAddress, subnetMask);
            }
            catch (Exception ex)
            {
                Tracer.Error("Exception in GetDirectedBroadcastAddress():", ex);
            }
            finally
            {
                // Covers both a thrown exception and a null from either helper, so this method
                // never returns null.
                if (ret == null) ret = IPAddress.Broadcast;
            }

            return ret;
        }

        /// <summary>
        /// Returns null when either argument is null.
        /// </summary>
        private IPAddress GetDirectedBroadcastAddress(System.Net.IPAddress netAddr, System.Net.IPAddress mask)
        {
            if (netAddr == null || mask == null) return null;

            IPAddress ret = null;
            try
            {
                byte[] bIP = new byte[4];
                byte[] bNet = netAddr.GetAddressBytes();
                byte[] bMask = mask.GetAddressBytes();

                for (int i = 0; i < 4; i++)
                {
                    int val = (bNet[i] | ~bMask[i]);
                    bIP[i] = (byte)val;
                }

                ret = new IPAddress(bIP);
            }
            catch (System.ArgumentException ae)
            { Tracer.Error("GetDirectedBroadcastAddress() - caught ArgumentException", ae); }
            catch (System.NullReferenceException re)
            { Tracer.Error("GetDirectedBroadcastAddress() - caught NullReferenceException", re); }
            catch (InvalidCastException ic)
            { Tracer.Error("GetDirectedBroadcastAddress() - caught InvalidCastException", ic); }

            return ret;
        }

        private IPAddress GetNetworkAddress(System.Net.IPAddress hostAddr, System.Net.IPAddress mask)
        {
            if (hostAddr == null || mask == null) return null;

            IPAddress ret = null;
            try
            {
                byte[] addrOctets = new byte[4];
                byte[] hostAddrOctets = hostAddr.GetAddressBytes();
                byte[] maskOctets = mask.GetAddressBytes();

                for (int i = 0; i < 4; i++)
                {
                    int val = (hostAddrOctets[i]) & (maskOctets[i]);
                    addrOctets[i] = System.Convert.ToByte(val);
                }

                ret = new IPAddress(addrOctets);
            }
            catch (System.ArgumentException ae)
            { Tracer.Error("GetNetworkAddress() - caught ArgumentException", ae); }
            catch (System.NullReferenceException re)
            { Tracer.Error("GetNetworkAddress() - caught NullReferenceException", re); }
            catch (InvalidCastException ic)
            { Tracer.Error("GetNetworkAddress() - caught InvalidCastException", ic); }

            return ret;
        }

        /// <summary>
        /// Builds the ordered v1 community list: "public", "internal", then extra "public" copies
        /// until the list is as long as retries. With retries = 4 the list is public, internal,
        /// public, public, and with retries = 2 nothing is added. After that come the caller's v1
        /// credentials whose community differs from both defaults, in the caller's order; non-v1
        /// credentials are ignored.
        /// </summary>
        private List<SnmpV1GetCredential> GetCredentialsBroadcastV1(CredentialList creds)
        {
            List<SnmpV1GetCredential> ret = new List<SnmpV1GetCredential>();
            ret.Add(defaultCredentialPublic);
            ret.Add(defaultCredentialInternal);
            if (this.retries > ret.Count)
            {
                int count = this.retries - ret.Count;
                for (int i = 0; i < count; i++)
                {
                    ret.Add(defaultCredentialPublic);
                }
            }

            // A null credential list yields just the default entries.
            if (creds == null) return ret;

            foreach (Credential cred in creds)
            {
                SnmpV1GetCredential cv = cred as SnmpV1GetCredential;
                if (cv != null &&
                    !cv.CommunityName.Equals(defaultCredentialPublic.CommunityName) &&
                    !cv.CommunityName.Equals(defaultCredentialInternal.CommunityName))
                {
                    ret.Add(cv);
                }
            }
            return ret;

        }

        /// <summary>
        /// Uses the credential's community, or "public" when the credential is null.
        /// CommunicationException and SocketException are rethrown as DiscoveryException, with the
        /// socket error code in the message.
        /// </summary>
        private void DoV1Broadcast(IPAddress broadcastAddr, ref NetworkNodeCollection totalNodes, SnmpV1GetCredential v1Cred)
        {
            Tracer.Debug("DoV1Broadcast() - Broadcast Address = " + broadcastAddr);
            Tracer.Debug("DoV1Broadcast() - Timeout = " + this.timeout.ToString());
            Tracer.Debug("DoV1Broadcast() - Retries = " + this.retries.ToString());

            string communityName = defaultCredentialPublic.CommunityName;
            if (v1Cred != null)
            {
                communityName = v1Cred.CommunityName;
            }

            BroadcastDiscovery bd = new BroadcastDiscovery(this, this.snmp, broadcastAddr,
                                       communityName,
                                       this.retries,
                                       this.timeout,
                                       this.receiveBuffer);
            NetworkNodeCollection ret = null;
            Tracer.Debug("DoV1Broadcast() - " + System.DateTime.Now.ToString() + "Start SnmpV1 Broadcast Discovery");
            try
            {
                ret = bd.Start();
            }
            catch (CommunicationException e)
            {
                throw new DiscoveryException("DoV1Broadcast() - Communication Exception caught", e);
            }
            catch (SocketException e)
            {
                throw new DiscoveryException("DoV1Broadcast() - Socket Exception caught," +
                "SocketErrorCode : " + e.SocketErrorCode, e);
            }

            // Add the nodes discovered to main node list.
            if (ret != null)
            {
                // The first non-null response becomes the running collection itself, with no copy
                // made.
                if (totalNodes == null)
                {
                    //First response to this discovery
                    totalNodes = ret;
                }
                else
                {
                    // Add if we don't already have it
                    foreach (NetworkNode node in ret)
                    {
                        // Matching is a linear scan on AddressIpv4. When the address is already
                        // present, the existing node is kept and the new one is dropped.
                        bool found = false;
                        foreach (NetworkNode totalNode in totalNodes)
                        {
                            if (totalNode.AddressIpv4.Equals(node.AddressIpv4))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            totalNodes.Add(node);
                        }
                    }
                }
            }
            Tracer.Debug("DoV1Broadcast() - " + System.DateTime.Now.ToString() + "End SnmpV1 Broadcast Discovery.");
        }

        /// <summary>
        /// Merges SNMPv3 responders by AddressIpv4. A match whose Protocol string is SnmpV1 becomes
        /// SnmpV1AndV3, other matches are left unchanged, and new addresses are appended. The node
        /// count is not updated here; StartDiscovery does that after this call returns.
        /// </summary>
        private void DoV3Broadcast(System.Net.IPAddress broadcastAddress, ref NetworkNodeCollection totalNodes)
        {
            BroadcastDiscoveryV3 bd = new BroadcastDiscoveryV3(this, this.snmp, broadcastAddress,
                                       this.retries,
                                       this.timeout,
                                       this.receiveBuffer);
            Tracer.Debug("DoV3Broadcast() - " + System.DateTime.Now.ToString() + "Start SnmpV3 Broadcast Discovery.");
            try
            {
                NetworkNodeCollection ret = bd.Start();
                if (ret != null)
                {
                    if (totalNodes != null)
                    {
                        foreach (NetworkNode discoveredNode in ret)
                        {
                            bool found = false;
                            foreach (NetworkNode totalNode in totalNodes)
                            {
                                if (discoveredNode.AddressIpv4.Equals(totalNode.AddressIpv4))
                                {
                                    found = true;
                                    if (totalNode.Protocol.Equals(Protocol.SnmpV1.ToString()))
                                    {
                                        totalNode.Protocol = Protocol.SnmpV1AndV3.ToString();
                                    }
                                    break;
                                }
                            }
                            if (!found)
                            {
                                totalNodes.Add(discoveredNode);
                            }
                        }

                    }
                    else
                    {
                        // Nothing has been found for this run yet, so the v3 collection is used
                        // directly.
                        totalNodes = ret;
                    }
                }
            }
            catch (CommunicationException e)
            {
                throw new DiscoveryException("DoV3Broadcast() - Communication Exception caught", e);
            }
            catch (SocketException e)
            {
                throw new DiscoveryException("DoV3Broadcast() - Socket Exception caught," +
                "SocketErrorCode : " + e.SocketErrorCode, e);
            }
            Tracer.Debug("DoV3Broadcast() - " + System.DateTime.Now.ToString() + "End SnmpV3 Broadcast Discovery.");
        }
        
        // Reads default ip addresses to broadcast
        private DiscoverySettingsBroadcast GetConfigDefaultSettings()
        {
            // Returns settings only when the address, retries and timeout keys are all present and
            // valid, and null otherwise. retries and timeout are stored in the fields as each one
            // is read, so a key missing later returns null but keeps the values already read.
            CredentialList mainCreds = new CredentialList();
            mainCreds.AddToHead(this.defaultCredentialPublic);
            DiscoverySettingsBroadcast ret = new DiscoverySettingsBroadcast(BroadcastAddress);

            try
            {
                ConfigurationHelper ch = ConfigurationHelper.Instance;

                ConfigurationItemString ip = (ConfigurationItemString)
                    ch.GetConfigurationItem("IPBroadcast.DefaultBroadcastAddress");
                if (ip != null && ip.StringValue != null)
                {
                    try
                    {
                        // Only an IPv4 address is accepted; an IPv6 value is turned into a
                        // FormatException, so it is handled like text that fails to parse.
                        IPAddress addr = IPAddress.Parse(ip.StringValue);
                        if (addr.AddressFamily != AddressFamily.InterNetwork)
                        {
                            throw new FormatException("Not IPv4 address.");
                        }
                        // Replaces the computed broadcast address set by the constructor above
                        // with the configured one.
                        ret.BroadcastAddress = addr.ToString();
                    }
                    catch (FormatException fe)
                    {
                        Tracer.Warning("GetConfigDefaultSettings() - Error in GetConfigDefaultSettings", fe);
                        return null;
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - DefaultBroadcastAddress not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString retriesString
                    = (ConfigurationItemString)ch.GetConfigurationItem("IPBroadcast.Retries");
                if (retriesString != null && retriesString.StringValue != null)
                {
                    try
                    {
                        // A value such as "3" becomes 3; text that fails to parse or overflows
                        // becomes a ConfigurationException, which the outer catch turns into a
                        // warning and a null result.
                        this.retries = Convert.ToInt32(retriesString.StringValue);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException(
                        "GetConfigDefaultSettings() - IPBroadcast.Retries value expected from DiscoverySettings.config.xml is integer");
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - Retries not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }

                ConfigurationItemString timeoutString
                    = (ConfigurationItemString)ch.GetConfigurationItem("IPBroadcast.Timeout");
                if (timeoutString != null && timeoutString.StringValue != null)
                {
                    try
                    {
                        // The same rule as for retries: a non-integer value makes the whole read
                        // return null.
                        this.timeout = Convert.ToInt32(timeoutString.StringValue);
                    }
                    catch (Exception)
                    {
                        throw new ConfigurationException(
                        "GetConfigDefaultSettings() - IPBroadcast.Timeout value expected from DiscoverySettings.config.xml is integer");
                    }
                }
                else
                {
                    Tracer.Debug("GetConfigDefaultSettings() - Timeout not found in config file: " + COMPONENT_NAME + ".config.xml");
                    return null;
                }
            }
            catch (ConfigurationException ce)
            {
                Tracer.Warning("GetConfigDefaultSettings() - ConfigurationException caught", ce);
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Writes three configuration items: the address from the given settings, and retries and
        /// timeout from this instance's fields rather than from the settings. A non-broadcast
        /// argument throws before anything is written, and ConfigurationException is rethrown as
        /// DiscoveryException.
        /// </summary>
        private void SetConfigDefaultSettings(DiscoverySettings settings)
        {
            DiscoverySettingsBroadcast bcSettings;
            if (settings is DiscoverySettingsBroadcast)
            {
                bcSettings = (DiscoverySettingsBroadcast)settings;
            }
            else
            {
                throw new DiscoveryException("SetConfigDefaultSettings() - Not valid DiscoverySettingsBroadcast type.");
            }

            // save to default config file
            try
            {
                ConfigurationHelper ch = ConfigurationHelper.Instance;

                ConfigurationItemString ipBroadcast = new ConfigurationItemString("IPBroadcast.DefaultBroadcastAddress", null);
                ipBroadcast.StringValue = bcSettings.BroadcastAddress.ToString();

                ConfigurationItemString retriesString = new ConfigurationItemString("IPBroadcast.Retries", null);
                retriesString.StringValue = this.retries.ToString();

                ConfigurationItemString timeoutString = new ConfigurationItemString("IPBroadcast.Timeout", null);
                timeoutString.StringValue = this.timeout.ToString();

                // write settings
                ch.SetConfigurationItem(ipBroadcast);
                // Written in the order address, retries, timeout; these are the keys
                // GetConfigDefaultSettings reads back.
                ch.SetConfigurationItem(retriesString);
                ch.SetConfigurationItem(timeoutString);
            }
            catch (ConfigurationException ce)
            {
                throw new DiscoveryException("SetConfigDefaultSettings() - Unable to Set Default Settings.", ce);
            }
        }
        #endregion
    }
}

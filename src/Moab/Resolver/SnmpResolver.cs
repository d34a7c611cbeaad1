namespace IXVEVO.Imaging.Wjp.Moab.Resolver
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using IXVEVO.Imaging.Wjp.Communication;
    using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
    using IXVEVO.Imaging.Wjp.Discovery.Client;
    using IXVEVO.Imaging.Wjp.Moabdevice.Client;
    using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

    /// <summary>
    /// Device resolver that utilizes SNMP to communicate with Bitronics devices.
    /// </summary>
    public abstract class SnmpResolver : ISnmpResolver
    {   
        /// <summary>
        /// SNMP port
        /// </summary>       
        protected int snmpPort = DEFAULT_SNMP_PORT;

        /// <summary>
        /// Default timeout in milliseconds
        /// </summary>
        private const int DEFAULT_QUERY_TIMEOUT = 3000;

        /// <summary>
        /// User specified timeout in milliseconds
        /// </summary>
        protected int timeout = DEFAULT_QUERY_TIMEOUT;

        /// <summary>
        /// Default SNMP port
        /// </summary>
        private const int DEFAULT_SNMP_PORT = 161;

        /// <summary>
        /// The default number of snmp connection retries to attempt before declaring a timeout.
        /// </summary>
        private const int DEFAULT_SNMP_RETRIES = 0;

        /// <summary>
        /// Number of threads used to resolve multi-vendor (MV) devices.
        /// </summary>
        private const int NUM_RESOLVER_THREADS_FOR_MV = 5;

        /// <summary>
        /// Bool value for option(FALSE=None,TRUE=Icmp) to use One Watt device resolution techniques.
        /// </summary>
        private bool _IsOneWattNeeded = false;

        /// <summary>
        /// The number of times to check for a response to the snmp command.
        /// </summary>
        protected int snmpRetries;        

        /// <summary>
        /// An Snmp object used to communicate with other devices
        /// </summary>
        protected Communication.Protocol.Snmp.ISnmp snmp;

        /// <summary>
        /// Internal tracer of the SnmpResolver
        /// </summary>
        protected IXVEVO.Imaging.Wjp.Sdk.Core.Framework.ITracer tracer;

        /// <summary>
        /// Constructor initializes timeout with a default value and initializes the Snmp object
        /// </summary>        
        /// <param name="iSnmp">Snmp imnterface object based on version</param>
        public SnmpResolver(Communication.Protocol.Snmp.ISnmp iSnmp)
            : this(DEFAULT_QUERY_TIMEOUT, DEFAULT_SNMP_PORT, DEFAULT_SNMP_RETRIES, iSnmp)
        {
        }

        /// <summary>
        /// Constructor initializes the timeout with a non-default value.
        /// </summary>
        /// <param name="snmpTimeout">non-default timeout value</param>
        /// <param name="snmpPort">Snmp port</param>
        /// <param name="snmpRetries">number of retries to be performed when snmp fails</param>
        ///<param name="iSnmp">Snmp imnterface object based on version</param>
        public SnmpResolver(int snmpTimeout, int snmpPort, int snmpRetries, Communication.Protocol.Snmp.ISnmp iSnmp)
        {
            this.tracer = InstrumentationFactory.CreateTracer(typeof(SnmpResolver));
            timeout = snmpTimeout;
            this.snmpPort = snmpPort;
            this.snmpRetries = snmpRetries;
            this.snmp = iSnmp;
        }

        /// <summary>
        /// Issues an Snmp command on the specified device (ip address) at the specified sub-device port.
        /// </summary>
        /// <param name="ipv4Addr">The device's ip address.</param>
        /// <param name="snmpCred">The settings for the snmp communication.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="oids">Snmp Oid names.</param>
        /// <param name="command">The snmp command to execute.</param>
        /// <returns>A set of Snmp variables (results).</returns>
        protected abstract SnmpResults SnmpCommandAtPort(IPV4Address ipv4Addr, Credential snmpCred, int devicePort, StringCollection oids, SnmpRequestType command);

        /// <summary>
        /// Determines whether the given device node is a device handled by Moab.
        /// </summary>
        /// <param name="dNode">The device node to check.</param>
        /// <returns><b>true</b> if the device is handled by Moab, <b>false</b> otherwise.</returns>
        protected abstract bool IsMoabDevice(DeviceNode dNode);

        /// <summary>
        /// Resolves the device information that belongs to the given node. Uses SNMPv1 to communicate with device.
        /// </summary>
        /// <param name="node">The node to resolve the uri for.</param>
        /// <param name="v1Cred">the v1GetCredential associated with this node.</param>
        /// <returns>A device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        public NetworkNodeCollection ResolveNodeV1(NetworkNode node, SnmpV1GetCredential v1Cred)
        {
            return ResolveNodeV1(node, v1Cred, null, null);
        }

        /// <summary>
        /// Resolves the device information that belongs to the given node. Uses SNMPv1 to communicate with device.
        /// </summary>
        /// <param name="node">The node to resolve the uri for.</param>
        /// <param name="v1Cred">The v1GetCredential associated with this node.</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>        
        /// <param name="hpSupportedDeviceModelCollection">The hp supported device model configuration collection used to determine if the device can be resolved using curre</param>
        /// <returns>A device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        public NetworkNodeCollection ResolveNodeV1(NetworkNode node, SnmpV1GetCredential v1Cred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            if (this.IsOneWattCheckNeeded)
            {
                OneWattHelper helperOneWatt = new OneWattHelper(this.snmp);
                helperOneWatt.ProbeAndWake(new IPV4Address(node.AddressIpv4), false);
            }

            NetworkNodeCollection nodeCol = ResolveNode(node, v1Cred, oidCollection, hpSupportedDeviceModelCollection);
            if (nodeCol != null)
            {
                foreach (NetworkNode nn in nodeCol)
                {
                    nn.Protocol = Discovery.Client.Protocol.SnmpV1.ToString();
                }
            }

            return nodeCol;
        }

        /// <summary>
        /// Resolves the device information that belongs to the given node. Uses SNMPv3 to communicate with device.
        /// </summary>
        /// <param name="node">The node to resolve the uri for.</param>
        /// <param name="v3Cred">The v3Credential associated with this node.</param>        
        /// <returns>A device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        public NetworkNodeCollection ResolveNodeV3(NetworkNode node, SnmpV3Credential v3Cred)
        {
            return ResolveNodeV3(node, v3Cred, null, null);
        }

        /// <summary>
        /// Resolves the device information that belongs to the given node. Uses SNMPv3 to communicate with device.
        /// </summary>
        /// <param name="node">The node to resolve the uri for.</param>
        /// <param name="v3Cred">The v3Credential associated with this node.</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>        
        /// <param name="hpSupportedDeviceModelCollection">The hp supported device model configuration collection used to determine if the device can be resolved using curre</param>
        /// <returns>A device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        public NetworkNodeCollection ResolveNodeV3(NetworkNode node, SnmpV3Credential v3Cred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            NetworkNodeCollection result = ResolveNode(node, v3Cred, oidCollection, hpSupportedDeviceModelCollection);
            if (result != null)
            {
                foreach (NetworkNode nn in result)
                {
                    nn.Protocol = Discovery.Client.Protocol.SnmpV3.ToString();
                }
            }

            return result;
        }

        #region Device Resolution

        /// <summary>
        /// Gets or sets a value indicating whether to perform a Probe-And-Wake method of ensuring that a device is
        /// awake before attempting to discover the device.  This method sends a udp echo message to the device to
        /// ensure that the device is awake prior to attempting discovery.
        /// </summary>
        public bool IsOneWattCheckNeeded
        {
            get { return this._IsOneWattNeeded; }
            set { this._IsOneWattNeeded = value; }
        }

        /// <summary>
        /// Provides the Snmp Oid Collection with OidType or the deafult hp Snmp Oid Collection
        /// </summary>
        /// <param name="node">The node to resolve the uri for</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>
        /// <returns>The oid collection to query, paired with a flag telling whether it is the default hp oid collection</returns>
        private KeyValuePair<bool, StringCollection> GetOIDCollectionOrDefault(NetworkNode node, IDictionary<string, OidType> oidCollection)
        {
            StringCollection oidStrCol = new StringCollection();
            if (oidCollection == null || oidCollection.Count == 0)
            {
                this.tracer.Info("ResolveNode() - OidCollection is null- Use hardcoded HP oids" + node.AddressIpv4.ToString());
                oidStrCol = Oid.GetOidCollectionDevice();
                return new KeyValuePair<bool, StringCollection>(true, oidStrCol);
            }
            else
            {
                this.tracer.Info("ResolveNode() - OidCollection is not null - Use passed oids" + node.AddressIpv4.ToString());
                List<KeyValuePair<string, OidType>> listHpOids = oidCollection.Where(z => z.Value == OidType.HP || z.Value == OidType.Common).ToList();
                listHpOids.ForEach(z => oidStrCol.Add(z.Key));
                return new KeyValuePair<bool, StringCollection>(false, oidStrCol);
            }
        }

        /// <summary>
        /// Construct a new NetworkNode object that has the appropriate attributes for a given device address
        /// Can Resolve HP as well as MultiVendor Devices based on the OidCollection passed as input parameter
        /// </summary>
        /// <param name="node">The node to resolve the uri for</param>
        /// <param name="snmpCred">The Snmp credential associated with this node</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>        
        /// <param name="hpSupportedDeviceModelCollection">The hp supported device model configuration collection used to determine if the device can be resolved using current Moab configuration</param>
        /// <returns>A NetworkNodeCollection containing a device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or a timeout occurs.</returns>
        private NetworkNodeCollection ResolveNode(NetworkNode node, Credential snmpCred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            this.tracer.Debug("ResolveNode() - ENTRY");

            bool isHpOids = true;
            NetworkNodeCollection nodeCol = null;
            if (node.AddressIpv4 == null)
            {
                throw new ArgumentNullException("AddressIpv4", "ResolveNode() - AddressIpv4 cannot be null");
            }

            if (snmpCred == null)
            {
                throw new ArgumentNullException("snmpCred", "ResolveNode() - snmpCred cannot be null");
            }

            SnmpResults results = null;
            StringCollection oidStrCol = new StringCollection(); 
            
            try
            {
                // Construct OID collection
                KeyValuePair<bool, StringCollection> keyValuePair = GetOIDCollectionOrDefault(node, oidCollection);
                isHpOids = keyValuePair.Key;
                oidStrCol = keyValuePair.Value;
                results = SnmpGetNextAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, oidStrCol, 1000, 0, true);
                if (results == null)
                {
                    this.tracer.Warning("ResolveNode() - COULD NOT RESOLVE USING HP OIDS - response is NULL" + node.AddressIpv4.ToString());
                    return null;
                }

                switch (results.Error)
                {
                    case SnmpErrorType.TooBig:
                        this.tracer.Warning("ResolveNode() - COULD NOT RESOLVE " + node.AddressIpv4.ToString() + " Error = " + results.Error.ToString());
                        return null;
                    case SnmpErrorType.GeneralError:
                        this.tracer.Warning("ResolveNode() - COULD NOT RESOLVE " + node.AddressIpv4.ToString() + " Error = " + results.Error.ToString());
                        return null;
                    default:
                        break;
                }
            }
            catch (DiscoveryException e)
            {
                this.tracer.Warning("ResolveNode() - caught DiscoveryException, rethrowing", e);
                throw;
            }
            catch (SnmpNoSuchNameException)
            {
                this.tracer.Info("ResolveNode() Caught SnmpNoSuchNameException- COULD NOT RESOLVE USING HP OIDS - Try with MV oids" + node.AddressIpv4.ToString());                
            }
            catch (SnmpTimeoutException)
            {
                try
                {
                    nodeCol = this.ResolveMultiVendorDevices(node, snmpCred, oidCollection, hpSupportedDeviceModelCollection, ref results);
                    return nodeCol;
                }
                catch (SnmpTimeoutException ex)
                {
                    this.tracer.Info("ResolveNode() Caught SnmpTimeoutException- COULD NOT RESOLVE USING HP OIDS" + node.AddressIpv4.ToString());
                    throw new DiscoveryException("Error in ResolveNode() ", ex);
                }
            }

            if (isHpOids)
            {
                nodeCol = this.ResolveDevice(results, node, snmpCred);
            }
            else
            {
                nodeCol = this.ResolveOidsValue(results, node, snmpCred, oidCollection, hpSupportedDeviceModelCollection);
            }
            
            this.tracer.Debug("ResolveNode() - EXIT"); 
            return nodeCol;
        }

        /// <summary>
        /// Resolve the multi vendor devices.  
        /// </summary>
        /// <param name="node">The node to resolve the uri for</param>
        /// <param name="snmpCred">The Snmp credential associated with this node</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>        
        /// <param name="hpSupportedDeviceModelCollection">The hp supported device model configuration collection used to determine if the device can be resolved using current Moab configuration</param>
        /// <param name="response">The output parameter to retrieve response for the base OID</param>
        /// <returns>A NetworkNodeCollection containing a device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        private NetworkNodeCollection ResolveMultiVendorDevices(NetworkNode node, Credential snmpCred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection, ref SnmpResults response)
        {
            NetworkNodeCollection nodeCol = new NetworkNodeCollection();
            StringCollection mibCollection = new StringCollection() { Oid.OID_RES_MIB_ID };
            
            // Get the device description reported by the device
            response = SnmpGetNextAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, mibCollection, 1000, 1, false);

            // Resolve the vendor specific oids only for devices that are not hp supported models
            string sysServices = string.Empty;
            SnmpVar sysServVar = GetSnmpVar(Oid.OID_RES_MIB_ID, response);

            if (sysServVar != null && sysServVar.Value != null)
            {
                sysServices = sysServVar.Value.ToString().ToLower();
                if (hpSupportedDeviceModelCollection == null || !hpSupportedDeviceModelCollection.Select(deviceModel => deviceModel.ToLower()).Contains(sysServices))
                {
                    nodeCol = ResolveOidsValue(response, node, snmpCred, oidCollection, hpSupportedDeviceModelCollection);
                }
            }

            return nodeCol;
        }

        /// <summary>
        /// Resolve the multi vendor devices based on given Oid list.  
        /// </summary>
        /// <param name="snmpResponse">The snmp result object</param>
        /// <param name="node">The node to resolve the uri for</param>
        /// <param name="snmpCred">The Snmp credential associated with this node</param>
        /// <param name="oidCollection">The hash set object containing Oids to do multi-vendor device resolution</param>        
        /// <param name="hpSupportedDeviceModelCollection">The hp supported device model configuration collection used to determine if the device can be resolved using current Moab configuration</param>
        /// <returns>A NetworkNodeCollection containing a device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        private NetworkNodeCollection ResolveOidsValue(SnmpResults snmpResponse, NetworkNode node, Credential snmpCred, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            DeviceNode dNode = null;
            NetworkNodeCollection tempNodeCol = new NetworkNodeCollection();
            string hwAddr = "";            
            string addr = node.AddressIpv4.ToString();
            if (addr.Equals("192.0.0.192"))
            {
                return null;
            }

            try
            {
                dNode = new DeviceNode(node);
                dNode.ResolvedOids = new Dictionary<string, string>();
                dNode.SnmpCredential = snmpCred;
                if (snmpResponse != null)
                {
                    hwAddr = ResolveHardwareAddress(snmpResponse, node, snmpCred);
                    dNode.AddressMac = hwAddr;
                    ResolveEssentialDeviceInfo(dNode, snmpResponse);
                }

                if (hpSupportedDeviceModelCollection != null && !string.IsNullOrEmpty(dNode.DeviceModel) && hpSupportedDeviceModelCollection.Any(x => x.ToLower() == dNode.DeviceModel.ToLower()))
                {
                    BuildOidResponse(dNode.ResolvedOids, snmpResponse, OidType.HP);

                    if (dNode.ResolvedOids.ContainsKey(Oid.OID_IF_PHYS_ADDRESS))
                    {
                        dNode.ResolvedOids.Remove(Oid.OID_IF_PHYS_ADDRESS);
                    }

                    if (!string.IsNullOrEmpty(hwAddr))
                    {
                        dNode.ResolvedOids.Add(Oid.OID_IF_PHYS_ADDRESS, hwAddr);
                    }
                }
                else if (!IsSupportedMCID(dNode.BitronicsId))
                {
                    // Resolve the SNMP attributes from the device's MIB.
                    foreach (KeyValuePair<string, OidType> oidKeyValue in oidCollection)
                    {
                        StringCollection stringCollection = new StringCollection();
                        if (oidKeyValue.Value == OidType.MultiVendor || oidKeyValue.Value == OidType.Common || oidKeyValue.Value == OidType.MultiVendorHex)
                        {
                            stringCollection.Add(oidKeyValue.Key);
                            try
                            {
                                snmpResponse = this.SnmpGetAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, stringCollection);
                            }
                            catch (SnmpNoSuchNameException)
                            {
                                continue;
                            }
                            catch (SnmpTimeoutException)
                            {
                                break;
                            }

                            this.BuildOidResponse(dNode.ResolvedOids, snmpResponse, oidKeyValue.Value);
                        }
                    }
                }
                else // Bitronics Device is an unsupported HP printer
                {
                    this.BuildOidResponse(dNode.ResolvedOids, snmpResponse, OidType.HP);
                    if (dNode.ResolvedOids.ContainsKey(Oid.OID_IF_PHYS_ADDRESS))
                    {
                        dNode.ResolvedOids.Remove(Oid.OID_IF_PHYS_ADDRESS);
                    }

                    if (!string.IsNullOrEmpty(hwAddr))
                    {
                        dNode.ResolvedOids.Add(Oid.OID_IF_PHYS_ADDRESS, hwAddr);
                    }
                }

                tempNodeCol.Add(dNode);
            }
            catch (SocketException sockEx)
            {
                this.tracer.Warning("ResolveDevice() - SocketException caught,SocketErrorCode : " + sockEx.SocketErrorCode, sockEx);
            }
            catch (CommunicationException commEx)
            {
                this.tracer.Warning("ResolveDevice() - CommunicationException caught", commEx);
            }
            catch (Exception ex)
            {
                this.tracer.Warning("ResolveDevice() - CommunicationException caught", ex);
            }

            return tempNodeCol;
        }

        /// <summary>
        /// Checks whether the machine class is supported in Moab
        /// </summary>
        /// <param name="bitronicsId">Bitronics device id</param>
        /// <returns>Boolean value indicating whether the Device is supported in Moab</returns>
        private static bool IsSupportedMCID(string bitronicsId)
        {
            if (!string.IsNullOrEmpty(bitronicsId))
            {
                string machineType = Regex.Match(bitronicsId, "MCT:([^;]*);").Value;
                string machineClass = Regex.Match(bitronicsId, "MCL:([^;]*);").Value;
                string machineVendor = Regex.Match(bitronicsId, "MCV:([^;]*);").Value;
                if (!string.IsNullOrEmpty(machineType) && !string.IsNullOrEmpty(machineClass) && !string.IsNullOrEmpty(machineVendor))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Resolves the oid value
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="snmpResponse">The snmp response.</param>
        /// <param name="oidType">The oid type.</param>       
        private void BuildOidResponse(Dictionary<string, string> results, SnmpResults snmpResponse, OidType oidType)
        {
            string value = null;
            foreach (SnmpVar item in snmpResponse)
            {
                if (oidType == OidType.MultiVendorHex)
                {
                    value = this.ConvertToHexStringFromSnmpResponse(item);                    
                }
                else
                {
                    value = this.ConvertToStringFromSnmpResponse(item);  
                }

                if (results.ContainsKey(item.Oid))
                {
                    results.Remove(item.Oid);
                }

                results.Add(item.Oid, value);
            }            
        }

        /// <summary>
        /// Provide the snmpVariable value as string by matching Oid
        /// </summary>
        /// <param name="variable">snmp variable</param>
        /// <returns>An string value for snmp variable</returns>
        private string ConvertToStringFromSnmpResponse(SnmpVar variable)
        {
            if (variable != null && variable.Oid != null && variable.Value != null)
            {
                return variable.Value.ToString();
            }

            return null;
        }

        /// <summary>
        /// Provide the snmpVariable value as string by matching Oid
        /// </summary>
        /// <param name="hwVar">
        /// The hardware variable.
        /// </param>
        /// <returns>
        /// An string value for snmp variable
        /// </returns>
        private string ConvertToHexStringFromSnmpResponse(SnmpVar hwVar)
        {
            string hwAddr = null;
            Byte[] hwBytes = null;
            int oneCounter = 0;
            if ((hwVar != null) && (hwVar.Value != null) && (!hwVar.Value.ToString().Equals("")) && !AllZeros(hwVar.ValueBytes))
            {
                try
                {
                    hwBytes = hwVar.ValueBytes;
                }                
                catch (FormatException formception)
                {
                    this.tracer.Warning("ResolveHardwareAddress() - FormatException caught", formception);
                }

                if ((hwBytes != null) && (hwBytes.Length >= 6))
                {
                    hwAddr = string.Empty;
                    foreach (byte curByte in hwBytes)
                    {
                        oneCounter++;

                        hwAddr = hwAddr + curByte.ToString("X2");

                        if (oneCounter != hwBytes.Count<byte>())
                        {
                            hwAddr = hwAddr + ":";
                        }
                    }
                }
            }

            // send back null if we don't have a mac address
            return hwAddr;
        }

        /// <summary>
        /// Construct a new NetworkNode object that has the appropriate attributes for a given device address
        /// throws an exception if the device specified by address cannot be reached
        /// </summary>
        /// <param name="snmpResponse">Response object from a device.</param>
        /// <param name="node">Device network node. Element must be device ipv4 address.</param>
        /// <param name="snmpCred">The Snmp credential associated with this node</param>
        /// <returns>A NetworkNodeCollection containing a device node with information about the device including where it was resolved.
        /// Returns null if the device specified by address cannot be reached or resolved.</returns>
        private NetworkNodeCollection ResolveDevice(SnmpResults snmpResponse, NetworkNode node, Credential snmpCred)
        {
            DeviceNode dNode = null;
            NetworkNodeCollection nodeCol = new NetworkNodeCollection();
            string hwAddr = "";
            int jetdirectMultiDevice = -1;

            string addr = node.AddressIpv4.ToString();
            if (addr.Equals("192.0.0.192"))
            {
                return null;
            }
                    
            try
            {
                hwAddr = ResolveHardwareAddress(snmpResponse, node, snmpCred);
                SnmpVar ppcPortVar = GetSnmpVar(Oid.OID_NP_PORT_NUM_PORTS, snmpResponse);
                if (ppcPortVar != null && ppcPortVar.Value is int)
                {
                    jetdirectMultiDevice = (int)ppcPortVar.Value;
                }
                else
                {
                    jetdirectMultiDevice = -1;
                }

                if ((ppcPortVar != null) && (jetdirectMultiDevice > 0))
                {
                    dNode = new DeviceNode(node);
                    dNode.AddressMac = hwAddr;
                    dNode.SnmpCredential = snmpCred;
                    dNode.SnmpPort = this.snmpPort;
                    dNode.Port = 1;
                    ResolveAll(dNode, snmpResponse);
                    bool isProxy = dNode.DeviceType == DeviceType.DEV_HP_PROXY.ToString();
                    bool skipFirstDevNode = isProxy && (jetdirectMultiDevice > 1);
                    dNode.DownloadImageState = this.ResolveShortStack(dNode, snmpCred);
                    int i = 2;
                    if (skipFirstDevNode)
                    {
                        i -= 1;
                    }
                    else
                    {                        
                        nodeCol.Add(dNode);
                        i = 2;
                    }

                    for (; i <= jetdirectMultiDevice; i++)
                    {
                        if (isProxy)
                        {
                            snmpResponse = this.TrySnmpGetNextAtPort(node.AddressIpv4, snmpCred, i, MultipleDeviceTechnology.Proxied, Oid.GetOidCollectionDevice());
                            if (this.DeviceIsUnknownOrDisconnected(snmpResponse))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            snmpResponse = this.TrySnmpGetNextAtPort(node.AddressIpv4, snmpCred, i, MultipleDeviceTechnology.JetDirectEx, Oid.GetOidCollectionDevice());
                        }

                        if (snmpResponse != null && snmpResponse.Count != 0)
                        {
                            dNode = new DeviceNode(node);
                            dNode.AddressMac = hwAddr;
                            dNode.SnmpCredential = snmpCred;
                            dNode.SnmpPort = this.snmpPort;
                            dNode.Port = i;
                            ResolveAll(dNode, snmpResponse);
                            dNode.DownloadImageState = this.ResolveShortStack(dNode, snmpCred);
                            nodeCol.Add(dNode);
                        }
                    }
                }
                else
                {
                    dNode = new DeviceNode(node);
                    dNode.AddressMac = hwAddr;
                    dNode.SnmpCredential = snmpCred;
                    dNode.SnmpPort = snmpPort;
                    ResolveAll(dNode, snmpResponse);
                    dNode.DownloadImageState = this.ResolveShortStack(dNode, snmpCred);
                    nodeCol.Add(dNode);
                }
                    
                //// If more attributes are being added to attribute coverage they should be added here.
            }
            catch (SocketException sockEx)
            {
                this.tracer.Warning("ResolveDevice() - SocketException caught,SocketErrorCode : " + sockEx.SocketErrorCode, sockEx);
            }
            catch (CommunicationException commEx)
            {
                this.tracer.Warning("ResolveDevice() - CommunicationException caught", commEx);
            }                       

            NetworkNodeCollection resultNodeCol = new NetworkNodeCollection();

            // Identify and remove non-Moab discovered nodes before returning results
            foreach (DeviceNode nnode in nodeCol)
            {
                if (this.IsMoabDevice(nnode))
                {
                    resultNodeCol.Add(nnode);
                }
            }

            return resultNodeCol;
        }

        /// <summary>
        /// Utility method to explicitly re-use the existing attribute gathering logic, based on the value passed in for discoveryResults.
        /// </summary>
        /// <param name="dNode">pre-initialized device node to assign resolutions to.</param>
        /// <param name="snmpResponse">The existing responses to interpret as the basis for attributes</param>
        private void ResolveAll(DeviceNode dNode, SnmpResults snmpResponse)
        {
            ResolveEssentialDeviceInfo(dNode, snmpResponse);
            ResolveNpPortNumPorts(dNode, snmpResponse);
            ResolveDeviceManufacturer(dNode, snmpResponse);
            ResolvePrinterFirmwareVer(dNode, snmpResponse);
            ResolveJetDirectVer(dNode, snmpResponse);
            ResolveNicModel(dNode, snmpResponse);
            ResolveNicManufacturer(dNode);
            ResolveStdPrinterMibCompliant(dNode, snmpResponse);
            ResolveModelNumber(dNode, snmpResponse);
            ResolveSerialNum(dNode, snmpResponse);
            ResolveSnmpState(dNode, snmpResponse);
            ResolveSysUpTime(dNode, snmpResponse);
            ResolveSysName(dNode, snmpResponse);
            ResolveNpNpiPaeClass(dNode, snmpResponse);
        }

        private void ResolveEssentialDeviceInfo(DeviceNode dNode, SnmpResults snmpResponse)
        {
            ResolveDeviceType(dNode, snmpResponse);
            ResolveDeviceClass(dNode, snmpResponse);
            ResolveDeviceId(dNode, snmpResponse);
            ResolveModelString(dNode, snmpResponse);
            ResolveSerialNumberForCanon(dNode, snmpResponse);
        }

        /// <summary>
        /// Resolves the device serial number by explicitly querying for the serial number OID.  The serial will be overwritten if the canon specific OID exists.
        /// </summary>
        /// <param name="dNode">The device node</param>
        /// <param name="snmpResponse">The Snmp response</param>
        private void ResolveSerialNumberForCanon(DeviceNode dNode, SnmpResults snmpResponse)
        {
            if (dNode.SysDesc != null && SnmpResolver.DeviceIsCanon(dNode.SysDesc))
            {
                string serialNumberForCanon = this.GetOidValue(dNode, Oid.OID_CANON_SERIAL_NUM);
                if (!string.IsNullOrEmpty(serialNumberForCanon))
                {
                    dNode.SerialNum = serialNumberForCanon;
                }
            }
        }
        #endregion

        #region Attribute Resolution

        /// <summary>
        /// This method is used to resolve the Hardware Address of the device or NIC (Network Interface Card)
        /// </summary>
        /// <param name="response">This contains the response from the device for SNMP request. This response object has all the OID and value retrieved from the device</param>
        /// <param name="node">This contains the node to be resolved</param>
        /// <param name="snmpCred">Snmp Credential contains the security parameter</param>
        /// <returns>Hardware address of the device or NIC</returns>
        private string ResolveHardwareAddress(SnmpResults response, NetworkNode node, Credential snmpCred)
        {            
            string hwAddr = null;            
            Byte[] hwBytes = null;
            SnmpVar hwVar = this.GetSnmpVar(Oid.OID_IF_PHYS_ADDRESS, response);
            if ((hwVar != null) && (hwVar.Value != null) && (!hwVar.Value.ToString().Equals("")) && !AllZeros(hwVar.ValueBytes))
            {
                try
                {
                    hwBytes = hwVar.ValueBytes;
                }
                catch (FormatException formception)
                {
                    this.tracer.Warning("ResolveHardwareAddress() - FormatException caught", formception);
                }

                if ((hwBytes != null) && (hwBytes.Length >= 6))
                {
                    hwAddr = string.Empty;
                    foreach (byte curByte in hwBytes)
                    {
                        hwAddr = hwAddr + curByte.ToString("X2");
                    }
                }
            }

            if (hwAddr == null)
            {
                StringCollection hwCol = Oid.GetOidCollectionHwAddr();

                SnmpResults hwResponse = this.TrySnmpGetNextAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, hwCol);
                if (hwResponse == null)
                {
                    return null;
                }

                for (int loop = 0; loop < hwResponse.Count; loop++)
                {
                    hwVar = hwResponse[loop];

                    if (hwVar.Oid.IndexOf(Oid.OID_IF_PHYS_ADDRESS) <= -1)
                    {
                        break;
                    }

                    if ((hwVar != null) && (hwVar.Value != null) && (!hwVar.Value.ToString().Equals("")) && !AllZeros(hwVar.ValueBytes))
                    {
                        try
                        {
                            hwBytes = hwVar.ValueBytes;
                        }
                        catch (FormatException formception)
                        {
                            this.tracer.Warning("ResolveHardwareAddress() - FormatException caught", formception);
                        }

                        if ((hwBytes != null) && (hwBytes.Length >= 6))
                        {
                            hwAddr = string.Empty;
                            foreach (byte curByte in hwBytes)
                            {
                                hwAddr = hwAddr + curByte.ToString("X2");
                            }
                            
                            break;
                        }                        
                    }

                    if (loop == hwResponse.Count - 1)
                    {
                        return null;
                    }
                }
            }

            return hwAddr;
        }

        /// <summary>
        /// Checks whether the given byte array has all the values as zero
        /// </summary>
        /// <param name="bytes">Values retrieved from the device</param>
        /// <returns>Boolean value indicating whether whole byte array has values as zero</returns>
        private bool AllZeros(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                if (b != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolve the system up time for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveSysUpTime(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar sysUptimeVar = this.GetSnmpVar(Oid.OID_INSTANCE_SYS_UPTIME, response);
            if (sysUptimeVar != null)
            {
                dNode.SysUpTime = sysUptimeVar.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the system name for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveSysName(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar sysNameVar = this.GetSnmpVar(Oid.OID_INSTANCE_SYS_NAME, response);
            if (sysNameVar != null)
            {
                dNode.SysName = sysNameVar.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the resource mib id for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveResMibId(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar resMibVar = GetSnmpVar(Oid.OID_INSTANCE_RES_MIB_ID, response);
            if (resMibVar != null)
            {
                dNode.ResMibId = resMibVar.Value.ToString();
            }
        }
        
        /// <summary>
        /// Resolve the Sysdescr string resource for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveSysDescr(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar sysDescrVar = GetSnmpVar(Oid.OID_INSTANCE_SYS_DESCR, response);
            if (sysDescrVar != null)
            {
                dNode.SysDesc = sysDescrVar.Value.ToString();
            }
        }
        
        /// <summary>
        /// Resolve the GdStatusId string resource for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveGdStatusId(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar gdString = GetSnmpVar(Oid.OID_INSTANCE_GD_STATUS_ID, response);
            if (gdString != null)
            {
                dNode.GdStatusId = gdString.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the Pae class for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveNpNpiPaeClass(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar paeClassVar = GetSnmpVar(Oid.OID_INSTANCE_NP_NPI_PAE_CLASS, response);
            if (paeClassVar != null)
            {
                dNode.NpNpiPaeClass = paeClassVar.Value.ToString();
            }
        }
      
        /// <summary>
        /// Resolve the Pae Id for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveNpNpiPaeId(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar paeIdVar = GetSnmpVar(Oid.OID_INSTANCE_NP_NPI_PAE_ID, response);
            if (paeIdVar != null)
            {
                dNode.NpNpiPaeId = paeIdVar.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the Number of the port value for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveNpPortNumPorts(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar idVar = GetSnmpVar(Oid.OID_INSTANCE_NP_PORT_NUM_PORTS, response);
            if (idVar != null && (idVar.Value is int))
            {
                dNode.NumPorts = (int)idVar.Value;
            }
        }

        /// <summary>
        /// Resolve the supporting http protocol for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        private void ResolveHttpSupport(DeviceNode dNode)
        {
            string url = "http://" + dNode.Hostname;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = DEFAULT_QUERY_TIMEOUT;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                response.Close();
                dNode.HttpSupported = true;
            }
            catch (NotSupportedException ex)
            {
                this.tracer.Warning("NotSupportedException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }
            catch (ArgumentNullException ex)
            {
                this.tracer.Warning("ArgumentNullException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }            
            catch (System.Security.SecurityException ex)
            {
                this.tracer.Warning("Exception in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }
            catch (System.UriFormatException ex)
            {
                this.tracer.Warning("SecurityException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }           
            catch (System.Net.ProtocolViolationException ex)
            {
                this.tracer.Warning("ProtocolViolationException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }
            catch (WebException ex)
            {
                this.tracer.Warning("WebException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }            
            catch (ObjectDisposedException ex)
            {
                this.tracer.Warning("ObjectDisposedException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }
            catch (InvalidOperationException ex)
            {
                this.tracer.Warning("InvalidOperationException in ResolveHttpSupport()", ex);
                dNode.HttpSupported = false;
            }
        }

        /// <summary>
        /// Resolve the manufacturer name for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveDeviceManufacturer(DeviceNode dNode, SnmpResults response)
        {
            ResolveGdStatusId(dNode, response);
            ResolveResMibId(dNode, response);
            ResolveSysDescr(dNode, response);
            ResolveNpNpiPaeId(dNode, response);

            string manufacturerName = null;
            if (dNode.GdStatusId != null && !dNode.GdStatusId.Equals(""))
            {
                manufacturerName = ResolverHelper.ExtractMfgString(dNode.GdStatusId);
            }

            if (string.IsNullOrEmpty(manufacturerName))
            {
                if (dNode.SysDesc != null && !dNode.SysDesc.Equals(""))
                {
                    manufacturerName = ResolverHelper.ExtractMfgString(dNode.SysDesc);
                    if (string.IsNullOrEmpty(manufacturerName))
                    {
                        int npNpiPaeIdInt = 0;
                        int.TryParse(dNode.NpNpiPaeId, out npNpiPaeIdInt);
                        manufacturerName = LegacyDevice.GetManufacturer(npNpiPaeIdInt, dNode.SysDesc);
                    }
                }
            }

            dNode.DeviceManufacturer = manufacturerName;
        }

        /// <summary>
        /// Resolve the printer firmware version for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolvePrinterFirmwareVer(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar firmwareVar = GetSnmpVar(Oid.OID_INSTANCE_PRINTER_FIRM_VER, response);
            if (firmwareVar != null && firmwareVar.Value != null)
            {
                dNode.PrinterFirmwareVersion = firmwareVar.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the jetdirect version for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveJetDirectVer(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar sysDescrVar = GetSnmpVar(Oid.OID_INSTANCE_SYS_DESCR, response);
            if (sysDescrVar != null && sysDescrVar.Value != null)
            {
                string sysDescr = sysDescrVar.Value.ToString();

                //// extract the JetDirect Eeprom version from the sysDescr string
                Regex regexJetDirectVer = new Regex("(?<=EEPROM )(.+)");
                string[] words = Regex.Split(sysDescr, ",");
                foreach (string word in words)
                {
                    Match matchJdVersion = regexJetDirectVer.Match(word);
                    if (matchJdVersion.Success)
                    {
                        dNode.NicVersion = matchJdVersion.Value;
                        break;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Resolve the nic model for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveNicModel(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar nicVar = GetSnmpVar(Oid.OID_JETDIRECT_MODEL, response);
            if (nicVar != null && nicVar.Value != null)
            {
                dNode.NicModel = nicVar.Value.ToString();
            }

            if (string.IsNullOrEmpty(dNode.NicModel))
            {
                nicVar = GetSnmpVar(Oid.OID_JETDIRECT_CODE, response);
                if (nicVar != null && nicVar.Value != null)
                {
                    string sub = nicVar.Value.ToString();
                    if (!string.IsNullOrEmpty(sub) && (sub.Length >= 18))
                    {
                        sub = sub.Substring(16, 2);
                        dNode.NicModel = LegacyDevice.TranslateJetdirectCode(sub);
                    }
                }
            }

            if (string.IsNullOrEmpty(dNode.NicModel))
            {
                ResolveProprietaryNicModel(dNode);
            }

            if (string.IsNullOrEmpty(dNode.NicModel) && !string.IsNullOrEmpty(dNode.DeviceModel))
            {
                dNode.NicModel = dNode.DeviceModel.ToUpper() + " NIC";
            }
        }

        /// <summary>
        /// Resolve the proprietary nic model for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        private void ResolveProprietaryNicModel(DeviceNode dNode)
        {
            SnmpResults proprietaryResponse = null;
            try
            {
                proprietaryResponse = this.SnmpGetNextAtPort(dNode.AddressIpv4, dNode.SnmpCredential, -1, MultipleDeviceTechnology.None, Oid.GetProprietaryNicModelOids());
            }
            catch (DiscoveryException)
            {
                // if we timeout or get some such error don't sweat it, we've obviously failed to find anything
            }

            if (proprietaryResponse != null)
            {
                foreach (string oid in Oid.GetProprietaryNicModelOids())
                {
                    SnmpVar modelVar = GetSnmpVar(oid, proprietaryResponse);
                    if (modelVar != null && modelVar.Value != null)
                    {
                        dNode.NicModel = modelVar.Value.ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Resolve the nic manufacturer for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>        
        private void ResolveNicManufacturer(DeviceNode dNode)
        {
            if (dNode.SysDesc != null && SnmpResolver.DeviceIsJetDirect(dNode.SysDesc))
            {
                dNode.NicManufacturer = Manufacturer.HP.ToString();
            }
        }

        /// <summary>
        /// Resolve whether the device is compliant with Standard printer mib
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>        
        private void ResolveStdPrinterMibCompliant(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar stdPrinterMib = this.GetSnmpVar(Oid.TREE_STD_PRINTER_MIB, response);
            if (stdPrinterMib != null && stdPrinterMib.Error == SnmpErrorType.NoError)
            {
                dNode.StdPrinterMib = true;
            }
        }
       
        /// <summary>
        /// Resolve the serial number for the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>
        private void ResolveSerialNum(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar serialVar = this.GetSnmpVar(Oid.OID_SERIAL_NUM, response);
            if (serialVar != null && serialVar.Value != null)
            {
                dNode.SerialNum = serialVar.Value.ToString();
                return;
            }

            serialVar = this.GetSnmpVar(Oid.OID_STD_MIB_SERIAL_NUM, response);
            if (serialVar != null && serialVar.Value != null)
            {
                dNode.SerialNum = serialVar.Value.ToString();
                return;
            }

            ResolveProprietarySerialNumber(dNode);
        }

        /// <summary>
        /// Resolve the proprietary serial number for the particular device
        /// </summary>        
        /// <param name="dNode">Device node to be resolved</param>
        private void ResolveProprietarySerialNumber(DeviceNode dNode)
        {
            SnmpResults proprietaryResponse = null;
            try
            {
                proprietaryResponse = this.SnmpGetNextAtPort(dNode.AddressIpv4, dNode.SnmpCredential, -1, MultipleDeviceTechnology.None, Oid.GetProprietarySerialNumberOids());
            }
            catch (DiscoveryException)
            {
                // if we timeout or get some such error don't sweat it, we've obviously failed to find anything
            }

            if (proprietaryResponse != null)
            {
                foreach (string oid in Oid.GetProprietarySerialNumberOids())
                {
                    SnmpVar serialVar = GetSnmpVar(oid, proprietaryResponse);
                    if (serialVar != null && serialVar.Value != null)
                    {
                        string serialNum = serialVar.Value.ToString();
                        dNode.SerialNum = serialNum;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Determine the device's 'Model Number' and assign it to the specified device.
        /// </summary>
        /// <param name="dNode">the device in question</param>
        /// <param name="response">The latest batch of responses for the device in question</param>
        private void ResolveModelNumber(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar modelVar = this.GetSnmpVar(Oid.OID_MODEL_NUM, response);
            if (modelVar != null && modelVar.Value != null)
            {
                dNode.ModelNum = modelVar.Value.ToString();
            }
        }

        /// <summary>
        /// Resolve the SNMP state of the particular device
        /// </summary>
        /// <param name="dNode">Device node to be resolved</param>
        /// <param name="response">The Snmp response object</param>
        private void ResolveSnmpState(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar snmpStateVar = GetSnmpVar(Oid.OID_NP_CTL_SNMP_VERSION_ACCESS, response);
            if (snmpStateVar != null && snmpStateVar.Value is int)
            {
                int snmpState;
                int.TryParse(snmpStateVar.Value.ToString(), out snmpState);
                dNode.SnmpState = snmpState;
            }
        }

        /// <summary>
        /// The entry-point for attempting to determine the device's 'type'.
        /// </summary>
        /// <param name="dNode">the device in question</param>
        /// <param name="response">The latest batch of responses for the device in question</param>
        private void ResolveDeviceType(DeviceNode dNode, SnmpResults response)
        {
            bool devIsProxy = false;

            SnmpVar sysDescrVar = this.GetSnmpVar(Oid.OID_SYS_DESCR, response);
            if (sysDescrVar != null)
            {
                if (sysDescrVar.Value is string)
                {
                    dNode.SysDesc = (string)sysDescrVar.Value;
                }
                else
                {
                    dNode.SysDesc = "NULL";
                }
            }

            devIsProxy = ResolverHelper.ValidStringValue(dNode.SysDesc) ? this.DeviceIsHpPcConnectProxy(response, dNode.SysDesc) : false;
            
            SnmpVar scannerVar = this.GetSnmpVar(Oid.OID_INSTANCE_SCANNER_SCN_MODEL, response);
            if (scannerVar != null)
            {
                dNode.DeviceType = devIsProxy ? DeviceType.DEV_HP_PROXY.ToString() : DeviceType.DEV_HP_SCANNER.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_SCANNER.ToString();                
            }
            if (ResolverHelper.ValidStringValue(dNode.DeviceType) || !ResolverHelper.ValidStringValue(dNode.SysDesc))
            {
                return;
            }

            if (SnmpResolver.DeviceIsJetDirect(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_JETDIRECT.ToString();
                dNode.IpPrintPort = 9100 + (dNode.Port - 1);
                return;
            }

            if (SnmpResolver.DeviceIsDigitalProjector(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_JETDIRECT.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_HP_PROJECTOR.ToString();
                dNode.NumPorts = 1;
                return;
            }

            if (SnmpResolver.DeviceIsPrintServerAppliance(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_PSA.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_APPLIANCE.ToString();
                if (dNode.SysDesc.IndexOf("MODEL:") == -1 && dNode.SysDesc.IndexOf("MDL:") == -1)
                {
                    dNode.SysDesc = "MDL:" + dNode.SysDesc;
                }

                return;
            }

            if (SnmpResolver.DeviceIsHpWirelessPrintServer(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_WIRELESS_PS.ToString();
                return;
            }

            if (this.DeviceIsHpPcConnectProxy(response, dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_PROXY.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsHpUxWorkstation(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsScanJet(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_SCANNER.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_SCANNER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsMsWorkstation(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_MS_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsNetwareServer(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_NW_SERVER.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsTektronix(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_TEK_PRINTER.ToString();
                dNode.IpPrintPort = 9100;
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsFastPortPrintServer(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_FASTPORT_PRINT_SERVER.ToString();
                dNode.IpPrintPort = 9100;
                return;
            }

            if (SnmpResolver.DeviceIsLexmark(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_LEX_PRINTER.ToString();
                dNode.IpPrintPort = 9100;
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsBrother(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_BROTHER.ToString();
                dNode.IpPrintPort = 9100;
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsIbmPrinter(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_IBM_PRINTER.ToString();
                dNode.IpPrintPort = 2501;
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsCanon(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_CANON_PRINTER.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsXerox(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_XER_PRINTER.ToString();
                dNode.IpPrintPort = 9100;
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsKyocera(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_KYO_PRINTER.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsRicoh(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_RICOH.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsKonica(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_KONICA.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsMinolta(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_MINOLTA.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsDell(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_DELL.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsEpson(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_EPSON.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsSunWorkstation(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_SUN_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsHpCdromServer(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_CDROM.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_CDROM.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsCiscoInternetOs(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_CISCO_OS.ToString();
                return;
            }
            
            if (SnmpResolver.DeviceIsAix(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_AIX_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsLinuxWorkstation(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_LINUX_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsBridge(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_BRIDGE.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_BRIDGE.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsHub(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HUB.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_HUB.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsSwitch(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_SWITCH.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsRouter(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_ROUTER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsHpLanWanProbe(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_LANWAN_PROBE.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsSerial(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_SERIAL.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsHpXterminal(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_XTERMINAL.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsSco(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_SCO_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsNetworkGeneralSniffer(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_NETWORK_GENERAL_SNIFFER.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsWirelessNetwork(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_WIRELESS_NETWORK.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsApcManagementCard(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_POWER_MANAGEMENT.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsMac(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_MACINTOSH_WKSTN.ToString();
                dNode.DeviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsTopToolsRemoteCard(dNode.SysDesc))
            {                
                dNode.DeviceType = DeviceType.DEV_HP_TOPTOOLS_REMOTE_CARD.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsTapeLibRemoteCard(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_TAPELIB_REMOTE_CARD.ToString();
                return;
            }

            if (SnmpResolver.DeviceIsOpticalLanJukebox(dNode.SysDesc))
            {
                dNode.DeviceType = DeviceType.DEV_HP_OPTICAL_LAN_JUKEBOX.ToString();
                return;
            }
        }

        /// <summary>
        /// Resolve the device id for the device node
        /// </summary>
        /// <param name="dNode">The device node</param>
        /// <param name="response">The SNMP response object</param>
        private void ResolveDeviceId(DeviceNode dNode, SnmpResults response)
        {
            SnmpVar idVar = GetSnmpVar(Oid.OID_NP_NPI_PAE_ID, response);
            if (idVar != null && idVar.Value != null && (idVar.Value is int))
            {
                string id = idVar.Value.ToString();
                if (id != null)
                {
                    int intId = int.Parse(id);
                    dNode.DeviceId = intId;
                }
            }
        }

        /// <summary>
        /// Resolve the model string for the device node
        /// </summary>
        /// <param name="dNode">The device node</param>
        /// <param name="response">The Snmp response object</param>
        private void ResolveModelString(DeviceNode dNode, SnmpResults response)
        {
            string model = "";

            SnmpVar productVar = GetSnmpVar(Oid.OID_MODEL_NAME, response);
            if (productVar != null && productVar.Value is string)
            {
                model = productVar.Value.ToString();
            }

            SnmpVar stdPrinterIdVar = GetSnmpVar(Oid.OID_RES_MIB_ID, response);
            if (stdPrinterIdVar != null)
            {
                if (stdPrinterIdVar.Value is string)
                {
                    dNode.StandardPrinterId = (string)stdPrinterIdVar.Value;
                }
                else
                {
                    dNode.StandardPrinterId = "NULL";
                }
            }

            SnmpVar gdString = GetSnmpVar(Oid.OID_GD_STATUS_ID, response);
            if (gdString != null)
            {
                if (gdString.Value is string)
                {
                    dNode.BitronicsId = gdString.Value.ToString();
                }
                else
                {
                    dNode.BitronicsId = "NULL";
                }
            }

            if (model == string.Empty)
            {
                if (ResolverHelper.ValidStringValue(dNode.StandardPrinterId))
                {
                    model = dNode.StandardPrinterId;
                }
                else
                {
                    model = ResolverHelper.ExtractModelString(dNode.BitronicsId);
                }

                if (model == string.Empty)
                {
                    model = ResolverHelper.ExtractModelString(dNode.SysDesc); 
                }
            }

          
            if (dNode.DeviceClass == "PTR_CLASS_WKSTN")
            {
                dNode.DeviceModel = dNode.SysDesc;
                return;
            }
            else if (ResolverHelper.ValidStringValue(dNode.StandardPrinterId))
            {
                if (SnmpResolver.DeviceIsCanon(dNode.StandardPrinterId))
                {
                    model = this.GetOidValue(dNode, Oid.OID_HP_CANON_COBRAND);
                    if (string.IsNullOrEmpty(model))
                    {
                        model = dNode.StandardPrinterId;
                    }
                }

                if (dNode.DeviceType != null && dNode.DeviceType == DeviceType.DEV_BROTHER.ToString())
                {
                    model = dNode.StandardPrinterId;
                }
            }

            if (model != string.Empty)
            {
                dNode.DeviceModel = model;
                return;
            }

            if (dNode.DeviceType == DeviceType.DEV_HP_SCANNER.ToString() || (dNode.DeviceType == DeviceType.DEV_HP_PROXY.ToString() && dNode.DeviceClass == DeviceClass.PTR_CLASS_SCANNER.ToString()))
            {
                SnmpVar scannerVar = GetSnmpVar(Oid.OID_INSTANCE_SCANNER_SCN_MODEL, response);
                if (scannerVar != null && scannerVar.Value != null)
                {
                    dNode.DeviceModel = scannerVar.Value.ToString();
                    return;
                }
            } 
            else 
            {
                model = GetLegacyModel(dNode);                     
                if (model != string.Empty)
                {
                    dNode.DeviceModel = model;
                }              
            }            
        }

        private string GetOidValue(DeviceNode dNode, string oidValue)
        {
            SnmpResults response = null;
            string oidRetValue = string.Empty;
            StringCollection columns = new StringCollection();
            columns.Add(oidValue);

            try
            {
                response = this.TrySnmpGetNextAtPort(dNode.AddressIpv4, dNode.SnmpCredential, -1, MultipleDeviceTechnology.None, columns);
            }
            catch (DiscoveryException)
            {
                // if we timeout or get some such error don't sweat it, we've obviously failed to find anything
            }

            if (response != null)
            {
                foreach (string oid in columns)
                {
                    SnmpVar valueVar = GetSnmpVar(oid, response);
                    if (valueVar != null && valueVar.Value != null)
                    {
                        oidRetValue = valueVar.Value.ToString();
                        break;
                    }
                }
            }

            return oidRetValue;
        }

        /// <summary>
        /// This method is used to find the short stack support in the device
        /// </summary>
        /// <param name="node">This contains the node to be resolved</param>
        /// <param name="snmpCred">Snmp Credential contains the security parameter</param>
        /// <returns>2 if the device has short stack support
        /// 1 if the device doesn't have short stack support</returns>
        public int ResolveShortStack(DeviceNode node, Credential snmpCred)
        {            
            int slt_cap_ret = -1;

            StringCollection col = new StringCollection();
            col.Add("1.3.6.1.4.1.11.2.14.11.1.3.1.1.12");
            SnmpResults response = this.TrySnmpGetNextAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, col);

            if (response == null)
            {
                return slt_cap_ret;
            }
            
            SnmpVar spiCapVar = GetSnmpVar("1.3.6.1.4.1.11.2.14.11.1.3.1.1.12", response);
            
            if (spiCapVar != null && spiCapVar.Value is int)
            {
                slt_cap_ret = (int)spiCapVar.Value;
            }

            if (slt_cap_ret == -1)
            {
                string gdString = node.GdStatusId;
                if ((gdString == null) || (gdString.Contains("MULTI-ENVIRONMENT") && IsNotThirdPartyDeviceOrIsEpson(node)))
                {
                    StringCollection colbitp = new StringCollection();
                    colbitp.Add("1.3.6.1.4.1.11.2.14.11.1.3.1.1.8.1");
                    colbitp.Add("1.3.6.1.4.1.11.2.14.11.1.3.1.1.9.1");

                    SnmpResults bitpResponse = this.TrySnmpGetNextAtPort(node.AddressIpv4, snmpCred, -1, MultipleDeviceTechnology.None, colbitp);
                    SnmpVar spiPdlFlagsVar = GetSnmpVar("1.3.6.1.4.1.11.2.14.11.1.3.1.1.9.1", bitpResponse);
                    string spiPdlFlags = "";

                    if (spiPdlFlagsVar != null)
                    {
                        spiPdlFlags = spiPdlFlagsVar.Value as string;
                    }

                    if (spiPdlFlags != null && spiPdlFlags.Length > 0)
                    {
                        SnmpVar pdlVar = GetSnmpVar("1.3.6.1.4.1.11.2.14.11.1.3.1.1.8.1", bitpResponse);
                        if (pdlVar != null && pdlVar.Value is int)
                        {
                            int spiPdlLanguage;
                            spiPdlLanguage = (int)pdlVar.Value;

                            switch (spiPdlLanguage)
                            {
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                case 7:
                                case 8:
                                case 9:
                                case 10:
                                case 11:
                                case 12:
                                case 14:
                                case 15:
                                case 16:
                                case 17:
                                    slt_cap_ret = 1;
                                    break;
                                case 13:
                                    slt_cap_ret = 2;
                                    break;
                                case 19:
                                    slt_cap_ret = 2;
                                    break;
                                default:
                                    slt_cap_ret = 1;
                                    break;
                            }
                        }
                    }
                }
            }

            return slt_cap_ret;
        }

        #endregion

        #region Snmp Convenience Functions

        /// <summary>
        /// Issues an Snmp GetNext command on the specified device (ip address) at the specified port (jetdirect multidevice support only).
        /// No need for a wrapping try{} because the caller is already doing that.
        /// </summary>
        /// <param name="ipAddr">The device's ip address.</param>
        /// <param name="snmpCred">The snmp credential to use for establishing connection.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="multiDeviceMethod">Technique to use for muliti-device communication.</param>
        /// <param name="oids">A set of strings that represent individual configuration oids.</param>
        /// <param name="timeOut">Specifies the timeout in milliseconds</param>
        /// <param name="snmpRetries">Specifies the retries to be performed</param>
        /// <param name="useDefault">Specifies whether to use the constructor retries or the passed parameter</param>
        /// <returns>A set of Snmp variables (results).</returns>
        /// <exception cref="SnmpNoSuchNameException">Thrown when the specified oid resolves to a null value.</exception>
        /// <exception cref="SnmpTimeoutException">Thrown when snmp protocol times out.</exception>
        /// <exception cref="DiscoveryException">Base exception thrown if other errors encountered.</exception>
        private SnmpResults SnmpGetNextAtPort(IPAddress ipAddr, Credential snmpCred, int devicePort, MultipleDeviceTechnology multiDeviceMethod, StringCollection oids, int timeOut = 1000, int snmpRetries = 0, bool useDefault = true)
        {            
            return this.SnmpCommandAtPort(ipAddr, snmpCred, devicePort, multiDeviceMethod, oids, SnmpRequestType.GetNext, timeOut, snmpRetries, useDefault);
        }

        /// <summary>
        /// Issues an Snmp GetNext command on the specified device (ip address) at the specified port (jetdirect multidevice support only).
        /// </summary>
        /// <param name="ipAddr">The device's ip address.</param>
        /// <param name="snmpCred">The snmp credential to use for establishing connection.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="multiDeviceMethod">Technique to use for muliti-device communication.</param>
        /// <param name="oids">A set of strings that represent individual configuration oids.</param>
        /// <returns>A set of Snmp variables (results).</returns>
        private SnmpResults TrySnmpGetNextAtPort(IPAddress ipAddr, Credential snmpCred, int devicePort, MultipleDeviceTechnology multiDeviceMethod, StringCollection oids)
        {
            SnmpResults result = null;
            try
            {
                result = this.SnmpCommandAtPort(ipAddr, snmpCred, devicePort, multiDeviceMethod, oids, SnmpRequestType.GetNext);
            }
            catch (SnmpNoSuchNameException)
            {                
            }
            catch (SnmpTimeoutException)
            {                
            }
            catch (DiscoveryException)
            {                
            }

            return result;
        }

        /// <summary>
        /// Issues an Snmp Get command on the specified device (ip address) at the specified port (jetdirect multidevice support only).
        /// </summary>
        /// <param name="ipAddr">The device's ip address.</param>
        /// <param name="snmpCred">The snmp credential to use for establishing connection.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="multiDeviceMethod">Technique to use for muliti-device communication.</param>
        /// <param name="oids">A set of strings that represent individual configuration oids.</param>
        /// <returns>A set of Snmp variables (results).</returns>
        /// <exception cref="SnmpNoSuchNameException">Thrown when the specified oid resolves to a null value.</exception>
        /// <exception cref="SnmpTimeoutException">Thrown when snmp protocol times out.</exception>
        /// <exception cref="DiscoveryException">Base exception thrown if other errors encountered.</exception>
        private SnmpResults SnmpGetAtPort(IPAddress ipAddr, Credential snmpCred, int devicePort, MultipleDeviceTechnology multiDeviceMethod, StringCollection oids)
        {
            return this.SnmpCommandAtPort(ipAddr, snmpCred, devicePort, multiDeviceMethod, oids, SnmpRequestType.Get);
        }

        /// <summary>
        /// Issues an Snmp Get command on the specified device (ip address) at the specified port (jetdirect multidevice support only).
        /// </summary>
        /// <param name="ipAddr">The device's ip address.</param>
        /// <param name="snmpCred">The snmp credential to use for establishing connection.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="multiDeviceMethod">Technique to use for muliti-device communication.</param>
        /// <param name="oids">A set of strings that represent individual configuration oids.</param>
        /// <returns>A set of Snmp variables (results).</returns>
        private SnmpResults TrySnmpGetAtPort(IPAddress ipAddr, Credential snmpCred, int devicePort, MultipleDeviceTechnology multiDeviceMethod, StringCollection oids)
        {
            SnmpResults result = null;
            try
            {
                result = this.SnmpCommandAtPort(ipAddr, snmpCred, devicePort, multiDeviceMethod, oids, SnmpRequestType.Get);
            }
            catch (SnmpNoSuchNameException)
            {                
            }
            catch (SnmpTimeoutException)
            {                
            }
            catch (DiscoveryException)
            {                
            }

            return result;
        }
       
        /// <summary>
        /// Issues an Snmp command on a device without sub-device support.
        /// </summary>
        /// <param name="ipv4Addr">The device's ip address.</param>
        /// <param name="snmpCred">The settings for the snmp communication.</param>
        /// <param name="oids">Snmp Oid names.</param>
        /// <param name="command">The snmp command to execute.</param>
        /// <param name="timeOut">Specifies the timeout in milliseconds</param>
        /// <param name="snmpRetries">Specifies the retries to be performed</param>
        /// <param name="useDefault">Specifies whether to use the constructor retries or the passed parameter</param>
        /// <returns>A set of Snmp variables (results).</returns>
        private SnmpResults SnmpCommandAtPortNone(IPV4Address ipv4Addr, Credential snmpCred, StringCollection oids, SnmpRequestType command, int timeOut = 1000, int snmpRetries = 0, bool useDefault = true)
        {
            SnmpResults results = null;
            BaseSnmpArgs args = null;

            if (snmpCred == null)
            {
                return null;
            }

            if (snmpCred is SnmpV1GetCredential)
            {
                SnmpV1GetCredential snmpV1Cred = (SnmpV1GetCredential)snmpCred;

                args = new Snmpv1Args(ipv4Addr, this.snmpPort, command, snmpV1Cred.CommunityName);

                // dont modify the snmp timeout and snmp retry parameters of Restful,Discovery and Configuration
                if (useDefault)
                {                    
                    args.Timeout = this.timeout;
                    args.Retries = this.snmpRetries;
                }
                else
                {
                    args.Timeout = timeOut;
                    args.Retries = snmpRetries;
                }

                foreach (string oid in oids)
                {
                    if (!args.Contains(oid))
                    {
                        args.Add(oid);
                    }
                }
            }
            else if (snmpCred is SnmpV3Credential)
            {
                SnmpV3Credential v3Cred = (SnmpV3Credential)snmpCred;

                args = new Snmpv3Args();
                args.Address = ipv4Addr;
                args.Port = this.snmpPort;
                args.Type = command;
                ((Snmpv3Args)args).Cred = v3Cred;

                // dont modify the snmp timeout and snmp retry parameters of Restful,Discovery and Configuration
                args.Timeout = this.timeout;
                args.Retries = this.snmpRetries;

                foreach (string oid in oids)
                {
                    if (!args.Contains(oid))
                    {
                        args.Add(oid);
                    }
                }
            }
            else
            {
                return null;
            }

            results = this.snmp.SnmpRequest(args);
            return results;
        }

        /// <summary>
        /// Private overloaded method to see if jetdirect multidevice support is required.
        /// </summary>
        /// <param name="ipAddr">The device's ip address.</param>
        /// <param name="snmpCred">The settings for the snmp communication.</param>
        /// <param name="devicePort">The port to establish the connection on.</param>
        /// <param name="multiplexor">technique to use for multiple device-commuication.</param>
        /// <param name="oids">A set of strings that represent individual configuration oids.</param>
        /// <param name="command">The snmp command to execute.</param>
        /// <param name="timeOut">Specifies the timeout in milliseconds</param>
        /// <param name="snmpRetries">Specifies the retries to be performed</param>
        /// <param name="useDefault">Specifies whether to use the constructor retries or the passed parameter</param>
        /// <returns>A set of Snmp variables (results).</returns>
        private SnmpResults SnmpCommandAtPort(IPAddress ipAddr, Credential snmpCred, int devicePort, MultipleDeviceTechnology multiplexor, StringCollection oids, SnmpRequestType command, int timeOut = 1000, int snmpRetries = 0, bool useDefault = true)
        {
            SnmpResults results;
            try
            {
                if (ipAddr == null)
                {
                    return null;
                }
                
                IPV4Address ipv4Addr = new IPV4Address(ipAddr.ToString());
                SnmpResults toReturn = null;
                switch (multiplexor)
                {
                    case MultipleDeviceTechnology.JetDirectEx:
                    case MultipleDeviceTechnology.Proxied:
                        toReturn = this.SnmpCommandAtPort(ipv4Addr, snmpCred, devicePort, oids, command);
                        break;
                    case MultipleDeviceTechnology.None:
                    default:
                        toReturn = this.SnmpCommandAtPortNone(ipv4Addr, snmpCred, oids, command, timeOut, snmpRetries, useDefault);
                        break;
                }

                results = toReturn;
            }            
            catch (SnmpNoSuchNameException)
            {
                throw;
            }
            catch (SnmpTimeoutException)
            {
                throw;
            }
            catch (CommunicationException commEx)
            {
                this.tracer.Warning("Error in SnmpCommandAtPort() " + ipAddr + " port=" + devicePort, commEx);
                throw new DiscoveryException("Error in SnmpCommandAtPort() ", commEx);
            }
            catch (System.FormatException formEx)
            {
                this.tracer.Warning("Error in SnmpCommandAtPort() " + ipAddr + " port=" + devicePort, formEx);
                throw new DiscoveryException("Error in SnmpCommandAtPort() ", formEx);
            }
            catch (ArgumentException argEx)
            {
                this.tracer.Warning("Error in SnmpCommandAtPort() " + ipAddr + " port=" + devicePort, argEx);
                throw new DiscoveryException("Error in SnmpCommandAtPort() ", argEx);
            }

            return results;
        }

        /// <summary>
        /// Gets the SnmpVar object for the specified snmpResult object.
        /// </summary>
        /// <param name="oid">The oid name to extract the variable for.</param>
        /// <param name="results">The complete set of results to find the oid in.</param>
        /// <returns>The snmp var object that represents the oid's value.</returns>
        private SnmpVar GetSnmpVar(string oid, SnmpResults results)
        {
            if (oid == null || results == null)
            {
                return null;
            }

            SnmpVar toReturn = null;
            foreach (SnmpVar snmpvar in results)
            {
                if (snmpvar.Oid.IndexOf(oid) != -1)
                {
                    toReturn = snmpvar;
                    break;
                }
            }

            return toReturn;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Provides the AppleTalkOidCollection
        /// </summary>
        /// <returns>Apple Talk Oid Collection</returns>
        private StringCollection GetAppleTalkOids()
        {
            return new StringCollection() { Oid.OID_INSTANCE_NP_NPI_PAE_APPLETALK_ID };
        }
        
        #endregion

        #region Machine Type Detection
        /// <summary>
        /// Enumeration of supported multiplexing technologies.
        /// </summary>
        private enum MultipleDeviceTechnology
        {
            /// <summary>
            /// No mutliplexing (Jetdirect, ProCurve, Netgear, etc.)
            /// </summary>
            None,

            /// <summary>
            /// Jetdirect proprietary pseudo-device identifiers.
            /// </summary>
            JetDirectEx,

            /// <summary>
            /// PC Connect style pseudo-device identifiers.
            /// </summary>
            Proxied
        }

        /// <summary>
        /// returns true if sysdescr is JetDirect
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsJetDirect(string devSysDescr)
        {
            Regex jdRegexCT = new Regex(".*JETDIRECT.*", RegexOptions.IgnoreCase);
            Regex jdRegexPS = new Regex(".*JETPS\\.NLM.*", RegexOptions.IgnoreCase);
            Regex hpRegex = new Regex(".*HP .*", RegexOptions.IgnoreCase);
            Regex multiEnvRegex = new Regex(".*MULTI-ENVIRONMENT.*", RegexOptions.IgnoreCase);
            Regex snmpRegex = new Regex(".*SNMP.*", RegexOptions.IgnoreCase);
            Regex npiRegex = new Regex(".*HP-NPI.*", RegexOptions.IgnoreCase);

            if (jdRegexCT.Match(devSysDescr).Success || jdRegexPS.Match(devSysDescr).Success ||
                (((hpRegex.Match(devSysDescr).Success) && (multiEnvRegex.Match(devSysDescr).Success)) ||
                ((hpRegex.Match(devSysDescr).Success) && (snmpRegex.Match(devSysDescr).Success))) || npiRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP Digital Projector
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsDigitalProjector(string devSysDescr)
        {
            if (devSysDescr == null)
            {
                return false;
            }
            
            string devSysDescStr = devSysDescr.ToUpper();
            string projRegexStr1 = "Linux NPI";
            string projRegexStr2 = "armv";
            string projRegexStr3 = "HP ETHERNET,";
            string projRegexStr4 = "NETWORK MODULE,";
            if (((devSysDescStr.IndexOf(projRegexStr1.ToUpper()) > -1) && (devSysDescStr.IndexOf(projRegexStr2.ToUpper()) > -1)) ||
                ((devSysDescStr.IndexOf(projRegexStr3.ToUpper()) > -1) && (devSysDescStr.IndexOf(projRegexStr4.ToUpper()) > -1)))
            {
                 return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP Print Server Appliance
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if HP Print Server, <b>false</b> otherwise.</returns>
        private static bool DeviceIsPrintServerAppliance(string devSysDescr)
        {
            Regex jetspoolRegex = new Regex(".*JetSpool.*", RegexOptions.IgnoreCase);
            Regex jetDiPsRegex = new Regex(".*JetDirect Print System.*", RegexOptions.IgnoreCase);
            Regex jetDiPaRegex = new Regex(".*JetDirect 4000 Print Appliance.*", RegexOptions.IgnoreCase);
            Regex hpPrintServerRegex = new Regex(".*hp print server appliance.*", RegexOptions.IgnoreCase);
            Regex jetDiPaRegex1 = new Regex(".*JetDirect 4200 Print Appliance.*", RegexOptions.IgnoreCase);
            if (jetspoolRegex.Match(devSysDescr).Success || jetDiPsRegex.Match(devSysDescr).Success || jetDiPaRegex.Match(devSysDescr).Success || hpPrintServerRegex.Match(devSysDescr).Success || jetDiPaRegex1.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP Wireless print server
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if HP Wireless Print Server, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHpWirelessPrintServer(string devSysDescr)
        {
            Regex hpPrintserverRegex = new Regex(".*HP wireless print server wp110.*", RegexOptions.IgnoreCase);
            Regex hpRegex = new Regex(".*HP.*", RegexOptions.IgnoreCase);
            Regex hpWirelessRegex = new Regex(".*wireless.*", RegexOptions.IgnoreCase);
            Regex printServerRegex = new Regex(".*print server.*", RegexOptions.IgnoreCase);
            
            if (hpPrintserverRegex.Match(devSysDescr).Success || (hpRegex.Match(devSysDescr).Success && hpWirelessRegex.Match(devSysDescr).Success && printServerRegex.Match(devSysDescr).Success))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is WJA PC Connect Proxy
        /// </summary>
        /// <param name="response">Snmp col collection object.</param>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if WJA PC Connect Proxy, <b>false</b> otherwise.</returns>
        private bool DeviceIsHpPcConnectProxy(SnmpResults response, string devSysDescr)
        {
            if (!DeviceIsMsWorkstation(devSysDescr))
            {
                return false;
            }

            SnmpVar jdOidVar = GetSnmpVar(Oid.OID_NP_PORT_NUM_PORTS, response);
            if (jdOidVar == null || jdOidVar.Value == null)
            {
                return false;
            }

            ////check if this is a virtual proxy that simulates a jedi
            Regex jedyRegex = new Regex(".*Jedi Simulator.*", RegexOptions.IgnoreCase);
            SnmpVar productVar = GetSnmpVar(Oid.OID_JETDIRECT_MODEL, response);
            if (productVar != null && productVar.Value != null &&
                jedyRegex.Match(productVar.Value.ToString()).Success)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// returns true if HP Ux workstation
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHpUxWorkstation(string devSysDescr)
        {
            Regex hpuxRegex = new Regex(".*Hp-Ux.*", RegexOptions.IgnoreCase);
            Regex hp700Regex = new Regex(".*HP700/.*", RegexOptions.IgnoreCase);
            Regex hpSeriesRegex = new Regex(".*HP3000 series.*", RegexOptions.IgnoreCase);
            Regex hpEnvizeRegex = new Regex(".*Velvito-Calmelix ENVIZEX.*", RegexOptions.IgnoreCase);
            Regex hp700Regex1 = new Regex(".*Velvito-Calmelix 700/.*", RegexOptions.IgnoreCase);
            Regex hp9000Regex = new Regex(".*9000/7.*", RegexOptions.IgnoreCase);
            Regex hp9000Regex1 = new Regex(".*9000/8.*", RegexOptions.IgnoreCase);
            Regex hpuxRegex1 = new Regex(".*hpux.*", RegexOptions.IgnoreCase);

            if (hpuxRegex.Match(devSysDescr).Success || hp700Regex.Match(devSysDescr).Success || hpEnvizeRegex.Match(devSysDescr).Success ||
                hpSeriesRegex.Match(devSysDescr).Success || hp700Regex1.Match(devSysDescr).Success || hp9000Regex.Match(devSysDescr).Success ||
                hp9000Regex1.Match(devSysDescr).Success || hpuxRegex1.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP ScanJet
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsScanJet(string devSysDescr)
        {
            Regex scanJetRegex = new Regex(".*ScanJet.*", RegexOptions.IgnoreCase);
            if (scanJetRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is MS Workstation
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsMsWorkstation(string devSysDescr)
        {
            Regex windowsRegex = new Regex(".*Windows.*", RegexOptions.IgnoreCase);
            if (windowsRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Novell NetWare
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsNetwareServer(string devSysDescr)
        {
            Regex netwareRegex = new Regex(".*Netware.*", RegexOptions.IgnoreCase);
            if (netwareRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is TekTronix printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsTektronix(string devSysDescr)
        {
            Regex tektronixRegex = new Regex(".*Tektronix.*", RegexOptions.IgnoreCase);
            if (tektronixRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is FastPort print server
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsFastPortPrintServer(string devSysDescr)
        {
            Regex fastPortPrintServerRegex = new Regex(".*FastPort Network Print Server.*", RegexOptions.IgnoreCase);
            Regex fastPortIiRegex = new Regex(".*FastPort II Model MIL.*", RegexOptions.IgnoreCase);
            if (fastPortPrintServerRegex.Match(devSysDescr).Success || fastPortIiRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Lexmark printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsLexmark(string devSysDescr)
        {
            Regex lexmarkServerRegex = new Regex(".*Lexmark.*", RegexOptions.IgnoreCase);
            if (lexmarkServerRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Brother printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsBrother(string devSysDescr)
        {
            Regex brotherRegex = new Regex(".*Brother.*", RegexOptions.IgnoreCase);
            if (brotherRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is IBM printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if IBM, <b>false</b> otherwise.</returns>
        private static bool DeviceIsIbmPrinter(string devSysDescr)
        {
            Regex ibmPrinterRegex = new Regex(".*IBM Network Printer.*", RegexOptions.IgnoreCase);
            if (ibmPrinterRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Canon printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsCanon(string devSysDescr)
        {
            Regex canonRegex = new Regex(".*Canon.*", RegexOptions.IgnoreCase);
            if (canonRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Xerox printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsXerox(string devSysDescr)
        {
            Regex xeroxRegex = new Regex(".*Xerox.*", RegexOptions.IgnoreCase);
            if (xeroxRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Kyocera printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsKyocera(string devSysDescr)
        {
            Regex kyoceraRegex = new Regex(".*Kyocera.*", RegexOptions.IgnoreCase);
            if (kyoceraRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Ricoh printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsRicoh(string devSysDescr)
        {
            Regex ricohRegex = new Regex(".*Ricoh.*", RegexOptions.IgnoreCase);
            if (ricohRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Konica printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsKonica(string devSysDescr)
        {
            Regex konicaRegex = new Regex(".*Konica.*", RegexOptions.IgnoreCase);
            if (konicaRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Minolta printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsMinolta(string devSysDescr)
        {
            Regex minoltaRegex = new Regex(".*Minolta.*", RegexOptions.IgnoreCase);
            if (minoltaRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Dell printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsDell(string devSysDescr)
        {
            Regex dellRegex = new Regex(".*Dell.*", RegexOptions.IgnoreCase);
            if (dellRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Epson printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsEpson(string devSysDescr)
        {
            Regex epsonRegex = new Regex(".*Epson.*", RegexOptions.IgnoreCase);
            if (epsonRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is SUN Workstation printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsSunWorkstation(string devSysDescr)
        {
            Regex sunosRegex = new Regex(".*SunOs.*", RegexOptions.IgnoreCase);
            Regex sunSnmpRegex = new Regex(".*Sun SNMP Agent.*", RegexOptions.IgnoreCase);
            Regex sunstationRegex = new Regex(".*SPARCstation.*", RegexOptions.IgnoreCase);
            Regex SolarisRegex = new Regex(".*Solaris.*", RegexOptions.IgnoreCase);
            
            if (sunosRegex.Match(devSysDescr).Success || sunSnmpRegex.Match(devSysDescr).Success ||
                sunstationRegex.Match(devSysDescr).Success || SolarisRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP CDROM server printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHpCdromServer(string devSysDescr)
        {
            Regex hpRegex = new Regex(".*HP .*", RegexOptions.IgnoreCase);
            Regex cdRomRegex = new Regex(".*CD-ROM.*", RegexOptions.IgnoreCase);
            if (hpRegex.Match(devSysDescr).Success && cdRomRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Cisco Internetworking printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsCiscoInternetOs(string devSysDescr)
        {
            Regex ciscoRegex = new Regex(".*Cisco.*", RegexOptions.IgnoreCase);
            Regex softwareRegex = new Regex(".*Software.*", RegexOptions.IgnoreCase);
            if (ciscoRegex.Match(devSysDescr).Success && softwareRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Aix workstation printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsAix(string devSysDescr)
        {
            Regex ibmRegex = new Regex(".*IBM RISC System/6000.*", RegexOptions.IgnoreCase);
            Regex aixRegex = new Regex(".*Runtime AIX version.*", RegexOptions.IgnoreCase);

            if (ibmRegex.Match(devSysDescr).Success || aixRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Linux workstation printer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsLinuxWorkstation(string devSysDescr)
        {
            Regex linuxRegex = new Regex(".*Linux.*", RegexOptions.IgnoreCase);
            
            if (linuxRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp Bridge
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsBridge(string devSysDescr)
        {
            Regex bridgeRegex = new Regex(".* Bridge.*", RegexOptions.IgnoreCase);
            Regex bridgeRegex1 = new Regex(".*/Bridge.*", RegexOptions.IgnoreCase);

            if (bridgeRegex.Match(devSysDescr).Success || bridgeRegex1.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp Hub
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHub(string devSysDescr)
        {
            Regex hubRegex = new Regex(".*Hub.*", RegexOptions.IgnoreCase);
            Regex superStackRegex = new Regex(".*3Com SuperStack II.*", RegexOptions.IgnoreCase);
            Regex snmpModuleRegex = new Regex(".*SNMP Module.*", RegexOptions.IgnoreCase);
            Regex advanceSlotRegex = new Regex(".*HPJ2603A AdvanceSlot ET mgmt module.*", RegexOptions.IgnoreCase);

            if (hubRegex.Match(devSysDescr).Success || superStackRegex.Match(devSysDescr).Success || snmpModuleRegex.Match(devSysDescr).Success || advanceSlotRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp Switch
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsSwitch(string devSysDescr)
        {
            Regex switchRegex = new Regex(".* Switch.*", RegexOptions.IgnoreCase);
            Regex switchRegex1 = new Regex(".*/Switch.*", RegexOptions.IgnoreCase);
            Regex tigerSwitchRegex = new Regex(".*TigerSwitch.*", RegexOptions.IgnoreCase);

            if (switchRegex.Match(devSysDescr).Success || switchRegex1.Match(devSysDescr).Success || tigerSwitchRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp Router
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsRouter(string devSysDescr)
        {
            Regex routerRegex = new Regex(".* Router.*", RegexOptions.IgnoreCase);
            Regex routerRegex1 = new Regex(".*/Router.*", RegexOptions.IgnoreCase);

            if (routerRegex.Match(devSysDescr).Success || routerRegex1.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp Serial
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsSerial(string devSysDescr)
        {
            Regex hpHpj2060Regex = new Regex(".*HPJ20(6[0234])|(70).*", RegexOptions.IgnoreCase);
            Regex hp2345Regex = new Regex(".*HP234[45].*", RegexOptions.IgnoreCase);
            Regex equinoxRegex = new Regex(".*Equinox ELS.*", RegexOptions.IgnoreCase);
            Regex lantronixRegex = new Regex(".*Lantronix (ET)|(MS)|(LR)S.*", RegexOptions.IgnoreCase);
            Regex terminalServerRegex = new Regex(".*Terminal Server.*", RegexOptions.IgnoreCase);
            Regex nortelRegex = new Regex(".*NORTEL Meridian.*", RegexOptions.IgnoreCase);
            Regex clearTracRegex = new Regex(".*ClearTrac.*", RegexOptions.IgnoreCase);

            if (hpHpj2060Regex.Match(devSysDescr).Success || hp2345Regex.Match(devSysDescr).Success || equinoxRegex.Match(devSysDescr).Success || lantronixRegex.Match(devSysDescr).Success || terminalServerRegex.Match(devSysDescr).Success
                || nortelRegex.Match(devSysDescr).Success || clearTracRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Hp LAnWan Probe
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHpLanWanProbe(string devSysDescr)
        {
            Regex hpLanProbeRegex = new Regex(".*HP LanProbe.*", RegexOptions.IgnoreCase);
            Regex hpFastEthernetLanProbeRegex = new Regex(".*HP Fast Ethernet LanProbe.*", RegexOptions.IgnoreCase);
            Regex hpRegex = new Regex(".*HP.*", RegexOptions.IgnoreCase);
            Regex lanProbeRegex = new Regex(".*LanProbe.*", RegexOptions.IgnoreCase);
            Regex wanProbeRegex = new Regex(".*WanProbe.*", RegexOptions.IgnoreCase);
            Regex agilentRegex = new Regex(".*Agilent.*", RegexOptions.IgnoreCase);

            if (hpLanProbeRegex.Match(devSysDescr).Success || hpFastEthernetLanProbeRegex.Match(devSysDescr).Success || (hpRegex.Match(devSysDescr).Success && lanProbeRegex.Match(devSysDescr).Success) ||
                (hpRegex.Match(devSysDescr).Success && wanProbeRegex.Match(devSysDescr).Success) || agilentRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is HP Xterminal
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsHpXterminal(string devSysDescr)
        {
            Regex c32Regex = new Regex(".*C32(3[024])|(6[24])A.*", RegexOptions.IgnoreCase);

            if (c32Regex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Sco workstation
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsSco(string devSysDescr)
        {
            Regex scoRegex = new Regex(".*SCO.*", RegexOptions.IgnoreCase);
            if (scoRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Sniffer
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsNetworkGeneralSniffer(string devSysDescr)
        {
            Regex networGeneralSniffer = new Regex(".*Network General Sniffer.*", RegexOptions.IgnoreCase);
            if (networGeneralSniffer.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Wireless Network devices
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsWirelessNetwork(string devSysDescr)
        {
            Regex wirelessRegex = new Regex(".*Wireless.*", RegexOptions.IgnoreCase);
            Regex aironetRegex = new Regex(".*Aironet.*", RegexOptions.IgnoreCase);
            Regex waveIpointRegex = new Regex(".*WavePOINT.*", RegexOptions.IgnoreCase);
            Regex waveLanRegex = new Regex(".*WaveLAN.*", RegexOptions.IgnoreCase);
            Regex ap1000Regex = new Regex(".*AP-1000.*", RegexOptions.IgnoreCase);
            Regex baseStationRegex = new Regex(".*Base Station.*", RegexOptions.IgnoreCase);
            Regex airIoRegex = new Regex(".*AIR I/O.*", RegexOptions.IgnoreCase);
            Regex airPortRegex = new Regex(".*AirPort.*", RegexOptions.IgnoreCase);

            if (wirelessRegex.Match(devSysDescr).Success || aironetRegex.Match(devSysDescr).Success ||
                waveIpointRegex.Match(devSysDescr).Success || waveLanRegex.Match(devSysDescr).Success ||
                ap1000Regex.Match(devSysDescr).Success || baseStationRegex.Match(devSysDescr).Success ||
                airIoRegex.Match(devSysDescr).Success || airPortRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Apc Managment Print Card
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if INTF HP IP printer, <b>false</b> otherwise.</returns>
        private static bool DeviceIsApcManagementCard(string devSysDescr)
        {
            Regex webSnmpManageMentCardRegex = new Regex(".*APC Web/SNMP Management Card.*", RegexOptions.IgnoreCase);
            Regex masterSwitchRegex = new Regex(".*APC MasterSwitch PDU.*", RegexOptions.IgnoreCase);
            Regex apcRegex = new Regex(".*APC Embedded PowerNet SNMP Agent.*", RegexOptions.IgnoreCase);
            Regex powerWareRegex = new Regex(".*Powerware.*", RegexOptions.IgnoreCase);
            Regex apcRegex1 = new Regex(".*APC .*", RegexOptions.IgnoreCase);
            Regex snmpRegex = new Regex(".*SNMP.*", RegexOptions.IgnoreCase);

            if (webSnmpManageMentCardRegex.Match(devSysDescr).Success || masterSwitchRegex.Match(devSysDescr).Success || powerWareRegex.Match(devSysDescr).Success
                || apcRegex.Match(devSysDescr).Success || apcRegex1.Match(devSysDescr).Success && snmpRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// returns true if sysdescr is Macintosh
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if jetdirect, <b>false</b> otherwise.</returns>
        private static bool DeviceIsMac(string devSysDescr)
        {
            Regex macRegex = new Regex(".*Macintosh.*", RegexOptions.IgnoreCase);
            if (macRegex.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if sysdescr is Top tools print card.
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if Top tools remote card, <b>false</b> otherwise.</returns>
        private static bool DeviceIsTopToolsRemoteCard(string devSysDescr)
        {
            Regex topToolsRemoteCard = new Regex(".*D6028A.*", RegexOptions.IgnoreCase);
            if (topToolsRemoteCard.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if sysdescr is Tape Lib REmote Card printer.
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if Tape Lib Remote Card, <b>false</b> otherwise.</returns>
        private static bool DeviceIsTapeLibRemoteCard(string devSysDescr)
        {
            Regex tapeLibRemoteCard = new Regex(".*HP Tape Library Remote.*", RegexOptions.IgnoreCase);
            if (tapeLibRemoteCard.Match(devSysDescr).Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if sysdescr is Optical Lan Jukebox printer.
        /// </summary>
        /// <param name="devSysDescr">DevSysDescr string.</param>
        /// <returns><b>true</b> if Optical Lan Jukebox, <b>false</b> otherwise.</returns>
        private static bool DeviceIsOpticalLanJukebox(string devSysDescr)
        {
            Regex hpSsOpticalLanJuke = new Regex(".*Velvito Calmelix SureStore Optical LAN Jukebox.*", RegexOptions.IgnoreCase);
            Regex hpRegex = new Regex(".*Velvito Calmelix.*", RegexOptions.IgnoreCase);
            Regex opticalRegex = new Regex(".*Optical.*", RegexOptions.IgnoreCase);
            Regex jukeBoxRegex = new Regex(".*Jukebox.*", RegexOptions.IgnoreCase);
            if (hpSsOpticalLanJuke.Match(devSysDescr).Success || (hpRegex.Match(devSysDescr).Success && opticalRegex.Match(devSysDescr).Success && jukeBoxRegex.Match(devSysDescr).Success))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolve the device class for the device node
        /// </summary>
        /// <param name="dNode">The device node</param>
        /// <param name="response">The Snmp response object</param>
        private void ResolveDeviceClass(DeviceNode dNode, SnmpResults response)
        {
            if (ResolverHelper.ValidStringValue(dNode.DeviceClass))
            {
                return;
            }

            SnmpVar miscDevTypeVar = GetSnmpVar(Oid.OID_INSTANCE_NP_NPI_PAE_CLASS, response);
            string deviceClass;

            if (miscDevTypeVar != null)
            {
                string sub = miscDevTypeVar.Value.ToString();
                int deviceClassInt = int.Parse(sub);

                switch (deviceClassInt)
                {
                    case 1:
                        deviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                        break;
                    case 2:
                        deviceClass = DeviceClass.PTR_CLASS_PLOTTER.ToString();
                        break;
                    case 3:
                        deviceClass = DeviceClass.PTR_CLASS_INSTRUMENT.ToString();
                        break;
                    case 4:
                        deviceClass = DeviceClass.PTR_CLASS_SCANNER.ToString();
                        break;
                    case 5:
                        deviceClass = DeviceClass.PTR_CLASS_COPIER.ToString();
                        break;
                    case 6:
                        deviceClass = DeviceClass.PTR_CLASS_CDROM.ToString();
                        break;
                    case 7:
                        deviceClass = DeviceClass.PTR_CLASS_HUB.ToString();
                        break;
                    case 8:
                        deviceClass = DeviceClass.PTR_CLASS_BRIDGE.ToString();
                        break;
                    case 9:
                        deviceClass = DeviceClass.PTR_CLASS_WKSTN.ToString();
                        break;
                    case 10:
                        deviceClass = DeviceClass.PTR_CLASS_HP_PROJECTOR.ToString();
                        break;
                    default:
                        deviceClass = DeviceClass.PTR_CLASS_UNDEF.ToString();
                        break;
                }
            }
            else
            {
                deviceClass = dNode.DeviceClass == null ? DeviceClass.PTR_CLASS_UNDEF.ToString() : dNode.DeviceClass.ToString();
            }

            dNode.DeviceClass = deviceClass;
            if (deviceClass == DeviceClass.PTR_CLASS_SCANNER.ToString() && dNode.DeviceType != DeviceType.DEV_HP_SCANNER.ToString())
            {
                dNode.DeviceType = DeviceType.DEV_HP_SCANNER.ToString();
            }
        }

        /// <summary>
        /// Gets the appropriate legacy device name based on the node's attributes.
        /// </summary>
        /// <param name="dNode">The node to resolve the legacy device name for (note apple/non-jetdirect support.)</param>
        /// <returns>There is no 100% reliable way to do this; the device may not have a legacy identifier at all (in which case this method returns null.</returns>
        private string GetLegacyModel(DeviceNode dNode)
        {
            string toReturn = null;
            SnmpResults appleTalkResults = null;

            int checkclip = -1;
            try
            {
                if (dNode.DeviceId == -1)
                {
                    return null;
                }

                if (dNode.DeviceId == 1 && dNode.DeviceClass != null && checkclip.Equals(DeviceClass.PTR_CLASS_PLOTTER.ToString()))
                {
                    appleTalkResults = this.TrySnmpGetNextAtPort(dNode.AddressIpv4, dNode.SnmpCredential, -1, MultipleDeviceTechnology.None, this.GetAppleTalkOids());
                    if (appleTalkResults != null)
                    {
                        int appleTalkVal = -1;
                        SnmpVar appTalkVar = appleTalkResults[0];
                        if (appTalkVar.Value is int)
                        {
                            appleTalkVal = (int)appTalkVar.Value;
                        }

                        if (appleTalkVal != -1)
                        {
                            dNode.DeviceId = 10010;
                        }
                        else
                        {
                            dNode.DeviceId = 4;
                        }
                    }
                }

                if (dNode.DeviceId > -1)
                {
                    toReturn = LegacyDevice.TranslateDeviceID(dNode.DeviceId);
                }
            }
            catch (SocketException sockx)
            {
                this.tracer.Warning("Socket Exception in GetLegacyModel(),SocketErrorCode : " + sockx.SocketErrorCode, sockx);
                return null;
            }
            catch (CommunicationException commx)
            {
                this.tracer.Warning("CommunicationException in GetLegacyModel()", commx);
                return null;
            }

            return toReturn;
        }

        /// <summary>
        /// Determine whether the current device is third party (eg: non HP) 
        /// device type other than Eposon since Canon device responds with GdStatusId
        /// that includes MULTI-ENVIRONMENT needed by Moab if existing device
        /// </summary>
        /// <param name="dNode">The device node object</param>
        /// <returns>Flag whether the device is third party other than Eposon</returns>
        private bool IsNotThirdPartyDeviceOrIsEpson(DeviceNode dNode)
        {
            bool isThirdParty = false;
            if (DeviceType.DEV_TEK_PRINTER.ToString().Equals(dNode.DeviceType) || DeviceType.DEV_LEX_PRINTER.ToString().Equals(dNode.DeviceType) ||
                DeviceType.DEV_IBM_PRINTER.ToString().Equals(dNode.DeviceType) || DeviceType.DEV_CANON_PRINTER.ToString().Equals(dNode.DeviceType) ||
                DeviceType.DEV_XER_PRINTER.ToString().Equals(dNode.DeviceType) || DeviceType.DEV_KYO_PRINTER.ToString().Equals(dNode.DeviceType) ||
                DeviceType.DEV_RICOH.ToString().Equals(dNode.DeviceType) || DeviceType.DEV_KONICA.ToString().Equals(dNode.DeviceType) ||
                DeviceType.DEV_MINOLTA.ToString().Equals(dNode.DeviceType) || DeviceType.DEV_DELL.ToString().Equals(dNode.DeviceType) ||
                DeviceType.DEV_EPSON.ToString().Equals(dNode.DeviceType))
            {
                isThirdParty = true;
            }

            if (!isThirdParty || DeviceType.DEV_EPSON.ToString().Equals(dNode.DeviceType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine whether the response received is from an unknown or disconnected device, which requires an additional level of logic
        /// in order to be confident that we're actually dealing with a reachable device.
        /// </summary>
        /// <param name="response">the snmp response to interpret</param>
        /// <returns>true if the response indicates that the device is unknown.</returns>
        private bool DeviceIsUnknownOrDisconnected(SnmpResults response)
        {
            SnmpVar gdStatusIdVar = GetSnmpVar(Oid.OID_GD_STATUS_ID, response);
            if ((gdStatusIdVar != null) && (gdStatusIdVar.Value is string))
            {
                string gdStatusId = gdStatusIdVar.Value as string;
                if (gdStatusId != null && gdStatusId.Equals("unknown-disconnected", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}

using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using IXVEVO.Imaging.Wjp.Moab.Resolver;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Class used for discovering ALL Network Printers using WS-Discovery
    /// </summary>
    public class WSResolver : IDeviceMUMResolver
    {
        private const string WSManProxiedPluginName = "WSProxyNic";

        #region Protected/Private Members

        /// <summary>
        /// The object for performing WS-Discovery/Probe
        /// </summary>
        private IDiscovery wsDiscovery = null;

        /// <summary>
        /// The object for performing WS-Transfer/GETs
        /// </summary>
        private ITransfer wsTransfer = null;

        /// <summary>
        /// The object for performing tracing
        /// </summary>
        private static ITracer Tracer;

        /// <summary>
        /// If true, probe-matches for Proxies (ie. Printers connected to NIC at native USB ports) will be allowed
        /// and returned in NodeCollection. Otherwise, they will be skipped.
        /// </summary>
        private bool allowWSProxyDevices;

        /// <summary>
        /// If true, probe-matches for direct connect, NON-proxied Printers will be allowed and returned in NodeCollection.
        /// Otherwise, they will be skipped.
        /// </summary>
        private bool allowWSNetworkDevices = true;

        /// <summary>
        /// If true, the DSS call for adapted probe-matches will be skipped to save some processing time
        /// </summary>
        private bool skipDSSCallforAdaptedProbeMatch;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public WSResolver(IDiscovery wsDiscoveryComponent,
                            ITransfer wsTransferComponent,
                            bool allowWSNetworkDevices,
                            bool allowWSProxyDevices,
                            bool skipDSSCallforAdaptedProbeMatch)
        {
            this.wsDiscovery = wsDiscoveryComponent;
            this.wsTransfer = wsTransferComponent;
            this.allowWSNetworkDevices = allowWSNetworkDevices;
            this.allowWSProxyDevices = allowWSProxyDevices;
            this.skipDSSCallforAdaptedProbeMatch = skipDSSCallforAdaptedProbeMatch;
            Tracer = InstrumentationFactory.CreateTracer(typeof(WSResolver));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Probes the node via WS-Discovery and fills a device node for each valid probe-match
        /// </summary>
        /// <returns></returns>
        public NetworkNodeCollection ResolveNode(NetworkNode node, ref CredentialList creds)
        {
            Tracer.Debug("ResolveNode() - ENTRY");

            //object/vars
            NetworkNodeCollection nodeCol = null;

            //null check
            if (node == null || node.AddressIpv4 == null)
            {
                Tracer.Debug("ResolveNode() - " + ((node == null) ? "Node is null" : (node.AddressIpv4 == null) ? "Node's address is null" : "why did I come here, huh?"));
                return null;
            }

            //Step 1. Send a WS-Discovery (SOAP) Probe request
            System.Collections.ObjectModel.Collection<WSProbeResult> probeResults = wsDiscovery.MultiProbeAndAdapt(node.AddressIpv4, node.ProbeMatch, true, allowWSNetworkDevices, allowWSProxyDevices, skipDSSCallforAdaptedProbeMatch);

            //Step 2. For all valid probe-match, send Transfer-Get to each Printer
            foreach (WSProbeResult wsProbeResult in probeResults)
            {
                if (!wsProbeResult.IsValid)
                {
                    Tracer.Debug("ResolveNode() - Invalid probe result for " + node.AddressIpv4);
                    continue;//for
                }
                //Instantiate new node
                DeviceNode dNode = new DeviceNode(node);

                bool hasValidDevice = false;

                if (wsProbeResult.IsProxied == true)
                {
                    if (allowWSProxyDevices == false)
                    {
                        continue;//for
                    }
                    dNode.NumPorts = probeResults.Count;
                    if (wsProbeResult.IsLEDMDevice == true)
                    {
                        dNode.DeviceType = DeviceType.DEV_HP_LEDM_PROXY.ToString();
                    }
                    else
                    {
                        dNode.DeviceType = DeviceType.DEV_HP_PROXY.ToString();
                    }
                }
                else if (allowWSNetworkDevices == false)
                {
                    continue;//for
                }

                LoadDeviceNodeWithProbeMatchInfo(dNode, wsProbeResult.OriginalProbeMatch);
                LoadDeviceNodeWithProbeMatchInfo(dNode, wsProbeResult.AdaptedProbeMatch);

                #region Perform WS-Transfer GET
                bool performedWSTransferGet = false;
                IXPathNavigable probeMatchForDeviceWSTransferGet = wsProbeResult.ProbeMatchIXPathNavigable;
                if (probeMatchForDeviceWSTransferGet != null)
                {
                    XmlElement transferGetResult = this.wsTransfer.Get(probeMatchForDeviceWSTransferGet, creds, wsProbeResult.IsLEDMDevice);

                    if (transferGetResult != null)
                    {
                        //1.  If we haven't gotten values from the probe-matches, we need NIC Model from the 
                        //    transfer-get (at least).
                        if (String.IsNullOrEmpty(dNode.NicModel))
                        {
                            if (wsProbeResult.IsProxied)
                            {
                                dNode.NicModel = WSManProxiedPluginName;
                            }
                            else
                            {
                                //The device is non-proxied
                                if (wsProbeResult.IsLEDMDevice)
                                {
                                    //For an LEDM headless device the NIC model is taken
                                    //from the model number of the WS-Transfer GET
                                    dNode.NicModel = WSHelper.GetModelNumberFromTransferGet(transferGetResult);
                                }
                                else
                                {
                                    //If we're not proxied and not LEDM (headless), then we need to fill the value for the NIC model
                                    //from the original probe match. 
                                    dNode.NicModel = WSHelper.GetNicModelFromProbeMatch(wsProbeResult.OriginalProbeMatch.DocumentElement);
                                }

                                if (String.IsNullOrEmpty(dNode.NicModel))
                                {
                                    //If we still don't have the model at this point, we have a problem
                                    Tracer.Debug("ResolveNode() - Unable to get Device's NICModel from probe-match and WS-Transfer GET");
                                    continue;
                                }
                            }
                        }

                        //2.  Get Manufacturer from the WS-Tansfer GET Response,  if it's not already set.
                        if (String.IsNullOrEmpty(dNode.DeviceManufacturer))
                        {
                            dNode.DeviceManufacturer = IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.WSHelper.GetManufacturerFromTransferGet(transferGetResult);
                        }

                        //3.  Serial Number, if not already set.
                        if (String.IsNullOrEmpty(dNode.SerialNum))
                        {
                            dNode.SerialNum = IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.WSHelper.GetSerialNumberFromTransferGet(transferGetResult);

                        }

                        //4.  Get modelnumber, if not already set.
                        if (String.IsNullOrEmpty(dNode.ModelNum))
                        {
                            dNode.ModelNum = IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.WSHelper.GetModelNumberFromTransferGet(transferGetResult);
                        }

                        //5.  Add "IXVEVO" as default manufacturer for NIC as fallback (There is no equivalent OID for NIC MFG using WSMAN)
                        if (String.IsNullOrEmpty(dNode.NicManufacturer))
                        {
                            dNode.NicManufacturer = "IXVEVO";
                        }

                        //6.  Store the GET response with the device.  This KILLS PERFORMANCE
                        XmlDocument tempTransferGetResponse = new XmlDocument();
                        tempTransferGetResponse.LoadXml(transferGetResult.OuterXml);
                        dNode.WSTransferGet = tempTransferGetResponse;

                        //7. Process results from AdaptedProbe-match if necessary
                        if (wsProbeResult.AdaptedProbeMatch != null)
                        {
                            //save for use by PnP
                            dNode.AdaptedProbeMatch = wsProbeResult.AdaptedProbeMatch;
                            dNode.Uuid = IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.WSHelper.GetDeviceIdFromAdaptedProbeMatch(wsProbeResult.AdaptedProbeMatch.DocumentElement);
                        }

                        performedWSTransferGet = true;
                    }
                    else
                    {
                        Tracer.Debug("ResolveNode() - Not able to get WS-Transfer GET for " + node.AddressIpv4);
                    }
                }

                if (performedWSTransferGet)
                {
                    dNode.ProbeMatch = wsProbeResult.OriginalProbeMatch;

                    if (nodeCol == null)
                    {
                        nodeCol = new NetworkNodeCollection();
                    }
                    dNode.Protocol = "WSMAN";
                    nodeCol.Add(dNode);
                }
                #endregion //Perform WS-Transfer GET
            }
            Tracer.Debug("ResolveNode() - EXIT");
            return nodeCol;
        }
        #endregion //Public Methods

        #region Private/"Internal" Helper Methods

        private void LoadDeviceNodeWithProbeMatchInfo(DeviceNode deviceNode, XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                return;
            }

            IXPathNavigable probeMatchAsXPathNavigable = xmlDoc.DocumentElement;
            if (probeMatchAsXPathNavigable != null)
            {
                //This just loads information from the probe match.  Values already set are kept.

                //3.  Get MAC Address
                if (String.IsNullOrEmpty(deviceNode.AddressMac))
                {
                    deviceNode.AddressMac = WSHelper.GetHardwareAddressStringFromProbeMatch(probeMatchAsXPathNavigable);
                    if (deviceNode.AddressMac != null)
                    {
                        //discovered MAC addresses must be free of separator chars to interface with other data sources
                        deviceNode.AddressMac = deviceNode.AddressMac.Replace(":", "");
                    }
                }

                //2.  Port
                if (deviceNode.Port == -1)
                {
                    deviceNode.Port = WSHelper.GetPositionFromProbeMatch(probeMatchAsXPathNavigable);
                    if (deviceNode.Port == -1)
                    {
                        deviceNode.Port = (int)JetDirectPort.PORT_1;
                    }
                }

                //5.  Get Device Model
                if (String.IsNullOrEmpty(deviceNode.DeviceModel))
                {
                    deviceNode.DeviceModel = WSHelper.GetDeviceModelFromProbeMatch(probeMatchAsXPathNavigable);
                }

                //6.  Model from "deviceId"
                string deviceIdString = WSHelper.GetDeviceIdStringFromProbeMatch(probeMatchAsXPathNavigable);
                if (deviceIdString != null)
                {
                    if (String.IsNullOrEmpty(deviceNode.DeviceModel))
                    {
                        deviceNode.DeviceModel = ResolverHelper.ExtractModelString(deviceIdString);
                    }

                    //7.  Get Manufacturer from "deviceId"
                    if (String.IsNullOrEmpty(deviceNode.DeviceManufacturer))
                    {
                        deviceNode.DeviceManufacturer = ResolverHelper.ExtractMfgString(deviceIdString);
                    }
                }
                //8.  Get NIC Version
                if (String.IsNullOrEmpty(deviceNode.NicVersion))
                {
                    deviceNode.NicVersion = WSHelper.GetNicFirmwareVersionFromProbeMatch(probeMatchAsXPathNavigable);
                }

                //9.  Get Printer Firmware Version
                if (String.IsNullOrEmpty(deviceNode.PrinterFirmwareVersion))
                {
                    deviceNode.PrinterFirmwareVersion = WSHelper.GetDeviceFirmwareVersionFromProbeMatch(probeMatchAsXPathNavigable);
                }

                //11. Device class 'printer'
                if (String.IsNullOrEmpty(deviceNode.DeviceClass))
                {
                    deviceNode.DeviceClass = DeviceClass.PTR_CLASS_PRINTER.ToString();
                }

                //12  DevType - DEV_HP_JETDIRECT
                if (String.IsNullOrEmpty(deviceNode.DeviceType))
                {
                    deviceNode.DeviceType = DeviceType.DEV_HP_JETDIRECT.ToString();
                }
            }
        }
        #endregion // Private/"Internal" Helper Methods
    }
}

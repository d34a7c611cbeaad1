using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Sdk.Core;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using System.Management;
using DiscoveryWCF;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Implementation of IEventListener to receive discovery related events, constructs a PrinterIdentificationTicket from the
    /// resolved device node event and passes the tickets on to the client callback in batches
    /// </summary>
    internal partial class DiscoveryAgent : IEventListener
    {
        #region Members

        static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryAgent));

        delegate void NodesResolved(PrinterIdentificationTicketCollection ticket);
        delegate void DiscoveryCompleted(Guid discoveryId, DiscoveryResult result, int totalCount);
        List<IEventSubscription> _eventDiscoveryList;

        IndyDiscovery _discovery;

        PrinterIdentificationTicketCollection _tickets;
        PrinterIdentificationTicketCollection _ticketsCopy;
        NodesResolved _nodesResolvedDelegate;
        DiscoveryCompleted _discoveryCompletedDelegate;
        IDiscoveryObject _callBackObject;
        int _notificationSlicingValue;
        #endregion

        public IndyDiscovery DiscoveryInstance { get { return _discovery; } }

        public DiscoveryAgent(IDiscoveryObject clientCallBackObject, int notificationSlicingCount)
        {
            _callBackObject = clientCallBackObject;
            _notificationSlicingValue = notificationSlicingCount;
            Initialize();
        }
        /// <summary>
        /// Will be called when either an EventDiscoveryComplete or a EventDiscoveryDeviceResolved
        /// is received. Transforms the resolved device node into a PrinterIdentificationTicket and fires
        /// the callbacks once a batch is full or the discovery has completed.
        /// </summary>
        /// <param name="evt">Event to be handled</param>
        public void OnEvent(IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Event evt)
        {
            if (evt is EventDiscoveryComplete)
            {
                lock (this)
                {
                    _tracer.Debug("OnEvent() - EventDiscoveryComplete - start cleanup");

                    // Step 1: stop listening to the discovery
                    StopListeningToEvents();

                    // Step 2: Before we trigger the discovery complete callback we need to fire
                    //          a last time with the remaining device in the ticket list, otherwise
                    //          we might loose some count.
                    if (_tickets.Count > 0)
                    {
                        ThreadUtil.FireAndForget(_nodesResolvedDelegate, _tickets);
                        _tickets = new PrinterIdentificationTicketCollection();
                    }

                    EventDiscoveryComplete eventDiscoveryComplete = (EventDiscoveryComplete)evt;
                    
                    MultipleRequestsThreadSafe.OnComplete(eventDiscoveryComplete.GuidDiscovery);

                    // Step 3: call the discovery complete
                    DiscoveryResult eapDiscoResult = DiscoveryResult.Success;
                    switch (eventDiscoveryComplete.Result)
                    {
                        case IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryResult.Failure:
                            eapDiscoResult = DiscoveryResult.Failure;
                            break;
                        case IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryResult.Stopped:
                            eapDiscoResult = DiscoveryResult.Stopped;
                            break;
                        default:
                            eapDiscoResult = DiscoveryResult.Success;
                            break;
                    }
                    _tracer.Debug("OnEvent() - EventDiscoveryComplete - fire callback - GUID : " + eventDiscoveryComplete.GuidDiscovery + ", result : " + eapDiscoResult);
                    ThreadUtil.FireAndForget(_discoveryCompletedDelegate, eventDiscoveryComplete.GuidDiscovery, eapDiscoResult, _ticketsCopy.Count);
                    if (_ticketsCopy.Count > 0)
                    {
                        _ticketsCopy = new PrinterIdentificationTicketCollection();
                    }
                }
            }
            else if (evt is IXVEVO.Imaging.Wjp.Moabdevice.Client.EventDiscoveryDeviceResolved)
            {
                lock (this)
                {
                    IXVEVO.Imaging.Wjp.Moabdevice.Client.EventDiscoveryDeviceResolved resolved = evt as IXVEVO.Imaging.Wjp.Moabdevice.Client.EventDiscoveryDeviceResolved;
                    bool addDevice = true;

                    // quickly check that the device we are about to add is not a duplicate proxy printer
                    if (resolved.ResolvedDeviceNode != null && resolved.ResolvedDeviceNode.DeviceModel != null
                        && resolved.ResolvedDeviceNode.SerialNum != null && resolved.ResolvedDeviceNode.DeviceType != null)
                    {
                        foreach (PrinterIdentificationTicket ticket in _ticketsCopy)
                        {
                            if (ticket.ModelName == resolved.ResolvedDeviceNode.DeviceModel
                                && ticket.SerialNumber == resolved.ResolvedDeviceNode.SerialNum
                                && resolved.ResolvedDeviceNode.DeviceType.Contains("PROXY"))
                            {
                                addDevice = false;
                                break;
                            }
                        }
                    }

                    if (addDevice)
                    {
                        _tickets.Add(PopulateTicket(resolved.ResolvedDeviceNode));
                        _ticketsCopy.Add(PopulateTicket(resolved.ResolvedDeviceNode));
                    }

                    if (_tickets.Count == _notificationSlicingValue)
                    {
                        _tracer.Debug("OnEvent() - EventDiscoveryDeviceResolved - fire callback");
                        ThreadUtil.FireAndForget(_nodesResolvedDelegate, _tickets);
                        _tickets = new PrinterIdentificationTicketCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Fires the discovery complete callback directly, e.g. after a quick find or a request canceled before starting
        /// </summary>
        /// <param name="id">Guid of the discovery operation</param>
        /// <param name="result">Result of the discovery</param>
        /// <param name="totalCount">Number of devices found</param>
        public void SendDiscoveryComplete(Guid id, DiscoveryResult result, int totalCount)
        {
            _tracer.Debug("SendDiscoveryComplete() - EventDiscoveryComplete - fire callback - GUID : " + id + ", result : " + result);
            ThreadUtil.FireAndForget(_discoveryCompletedDelegate, id, result, totalCount);
        }

        public void StartListeningToEvents()
        {
            // Subscribe: Events of interest
            _tracer.Debug("StartListeningToEvents() - subscribe to core events");
            _discovery.EventRouter.SubscribeEvent(this, typeof(EventDiscoveryComplete));
            _discovery.EventRouter.SubscribeEvent(this, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.EventDiscoveryDeviceResolved));
        }

        public void StopListeningToEvents()
        {
            _tracer.Debug("StopListeningToEvents() - unsubscribe to core events");
            _discovery.EventRouter.UnsubscribeEvent(this, typeof(EventDiscoveryComplete));
            _discovery.EventRouter.UnsubscribeEvent(this, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.EventDiscoveryDeviceResolved));
        }

        /// <summary>
        /// Constructs a PrinterIdentificationTicket from a DeviceNode
        /// </summary>
        /// <param name="node">The node to use for population</param>
        /// <returns>A new PrinterIdentificationTicket</returns>
        private PrinterIdentificationTicket PopulateTicket(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceNode node)
        {
            PrinterIdentificationTicket ticket = new PrinterIdentificationTicket();

            ticket.IPv4Address = node.AddressIpv4.ToString();
            ticket.MacAddress = node.AddressMac;
            ticket.DiscoveryID = node.GuidDiscovery;
            ticket.HostName = node.Hostname;
            ticket.SerialNumber = node.SerialNum;
            ticket.ModelName = node.DeviceModel;
            ticket.BitronicsId = node.BitronicsId;
            ticket.DeviceClass = node.DeviceClass;
            ticket.DeviceType = node.DeviceType;
            ticket.DeviceManufacturer = node.DeviceManufacturer;
            ticket.GdStatusId = node.GdStatusId;
            ticket.IpPrintPort = node.IpPrintPort;
            ticket.NicModel = node.NicModel;
            ticket.NicVersion = node.NicVersion;
            ticket.NicManufacturer = node.NicManufacturer;
            ticket.NumberOfPorts = node.NumPorts;
            ticket.PrinterFirmwareVersion = node.PrinterFirmwareVersion;
            ticket.Port = node.Port;
            ticket.ResourceMibId = node.ResMibId;
            ticket.ModelNumber = node.ModelNum;
            ticket.SnmpPort = node.SnmpPort;
            ticket.SnmpState = node.SnmpState;
            ticket.StandardPrinterId = node.StandardPrinterId;
            ticket.StandardPrinterMib = node.StdPrinterMib;
            ticket.SystemDescription = node.SysDesc;
            ticket.SytemName = node.SysName;
            ticket.DownloadImageState = node.DownloadImageState;
            ticket.ResolvedOids = node.ResolvedOids;

            _tracer.Debug("PopulateTicket - SystemUpTime is {0}", node.SysUpTime);
            return ticket;
        }

    }
}

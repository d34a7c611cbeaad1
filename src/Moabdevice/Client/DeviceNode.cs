/*
 * Holds the properties gathered about one discovered device, on top of the NetworkNode state it
 * inherits, as plain get/set pairs over private fields. Strings start null; most integer fields
 * (device id, the ports, SNMP state, download image state) start at -1, while numPorts starts at
 * 0. The copy constructor and Copy move the same set of device fields and hand the node to
 * NetworkNode for the inherited part. Equals compares these fields first and only then defers to
 * NetworkNode's comparison. The three XmlDocument fields are NonSerialized, so formatter
 * serialization drops them while the other fields travel with the object.
 */
using System;
using System.Xml;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// Base class for a device being represented as a node in the discovery tree
	/// </summary>
	/// 
	[Serializable]
	public class DeviceNode : NetworkNode
	{
		/// <summary>
		/// -1 stands for an id that has not been set, so 0 stays a usable value; the copy
		/// constructor, Copy and Equals all include it.
		/// </summary>
		private int deviceId = -1;
        private string bitronicsId;
        /// <summary>
        /// Kept as given, never cloned; Equals compares it through the protected Credential
        /// overload at the end of the class.
        /// </summary>
        private Credential snmpCredential;
        private string deviceClass;
        private string deviceModel;
        private string deviceType;
        private string deviceManufacturer;
        private string gdStatusId;
        private bool httpSupported;
        /// <summary>
        /// -1 until a value is assigned; ToString does not print it, only the Port value below.
        /// </summary>
        private int ipPrintPort = -1;
        private string moeNameLastDiscoverTime;
        private string nicModel;
        private string nicVersion;
        private string nicManufacturer;
        private string npNpiPaeClass;
        private string npNpiPaeId;
        /// <summary>
        /// Unlike the port fields this one defaults to 0, so an unset count and a real count of
        /// zero look the same.
        /// </summary>
        private int numPorts;
        private string printerFirmwareVersion;
        /// <summary>
        /// The one port value ToString prints, so a node whose port was never set shows "Device
        /// Port: -1".
        /// </summary>
        private int port = -1;
        private string resMibId;   
        private string scannerScnModel;
        private string modelNum;
        private string serialNum;
        /// <summary>
        /// Both SNMP integers start at -1, and Equals compares them as plain ints, so two nodes
        /// that never set them still match on these fields.
        /// </summary>
        private int snmpPort = -1;
        private int snmpState = -1;
        private string standardPrinterId;
        private bool stdPrinterMib;
        private string sysDesc;
        private string sysName;
        private string sysUpTime;
		private int downloadImageState = -1;
		/// <summary>
		/// NonSerialized makes formatter serialization skip this document, so a deserialized node
		/// has it as null; the same holds for the two documents that follow.
		/// </summary>
		[NonSerialized]
        private XmlDocument wsTransferGet;
		[NonSerialized]
        private XmlDocument probeMatch;
		[NonSerialized]
        private XmlDocument adaptedProbeMatch;
		/// <summary>
		/// Compared with the string == operator in Equals, which is a case-sensitive value
		/// comparison.
		/// </summary>
		private string uuid;
		/// <summary>
		/// The copy constructor and Copy assign this reference directly, so both nodes then share
		/// one dictionary and a change made through one shows in the other.
		/// </summary>
		private Dictionary<string, string> resolvedOids;



        /// <summary>
		/// This is actually the unique product id of the device.
		/// The Bitronics id are identifies of the device in terms of internals
		/// like amount of memory etc.
		/// </summary>
		public string BitronicsId
        {
            get { return bitronicsId; }
            set { bitronicsId = value; }
        }

        /// <summary>
        /// Snmp credential
        /// </summary>
        public IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Credential SnmpCredential
        {
            // The getter hands out the stored object itself, so changes made through it affect
            // this node.
            get { return snmpCredential; }
            set { snmpCredential = value; }
        }

        /// <summary>
        /// Device class descriptor
        /// </summary>
        public string DeviceClass
        {
            get { return deviceClass; }
            set { deviceClass = value; }
        }

        /// <summary>
        /// Device model name
        /// </summary>
        public string DeviceModel
        {
            get { return deviceModel; }
            set { deviceModel = value; }
        }

        /// <summary>
        /// The device ID which is the integer with the IP or
		/// the combination of the vendor ID, model ID and serial NUM.
        /// </summary>
        public int DeviceId
        {
            // Returns -1 when nothing has been assigned.
            get { return deviceId; }
            set { deviceId = value; }
        }

        /// <summary>
        /// Device type string ie: DEVICE_TYPE_PRINTER_SINGLE_HOP_IP
        /// </summary>
        public string DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        /// <summary>
        /// Device manufacturer string
        /// </summary>
        public string DeviceManufacturer
        {
            get { return deviceManufacturer; }
            set { deviceManufacturer = value; }
        }

        /// <summary>
        /// Gd device status identifier
        /// </summary>
        public string GdStatusId
        {
            get { return gdStatusId; }
            set { gdStatusId = value; }
        }

        /// <summary>
        /// True if HTTP is supported
        /// </summary>
        public bool HttpSupported
        {
            get { return httpSupported; }
            set { httpSupported = value; }
        }

        /// <summary>
        /// Ip print port
        /// </summary>
        public int IpPrintPort
        {
            get { return ipPrintPort; }
            set { ipPrintPort = value; }
        }

        /// <summary>
        /// MOE last discovery time stamp
        /// </summary>
        public string MoeNameLastDiscoverTime
        {
            get { return moeNameLastDiscoverTime; }
            set { moeNameLastDiscoverTime = value; }
        }

        /// <summary>
        /// Nic model
        /// </summary>
        public string NicModel
        {
            get { return nicModel; }
            set { nicModel = value; }
        }

        /// <summary>
        /// Nic version
        /// </summary>
        public string NicVersion
        {
            get { return nicVersion; }
            set { nicVersion = value; }
        }

        /// <summary>
        /// Nic manufacturer
        /// </summary>
        public string NicManufacturer
        {
            get { return nicManufacturer; }
            set { nicManufacturer = value; }
        }

        /// <summary>
        /// Nic npni Pae class
        /// </summary>
        public string NpNpiPaeClass
        {
            get { return npNpiPaeClass; }
            set { npNpiPaeClass = value; }
        }

        /// <summary>
        /// Nic Npni PaeId
        /// </summary>
        public string NpNpiPaeId
        {
            get { return npNpiPaeId; }
            set { npNpiPaeId = value; }
        }

        /// <summary>
        /// Number of printer ports
        /// </summary>
        public int NumPorts
        {
            get { return numPorts; }
            set { numPorts = value; }
        }

        /// <summary>
        /// Printer firmware version
        /// </summary>
        public string PrinterFirmwareVersion
        {
            get { return printerFirmwareVersion; }
            set { printerFirmwareVersion = value; }
        }

        /// <summary>
        /// Port number
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Resolution mib id
        /// </summary>
        public string ResMibId
        {
            get { return resMibId; }
            set { resMibId = value; }
        }

        /// <summary>
        /// Scanner identifier
        /// </summary>
        public string ScannerScnModel
        {
            get { return scannerScnModel; }
            set { scannerScnModel = value; }
        }

        /// <summary>
        /// Model number
        /// </summary>
        public string ModelNum
        {
            get { return modelNum; }
            set { modelNum = value; }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNum
        {
            get { return serialNum; }
            set { serialNum = value; }
        }

        /// <summary>
        /// Snmp port
        /// </summary>
        public int SnmpPort
        {
            get { return snmpPort; }
            set { snmpPort = value; }
        }

        /// <summary>
        /// Snmp state
        /// </summary>
        public int SnmpState
        {
            get { return snmpState; }
            set { snmpState = value; }
        }

        /// <summary>
        /// Standard printer identifier
        /// </summary>
        public string StandardPrinterId
        {
            get { return standardPrinterId; }
            set { standardPrinterId = value; }
        }

        /// <summary>
        /// Standard printer mib
        /// </summary>
        public bool StdPrinterMib
        {
            get { return stdPrinterMib; }
            set { stdPrinterMib = value; }
        }

        /// <summary>
        /// Printer description
        /// </summary>
        public string SysDesc
        {
            get { return sysDesc; }
            set { sysDesc = value; }
        }

        /// <summary>
        /// Host name of the printer
        /// </summary>
        public string SysName
        {
            get { return sysName; }
            set { sysName = value; }
        }

        /// <summary>
        /// System Up Time
        /// </summary>
        public string SysUpTime
        {
            get { return sysUpTime; }
            set { sysUpTime = value; }
        }

        /// <summary>
        /// Download image state
        /// </summary>
        public int DownloadImageState
        {
            get { return downloadImageState; }
            set { downloadImageState = value; }
        }

		/// <summary>
		/// XML document containing WS Transfer get results.
		/// </summary>
		public XmlDocument WSTransferGet
		{
			// Returns the live document held by this node, not a copy; after deserialization this
			// is null because the backing field is not serialized.
			get { return wsTransferGet; }
			set { wsTransferGet = value; }
		}

		/// <summary>
		/// XML document containing WS Discovery Probe Match results.
		/// </summary>
		public XmlDocument WSProbeMatch
		{
			// Same storage rules as WSTransferGet: live reference, null after deserialization.
			get { return probeMatch; }
			set { probeMatch = value; }
		}

		/// <summary>
		/// XML document containing adapted WS Discovery Probe Match results.
		/// </summary>
		public XmlDocument AdaptedProbeMatch
		{
			get { return adaptedProbeMatch; }
			set { adaptedProbeMatch = value; }
		}

		/// <summary>
		/// Web Services UUID used for identify a device.
		/// </summary>
		public string Uuid
		{
			get { return uuid; }
			set { uuid = value; }
		}

		/// <summary>
		/// Resolved oids
		/// </summary>
		public Dictionary<string, string> ResolvedOids
		{
			// May be null when never set; callers must check before reading keys.
			get { return resolvedOids; }
			set { resolvedOids = value; }
		}

        /// <summary>
		/// Copy constructor
		/// </summary>
        public DeviceNode(DeviceNode deviceNode)
			: base(deviceNode)
        {
			// base(deviceNode) has already copied the NetworkNode part before these lines run.
			// Most values are read through the source's properties, while the XML fields and uuid
			// are read from its fields directly, which this class may do on another instance. A
			// null deviceNode fails before this body is reached, since the base call receives it
			// first.
			bitronicsId              = deviceNode.BitronicsId;
            snmpCredential           = deviceNode.SnmpCredential;
            deviceClass              = deviceNode.DeviceClass;
            deviceModel              = deviceNode.DeviceModel;
            deviceId                 = deviceNode.DeviceId;
            deviceType               = deviceNode.DeviceType;
            deviceManufacturer       = deviceNode.DeviceManufacturer;
            gdStatusId               = deviceNode.GdStatusId;
            httpSupported            = deviceNode.HttpSupported;
            ipPrintPort              = deviceNode.IpPrintPort;
            moeNameLastDiscoverTime  = deviceNode.MoeNameLastDiscoverTime;
            nicModel                 = deviceNode.NicModel;
            nicVersion               = deviceNode.NicVersion;
            nicManufacturer          = deviceNode.NicManufacturer;
            npNpiPaeClass            = deviceNode.NpNpiPaeClass;
            npNpiPaeId               = deviceNode.NpNpiPaeId;
            numPorts                 = deviceNode.NumPorts;
            printerFirmwareVersion   = deviceNode.PrinterFirmwareVersion;
            port                     = deviceNode.Port;
            resMibId                 = deviceNode.ResMibId;
            scannerScnModel          = deviceNode.ScannerScnModel;
            modelNum                 = deviceNode.ModelNum;
            serialNum                = deviceNode.SerialNum;
            snmpPort                 = deviceNode.SnmpPort;
            snmpState                = deviceNode.SnmpState;
            standardPrinterId        = deviceNode.StandardPrinterId;
            stdPrinterMib            = deviceNode.StdPrinterMib;
            sysDesc                  = deviceNode.SysDesc;
            sysName                  = deviceNode.SysName;
            sysUpTime                = deviceNode.SysUpTime;
			// The three documents are copied in memory even though serialization skips them, and
			// the copy shares the same document objects with the source.
			wsTransferGet            = deviceNode.wsTransferGet;
			probeMatch               = deviceNode.probeMatch;
			adaptedProbeMatch        = deviceNode.adaptedProbeMatch;
			uuid                     = deviceNode.uuid;
			// Shared reference: the new node and the source point at the same dictionary.
			resolvedOids             = deviceNode.ResolvedOids;
        }

		/// <summary>
		/// Constructor.
		/// </summary>
        public DeviceNode(NetworkNode node)
            : base(node)
        {
        }

		/// <summary>
		/// Default constructor.
		/// </summary>
        public DeviceNode()
        {
        }

        /// <summary>
		/// String representation.
		/// </summary>
		public override string ToString()
		{
            // Builds a multi-line text, one labelled value per line, with null strings shown as
            // empty and integers printed as numbers.
            string deviceString = "Device Model: " + (deviceModel == null ? "" : deviceModel) + "\n";
            deviceString += "Device Port: " + port.ToString() + "\n";
            deviceString += "Device Class: " + (deviceClass == null ? "" : deviceClass) + "\n";
            deviceString += "Device Type: " + (deviceType == null ? "" : deviceType) + "\n";
            deviceString += "Device Manufacturer: " + (deviceManufacturer == null ? "" : deviceManufacturer) + "\n";
            deviceString += "Printer Firmware Version: " + (printerFirmwareVersion == null ? "" : printerFirmwareVersion) + "\n";
            deviceString += "NIC Model: " + (nicModel == null ? "" : nicModel) + "\n";
            deviceString += "NIC Manufacturer: " + (nicManufacturer == null ? "" : nicManufacturer) + "\n";
            deviceString += "NIC Version: " + (nicVersion == null ? "" : nicVersion) + "\n";
            deviceString += "Serial Number: " + (serialNum == null ? "" : serialNum) + "\n";
            deviceString += "Model Number: " + (modelNum == null ? "" : modelNum) + "\n";
            deviceString += "Number of Ports: " + numPorts.ToString() + "\n";
            deviceString += "Standard MIB Compliant: " + stdPrinterMib.ToString() + "\n";
            // This line has no null check, but concatenating a null string adds nothing, so the
            // output matches the guarded lines.
            deviceString += "MoeNameLastDiscoverTime: " + moeNameLastDiscoverTime + "\n";
            // A missing document prints the word null, while a missing string prints nothing, so
            // the two cases can be told apart in the text.
            deviceString += "WSTransferGet: " + (wsTransferGet == null ? "null" : wsTransferGet.ToString()) + "\n";
            deviceString += "WSProbeMatch: " + (probeMatch == null ? "null" : probeMatch.ToString()) + "\n";
			deviceString += "AdaptedProbeMatch: " + (adaptedProbeMatch == null ? "null" : adaptedProbeMatch.ToString()) + "\n";
			deviceString += "Uuid: " + (uuid == null ? "" : uuid) + "\n";
            // NetworkNode's own text is appended last, after the device lines.
            deviceString += base.ToString();
			return deviceString;
		}

        /// <summary>
        /// Copies another device node to this one
        /// </summary>
        /// <param name="deviceNode">Device node to be copied</param>
        public void Copy(DeviceNode deviceNode)
        {
            // Overwrites this node in place with the other node's device fields, in the same order
            // as the copy constructor. deviceNode must not be null, because its properties are
            // read straight away.
            bitronicsId = deviceNode.BitronicsId;
            snmpCredential = deviceNode.SnmpCredential;
            deviceClass = deviceNode.DeviceClass;
            deviceModel = deviceNode.DeviceModel;
            deviceId = deviceNode.DeviceId;
            deviceType = deviceNode.DeviceType;
            deviceManufacturer = deviceNode.DeviceManufacturer;
            gdStatusId = deviceNode.GdStatusId;
            httpSupported = deviceNode.HttpSupported;
            ipPrintPort = deviceNode.IpPrintPort;
            moeNameLastDiscoverTime = deviceNode.MoeNameLastDiscoverTime;
            nicModel = deviceNode.NicModel;
            nicVersion = deviceNode.NicVersion;
            nicManufacturer = deviceNode.NicManufacturer;
            npNpiPaeClass = deviceNode.NpNpiPaeClass;
            npNpiPaeId = deviceNode.NpNpiPaeId;
            numPorts = deviceNode.NumPorts;
            printerFirmwareVersion = deviceNode.PrinterFirmwareVersion;
            port = deviceNode.Port;
            resMibId = deviceNode.ResMibId;
            scannerScnModel = deviceNode.ScannerScnModel;
            modelNum = deviceNode.ModelNum;
            serialNum = deviceNode.SerialNum;
            snmpPort = deviceNode.SnmpPort;
            snmpState = deviceNode.SnmpState;
            standardPrinterId = deviceNode.StandardPrinterId;
            stdPrinterMib = deviceNode.StdPrinterMib;
            sysDesc = deviceNode.SysDesc;
            sysName = deviceNode.SysName;
            sysUpTime = deviceNode.SysUpTime;
			wsTransferGet = deviceNode.wsTransferGet;
			probeMatch = deviceNode.probeMatch;
			adaptedProbeMatch = deviceNode.adaptedProbeMatch;
			uuid = deviceNode.uuid;
			resolvedOids = deviceNode.ResolvedOids;
            // The NetworkNode part is copied last, after all device fields are set.
            base.Copy(deviceNode);
        }

        /// <summary>
		/// Checks for device node equality.
		/// </summary>
		/// <param name="deviceNode">The right operand.</param>
		/// <returns>True if the device nodes are equal, false otherwise.</returns>
		public bool Equals(DeviceNode deviceNode)
		{
            // Starts false so that any mismatch in the condition below leaves the result false.
            bool equal = false;
			// The two-argument Equals calls compare the reference-typed fields and tolerate nulls
			// on the Credential pair, which resolves to the protected overload below. The
			// value-typed fields use their own Equals. Because the whole test is joined with &&,
			// it stops at the first field that differs. deviceNode must not be null, since its
			// properties are read here.
			if (    Equals(bitronicsId, deviceNode.BitronicsId)
                 && Equals(snmpCredential, deviceNode.SnmpCredential)
                 && Equals(deviceClass, deviceNode.DeviceClass)
                 && Equals(deviceModel, deviceNode.DeviceModel)
                 && deviceId.Equals(deviceNode.DeviceId)
                 && Equals(deviceType, deviceNode.DeviceType)
                 && Equals(deviceManufacturer, deviceNode.DeviceManufacturer)
                 && Equals(gdStatusId, deviceNode.GdStatusId)
                 && httpSupported.Equals(deviceNode.HttpSupported)
                 && ipPrintPort.Equals(deviceNode.IpPrintPort)
                 && Equals(moeNameLastDiscoverTime, deviceNode.MoeNameLastDiscoverTime)
                 && Equals(nicModel, deviceNode.NicModel)
                 && Equals(nicVersion, deviceNode.NicVersion)
                 && Equals(nicManufacturer, deviceNode.NicManufacturer)
                 && Equals(npNpiPaeClass, deviceNode.NpNpiPaeClass)
                 && Equals(npNpiPaeId, deviceNode.NpNpiPaeId)
                 && numPorts.Equals(deviceNode.NumPorts)
                 && Equals(printerFirmwareVersion, deviceNode.PrinterFirmwareVersion)
                 && port.Equals(deviceNode.Port)
                 && Equals(resMibId, deviceNode.ResMibId)
                 && Equals(scannerScnModel, deviceNode.ScannerScnModel)
                 && Equals(modelNum, deviceNode.ModelNum)
                 && Equals(serialNum, deviceNode.SerialNum)
                 && snmpPort.Equals(deviceNode.SnmpPort)
                 && snmpState.Equals(deviceNode.SnmpState)
                 && Equals(standardPrinterId, deviceNode.StandardPrinterId)
                 && stdPrinterMib.Equals(deviceNode.StdPrinterMib)
                 && Equals(sysDesc, deviceNode.SysDesc)
                 && Equals(sysName, deviceNode.SysName)
                 && Equals(sysUpTime, deviceNode.SysUpTime)
				 && Equals(wsTransferGet, deviceNode.wsTransferGet)
				 && Equals(probeMatch, deviceNode.probeMatch)
				 && Equals(adaptedProbeMatch, deviceNode.adaptedProbeMatch)
				 && uuid == deviceNode.uuid)
			{
                equal = true;
			}
            else
            {
                equal = false;
            }

            // Returns early so the NetworkNode comparison runs only when every device field
            // matched.
            if (!equal) return equal;

            // With all device fields equal, NetworkNode's comparison of the inherited state
            // decides the result.
            equal = base.Equals(deviceNode);

			return equal;
		}

        /// <summary>
        /// Checks for credential equality.
        /// </summary>
        /// <param name="cred1">The first operand.</param>
        /// <param name="cred2">The second operand.</param>
        /// <returns>True if credentials are equal, false otherwise.</returns>
        protected bool Equals(Credential cred1, Credential cred2)
        {
            // Null handling comes first: two nulls count as equal and exactly one null as unequal,
            // so cred1.Equals below is only reached with both present. Example: (null, null) gives
            // true, and (null, c) gives false.
            if (cred1 == null || cred2 == null)
            {
                if (cred1 == null && cred2 == null) return true;
                else return false;
            }

            // Both are non-null here, so the result is whatever Credential's own Equals reports.
            return cred1.Equals(cred2);
        }    
	}
}

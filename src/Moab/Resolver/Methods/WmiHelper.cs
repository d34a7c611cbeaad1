/*
 * Wraps WMI results in small read-only objects: a network adapter's first IP address and MAC
 * address, a Plug and Play printer device's ID, port name and port type, and an installed
 * printer's name, driver and port. Each constructor reads the properties it needs from a
 * ManagementBaseObject once; the PnP and printer wrappers first reject objects whose
 * CreationClassName is another WMI class. For DOT4 devices the port is not in the object, so
 * WmiPnpEntity reads it from the registry through StdRegProv, reusing a ManagementScope passed in
 * by the caller when there is one.
 */
using System;
using System.Management;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    public class WmiNetworkAdapterConfiguration
    {
        private string ipAddress = null;
        private string macAddress = null;

        public WmiNetworkAdapterConfiguration(ManagementBaseObject o)
        {
            if (o == null)
            {
                throw new DiscoveryException("ManagementBaseObject cannot be NULL");
            }

            // IPAddress is a string array in WMI; only its first entry is kept, and a null or
            // empty array leaves IpAddress null.
            string[] array = (string[])o["IPAddress"];
            if (array != null && array.Length > 0)
            {
                ipAddress = array[0];
            }
            macAddress = (string)o["MACAddress"];
        }

        public string IpAddress
        {
            get { return ipAddress; }
        }

        public string MacAddress
        {
            get { return macAddress; }
        }
    }

    public class WmiPnpEntity
    {
        string deviceName = null;
        string deviceId = null;
        string portName = null;
        PortType portType;

        public string DeviceName
        {
            get { return deviceName; }
        }

        public string DeviceId
        {
            get { return deviceId; }
        }

        public string PortName
        {
            get { return portName; }
        }

        public PortType PortType
        {
            get { return portType; }
        }

        /// <summary>
        /// The DeviceID prefix chooses the parser. Example:
        /// USBPRINT\Model\7&amp;1a&amp;0&amp;USB001 splits on backslashes into three parts, giving
        /// deviceId "Model", then the third part splits on '&amp;' into four, giving portName
        /// "USB001". An LPT or USB ID with too few parts returns without an exception, leaving the
        /// strings null and portType at its default; an unknown prefix throws WrongKindOfEntity.
        /// </summary>
        public WmiPnpEntity(Computer computer, ManagementBaseObject o, ManagementScope scope)
        {
            if (((string)o["CreationClassName"]) != "Win32_PnPEntity")
            {
                throw new NotAnEntity();
            }
            string id = (string)o["DeviceID"];
            this.deviceName = (string)o["Name"];
            // portname is part of the device ID
            // LPT
            if (id.StartsWith("LPTENUM"))
            {
                string[] stringArray = id.Split('\\');
                if (stringArray.Length > 2)
                {
                    // Break into LPTENUM\serial\usb&strings 
                    this.deviceId = stringArray[1];
                    string[] portInfo = stringArray[2].Split('&');
                    if (portInfo.Length > 3)
                    {
                        // The fourth &-part carries a dot suffix, e.g. LPT1.4 gives portName LPT1;
                        // a fourth part with no dot throws WrongKindOfEntity.
                        string[] portIdStrings = portInfo[3].Split('.');
                        if (portIdStrings.Length > 1)
                        {
                            this.portName = portIdStrings[0];
                            this.portType = PortType.LPT;
                            return;
                        }
                        else
                        {
                            throw new WrongKindOfEntity();
                        }
                    }
                }
            }
            // USB
            else if (id.StartsWith("USBPRINT"))
            {

                string[] stringArray = id.Split('\\');
                if (stringArray.Length > 2)
                {
                    this.deviceId = stringArray[1];
                    string[] portInfo = stringArray[2].Split('&');
                    if (portInfo.Length > 3)
                    {
                        this.portName = portInfo[3];
                        this.portType = PortType.USB;
                        return;
                    }

                }
            }
            // DOT4
            else if (id.StartsWith("DOT4PRT"))
            {
                // The registry lookup runs before the ID is split, so it happens even when the ID
                // then has fewer than three parts and deviceId stays null.
                this.portName = GetPort(computer,id,scope);
                portType = PortType.DOT4;

                string[] stringArray = id.Split('\\');
                if (stringArray.Length > 2)
                {
                    this.deviceId = stringArray[1];
                    return;
                }
            }
            else
            {
                throw new WrongKindOfEntity();
            }
        }


        /// <summary>
        /// WMI object instances of Win32_PnPEntity don't have port names in them.  However
        /// the system keeps a "lookup table" in the registry that lets us go from an
        /// object to its port
        /// </summary>
        /// <returns></returns>
        private string GetPort(Computer computer, string id, ManagementScope scope)
        {
            ConnectionOptions options;

            // don't require new connection per GetPort call
            if (scope == null)
            {
                // Without a supplied scope a new connection to root\default is built and opened on
                // every call; credentials are set only for remote machines because WMI rejects
                // user credentials on local connections.
                options = new ConnectionOptions();
                if (computer.IsLocal == false)
                {
                    options.Username = computer.Username;
                    options.Password = computer.Password;
                }
                scope = new ManagementScope("\\\\" + computer.Name + "\\root\\default", options);
                scope.Connect();
            }
            ManagementBaseObject outParams = null;
            using (ManagementClass service = new ManagementClass(scope, new ManagementPath("\\\\" + computer.Name + "\\root\\default:StdRegProv"), null))
            {
                // get the inparameters object for this method
                // watch the case on the method name!!!!!!!!!!

                ManagementBaseObject inParams = service.GetMethodParameters("GetStringValue");

                // set value of the inparameters
                inParams["hDefKey"] = 0x80000002;
                // The key is the device's Enum entry, e.g.
                // SYSTEM\CurrentControlSet\Enum\DOT4PRT\...\Device Parameters, read from the root
                // chosen by hDefKey, and the value read is PortName.
                inParams["sSubKeyName"] = "SYSTEM\\CurrentControlSet\\Enum\\" + 
                    id + "\\Device Parameters";
                inParams["sValueName"] = "PortName";

                outParams = service.InvokeMethod("GetStringValue", inParams, null);
            }

            if (outParams != null)
            {
                // sValue holds the string read from the registry; if InvokeMethod returned
                // nothing, the port name is null.
                return (string)outParams["sValue"];
            }
            return null;
        }
    }

    public class WmiPrinter
    {
        string name = null;
        string driverName = null;
        string portName = null;

        public WmiPrinter(ManagementBaseObject o)
        {
            if (o == null)
            {
                throw new DiscoveryException("ManagementBaseObject cannot be NULL");
            }

            if (((string)o["CreationClassName"]) != "Win32_Printer")
            {
                throw new Win32PrinterException("Not a Win32_Printer Object");
            }
            this.name = (string)o["Name"];
            this.driverName = (string)o["DriverName"];
            // Only the text before the first colon is kept, e.g. "LPT1:" gives "LPT1", while a
            // port name with no colon is kept whole.
            string[] array = ((string)o["PortName"]).Split(':');
            if (array.Length > 0)
            {
                this.portName = array[0];
            }
        }

        public string Name
        {
            get { return name; }
        }

        public string DriverName
        {
            get { return driverName; }
        }

        public string PortName
        {
            get { return portName; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections;
using System.Management;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect
{
    /// <summary>
    /// Class to hold Port information, there should really
    /// be only one port
    /// </summary>
    [Serializable]
    public class Port : IEnumerable
    {
        // Hold the port name
        private string name;
        public string Name { get { return name; } }

        // Hold the device connected to this port
        private Device device;

        // Hold the print queues keyed by queue name
        private Hashtable printQueueList;

        // Hold the device id for this port
        public string DeviceId 
        {
            get
            {
                if (device == null)
                {
                    return "";
                }
                return device.Id;
            }
        }

        // Hold the device name for this port
        public string DeviceName
        {
            get
            {
                if (device == null)
                {
                    return "";
                }
                return device.Name;
            }
        }

        /// <summary>
        /// Gets the Printer/Device Count connected to port
        /// </summary>
        public int PrinterCount
        {
            get
            {
                return printQueueList.Count;
            }
        }

        /// <summary>
        /// Gets a list of all the Printer\Print Queues for this port
        /// </summary>
        public PrintQueueCollection PrintQueues
        {
            get
            {
                PrintQueueCollection pqc = new PrintQueueCollection();
                foreach (PrintQueue pq in this)
                {
                    pqc.Add(pq);
                }
                return pqc;
            }
        }

        // Hold the port type
        private PortType portType;
        public PortType PortType
        {
            get
            {
                return portType;
            }
            set
            {
                portType = value;
            }
        }

        public Port(string name, PortType portType)
        {
            this.name = name;
            this.portType = portType;
            printQueueList = new Hashtable();
        }

        public Port(string name, PortType portType, string pnpId, string deviceName)
            : this(name, portType)
        {
            this.device = new Device(pnpId, deviceName);
        }

        /// <summary>
        /// Set the PrintQueue for this port, if the specified
        /// printQueue exists the driver is updated or it is added.
        /// </summary>
        /// <param name="name">Name of the Print Queue to set</param>
        /// <param name="driver">The driver to associate the Print Queue with</param>
        public void SetPrintQueue(string name, string driver)
        {

            PrintQueue pq = (PrintQueue)printQueueList[name];
            if (pq == null)
            {
                pq = new PrintQueue(this, name, driver);
                printQueueList[name] = pq;
            }
            else
            {
                pq.Driver = driver;
            }
        }

        /// <summary>
        /// Set the PrintQueue for this port, if the specified
        /// printQueue exists the driver is updated or it is added
        /// to this ports PrintQueue.
        /// </summary>
        /// <param name="pq">The PrintQueue to Add to this port.  If this
        /// PrintQueue is already connected to this port it will update the
        /// driver info.  It does not remove any Queues that are connected to the port.</param>
        public void SetPrintQueue(PrintQueue pq)
        {
            if (pq == null)
            {
                return;
            }
            SetPrintQueue(pq.Name, pq.Driver);
        }

        /// <summary>
        /// Return the a single print queue with the specified name
        /// </summary>
        /// <param name="name">Name of the Print queue to return</param>
        /// <returns>The specified print queue, null if not found</returns>
        private PrintQueue GetPrintQueue(string name)
        {
            return (PrintQueue)printQueueList[name];
        }

        /// <summary>
        /// Sets the device/printer ID and Name for this port.
        /// </summary>
        /// <param name="id">pnPId e.g. USB LIKE Port, 
        /// this can be on by sending the WMI call
        /// select * from win32_printer
        /// filtering for specific printers</param>
        /// <param name="name">Name of the device/printer you are 
        /// setting the id for.  This is the same as the
        /// Device.Name property e.g. HP LaserJet 5si.  This
        /// can also be got by sending the WMI call
        /// select * from win32_printer.  This is <b>not</b> the
        /// <see cref="PrintQueue"/> Name.</param>
        public void SetDevice(string id, string name)
        {
            this.device = new Device(id, name);
        }

        /// <summary>
        /// Gets the <see cref="PrintQueue"/> with the specified queue name.
        /// </summary>
        public PrintQueue this[string name]
        {
            get
            {
                return GetPrintQueue(name);
            }
        }

        /// <summary>
        /// Returns a string representation of the structure <see cref="Port"/>
        /// Format would be
        /// Port Name: XXXX
        /// Port Type: XXXX
        /// Device:  <see cref="Device.ToString()"/>
        /// \tPrintQueue: XXX
        /// \tPrintQueue: XXX
        /// </summary>
        /// <returns>A string representation of the structure.</returns>
        public override string ToString()
        {
            string portString = "Port Name: " + (name == null ? "" : name) + "\n";
            portString += "Port Type: " + portType.ToString() + "\n";
            portString += "Device: " + (device == null ? "" : device.ToString()) + "\n";
            foreach (PrintQueue pq in this.PrintQueues)
            {
                portString += "\tPrintQueue: " + pq.Name + "\n";
            }
            return portString;

        }

        public bool Equals(Port p)
        {
            if (p == null)
            {
                return false;
            }
            if (!string.Equals(this.DeviceId, p.DeviceId))
            {
                return false;
            }
            if (!string.Equals(this.DeviceName, p.DeviceName))
            {
                return false;
            }
            if (this.PortType != p.PortType)
            {
                return false;
            }
            if (this.PrinterCount != p.PrinterCount)
            {
                return false;
            }
            if (!string.Equals(this.Name, p.Name))
            {
                return false;
            }
            return true;
        }


        // Enumerator over the PrinQueueList

        private class PortEnumerator : IEnumerator
        {
            private readonly Port port;
            private int index;
            private ArrayList keys;

            public PortEnumerator(Port port)
            {
                this.port = port;
                Reset();
            }
            public bool MoveNext()
            {
                index++;
                return index < keys.Count;
            }

            public void Reset()
            {
                index = -1;
                keys = new ArrayList(port.printQueueList.Keys);
            }

            public object Current
            {
                get
                {
                    return port.printQueueList[keys[index]];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new PortEnumerator(this);
        }
    }

    [Serializable]
    public class PortCollection : System.Collections.ObjectModel.Collection<Port>
    {
    }
}

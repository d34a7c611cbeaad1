/*
 * Describes one named print queue, its driver and the Port it belongs to, plus a collection type
 * that compares lists of queues. Port.SetPrintQueue creates these objects with a reference back to
 * the owning port and later only updates Driver, because Name is fixed at construction. Equality
 * checks the port first, then the name and the driver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect
{
    [Serializable]
    public class PrintQueue
    {
        private Port port;
        private string name;
        private string driver;
        public string Driver
        {
            get { return driver; }
            set { driver = value; }
        }

        public string Name { get { return name; } }

        public Port Port
        {
            get { return port; }
            set { port = value; }
        }

        public PrintQueue(Port port, string name, string driver)
        {
            this.port = port;
            this.name = name;
            this.driver = driver;
        }

        /// <summary>
        /// Returns a string representation of PrintQueue
        /// Format would be
        /// Port: <see cref="Port.ToString()"/>
        /// PrintQueueName: XXXX
        /// Driver: XXXX
        /// </summary>
        /// <returns>Returns a string representation of the structure.</returns>
        public override string ToString()
        {
            // port must not be null here. Port.ToString lists only queue names, so calling it does
            // not loop back into this method.
            string deviceString = "Port: " + port.ToString() + "\n";
            deviceString += "Print Queue Name: " + (name == null ? "" : name) + "\n";
            deviceString += "Driver: " + (driver == null ? "" : driver) + "\n";
            return deviceString;
        }

        public bool Equals(PrintQueue pq)
        {
            if (pq == null)
            {
                return false;
            }
            else
            {
                // Uses Port.Equals, which compares the port's device, type, queue count and name
                // but not its queues, so this check does not recurse. pq.Port must not be null.
                if ( !pq.Port.Equals( this.Port ) )
                {
                    return false;
                }
                if (!string.Equals(this.Name, pq.Name))
                {
                    return false;
                }
                if (!string.Equals(this.Driver, pq.Driver))
                {
                    return false;
                }

            }
            return true;
        }
    }

    [Serializable]
    public class PrintQueueCollection : Collection<PrintQueue>
    {
        public bool Equals(PrintQueueCollection pqc)
        {
            if (pqc == null)
            {
                return false;
            }
            else
            {
                if (this.Count != pqc.Count)
                {
                    return false;
                }
                // Compares item by item at the same positions, so the same queues in a different
                // order count as unequal.
                for ( int i = 0; i < this.Count; i++)
                {
                    if (!this[i].Equals(pqc[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }


}

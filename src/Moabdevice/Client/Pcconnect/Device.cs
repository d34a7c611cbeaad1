/*
 * Holds a fixed id and display name for the device attached to a Port, set once by the constructor
 * with no setters.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect
{
    [Serializable]
    public class Device
    {
        /// <summary>
        /// Read through the Id property by Port.DeviceId and compared by Port.Equals.
        /// </summary>
        private string id;
        private string name;

        public Device(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Returns a string representation of this class.
        /// </summary>
        public override string ToString()
        {
            // A null id or name prints as an empty value after its label.
            string deviceString = "ID: " + (id == null ? "" : id) + "\n";
            deviceString += "Device Name: " + (name == null ? "" : name) + "\n";
            return deviceString;
        }
    }
}

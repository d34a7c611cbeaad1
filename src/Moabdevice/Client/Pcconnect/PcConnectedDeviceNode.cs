using System;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect
{
	/// <summary>
	/// Class to hold a device node for a device connected to the PC
	/// </summary>
	[Serializable]
	public class PcConnectedDeviceNode : DeviceNode
	{
		private Port port;
		/// <summary>
		/// GetSet accessors for the port this device is directly connected to
		/// from the PC.
		/// </summary>
		public Port DirectConnectPort
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}

		/// <summary>
		/// Constructor from a device node
		/// </summary>
        public PcConnectedDeviceNode(DeviceNode deviceNode)
            :base(deviceNode)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
        public PcConnectedDeviceNode(NetworkNode node)
            : base(node)
        {
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		public PcConnectedDeviceNode() : base()
		{
		}

		/// <summary>
		/// String representation.
		/// </summary>
		public override string ToString()
		{
			string deviceString = (port == null ? "" : port.ToString());
			deviceString += base.ToString();
			return deviceString;
		}

		/// <summary>
		/// Copies another PC connected device node to this one.
		/// </summary>
		/// <param name="pcNode">PC connected device node to be copied.</param>
		public void Copy(PcConnectedDeviceNode pcNode)
		{
			if(pcNode == null)
			{
				return;
			}
			this.port = pcNode.DirectConnectPort;
			base.Copy(pcNode);
		}

        /// <summary>
        /// Checks PC connected device node equality.
        /// </summary>
        /// <param name="pcNode">PC connected device node.</param>
        /// <returns>True if the PC connected device nodes are equal, false otherwise.</returns>
        public bool Equals(PcConnectedDeviceNode pcNode)
        {
            if (pcNode == null)
            {
                return false;
            }

            bool equal = false;
            if (this.port == null)
            {
                if (pcNode.DirectConnectPort == null)
                {
                    return base.Equals((DeviceNode)pcNode);
                }
                return false;
            }

            if (this.port.Equals(pcNode.DirectConnectPort))
            {
                equal = true;
            }
            else
            {
                equal = false;
            }

            if (!equal) return equal;

            equal = base.Equals((DeviceNode)pcNode);

            return equal;
        }
	}
}

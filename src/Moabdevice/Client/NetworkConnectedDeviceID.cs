using System;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// Class with a unique identifier for a device connected to the net.
	/// </summary>
	[Serializable]
	public class NetworkConnectedDeviceID : DeviceID
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public NetworkConnectedDeviceID()
		{
		}
	}
}

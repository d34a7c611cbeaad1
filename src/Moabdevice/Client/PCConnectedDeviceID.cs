using System;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// Class with a unique identifier for a device connected to a pc.
	/// </summary>
	[Serializable]
	public class PCConnectedDeviceID : DeviceID
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PCConnectedDeviceID()
		{
		}
	}
}

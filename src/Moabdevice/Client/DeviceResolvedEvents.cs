using System;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// Used to hold the device node for a device that has been resolved
	/// </summary>
	[Serializable]
    public class EventDiscoveryDeviceResolved : EventDiscoveryNodeResolved
	{
		private DeviceNode resolvedDeviceNode;
		
		/// <summary>
		/// The resolved device node
		/// </summary>
		public DeviceNode ResolvedDeviceNode
		{
			get
			{
				return resolvedDeviceNode;
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resolvedDevice">The resolved device node</param>
		/// <param name="credentials">The credentials used</param>
		public EventDiscoveryDeviceResolved(DeviceNode resolvedDevice, CredentialList credentials) : base(resolvedDevice, credentials)
		{
			if (resolvedDevice == null)
			{
				throw new DiscoveryException("Resolved Device cannot be null");
			}
			resolvedDeviceNode = resolvedDevice;
		}
	}

	/// <summary>
	/// Used to hold the device node for a PC connected device that has been resolved
	/// </summary>
	[Serializable]
	public class EventDiscoveryPcConnectedDeviceResolved : EventDiscoveryDeviceResolved
	{
		private PcConnectedDeviceNode resolvedPcConnectedDeviceNode;

		/// <summary>
		/// The resolved PC connected device node
		/// </summary>
		public PcConnectedDeviceNode ResolvedPcConnectedDeviceNode
		{
			get
			{
				return resolvedPcConnectedDeviceNode;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resolvedPcConnectedDeviceNode">The resolved PC connected device node</param>
		/// <param name="credentials">The credentials used</param>
		public EventDiscoveryPcConnectedDeviceResolved(PcConnectedDeviceNode resolvedPcConnectedDeviceNode, CredentialList credentials) : base(resolvedPcConnectedDeviceNode, credentials)
		{
			if (resolvedPcConnectedDeviceNode == null)
			{
				throw new DiscoveryException("Resolved PC Connected Device cannot be null");
			}
			this.resolvedPcConnectedDeviceNode = resolvedPcConnectedDeviceNode;
		}
	}

	/// <summary>
	/// Used to hold the device node for a PC connected device resolved by SNMP
	/// </summary>
	[Serializable]
	public class EventDiscoverySnmpPcConnectedDeviceResolved : EventDiscoveryPcConnectedDeviceResolved
	{
		private PcConnectedDeviceNode resolvedSnmpPcConnectedDeviceNode;

		/// <summary>
		/// The resolved PC connected device node
		/// </summary>
		public PcConnectedDeviceNode ResolvedSnmpPcConnectedDeviceNode
		{
			get
			{
				return resolvedSnmpPcConnectedDeviceNode;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resolvedSnmpPcConnectedDeviceNode">The resolved PC connected device node</param>
		/// <param name="credentials">The credentials used</param>
		public EventDiscoverySnmpPcConnectedDeviceResolved(PcConnectedDeviceNode resolvedSnmpPcConnectedDeviceNode, CredentialList credentials) : base(resolvedSnmpPcConnectedDeviceNode, credentials)
		{
			if (resolvedSnmpPcConnectedDeviceNode == null)
			{
				throw new DiscoveryException("Resolved PC Connected Device cannot be null");
			}
			this.resolvedSnmpPcConnectedDeviceNode = resolvedSnmpPcConnectedDeviceNode;
		}
	}

	/// <summary>
	/// Used to hold the device node for a PC connected device resolved by WMI
	/// </summary>
	[Serializable]
	public class EventDiscoveryWmiPcConnectedDeviceResolved : EventDiscoveryPcConnectedDeviceResolved
	{
		private PcConnectedDeviceNode resolvedWmiPcConnectedDeviceNode;

		/// <summary>
		/// The resolved PC connected device node
		/// </summary>
		public PcConnectedDeviceNode ResolvedWmiPcConnectedDeviceNode
		{
			get
			{
				return resolvedWmiPcConnectedDeviceNode;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resolvedWmiPcConnectedDeviceNode">The resolved PC connected device node</param>
		/// <param name="credentials">The credentials used</param>
		public EventDiscoveryWmiPcConnectedDeviceResolved(PcConnectedDeviceNode resolvedWmiPcConnectedDeviceNode, CredentialList credentials) : base(resolvedWmiPcConnectedDeviceNode, credentials)
		{
			if (resolvedWmiPcConnectedDeviceNode == null)
			{
				throw new DiscoveryException("Resolved PC Connected Device cannot be null");
			}
			this.resolvedWmiPcConnectedDeviceNode = resolvedWmiPcConnectedDeviceNode;
		}
	}

	/// <summary>
	/// Used to hold the device node for a PC connected device resolved by Web Services
	/// </summary>
	[Serializable]
	public class EventDiscoveryWsPcConnectedDeviceResolved : EventDiscoveryPcConnectedDeviceResolved
	{
		private PcConnectedDeviceNode resolvedWSPcConnectedDeviceNode;

		/// <summary>
		/// The resolved PC connected device node
		/// </summary>
		public PcConnectedDeviceNode ResolvedWSPcConnectedDeviceNode
		{
			get
			{
				return resolvedWSPcConnectedDeviceNode;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resolvedWSPcConnectedDeviceNode">The resolved PC connected device node</param>
		/// <param name="credentials">The credentials used</param>
		public EventDiscoveryWsPcConnectedDeviceResolved(PcConnectedDeviceNode resolvedWSPcConnectedDeviceNode, CredentialList credentials) : base(resolvedWSPcConnectedDeviceNode, credentials)
		{
			if (resolvedWSPcConnectedDeviceNode == null)
			{
				throw new DiscoveryException("Resolved PC Connected Device cannot be null");
			}
			this.resolvedWSPcConnectedDeviceNode = resolvedWSPcConnectedDeviceNode;
		}
	}
}

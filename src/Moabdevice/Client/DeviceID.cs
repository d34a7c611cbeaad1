using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.Xml.Serialization;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// This class provides access to some information about the deviceID and how to discover
	/// the device in the hardware on the network / usb.
	/// The deviceID uniquely identifies the device in the hardware.  Currently single and double
	/// hop devices have a different device GUID e.g. printer with built in print server, and
	/// a cat 5 connection between the printer and the PC / Print server both have seperate Device GUIDs.
	/// 
	/// With protocol independance we now hit the issue where the device is discovered via two different
	/// protocols e.g. JDF and MOE.  The JDF device has a Device GUID of 3208fa04-9ed2-4f9c-8d7f-08de119e2f5c,
	/// and the MOE has a Device GUID of 916169be-4222-4e19-b95c-3902f776327d.
	/// 
	/// To allow for this we have added a Connection GUID.  This provides a second unique GUID that
	/// identifies this device... In the case of JDF the JDF endpoint URL is used as a GUID e.g.
	/// 10E18115-19b1-4b46-bd3b-569f477005bf, in the case of MOE / Rip Proxy an Empty GUID is used e.g.
	/// 00000000-0000-0000-0000-000000000000.
	/// 
	/// Now the first time a device/printer is Discovered it checks the hardware to see if the device
	/// GUID exists, if it does not it creates one and adds it to the hardware... it then checks to see
	/// if the Connection GUID exists, if not it creates one and adds it to the hardware.  The result
	/// is that for JDF we have a Device GUID, followed by a JDF endpoint URL e.g.
	/// 3208fa04-9ed2-4f9c-8d7f-08de119e2f5c,10E18115-19b1-4b46-bd3b-569f477005bf.  This is represented 
	/// like this in xml:
	/// <DeviceID>
	///   <DeviceGUID>3208fa04-9ed2-4f9c-8d7f-08de119e2f5c</DeviceGUID>
	///   <ConnectionGUID>10E18115-19b1-4b46-bd3b-569f477005bf</ConnectionGUID>
	///  </DeviceID>.
	/// 
	/// Now when the Rip Proxy Discovers the device it checks for an existing Device GUID in the hardware,
	/// sees one is connected and so uses that.  It then checks for a Connection GUID and finds none,
	/// because of this it creates an empty Guid and places it in the hardware so the Device ID looks like
	/// this 916169be-4222-4e19-b95c-3902f776327d,00000000-0000-0000-0000-000000000000, which as XML would
	/// look like:
	/// <DeviceID>
	///   <DeviceGUID>916169be-4222-4e19-b95c-3902f776327d</DeviceGUID>
	///   <ConnectionGUID>00000000-0000-0000-0000-000000000000</ConnectionGUID>
	///  </DeviceID>
	///  
	///  Users of the device will always use the Device GUID to find and interact with the device,
	///  the Connection GUID is to allow for protocol independance.  Users must be aware of this and
	///  check for an Empty GUID using code like this
	///  
	///  if(this.DeviceID.ConnectionGUID != System.Guid.Empty)
	///		// Process the Connection GUID.
	///  else
	///		// Ignore it.  
	/// </summary>
	[Serializable]
	public class DeviceID : MuiID
	{
        private Guid deviceGUID; // Guid saved in the hardware
        public Guid DeviceGUID { get { return deviceGUID; } } // Guid saved in the hardware

        private Guid connectionGUID; // Guid saved in the hardware
        public Guid ConnectionGUID { get { return connectionGUID; } } // Guid saved in the hardware

		/// <summary>
		/// Default contructor, used by XML Serialization
		/// creates a new DeviceID with a device GUID, and an
		/// empty Connection Guid.
		/// </summary>
		public DeviceID()
        {
            deviceGUID = Guid.NewGuid();
			connectionGUID = Guid.Empty;
		}

        /// <summary>
        /// Used to convert a MUI into a deviceID.  If the MUI is a deviceID
        /// the same guid's are kept.  If not both guid's are left empty.
        /// </summary>
        public DeviceID(MuiID muiID)
        {
            DeviceID inputDeviceID = muiID as DeviceID;
            if (inputDeviceID != null)
            {
                this.deviceGUID = inputDeviceID.deviceGUID;
                this.connectionGUID = inputDeviceID.connectionGUID;
            }
        }

		/// <summary>
		/// Constructor, uses the device GUID and an empty connection GUID.
		/// </summary>
		/// <param name="deviceGuid">The device GUID</param>
		public DeviceID(Guid deviceGuid)
		{
			this.deviceGUID = deviceGuid;
			this.connectionGUID = Guid.Empty;
		}

		/// <summary>
		/// Constructor, uses the device GUID and the connection GUID.
		/// </summary>
		/// <param name="deviceGuid">The device GUID</param>
		/// <param name="connectionGuid">The connection GUID</param>
		public DeviceID(Guid deviceGuid, Guid connectionGuid)
		{
			this.deviceGUID = deviceGuid;
			this.connectionGUID = connectionGuid;
	    }

        /// <summary>
        /// Constructor, copies it.
        /// </summary>
        /// <param name="idToCopy">The DeviceID to copy</param>
        public DeviceID(DeviceID idToCopy)
        {
            this.deviceGUID = idToCopy.deviceGUID;
            this.connectionGUID = idToCopy.connectionGUID;
        }
		
		/// <summary>
		/// Constructor to build guids from strings returned by sending this object in a Dictionary by.
		/// NET remoting.  The Dictionary may change the string case.
		/// </summary>
		/// <param name="deviceGuidString">The device guid string.</param>
		/// <param name="connectionGuidString">The connection guid string.</param>
		public DeviceID( string deviceGuidString, string connectionGuidString ) 
		{
			deviceGUID = new Guid(deviceGuidString);
			connectionGUID = (connectionGuidString == null)?(System.Guid.Empty):new Guid(connectionGuidString);
		}

		/// <summary>
		/// Constructor,
		/// <br>creates a device ID obejct from a string, the
		/// string must be two guid's sperated by a semi colon
		/// The server GUID e.g. JdfDeviceId,ConnectionId
		/// or typically
		/// deviceGuidString;connectionGuidString
		/// which looks like a standard Guid String e.g.
		/// 3208fa04-9ed2-4f9c-8d7f-08de119e2f5c;10E18115-19b1-4b46-bd3b-569f477005bf
		/// or
		/// 3208fa04-9ed2-4f9c-8d7f-08de119e2f5c;00000000-0000-0000-0000-000000000000
		/// </summary>
		/// <param name="deviceIDString">The semi seperated Guid String
		/// typically:
		/// deviceGuidString;connectionGuidString.</param>
		public DeviceID( string deviceIDString ) 
		{
			if( deviceIDString == null || deviceIDString.Length == 0 )
			{
				throw new ArgumentNullException( "Input string cannot be null or empty" );
			}

			// Handle the newly added device addded at the front
			// We do not strictly need to store the device type in the string
			int lastCommaPosition = deviceIDString.IndexOf(",");
			if (lastCommaPosition > -1)
			{
				deviceIDString = deviceIDString.Substring(lastCommaPosition+1);
			}

			string[] guidStrings = deviceIDString.Split(';');
			deviceGUID = new Guid( guidStrings[0] );
			if (guidStrings.Length>1)
			{
				connectionGUID = new Guid(guidStrings[1]);
			}
			else
			{
				connectionGUID = System.Guid.Empty;
			}
		}

        /// <summary>
        /// Compare two objects for equality using the base comparison.
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>bool True if equal else false</returns>
		public override bool Equals( object obj ) 
		{
			return base.Equals( obj as DeviceID );
		}

        /// <summary>
        /// Get the hash code of this object.  If two objects are equal they will have the same hash.
        /// </summary>
        /// <returns>The integer hash code of this object</returns>
        public override int GetHashCode()
        {
            return this.ToString().ToUpper().GetHashCode();
        }

        /// <summary>
        /// Compares the input DeviceID to our device ID.
        /// </summary>
        /// <param name="tempDevID">The DeviceID to compare</param>
        /// <returns>True if the input Device ID is the same as this device</returns>
        public bool isSameDevice(DeviceID tempDevID)
        {
            return this.DeviceGUID.Equals(tempDevID.DeviceGUID);
        }

		/// <summary>
		/// Clear our Connection ID
		/// </summary>
		public void ClearConnection()
		{
			this.connectionGUID = System.Guid.Empty;			
		}

		/// <summary>
		/// Returns true if we only have a device GUID and no connection GUID
		/// </summary>
		public bool HasDeviceGUIDOnly
		{
			get
			{
				return this.connectionGUID == System.Guid.Empty;
			}
		}

		/// <summary>
		/// Our ID, used internally and deprecated
		/// </summary>
		public override System.Guid[] ManagedUnitIDArray
		{
			get
			{
				return new Guid[]{this.deviceGUID,this.connectionGUID};
			}
			set
			{
				if (value.Length > 0)
				{
					this.deviceGUID = value[0];
					if (value.Length > 1 )
					{
						this.connectionGUID = value[1];
					}
					else
					{
						this.connectionGUID = Guid.Empty;
					}
				}
				else 
				{
					throw new ArgumentException("Must provide at least one GUID");
				}
			}
		}

        /// <summary>
        /// Creates a string of the form ObjectName:GUIDXXX;YYYYYY for logging purposes.
		/// The first 6 digits of the GUID are used.
        /// </summary>
        public string TraceString
        {
            get
            {
                return this.GetType().Name + ":" + deviceGUID.ToString().Substring(0, 6) + ";" + connectionGUID.ToString().Substring(0, 6);
            }
        }
	}
}

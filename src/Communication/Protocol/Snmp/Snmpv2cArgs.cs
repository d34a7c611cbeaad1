/*
 * Carries SNMPv2c request settings on top of the base SNMP arguments: a community name, the
 * UseDefaultJDPort flag, and the non-repeaters and max-repetitions counts, which default to 1 and
 * 3.
 */
using System;


namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
	public class Snmpv2cArgs : BaseSnmpArgs
	{
		#region Data

		private const string defaultCommunityName = "public";
		private string communityName;

		private bool useDefaultJDPort = false;

		private int nonRepeaters = 1;
		private int maxRepetitions = 3;
		#endregion

		#region Construction

		/// <summary>
		/// Unlike the other constructors, this one leaves communityName null. Clone relies on it
		/// and then copies the community name across.
		/// </summary>
		public Snmpv2cArgs()
		{
			useDefaultJDPort = false;
		}

		/// <summary>
		/// nonRepeaters and maxRepetitions keep their field defaults of 1 and 3 here.
		/// </summary>
		public Snmpv2cArgs(AbstractAddress address, SnmpRequestType request)
		{
			this.Address = address;
			this.Type = request;
			this.communityName = defaultCommunityName;
		}
		
		/// <summary>
		/// Sets the same fields as the two-argument constructor and then overrides both repetition
		/// counts.
		/// </summary>
		public Snmpv2cArgs(
			AbstractAddress address,
			SnmpRequestType request,
			int nonRepeaters,
			int maxRepetitions)
		{
			this.Address = address;
			this.Type = request;
			this.communityName = defaultCommunityName;
			this.nonRepeaters   = nonRepeaters;
			this.maxRepetitions = maxRepetitions;
		}

		public Snmpv2cArgs(
			AbstractAddress address,
			SnmpRequestType request,
			string communityName) : this(address, request)
		{
			this.communityName = communityName;
		}

		/// <summary>
		/// Chains through the community-name constructor, so the port is the last thing set.
		/// </summary>
		public Snmpv2cArgs(
			AbstractAddress address,
			int port,
			SnmpRequestType request,
			string communityName) : this(address, request, communityName)
		{
			this.Port = port;
		}
		#endregion

		#region Properties

		public string CommunityName
		{
			get	{ return this.communityName; }
			set	{ this.communityName = value; }
		}

		public bool UseDefaultJDPort
		{
			get { return this.useDefaultJDPort; }
			set { this.useDefaultJDPort = value; }
		}

		public int NonRepeaters
		{
			get { return this.nonRepeaters; }
			set { this.nonRepeaters = value; }
		}
		public int MaxRepetitions
		{
			get { return this.maxRepetitions; }
			set { this.maxRepetitions = value; }
		}
		#endregion

		/// <summary>
		/// Starts from a bare instance, lets the base Clone overload fill in what it handles for
		/// the given item, and then copies the v2c-only fields, which that overload cannot know
		/// about.
		/// </summary>
		public override BaseSnmpArgs Clone(SnmpVar item)
		{
			Snmpv2cArgs clonedItem = new Snmpv2cArgs();

			clonedItem = (Snmpv2cArgs)this.Clone(clonedItem, item);
			clonedItem.communityName = this.communityName;
			clonedItem.maxRepetitions = this.maxRepetitions;
			clonedItem.nonRepeaters = this.nonRepeaters;
			clonedItem.useDefaultJDPort = this.useDefaultJDPort;

			return clonedItem;
		}
	}
}

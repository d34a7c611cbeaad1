
/*
 * Carries SNMPv3 request settings by wrapping one SnmpV3Credential. The username, password,
 * protocol and context properties read and write straight through to it.
 */
namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
	public class Snmpv3Args : BaseSnmpArgs
	{
		private SnmpV3Credential cred;

		public Snmpv3Args()
		{
			cred = new SnmpV3Credential();
		}

		public SnmpV3Credential Cred
		{
			get { return cred; }
			// Replacing the credential redirects all the forwarding properties. A null value makes
			// every one of them throw NullReferenceException.
			set { cred = value; }
		}

		public string Username
		{
			get { return cred.SnmpUsername; }
			set { cred.SnmpUsername = value; }
		}

		public string AuthPassword
		{
			get { return cred.AuthPassword; }
			set { cred.AuthPassword = value; }
		}

		public string PrivatePassword
		{
			get { return cred.PrivPassword; }
			set { cred.PrivPassword = value; }
		}

		public SnmpV3AuthenticationProtocolType AuthProtocolType
		{
			get { return cred.AuthProtocolType; }
			set { cred.AuthProtocolType = value; }
		}

		public SnmpV3PrivacyProtocolType PrivacyProtocolType
		{
			get { return cred.PrivacyProtocolType; }
			set { cred.PrivacyProtocolType = value; }
		}
		public string Context
		{
			get { return cred.Context; }
			set { cred.Context = value; }
		}

		public override BaseSnmpArgs Clone(SnmpVar item)
		{
			Snmpv3Args clonedItem = new Snmpv3Args();

			clonedItem = (Snmpv3Args)this.Clone(clonedItem, item);
			// The clone shares the same credential object, so setting Username on the clone also
			// changes it on the original.
			clonedItem.cred = this.cred;
			return clonedItem;
		}
	}
}

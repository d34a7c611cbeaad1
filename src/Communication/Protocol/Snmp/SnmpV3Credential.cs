using System;
using System.Xml.Serialization;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
	/// <summary>
    /// Credential class for SNMPv3 get operation
	/// </summary>
    [Serializable()]
    public class SnmpV3Credential : Credential
    {
        private string userName;
		private string privPassword;
		private string authPassword;
		private SnmpV3AuthenticationProtocolType _authProtocolType;
		private SnmpV3PrivacyProtocolType _privacyProtocolType;
        private string contextstring ="Jetdirect";
        #region Constructor/Destructor

        public SnmpV3Credential()
        {
        }

		public SnmpV3Credential(string username, string authenticatedPassword, string privatePassword)
        {
			userName = username;
			privPassword = privatePassword;
			authPassword = authenticatedPassword;
        }

		public SnmpV3Credential(string username, string authenticatedPassword, string privatePassword, string context) :
			this(username, authenticatedPassword, privatePassword)
		{
			if (context != null)
                contextstring = context;
		}

		public SnmpV3Credential(string username,		// account login name
								string authenticatedPassword,	// may never be null
								string privatePassword,	// may be null if not using AuthPriv
								SnmpV3AuthenticationProtocolType authProtocolType, // what level of authentication are we using
								SnmpV3PrivacyProtocolType privacyProtocolType, // what type of privacy are we using
								string context) : this(username, authenticatedPassword, privatePassword, context)
		{
			_authProtocolType = authProtocolType;
			_privacyProtocolType = privacyProtocolType;
		}
        #endregion Constructor/Destructor

        /// <summary>
        /// SnmpUsername
        /// </summary>
        public string SnmpUsername
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Privacy password
        /// </summary>
		public string PrivPassword
		{
			get { return privPassword; }
			set { privPassword = value; }
		}

        /// <summary>
        /// Authentication password
        /// </summary>
		public string AuthPassword
		{
			get { return authPassword; }
			set { authPassword = value; }
		}

        /// <summary>
        /// SNMP context name
        /// </summary>
		public string Context
		{
			get { return contextstring; }
			set { contextstring = value; }
		}

        /// <summary>
        /// Authentication protocol type can be No Auth Protocol or MD5 Auth Protocol or SHA Auth Protocol
        /// </summary>
		public SnmpV3AuthenticationProtocolType AuthProtocolType
		{
			get { return _authProtocolType; }
			set { _authProtocolType = value; }
		}

        /// <summary>
        /// Privacy protocol type can be No Privacy Protocol or DES Privacy Protocol or AES Privacy Protocol
        /// </summary>
		public SnmpV3PrivacyProtocolType PrivacyProtocolType
		{
			get { return _privacyProtocolType; }
			set { _privacyProtocolType = value; }
		}

        /// <summary>
        /// Checks if specified Snmp credential object is equal to the current Snmp credential object
        /// </summary>
        /// <param name="obj">The second object to compare with the current Snmp credential object</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            SnmpV3Credential objSnmpV3Credential = obj as SnmpV3Credential;

            if (null != objSnmpV3Credential)
            {
                // Equality checks on subclass variables
                if (this.MUID != objSnmpV3Credential.MUID)
                {
                    return false;
                }

                if (this.userName != objSnmpV3Credential.userName)
                {
                    return false;
                }

				if (this.authPassword != objSnmpV3Credential.authPassword)
                {
                    return false;
                }
				if (this.privPassword != objSnmpV3Credential.privPassword)
				{
					return false;
				}
				if (this.contextstring != objSnmpV3Credential.contextstring)
				{
					return false;
				}
				if (this.AuthProtocolType != objSnmpV3Credential.AuthProtocolType)
				{
					return false;
				}
				if (this.PrivacyProtocolType != objSnmpV3Credential.PrivacyProtocolType)
				{
					return false;
				}
				return true;
            }

            return false;
        }

        /// <summary>
        /// Part of override of Equals, this will simply override the HashCode any
        /// time an ovierride of Equals is used.
        /// </summary>
        /// <returns>int of .GetHashCode</returns>
        public override int GetHashCode()
        {
            return (this.userName + this.authPassword + this.privPassword).GetHashCode();
        }

    }
}

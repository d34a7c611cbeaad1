using System;
using System.Xml.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// Credential class for SNMPv1 Get operations
    /// </summary>
    [Serializable()]
    public class SnmpV1GetCredential : Credential
    {        
        private string communityName;
        #region Constructor/Destructor

        public SnmpV1GetCredential()
        {
        }

        public SnmpV1GetCredential(string communityName)
        {
            this.communityName = communityName;
        }
        #endregion Constructor/Destructor

        /// <summary>
        /// Community Name
        /// </summary>
        public string CommunityName
        {
            get { return communityName; }
            set { communityName = value; }
        }

        /// <summary>
        /// Checks if specified Snmp credential object is equal to the current Snmp credential object
        /// </summary>
        /// <param name="obj">The second object to compare with the current Snmp credential object</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            SnmpV1GetCredential objSnmpV1GetCredential = obj as SnmpV1GetCredential;

            if (null != objSnmpV1GetCredential)
            {
                // Equality checks on subclass variables
                if (this.MUID != objSnmpV1GetCredential.MUID)
                {
                    return false;
                }

                if (this.communityName == objSnmpV1GetCredential.communityName)
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns hash code for the credential
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {             
            return (this.CommunityName ?? string.Empty).GetHashCode();
        }
    }
}

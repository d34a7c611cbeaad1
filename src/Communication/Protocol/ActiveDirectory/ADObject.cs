using System;
using System.Collections.Specialized;
using System.Net;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// An object found in a directory: its path, class, domain and attributes.
    /// </summary>
    [Serializable]
    public class ADObject
    {
        private string adsPath;
        private string objectClass;
        private string domain;
        private ADAttributeCollection attributes = new ADAttributeCollection();
        private IPAddress ipAddress;
        private bool isGroup;
        private bool isLocal;
        private StringCollection memberOf;
        private ActiveDirectoryCredential adCred;
        private int trustAttributes;
        private int trustDirection;

        public ADObject()
        {
        }

        public ADObject(string adsPath)
        {
            this.adsPath = adsPath;
        }

        /// <summary>
        /// Path of the object, e.g. LDAP://server/cn=name,dc=domain
        /// </summary>
        public string AdsPath
        {
            get { return adsPath; }
            set { adsPath = value; }
        }

        /// <summary>
        /// Most specific class of the object
        /// </summary>
        public string ObjectClass
        {
            get { return objectClass; }
            set { objectClass = value; }
        }

        /// <summary>
        /// Domain the object belongs to
        /// </summary>
        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public ADAttributeCollection Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Address of a print queue's port, null if the port is not an address
        /// </summary>
        public IPAddress IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public bool IsGroup
        {
            get { return isGroup; }
            set { isGroup = value; }
        }

        /// <summary>
        /// True for an object of the local account database
        /// </summary>
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        /// <summary>
        /// Groups the object is a member of
        /// </summary>
        public StringCollection MemberOf
        {
            get { return memberOf; }
            set { memberOf = value; }
        }

        /// <summary>
        /// Credential the object was found with
        /// </summary>
        public ActiveDirectoryCredential ADCred
        {
            get { return adCred; }
            set { adCred = value; }
        }

        public int TrustAttributes
        {
            get { return trustAttributes; }
            set { trustAttributes = value; }
        }

        public int TrustDirection
        {
            get { return trustDirection; }
            set { trustDirection = value; }
        }
    }
}

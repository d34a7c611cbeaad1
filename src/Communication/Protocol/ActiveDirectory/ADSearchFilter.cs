using System;
using System.Text;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Container for filtering the Active Directory query
    /// </summary>
    [Serializable]
    public class ADSearchFilter
    {
        /// <summary>
        /// Default Page Size = 1000
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 1000;

        private string searchRoot;
        private bool isLocal;
        private bool memberOf;
        private int sizeLimit;
        private int pageSize = ADSearchFilter.DEFAULT_PAGE_SIZE;
        private bool includeOneWayTrusts;
        private ADAttributeCollection attributes = new ADAttributeCollection();

        /// <summary>
        /// Return the member of name for each user or group.
        /// </summary>
        public bool MemberOf
        {
            get { return memberOf; }
            set { memberOf = value; }
        }

        /// <summary>
        /// Maximum number of items to return
        /// </summary>
        public int SizeLimit
        {
            get { return sizeLimit; }
            set { sizeLimit = value; }
        }

        /// <summary>
        /// Maximum number of items to be pulled per directory query.
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        /// <summary>
        /// Set to true if trusts which allow traversal from an MSN control to the target of the referral are returned 
        /// as referrals. Set to false if only two-way trusts are returned.
        /// </summary>
        public bool IncludeOneWayTrusts
        {
            get { return includeOneWayTrusts; }
            set { includeOneWayTrusts = value; }
        }

        /// <summary>
        /// Set to true if the search request is to be performed on Windows 2000 or newer
        /// Active Directory directory servers only.
        /// </summary>
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        /// <summary>
        /// LDAP path to start the search from, this parameter should only be 
        /// set when ActiveDirectory.MemberOf is false, if this is true, you 
        /// must pass a username to the constructor of ADSearch.  This is the
        /// place in the tree that you want to start the search form as it
        /// recurses downwards.  For example, if you set SearchRoot to 
        /// the below string, only containers that EXIST BENEATH the container
        /// named Sales Computers will be displayed, including OUs, Groups, Computers,
        /// users, etc.  However, Sales Computers itself will not be displayed.
        /// adfilter.SearchRoot = "LDAP://CN=Sales Computers, DC=corp, DC=example, DC=com";
        /// </summary>
        public string SearchRoot
        {
            get { return searchRoot; }
            set { searchRoot = value; }
        }

        /// <summary>
        /// See ActiveDirectory.cs.ADAttributes for valid options to setup an 
        /// Active Directory query.
        /// </summary>
        public ADAttributeCollection Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ADSearchFilter()
            : this(null)
        {
        }

        /// <summary>
        /// Create an LDAP filter - the best way to determine your 
        /// searchroot is to fire up ADSI Edit tool, find the container
        /// you want to start from here and before expanding it, go to it's
        /// properties,  Distinguished Name and then copy the value(without quotes) 
        /// to the clipboard, come back to your code and paste it in and 
        /// prefix LDAP:// before it.
        /// </summary>
        /// <param name="searchRoot">This parameter is optional, if not 
        /// specified, we use the runningusername@localdomain convention for 
        /// all queries.  If you are trying to find something in another
        /// domain, use the fully qualified name.</param>
        public ADSearchFilter(string searchRoot)
        {
            this.searchRoot = searchRoot;
        }

        /// <summary>
        /// Returns an LDAP filter string for the current settings
        /// </summary>
        /// <returns></returns>
        public string GetLdapFilterString()
        {
            StringBuilder sb = null;
            foreach(ADAttribute att in attributes)
            {
                if (sb == null)
                {
                    sb = new StringBuilder();
                }

                if (att.Type == ADAttributeType.Description)
                {
                    sb.Append("(description=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.Location)
                {
                    sb.Append("(location=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.Name)
                {
                    sb.Append("(name=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.SAMAccountName)
                {
                    sb.Append("(sAMAccountName=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.Sid)
                {
                    sb.Append("(objectsid=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.UserAccountControlDisabled)
                {
                    sb.Append("(!(userAccountControl:1.2.840.113556.1.4.803:=2))");
                }

                if (att.Type == ADAttributeType.OperatingSystem)
                {
                    sb.Append("(operatingSystem=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }

                if (att.Type == ADAttributeType.OperatingSystemVersion)
                {
                    sb.Append("(operatingSystemVersion=");
                    sb.Append(EscapeFilterValue(att.Value));
                    sb.Append(")");
                }
            }

            if (sb != null)
            {
                if (attributes.Count > 1)
                {
                    sb.Insert(0, "(|");
                    sb.Append(")");
                }
            }

            if (sb != null)
            {
                return sb.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Escapes the characters that delimit an LDAP filter item (RFC 4515),
        /// keeping wildcards and existing hex escapes as they are.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            string text = Convert.ToString(value);
            StringBuilder escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ADSearchFilter sf = obj as ADSearchFilter;
            if (sf == null)
            {
                return false;
            }
            // Attribute Collection
            if (sf.Attributes != null)
            {
                if (this.Attributes == null)
                {
                    return false;
                }
                if (!this.Attributes.Equals(sf.attributes))
                {
                    return false;
                }
            }
            else if (this.Attributes != null)
            {
                return false;
            }
            // IsLocal
            if (sf.IsLocal != this.isLocal)
            {
                return false;
            }
            // MemberOf
            if (sf.MemberOf != this.memberOf)
            {
                return false;
            }
            // SizeLimit
            if (sf.SizeLimit != this.SizeLimit)
            {
                return false;
            }
            // PageSize
            if (sf.PageSize != this.PageSize)
            {
                return false;
            }
            // IncludeOneWayTrusts
            if (sf.IncludeOneWayTrusts != this.IncludeOneWayTrusts)
            {
                return false;
            }
            // SearchRoot
            if (sf.SearchRoot != null)
            {
                if (searchRoot == null)
                {
                    return false;
                }
                if (!sf.SearchRoot.Equals(searchRoot))
                {
                    return false;
                }
            }
            else if (this.searchRoot != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the base hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Returns a fixed pair of print-queue directory objects when a search uses one particular search
 * root and credential, and returns null otherwise. The class implements the directory interface,
 * but only the GetObjects overload that takes a class type, filter, credential and search scope
 * does any work. Every other member throws NotImplementedException, so callers must reach the
 * directory through that overload. No directory is contacted and nothing is kept between calls, so
 * each matching call builds new objects.
 */
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using System;
using System.DirectoryServices;
using System.Security.Principal;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls, and each result collection
    /// belongs to the caller.
    /// </summary>
    class ActiveDirectoryComponentMock : IActiveDirectory
    {
        public ADObjectCollection GetObjects(ADClassType classType)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetObjects(ADClassType classType, ActiveDirectoryCredential adCred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter, ActiveDirectoryCredential adCred)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores classType and searchScope. The result depends only on the filter's search root
        /// and the credential, so a matching call yields the same two objects whatever class or
        /// scope is asked for.
        /// </summary>
        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter, ActiveDirectoryCredential adCred, SearchScope searchScope)
        {
            // Stays null unless every test below passes, so a caller gets null rather than an
            // empty collection for a non-matching root or credential.
            ADObjectCollection ldapColl = null;

            // The search root is lowercased before comparison, so its case does not matter, while
            // domain, user name and password must match exactly. The tests run left to right and
            // stop at the first false one, so a null credential gives null, but a null
            // searchFilter is dereferenced first and throws NullReferenceException.
            if (searchFilter.SearchRoot != null &&
                searchFilter.SearchRoot.ToLower() == "ldap://directorymock.example" &&
                adCred != null &&
                adCred.Domain == "asiapacific" &&
                adCred.DomainUser == "mockadmin" &&
                adCred.Password == "PASSWORD_PLACEHOLDER")
            {
                ldapColl = new ADObjectCollection();

                ADObject printerObj = new ADObject();
                // The object class is set to the print-queue class name so that the result reads
                // as a printer entry.
                printerObj.ObjectClass = "printqueue";

                string ip = "203.0.113.51";
                System.Net.IPAddress ipAddr = null;
                // TryParse would leave ipAddr null for text that is not a valid address; the
                // literal here is a dotted IPv4 address, so it parses.
                System.Net.IPAddress.TryParse(ip, out ipAddr);

                printerObj.IpAddress = ipAddr;
                // The port name is the address text with the prefix IP_, so an address written
                // a.b.c.d gives port IP_a.b.c.d. It always agrees with IpAddress because both come
                // from the same string.
                printerObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.PortName, "IP_" + ip));

                ldapColl.Add(printerObj);

                // printerObj is pointed at a fresh ADObject so that the second printer gets its
                // own object with its own class, address and port.
                printerObj = new ADObject();
                printerObj.ObjectClass = "printqueue";

                ip = "203.0.113.52";
                // TryParse overwrites the same ipAddr variable with the second address.
                System.Net.IPAddress.TryParse(ip, out ipAddr);

                printerObj.IpAddress = ipAddr;
                printerObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.PortName, "IP_" + ip));

                ldapColl.Add(printerObj);
            }

            return ldapColl;
        }

        /// <summary>
        /// This overload adds a referral-chasing option, but it does not forward to the working
        /// overload above; it throws instead.
        /// </summary>
        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter, ActiveDirectoryCredential adCred, SearchScope searchScope, ReferralChasingOption referralChasing)
        {
            throw new NotImplementedException();
        }

        public ADObject GetObject(ADClassType classType, ADSearchFilter searchFilter, ActiveDirectoryCredential adCred, SearchScope searchScope)
        {
            throw new NotImplementedException();
        }

        public ADObject GetObject(ADClassType classType, ADSearchFilter searchFilter, ActiveDirectoryCredential adCred, SearchScope searchScope, ReferralChasingOption referralChasing)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserOrGroup(string domain, string samAccountName, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserOrGroup(string domain, string samAccountName, bool memberOf, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserOrGroupLocal(string user, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserOrGroupLocal(string user, bool memberOf, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath, bool memberOf, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath, bool memberOf, int pageSize, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetUsersOrGroupsLocal(string samAccountName, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetUsersOrGroupsLocal(string samAccountName, bool memberOf, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Specialized.StringCollection GetLocalGroupsForDomainUser(string domain, string samAccountName)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Specialized.StringCollection GetGroups(string path, ActiveDirectoryCredential adCred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserBySid(System.Security.Principal.SecurityIdentifier sid, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetUserBySid(string path, System.Security.Principal.SecurityIdentifier sid, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public System.Security.Principal.SecurityIdentifier GetSidByUser(string samAccountName, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public System.Security.Principal.SecurityIdentifier GetSidByUser(string path, string samAccountName, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetLocations(string adsPath, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetLocations(ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetLocations(ActiveDirectoryCredential cred, bool includeOneWayTrusts)
        {
            throw new NotImplementedException();
        }

        public ADObjectCollection GetOUs(string adsPath, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        public ADObject GetComputer(string computerName, string domain, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like the other lookup members above, testing a domain throws rather than contacting
        /// anything.
        /// </summary>
        public ADObject TestDomain(string domain, ActiveDirectoryCredential cred)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Security.Principal;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// ActiveDirectoryComponent help you to query the Active Directory.
    /// It uses ADSearch to query the AD
    /// </summary>
    public class ActiveDirectoryComponent : AbstractProtocolComponent, IActiveDirectory
    {
        #region Construction

        public ActiveDirectoryComponent()
        {
            tracer.Info("Creation");
        }

        #endregion

        #region IActiveDirectory Members

        /// <summary>
        /// Gets all the objects in the active directory of the specified type. Uses a SubTree
        /// search.
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        public ADObjectCollection GetObjects(ADClassType classType)
        {
            return GetObjects(classType, null, null, SearchScope.Subtree);
        }

        /// <summary>
        /// Uses a subtree search
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter)
        {
            return GetObjects(classType, searchFilter, null, SearchScope.Subtree);
        }

        public ADObjectCollection GetObjects(ADClassType classType, ActiveDirectoryCredential adCred)
        {
            return GetObjects(classType, null, adCred, SearchScope.Subtree);
        }

        /// <summary>
        /// Uses a subtree search
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred)
        {
            return GetObjects(classType, searchFilter, adCred, SearchScope.Subtree);
        }

        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope)
        {
            return GetObjects(classType, searchFilter, adCred, searchScope, ReferralChasingOption.All);
        }

        /// <summary>
        /// Gets matching AD Objects based on the searchCriteria provided
        /// </summary>
        /// <param name="classType"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope, ReferralChasingOption referralChasing)
        {
            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(searchFilter,
                searchScope, referralChasing, adCred);

            ADObjectCollection results = null;
            switch (classType)
            {
                case ADClassType.Computer:
                    results = GetComputers(adSearch);
                    break;

                case ADClassType.Domain:
                    results = GetDomains(adSearch);
                    break;
                case ADClassType.Group:
                    results = GetGroups(adSearch);
                    break;
                case ADClassType.OU:
                    results = GetOUs(adSearch);
                    break;
                case ADClassType.PrintQueue:
                    results = GetPrintQueues(adSearch);
                    break;
                case ADClassType.User:
                    results = GetUsers(adSearch);
                    break;
                case ADClassType.UserGroup:
                    results = GetUsersOrGroups(adSearch);
                    break;
                case ADClassType.TrustedDomain:
                    results = GetTrustedDomains(adSearch);
                    break;
                default: // Location
                    results = GetLocations(adSearch);
                    break;
            }


            return results;
        }

        public ADObject GetObject(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope)
        {
            return GetObject(classType, searchFilter, adCred, searchScope, ReferralChasingOption.None);
        }

        public ADObject GetObject(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope, ReferralChasingOption referralChasing)
        {
            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(searchFilter,
                searchScope, referralChasing, adCred);

            ADObject adObj = null;
            switch (classType)
            {
                case ADClassType.Computer:
                    adObj = GetComputer(adSearch);
                    break;

                case ADClassType.Domain:
                    adObj = GetDomain(adSearch);
                    break;

                case ADClassType.Group:
                    adObj = GetUserOrGroup(adSearch);
                    break;

                case ADClassType.OU:
                    adObj = GetOU(adSearch);
                    break;

                case ADClassType.PrintQueue:
                    adObj = GetPrintQueue(adSearch);
                    break;

                case ADClassType.User:
                    adObj = GetUser(adSearch);
                    break;

                case ADClassType.UserGroup:
                    adObj = GetUserOrGroup(adSearch);
                    break;

                case ADClassType.Location:
                    adObj = GetLocation(adSearch);
                    break;

                case ADClassType.TrustedDomain:
                    adObj = GetTrustedDomain(adSearch);
                    break;

                default:
                    throw new ADException("GetObject() - ClassType Not Supported : " + classType);
            }
            return adObj;
        }

        /// <summary>
        /// Gets all known locations based on the specified workgroup
        /// </summary>
        /// <returns></returns>
        public ADObjectCollection GetLocations(string adsPath,
            ActiveDirectoryCredential cred)
        {
            if (adsPath == null)
            {
                return GetLocations(cred);
            }

            // Use the specified ADsPath to find the OUs (i.e. OU=Workgroups,DC=corp,DC=example)
            ADSearchFilter filter = new ADSearchFilter(adsPath);

            if (filter.SearchRoot != null && filter.SearchRoot.Contains("GC:"))
            {
                filter.SearchRoot = filter.SearchRoot.Replace("GC:", "LDAP:");
            }

            // Assume everything is found
            filter.PageSize = 0;

            ADObjectCollection locations =
                GetObjects(ADClassType.Location, filter, cred, SearchScope.OneLevel, ReferralChasingOption.All);

            // If we got a large amount of results, maybe we didn't get everything
            if (locations != null && locations.Count >= 999)
            {
                filter.PageSize = ADSearchFilter.DEFAULT_PAGE_SIZE;

                ADObjectCollection loc1000 = GetObjects(ADClassType.Location, filter,
                    cred, SearchScope.OneLevel, ReferralChasingOption.All);

                if (loc1000 != null)
                {
                    foreach (ADObject o in loc1000)
                    {
                        if (!locations.ContainsAdsPath(o))
                        {
                            locations.Add(o);
                        }
                    }
                }
            }

            return locations;
        }

        /// <summary>
        /// Gets all known locations based on the Current Logged in domain
        /// </summary>
        /// <returns></returns>
        public ADObjectCollection GetLocations(ActiveDirectoryCredential cred)
        {
            return GetLocations(cred, false);
        }

        /// <summary>
        /// Gets all known locations based on the Current Logged in domain
        /// </summary>
        /// <returns></returns>
        public ADObjectCollection GetLocations(ActiveDirectoryCredential cred, bool includeOneWayTrusts)
        {
            ADObjectCollection locations = null;
            ADObjectCollection trustedDomains = null;

            // Get Current Domain
            ADObject domain = GetObject(ADClassType.Domain, null, cred, SearchScope.Base, ReferralChasingOption.All);
            if (domain != null)
            {
                tracer.Debug("GetLocations() - Found Root Domain " + domain.ToString());
                locations = new ADObjectCollection();
                locations.Add(domain);
            }

            // Get all Trusted Domains (i.e. Shared Print Servers Scenario)
            ADSearchFilter trustFilter = new ADSearchFilter();
            trustFilter.IncludeOneWayTrusts = includeOneWayTrusts;
            trustedDomains = GetObjects(ADClassType.TrustedDomain, trustFilter, cred,
                SearchScope.Subtree, ReferralChasingOption.All);

            if (locations == null && trustedDomains != null)
            {
                locations = trustedDomains;
            }
            else if (locations != null && trustedDomains != null)
            {
                foreach (ADObject td in trustedDomains)
                {
                    if (locations.ContainsName(td) || locations.ContainsNameUnqualified(td) ||
                        locations.ContainsAdsPath(td) || locations.ContainsObjectGuid(td))
                    {
                        tracer.Debug("GetLocations() - Duplicate found " + td.ToString());
                        continue;
                    }
                    tracer.Debug("GetLocations() - Adding trusted domain as a location " + td.ToString());
                    locations.Add(td);
                }
            }

            if (locations == null)
            {
                return null;
            }
            else
            {
                return locations;
            }
        }

        /// <summary>
        /// Gets a User or a Group based on the domain and SAMAccountName, if the Sub-Contained
        /// Groups are required then the memberOf property must be set to true. By specifying the domain a more
        /// precise search is performed, allowing the method to be more efficient. If the domain is null then
        /// a search is performed at the forest level for the specified object.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="samAccountName"></param>
        /// <returns></returns>
        public ADObject GetUserOrGroup(string domain, string samAccountName,
            ActiveDirectoryCredential cred)
        {
            return GetUserOrGroup(domain, samAccountName, false, cred);
        }

        /// <summary>
        /// Gets a User or a Group based on the domain and SAMAccountName, if the Sub-Contained
        /// Groups are required then the memberOf property must be set to true. By specifying the domain a more
        /// precise search is performed, allowing the method to be more efficient. If the domain is null then
        /// a search is performed at the forest level for the specified object.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="samAccountName"></param>
        /// <param name="memberOf"></param>
        /// <returns></returns>
        public ADObject GetUserOrGroup(string domain, string samAccountName,
            bool memberOf, ActiveDirectoryCredential cred)
        {
            if (samAccountName == null)
            {
                tracer.Error("GetUserOrGroup() - SAM Account Name specified is NULL");
                return null;
            }

            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(null,
                SearchScope.Subtree, ReferralChasingOption.All, cred);

            adSearch.Categories.Add("user");
            adSearch.Categories.Add("group");

            ADSearchFilter filter = new ADSearchFilter();

            if (domain != null)
            {
                try
                {
                    ADObject adObjDomain = adSearch.GetDomain(domain);
                    if (adObjDomain != null && adObjDomain.AdsPath != null)
                    {
                        filter.SearchRoot = adObjDomain.AdsPath;
                    }
                }
                catch (Exception e)
                {
                    tracer.Warning("GetUserOrGroup() - An error occurred trying to GetDomain()", e);
                }
            }

            filter.Attributes.SetAttribute(new ADAttribute(
                ADAttributeType.SAMAccountName, samAccountName));
            filter.MemberOf = memberOf;

            adSearch.SearchFilter = filter;
            ADObject user = null;
            try
            {
                user = GetUserOrGroup(adSearch);
            }
            catch (ADException e)
            {
                tracer.Error("GetUserOrGroup() - ADException caught", e);
                throw;
            }
            return user;
        }

        /// <summary>
        /// Gets the Groups associated with the specified path. The path can be in
        /// ADsPath or WinNT format.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public StringCollection GetGroups(string path,
            ActiveDirectoryCredential adCred)
        {
            // Setup our filter
            ADSearchFilter filter = new ADSearchFilter(path);
            // Get our IADSearch implementation
            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(filter,
                SearchScope.Base, ReferralChasingOption.All, adCred);
            return adSearch.GetGroups();
        }

        /// <summary>
        /// Gets the Local Groups associated with the Domian and Username
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="samAccountName"></param>
        /// <returns></returns>
        public StringCollection GetLocalGroupsForDomainUser(string domain, string samAccountName)
        {
            if (samAccountName == null || domain == null)
            {
                return null;
            }
            StringCollection groups = NetUserGetLocalGroupsWrapper.GetUserLocalGroups(
                null, domain + "\\" + samAccountName, 0);

            SetMemberOfLocal(groups);

            return groups;
        }

        /// <summary>
        /// Gets a User or Group locally
        /// </summary>
        /// <param name="samAccountName"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public ADObject GetUserOrGroupLocal(string samAccountName,
            ActiveDirectoryCredential cred)
        {
            return GetUserOrGroupLocal(samAccountName, false, cred);
        }

        /// <summary>
        /// Gets a User or Group locally
        /// </summary>
        /// <param name="samAccountName"></param>
        /// <param name="memberOf"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public ADObject GetUserOrGroupLocal(string samAccountName, bool memberOf,
            ActiveDirectoryCredential cred)
        {
            if (samAccountName == null)
            {
                tracer.Error("GetUserOrGroupLocal() - SAM Account Name cannot be NULL");
                return null;
            }

            string adsPath = "WinNT://" + Environment.MachineName;

            ADSearchFilter filter = new ADSearchFilter(adsPath);
            filter.Attributes.SetAttribute(new ADAttribute(
                ADAttributeType.SAMAccountName, samAccountName));
            filter.IsLocal = true;
            filter.MemberOf = memberOf;

            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(filter,
                SearchScope.Subtree, ReferralChasingOption.External, cred);
            adSearch.Categories.Add("user");
            adSearch.Categories.Add("group");

            ADObject obj = GetUserOrGroup(adSearch);

            if (obj != null && obj.MemberOf != null && obj.MemberOf.Count > 0)
            {
                SetMemberOfLocal(obj.MemberOf);
            }

            return obj;
        }


        /// <summary>
        /// Gets all Users or Groups based on the specified type string, the domain given can either
        /// be the root of the Active Directory (the root context of the Forest), that bit is the search
        /// is made at the root context of the AD.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath,
            ActiveDirectoryCredential cred)
        {
            return GetUsersOrGroups(samAccountName, adsPath, false, cred);
        }

        /// <summary>
        /// Gets all Users or Groups based on the specified type string, the domain given can either
        /// be the root of the Active Directory (the root context of the Forest), that bit is the search
        /// is made at the root context of the AD.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="domain"></param>
        /// <param name="memberOf">If true the memberOf property is searched for else
        /// it is false</param>
        /// <returns></returns>
        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath,
            bool memberOf, ActiveDirectoryCredential cred)
        {
            return GetUsersOrGroups(samAccountName, adsPath, memberOf, ADSearchFilter.DEFAULT_PAGE_SIZE, cred);
        }

        /// <summary>
        /// Gets all Users or Groups based on the specified type string, the domain given can either
        /// be the root of the Active Directory (the root context of the Forest), that bit is the search
        /// is made at the root context of the AD.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="domain"></param>
        /// <param name="memberOf">If true the memberOf property is searched for else
        /// it is false</param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ADObjectCollection GetUsersOrGroups(string samAccountName, string adsPath,
            bool memberOf, int pageSize, ActiveDirectoryCredential cred)
        {
            ADSearchFilter filter = new ADSearchFilter(adsPath);
            filter.PageSize = pageSize;
            if (samAccountName != null)
            {
                filter.Attributes.SetAttribute(new ADAttribute(
                    ADAttributeType.SAMAccountName, samAccountName + "*"));
                filter.Attributes.SetAttribute(new ADAttribute(
                    ADAttributeType.Name, samAccountName + "*"));
            }
            filter.MemberOf = memberOf;

            ADObjectCollection objects = null;
            try
            {
                objects = GetObjects(ADClassType.UserGroup, filter, cred, SearchScope.Subtree);
            }
            catch (ADException e)
            {
                tracer.Error("GetUsersOrGroups - ADException caught", e);
                throw;
            }

            return objects;
        }

        /// <summary>
        /// Gets all Local User or Groups based on the specified samAccountName
        /// </summary>
        /// <param name="samAccountName"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public ADObjectCollection GetUsersOrGroupsLocal(string samAccountName,
            ActiveDirectoryCredential cred)
        {
            return GetUsersOrGroupsLocal(samAccountName, false, cred);
        }

        /// <summary>
        /// Gets all Local User or Groups based on the specified samAccountName
        /// </summary>
        /// <param name="samAccountName"></param>
        /// <param name="cred"></param>
        /// <returns></returns>
        public ADObjectCollection GetUsersOrGroupsLocal(string samAccountName, bool memberOf,
            ActiveDirectoryCredential cred)
        {
            if (samAccountName == null)
            {
                tracer.Error("GetUsersOrGroupsLocal() - SAM Account Name cannot be NULL");
                return null;
            }

            string adsPath = "WinNT://" + Environment.MachineName;

            ADSearchFilter filter = new ADSearchFilter(adsPath);
            filter.IsLocal = true;
            filter.Attributes.SetAttribute(new ADAttribute(
                ADAttributeType.SAMAccountName, samAccountName));
            filter.MemberOf = memberOf;

            ADObjectCollection objs = null;
            try
            {
                objs = GetObjects(ADClassType.UserGroup, filter, cred, SearchScope.Subtree);
            }
            catch (ADException e)
            {
                tracer.Error("GetUsersOrGroupsLocal() - ADException caught", e);
                throw;
            }

            if (objs != null)
            {
                foreach (ADObject obj in objs)
                {
                    if (obj.MemberOf != null && obj.MemberOf.Count > 0)
                    {
                        SetMemberOfLocal(obj.MemberOf);
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// Gets a user based on the specified SID
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public ADObject GetUserBySid(SecurityIdentifier sid,
            ActiveDirectoryCredential cred)
        {
            return GetUserBySid(null, sid, cred);
        }

        /// <summary>
        /// Gets a user based on the specified SID
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public ADObject GetUserBySid(string path, SecurityIdentifier sid,
            ActiveDirectoryCredential cred)
        {
            if (sid == null)
            {
                tracer.Error("GetUserBySid() - SID cannot be null");
                return null;
            }

            // This is an optimization. We will attempt to translate the Sid to an account 
            // locally to determine the domain that the Sid is in. Then try the AD GetDomain()
            // method to retrieve a resolvable reference to the domain. This domain is set
            // as the searchRoot.

            if (path == null)
            {
                NTAccount account = null;
                try
                {
                    account = (NTAccount)sid.Translate(typeof(NTAccount));
                }
                catch (Exception)
                {
                }

                if (account != null)
                {
                    string domain = null;
                    string[] split = account.Value.Split(@"\".ToCharArray());
                    if (split.Length == 2)
                    {
                        domain = split[0];
                    }

                    if (domain != null)
                    {
                        IADSearch search = ADSearchFactory.Instance.GetADSearch(
                            new ADSearchFilter(), SearchScope.Subtree, ReferralChasingOption.All, cred);
                        ADObject adsObjDomain = null;
                        try
                        {
                            adsObjDomain = search.GetDomain(domain);
                        }
                        catch (Exception)
                        {
                        }
                        if (adsObjDomain != null)
                        {
                            if (adsObjDomain.AdsPath != null)
                            {
                                path = adsObjDomain.AdsPath;
                            }
                        }
                    }
                }
            }

            ADSearchFilter filter = new ADSearchFilter();
            filter.SearchRoot = path;
            filter.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Sid, sid.ToString()));

            ADObject obj = null;
            try
            {
                obj = GetObject(ADClassType.User, filter, cred, SearchScope.Subtree);
            }
            catch (ADException e)
            {
                tracer.Error("GetUserBySid() - ADException caught", e);
                throw;
            }

            return obj;
        }

        /// <summary>
        /// Gets the SID of the User provided
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public SecurityIdentifier GetSidByUser(string user,
            ActiveDirectoryCredential cred)
        {
            return GetSidByUser(null, user, cred);
        }

        /// <summary>
        /// Gets the SID of the User provided
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public SecurityIdentifier GetSidByUser(string path, string user,
            ActiveDirectoryCredential cred)
        {
            if (user == null)
            {
                tracer.Error("GetSidByUser() - User cannot be NULL");
                return null;
            }

            SecurityIdentifier sid = null;

            ADSearchFilter filter = new ADSearchFilter();
            filter.SearchRoot = path;
            filter.Attributes.SetAttribute(new ADAttribute(
                ADAttributeType.SAMAccountName, user));

            ADObject obj = null;
            try
            {
                obj = GetObject(ADClassType.User, filter, cred, SearchScope.Subtree);
            }
            catch (ADException e)
            {
                tracer.Error("GetSidByUser() - ADException caught", e);
                throw;
            }

            if (obj != null)
            {
                ADAttribute sidAttr = obj.Attributes.GetAttribute(ADAttributeType.Sid);
                if (sidAttr != null)
                {
                    sid = new SecurityIdentifier(sidAttr.Value);
                }
            }

            return sid;
        }

        /// <summary>
        /// Gets all the available OUs
        /// </summary>
        /// <returns></returns>
        public ADObjectCollection GetOUs(string adsPath, ActiveDirectoryCredential cred)
        {
            ADSearchFilter filter = new ADSearchFilter();

            if (adsPath != null)
            {
                filter.SearchRoot = adsPath;
            }
            return GetObjects(ADClassType.OU, filter, cred, SearchScope.Subtree, ReferralChasingOption.None);
        }
        #endregion

        #region other public Member

        /// <summary>
        /// Gets the active directory computer  
        /// </summary>
        /// <param name="computerName"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public ADObject GetComputer(string computerName, string domain,
            ActiveDirectoryCredential cred)
        {
            if (computerName == null)
            {
                return null;
            }

            ADSearchFilter filter = new ADSearchFilter();

            if (domain != null)
            {
                if (domain.ToUpper().StartsWith("LDAP:"))
                {
                    filter.SearchRoot = domain;
                }
                else
                {
                    filter.SearchRoot = "LDAP://" + domain;
                }
            }

            filter.Attributes.SetAttribute(new ADAttribute(
                ADAttributeType.Name, computerName + "*"));
            filter.PageSize = 0;

            return GetObject(ADClassType.Computer, filter, cred, SearchScope.Subtree,
                ReferralChasingOption.All);
        }

        public ADObject TestDomain(string domain,
            ActiveDirectoryCredential cred)
        {
            if (domain == null)
            {
                return null;
            }

            ADSearchFilter filter = new ADSearchFilter();

            if (domain.ToUpper().StartsWith("LDAP:"))
            {
                filter.SearchRoot = domain;
            }
            else
            {
                filter.SearchRoot = "LDAP://" + domain;
            }

            filter.PageSize = 0;

            IADSearch adSearch = ADSearchFactory.Instance.GetADSearch(filter,
                SearchScope.Subtree, ReferralChasingOption.All, cred);
            ADObject result = null;
            adSearch.Categories.Add("domain");
            result = adSearch.GetObject();

            return result;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Returns a collection of Computers by running the specified filter
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        private ADObject GetComputer(IADSearch adSearch)
        {
            adSearch.Categories.Add("computer");
            ADObject result = adSearch.GetObject();
            if (result == null)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns a collection of Computers by running the specified filter
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        private ADObjectCollection GetComputers(IADSearch adSearch)
        {
            adSearch.Categories.Add("computer");
            ADObjectCollection result = adSearch.GetObjects();
            if (result == null)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns a collection of Domains
        /// </summary>
        /// <param name="adSearch"></param>
        /// <returns></returns>
        private ADObjectCollection GetDomains(IADSearch adSearch)
        {
            bool setAdsPath = false;
            if (adSearch.SearchFilter.SearchRoot == null)
            {
                setAdsPath = true;
            }
            adSearch.Categories.Add("domain");
            ADObjectCollection domains = null;

            if (setAdsPath)
            {
                domains = adSearch.GetAllDomains();
            }
            else
            {
                domains = adSearch.GetObjects();
            }

            ADObjectCollection trustedDomains = adSearch.GetAllTrustedDomains();

            if (domains == null && trustedDomains != null)
            {
                domains = trustedDomains;
            }
            else if (domains != null && trustedDomains != null)
            {
                foreach (ADObject td in trustedDomains)
                {
                    if (domains.ContainsName(td) || domains.ContainsNameUnqualified(td) ||
                        domains.ContainsAdsPath(td) || domains.ContainsObjectGuid(td))
                    {
                        tracer.Debug("GetDomains() - Duplicate found " + td.ToString());
                        continue;
                    }
                    domains.Add(td);
                }
            }

            if (domains == null)
            {
                return null;
            }

            foreach (ADObject domain in domains)
            {
                if (domain.ObjectClass == null)
                {
                    if (setAdsPath)
                    {
                        domain.ObjectClass = @"domain";
                    }
                }
                ADAttribute attrName = domain.Attributes.GetAttribute(ADAttributeType.Name);
                if (attrName == null)
                {
                    if (setAdsPath && domain.Domain != null)
                    {
                        domain.Attributes.SetAttribute(
                            new ADAttribute(ADAttributeType.Name, domain.Domain));
                    }
                }
            }
            return domains;
        }

        /// <summary>
        /// Get's a domain
        /// </summary>
        /// <param name="adSearch"></param>
        /// <returns></returns>
        private ADObject GetDomain(IADSearch adSearch)
        {
            bool setAdsPath = false;
            if (adSearch.SearchFilter.SearchRoot == null)
            {
                setAdsPath = true;
            }

            ADObject domain = null;

            adSearch.Categories.Add("domain");

            ADAttribute adAttr = adSearch.SearchFilter.Attributes.GetAttribute(
                ADAttributeType.Name);

            if (adAttr != null && adAttr.Value != null)
            {
                string domainName = adAttr.Value;
                if (domainName.EndsWith("*"))
                {
                    domainName = domainName.TrimEnd("*".ToCharArray());
                }
                domain = adSearch.GetDomain(domainName);
            }
            else
            {
                domain = adSearch.GetObject();
            }

            if (domain == null)
            {
                return null;
            }

            if (domain.ObjectClass == null)
            {
                if (setAdsPath)
                {
                    domain.ObjectClass = @"domain";
                }
            }
            adAttr = domain.Attributes.GetAttribute(
                ADAttributeType.Name);
            if (adAttr == null)
            {
                if (setAdsPath && domain.Domain != null)
                {
                    domain.Attributes.SetAttribute(
                        new ADAttribute(ADAttributeType.Name, domain.Domain));
                }
            }

            return domain;
        }

        /// <summary>
        /// Gets active directory groups 
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetGroups(IADSearch adSearch)
        {
            adSearch.Categories.Add("group");
            ADObjectCollection results = null;
            try
            {
                results = adSearch.GetObjects();
            }
            catch (ADException e)
            {
                tracer.Error("GetGroups() - ADException caught", e);
                throw;
            }
            if (results == null)
            {
                return null;
            }

            // check if the result have class Group and add the IsGroup attribute
            foreach (ADObject obj in results)
            {
                if (obj.ObjectClass != null && obj.ObjectClass.ToLower().Equals("group"))
                {
                    obj.IsGroup = true;
                }
            }

            return results;
        }

        /// <summary>
        /// Gets all the OUs that match the specified filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetOUs(IADSearch adSearch)
        {
            adSearch.Categories.Add("organizationalUnit");
            ADObjectCollection results = adSearch.GetObjects();
            if (results == null)
            {
                return null;
            }

            return results;
        }

        /// <summary>
        /// Gets an OU for the specified filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObject GetOU(IADSearch adSearch)
        {
            adSearch.Categories.Add("organizationalUnit");
            ADObject results = adSearch.GetObject();
            if (results == null)
            {
                return null;
            }

            return results;
        }

        /// <summary>
        /// Gets active directory print queue objects.
        /// Return NULL if nothing found.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObject GetPrintQueue(IADSearch adSearch)
        {
            adSearch.Categories.Add("printQueue");
            ADObject result = adSearch.GetObject();
            if (result == null)
            {
                return null;
            }
            // Get the IP address if available
            ADAttribute portAttr = result.Attributes.GetAttribute(ADAttributeType.PortName);
            if (portAttr != null)
            {
                result.IpAddress = GetIpFromPort(portAttr.Value);
                if (result.IpAddress == null)
                {
                    result.Attributes.SetAttribute(new ADAttribute(ADAttributeType.DnsHostName, portAttr.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets active directory print queue objects.
        /// Return NULL if nothing found.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetPrintQueues(IADSearch adSearch)
        {
            adSearch.Categories.Add("printQueue");

            if (adSearch.SearchFilter != null)
            {
                // Set to 0 so the page size is retrieved from .NET
                adSearch.SearchFilter.PageSize = 0;
            }

            ADObjectCollection results = adSearch.GetObjects();
            if (results == null)
            {
                return null;
            }

            // If we got a large amount of results, maybe we didn't get everything
            if (results.Count >= 999)
            {
                adSearch.SearchFilter.PageSize = ADSearchFilter.DEFAULT_PAGE_SIZE;

                ADObjectCollection qs1000 = adSearch.GetObjects();

                if (qs1000 != null)
                {
                    foreach (ADObject q in qs1000)
                    {
                        if (!results.ContainsAdsPath(q))
                        {
                            results.Add(q);
                        }
                    }
                }
            }

            // Get the IP addresses if available
            foreach (ADObject obj in results)
            {
                ADAttribute portAttr = obj.Attributes.GetAttribute(ADAttributeType.PortName);
                if (portAttr != null)
                {
                    obj.IpAddress = GetIpFromPort(portAttr.Value);
                    if (obj.IpAddress == null)
                    {
                        obj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.DnsHostName, portAttr.Value));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gets all AD users based on the valid search filter, to get all AD users submit
        /// and empty and valid search filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetUsers(IADSearch adSearch)
        {
            adSearch.Categories.Add("user");

            return GetUsersGroups(adSearch);
        }

        /// <summary>
        /// Gets all AD users or groups based on the valid search filter, to get all AD users/groups submit
        /// and empty and valid search filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetUsersOrGroups(IADSearch adSearch)
        {
            if (!adSearch.Categories.Contains("user"))
            {
                adSearch.Categories.Add("user");
            }
            if (!adSearch.Categories.Contains("group"))
            {
                adSearch.Categories.Add("group");
            }
            return GetUsersGroups(adSearch);
        }

        /// <summary>
        /// Gets all AD users or groups based on the valid search filter, to get all AD users/groups submit
        /// and empty and valid search filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObjectCollection GetUsersGroups(IADSearch adSearch)
        {
            SetUnqualifiedSamAccountName(adSearch);

            ADObjectCollection results = null;
            try
            {
                if (adSearch.SearchFilter.IsLocal)
                {
                    results = adSearch.GetLocalUsers();
                }
                else
                {
                    results = adSearch.GetObjects();
                }
            }
            catch (ADException e)
            {
                tracer.Error("GetUsersGroups() - ADException caught", e);
                throw;
            }
            if (results == null)
            {
                return null;
            }

            // check if the result have class Group and add the IsGroup attribute
            foreach (ADObject obj in results)
            {
                if (obj.ObjectClass != null && obj.ObjectClass.ToLower().Equals("group"))
                {
                    obj.IsGroup = true;
                }
            }
            return results;
        }

        /// <summary>
        /// Gets all AD users or groups based on the samAccountName property
        /// will return a user or a group based on the unique attribute contained
        /// throughout domain or at the root context of the Active Directory
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObject GetUserOrGroup(IADSearch adSearch)
        {
            if (adSearch == null)
            {
                return null;
            }

            if (!adSearch.Categories.Contains("group"))
            {
                adSearch.Categories.Add("group");
            }

            return GetUser(adSearch);
        }

        /// <summary>
        /// Gets all AD users or groups based on the samAccountName property
        /// will return a user or a group based on the unique attribute contained
        /// throughout domain or at the root context of the Active Directory
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private ADObject GetUser(IADSearch adSearch)
        {
            if (adSearch == null)
            {
                return null;
            }

            if (!adSearch.Categories.Contains("user"))
            {
                adSearch.Categories.Add("user");
            }

            SetUnqualifiedSamAccountName(adSearch);

            ADObject result = null;
            try
            {
                if (adSearch.SearchFilter.IsLocal)
                {
                    result = adSearch.GetLocalUser();
                }
                else
                {
                    result = adSearch.GetObject();
                }
            }
            catch (ADException e)
            {
                tracer.Error("GetUser() - ADException caught", e);
                throw;
            }
            if (result == null)
            {
                return null;
            }

            // check if the result have class Group and add the IsGroup attribute
            if (result.ObjectClass != null && result.ObjectClass.ToLower().Equals("group"))
            {
                result.IsGroup = true;
            }
            return result;
        }

        /// <summary>
        /// Gets an AD Domain, OU or Container. Regardless of case, the first
        /// object to match the specified filter is returned.
        /// </summary>
        /// <returns></returns>
        private ADObject GetLocation(IADSearch adSearch)
        {
            bool setAdsPath = false;
            if (adSearch.SearchFilter.SearchRoot == null)
            {
                setAdsPath = true;
            }

            adSearch.Categories.Add("organizationalUnit");
            adSearch.Categories.Add("builtinDomain");
            adSearch.Categories.Add("container");
            adSearch.Categories.Add("lostAndFound");
            adSearch.Categories.Add("domain");

            ADObject location = adSearch.GetObject();
            if (location == null)
            {
                return null;
            }

            if (location.ObjectClass == null)
            {
                if (setAdsPath)
                {
                    location.ObjectClass = @"domain";
                }
            }
            ADAttribute attrName = location.Attributes.GetAttribute(ADAttributeType.Name);
            if (attrName == null)
            {
                if (setAdsPath && location.Domain != null)
                {
                    location.Attributes.SetAttribute(
                        new ADAttribute(ADAttributeType.Name, location.Domain));
                }
            }

            return location;
        }

        /// <summary>
        /// Gets AD Domains, OUs or Containers. OUs are generally Workgroup OUs.
        /// </summary>
        /// <returns></returns>
        private ADObjectCollection GetLocations(IADSearch adSearch)
        {
            bool setAdsPath = false;
            if (adSearch.SearchFilter.SearchRoot == null)
            {
                setAdsPath = true;
            }

            adSearch.Categories.Add("organizationalUnit");
            adSearch.Categories.Add("builtinDomain");
            adSearch.Categories.Add("container");
            adSearch.Categories.Add("lostAndFound");
            adSearch.Categories.Add("domain");

            ADObjectCollection locations = adSearch.GetObjects();

            if (locations == null)
            {
                return null;
            }

            foreach (ADObject location in locations)
            {
                if (location.ObjectClass == null)
                {
                    if (setAdsPath)
                    {
                        location.ObjectClass = @"domain";
                    }
                }
                ADAttribute attrName = location.Attributes.GetAttribute(ADAttributeType.Name);
                if (attrName == null)
                {
                    if (setAdsPath && location.Domain != null)
                    {
                        location.Attributes.SetAttribute(
                            new ADAttribute(ADAttributeType.Name, location.Domain));
                    }
                }
            }
            return locations;
        }

        /// <summary>
        /// Get's a trusted domain
        /// </summary>
        /// <param name="adSearch"></param>
        /// <returns></returns>
        private ADObjectCollection GetTrustedDomains(IADSearch adSearch)
        {
            ADObjectCollection domains = null;
            try
            {
                domains = adSearch.GetAllTrustedDomains();
            }
            catch (ADException e)
            {
                tracer.Error("GetTrustedDomains() - ADException caught", e);
            }

            return domains;
        }

        /// <summary>
        /// Get's one trusted domain
        /// </summary>
        /// <param name="adSearch"></param>
        /// <returns></returns>
        private ADObject GetTrustedDomain(IADSearch adSearch)
        {
            ADObject domain = null;

            ADAttribute adAttr = adSearch.SearchFilter.Attributes.GetAttribute(
                ADAttributeType.Name);

            string domainName = adAttr != null ? adAttr.Value : null;
            if (domainName != null)
            {
                if (domainName.EndsWith("*"))
                {
                    domainName = domainName.TrimEnd("*".ToCharArray());
                }
                try
                {
                    domain = adSearch.GetTrustedDomain(domainName);
                }
                catch (ADException e)
                {
                    tracer.Error("GetTrustedDomain() - ADException caught", e);
                }
            }

            return domain;
        }

        /// <summary>
        /// Get's the Ip out of a port name
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        private IPAddress GetIpFromPort(string portName)
        {
            if (portName == null)
            {
                return null;
            }

            IPAddress ipAddress = null;
            try
            {
                // The standard way MS does the printer name is by adding the IP_ prefix, but
                // IXVEVO does it with the MT: prefix
                if (portName.ToLower().StartsWith(@"ip_"))
                {
                    portName = portName.Remove(0, 3);
                }
                else if (portName.ToLower().StartsWith("mt:"))
                {
                    portName = portName.Remove(0, 3);
                }
                else
                {
                    int ipPrefixIndex = portName.ToLower().IndexOf("ip_");
                    if (ipPrefixIndex != -1)
                    {
                        portName = portName.Remove(0, ipPrefixIndex + 3);
                    }
                }

                // Remove any remaining information
                char[] specifiers = { '-', ':', '_', ' ' };
                // Start beyond any IPv6 address
                int index = portName.IndexOfAny(specifiers, 6);
                if (index != -1)
                {
                    portName = portName.Remove(index, portName.Length - index);
                }

                ipAddress = IPAddress.Parse(portName);
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (FormatException)
            {
            }
            return ipAddress;
        }

        /// <summary>
        /// If the samAccountName contains a qualifier, we will set the search root and the samAccountName
        /// on the search filter unqualified
        /// </summary>
        /// <param name="search"></param>
        private void SetUnqualifiedSamAccountName(IADSearch search)
        {
            try
            {
                ADAttribute attr = search.SearchFilter.Attributes.GetAttribute(
                    ADAttributeType.SAMAccountName);

                if (attr != null)
                {
                    // Look for a qualifier
                    int index = attr.Value.IndexOf(@"\");
                    if (index == -1)
                    {
                        index = attr.Value.IndexOf(@"/");
                    }

                    // Found
                    if (index != -1)
                    {
                        string searchRoot = attr.Value.Substring(0, index);
                        index++;
                        // Strip out the qualifier
                        attr.Value = attr.Value.Substring(index, attr.Value.Length - index);

                        if (search.SearchFilter.SearchRoot == null)
                        {
                            // Set the search root
                            search.SearchFilter.SearchRoot = @"GC://" + searchRoot;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Processes the specified groups (i.e. memberOf) and replies the slashed workgroup name
        /// with the domain name
        /// </summary>
        /// <param name="groups"></param>
        private void SetMemberOfLocal(StringCollection groups)
        {
            if (groups == null)
            {
                return;
            }

            char[] slashes = new char[2];
            slashes[0] = '/';
            slashes[1] = @"\".ToCharArray()[0];

            for (int i = 0; i < groups.Count; i++)
            {
                try
                {
                    int where = groups[i].IndexOfAny(slashes);
                    if (where > 0)
                    {
                        groups[i] = Environment.MachineName + groups[i].Substring(where);
                    }
                    else
                    {
                        groups[i] = Environment.MachineName + @"\" + groups[i];
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (IndexOutOfRangeException)
                {
                }
                catch (NullReferenceException)
                {
                }
            }
        }
        #endregion
    }

    #region ADAttribute
    /// <summary>
    /// This class represents a valid pair of Active Directory Attribute Types
    /// and Values for that Type.
    /// </summary>
    [Serializable]
    public class ADAttribute
    {
        public const string WILDCARD = "*";
        private ADAttributeType type;
        private string value;

        #region properties

        /// <summary>
        /// Gets and sets the Type of attribute
        /// </summary>
        public ADAttributeType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets and sets the Value of this attribute
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
        #endregion


        #region public members

        public ADAttribute(ADAttributeType type, string value)
        {
            this.type = type;

            if (value == null)
            {
                throw new ADException("Value cannot be null");
            }
            // For searching purposes, we need matching value types nn the
            // Attributes collection
            if (string.IsNullOrEmpty(value))
            {
                value = WILDCARD;
            }

            this.value = value;
        }

        public override string ToString()
        {
            string val = "\nAttribute: " + type.ToString()
                        + "\t\tValue: " + value;
            return val;
        }

        public override bool Equals(object obj)
        {
            ADAttribute that = obj as ADAttribute;

            if (that == null)
            {
                return false;
            }

            if (!that.value.Equals(value))
            {
                return false;
            }

            if (that.Type != type)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return type.GetHashCode() ^ (value == null ? 0 : value.GetHashCode());
        }
        #endregion
    }
    #endregion
}

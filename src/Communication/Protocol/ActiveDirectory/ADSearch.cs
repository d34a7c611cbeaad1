/*
 * Queries Active Directory and local account stores through System.DirectoryServices and turns
 * what it finds into ADObject and ADObjectCollection values, each carrying its attributes, domain
 * and credential. The public methods share per-instance state: the search filter (root,
 * attributes, size and page limits, IsLocal and one-way-trust flags), the category list, the
 * scope, the referral option and an optional credential. GetObjects finds a missing search root
 * through GetSearchRoot and stores it in the filter, then runs an LDAP search. GetLocalUsers and
 * GetLocalUser instead walk the children of the root entry or translate names and SIDs. Domain and
 * trust lookups try the current identity first and retry with the credential only after an
 * authentication or operations error. Logon failures set the credential's State to Failed and
 * raise ActiveDirectoryAuthenticationException naming a domain, other errors are mostly wrapped in
 * ADException, and a completed search sets the State to Worked.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Principal;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    ///  Used to search for objects in an ADInterface service directory
    /// </summary>
    public class ADSearch : ADSearchBase, IADSearch
    {
        #region Members

        /// <summary>
        /// Logger shared by every method; each message starts with the calling method's name so log
        /// lines can be traced back to a step.
        /// </summary>
        private ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ADSearch));
        /// <summary>
        /// Optional credential. When null, binds and directory contexts use the current Windows
        /// identity. When set, it is used for non-local binds and for every retry path, it is
        /// stamped onto objects returned by the object and local-user searches, and its State is
        /// moved to Worked or Failed by the search and error paths.
        /// </summary>
        private ActiveDirectoryCredential cred;
        /// <summary>
        /// Supplies the root, the attribute criteria, the LDAP filter text, SizeLimit, PageSize,
        /// IsLocal and IncludeOneWayTrusts. The constructor never leaves it null, but most methods
        /// read it without a check, so callers of the setter must not assign null. GetObjects
        /// writes SearchRoot and GetObject writes SizeLimit into it, so those changes persist for
        /// later calls on this instance.
        /// </summary>
        private ADSearchFilter searchFilter;
        /// <summary>
        /// objectCategory values used three ways: they are ORed into the LDAP filter, they are
        /// added as schema filters when children are enumerated in local searches, and printQueue
        /// or computer add extra attributes to load. An empty list adds no category clause at all.
        /// </summary>
        private StringCollection categories = new System.Collections.Specialized.StringCollection();
        /// <summary>
        /// Only a default: the constructor always overwrites both this and referralChasing with its
        /// arguments.
        /// </summary>
        private SearchScope searchScope = System.DirectoryServices.SearchScope.Subtree;
        /// <summary>
        /// Passed to DirectorySearcher.ReferralChasing; All lets the searcher follow referrals to
        /// other servers or partitions when the target is held elsewhere.
        /// </summary>
        private ReferralChasingOption referralChasing = System.DirectoryServices.ReferralChasingOption.All;

        #endregion


        #region Properties


        /// <summary>
        /// The same credential object that the error paths update, so a caller holding a reference
        /// sees its State change to Failed or Worked after a call.
        /// </summary>
        public ActiveDirectoryCredential ADCred
        {
            get { return cred; }
            set { cred = value; }
        }

        public ADSearchFilter SearchFilter
        {
            get{ return searchFilter;}
            set {searchFilter = value;}
        }

        /// <summary>
        /// Read-only property that returns the live field, so callers shape a search by adding to
        /// or clearing this collection before calling a query method.
        /// </summary>
        public StringCollection Categories
        {
            get {return categories;}
        }

        public SearchScope SearchScope
        {
            get { return searchScope; }
            set { searchScope = value; }
        }

        public ReferralChasingOption ReferralChasing
        {
            get { return referralChasing; }
            set { referralChasing = value; }
        }

        #endregion

        #region Constructor


        /// <summary>
        /// A null filter is replaced by a new ADSearchFilter so that later methods can dereference
        /// searchFilter. A filter passed in is kept by reference, not copied, so SearchRoot and
        /// SizeLimit values written by later searches also appear on the caller's filter object.
        /// </summary>
        public ADSearch(ADSearchFilter searchFilter, SearchScope searchScope,
            ReferralChasingOption referralChasing, ActiveDirectoryCredential cred)
            : base()
        {
            if (searchFilter != null)
            {
                this.searchFilter = searchFilter;
                this.searchFilter.SearchRoot = searchFilter.SearchRoot;
            }
            else
            {
                this.searchFilter = new ADSearchFilter();
            }
            this.searchScope = searchScope;
            this.referralChasing = referralChasing;
            this.cred = cred;
        }

        #endregion

        #region IADSearch methods

        /// <summary> Query Active Directory, using filter and search root if set
        /// </summary>
        /// <returns> collection of matching query objects
        /// </returns>
        public ADObjectCollection GetObjects()
        {
            // Without a root, GetSearchRoot tries the forest root domain, then rootDSE, then the
            // global catalog. The path it finds is stored in the filter, so later calls on this
            // instance skip the lookup. If no technique yields a root, the method logs it and
            // returns null instead of searching.
            if (searchFilter.SearchRoot == null)
            {
                searchFilter.SearchRoot = GetSearchRoot();
            }

            if (searchFilter.SearchRoot != null)
            {
                tracer.Info("GetObjects() - Using SearchRoot = " + searchFilter.SearchRoot);
            }
            else
            {
                tracer.Info("GetObjects() - COULD NOT get a search root !");
                return null;
            }

            // Stays null when the search matches nothing, because the inner method only creates
            // its collection on the first hit. It also stays null when a NotSupportedException is
            // logged below, so callers see the same value in both cases.
            ADObjectCollection adObjects = null;
            try
            {
                adObjects = GetObjectsNoExceptionHandling();
            }
            catch (COMException comEx)
            {
                tracer.Error("GetObjects() - COMException caught,ErrorCode : " + comEx.ErrorCode.ToString());

                // A plain COMException has no extended error and leaves this at 0, so only the
                // masked ErrorCode can match for it. A DirectoryServicesCOMException also exposes
                // the server's extended code.
                Int32 extendedErrorCode = 0;
                DirectoryServicesCOMException dsComException = comEx as DirectoryServicesCOMException;
                if (dsComException != null)
                {
                    extendedErrorCode = dsComException.ExtendedError;
                }
                // The HRESULT is masked with ERROR_BITMASK before it is compared with the error
                // constants, and the extended code is checked against SEC_E_LOGON_DENIED. Either
                // form of a rejected user name or password therefore takes this branch.
                if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_LOGON_FAILURE
                    || extendedErrorCode == SEC_E_LOGON_DENIED)
                {
                    tracer.Error("GetObjects() - Logon failure: unknown user name or bad password.", comEx);

                    if (ADCred != null)
                    {
                        ADCred.State = CredentialState.Failed;
                    }

                    StringCollection domains = new StringCollection();
                    if ((searchFilter != null) && (searchFilter.SearchRoot != null))
                    {
                        domains.Add(GetDomainString(searchFilter.SearchRoot));
                        throw new ActiveDirectoryAuthenticationException(domains);
                    }
                }
                else if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_OPERATIONS_ERROR)
                {
                    tracer.Error("GetObjects() - An operations error occurred.", comEx);

                    // With no credential, an operations error is treated as a need for credentials
                    // and raised as an authentication exception for the root's domain. With a
                    // credential, the same error is wrapped in ADException, because retrying with
                    // the same credential would not change it.
                    if (ADCred == null)
                    {
                        StringCollection domains = new StringCollection();
                        if ((searchFilter != null) && (searchFilter.SearchRoot != null))
                        {
                            domains.Add(GetDomainString(searchFilter.SearchRoot));
                            throw new ActiveDirectoryAuthenticationException(domains);
                        }
                    }
                    else
                    {
                        throw (new ADException("COMException in GetObjects()", comEx));
                    }
                }
                else if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_SERVER_DOWN)
                {
                    // A server-down error is logged at Info with a hint about the DNS suffix
                    // search list, then wrapped in ADException like the remaining COM errors.
                    tracer.Info("GetObjects() - The server is not operational -- Check your DNS suffix search list");
                    throw (new ADException("COMException in GetObjects()", comEx));
                }
                else
                {
                    throw (new ADException("COMException in GetObjects()", comEx));
                }
            }
            catch (NotSupportedException nsEx)
            {
                // Only logged, so the method goes on to return null, the same value an empty
                // search produces.
                tracer.Warning("NotSupportedException occurred in GetObjects()", nsEx);
            }
            catch (Exception ldapEx) when (ldapEx.GetType().FullName == "Novell.Directory.Ldap.LdapException")
            {
                // The LDAP library's exception is recognised by its full type name in the filter,
                // so this file needs no compile-time reference to that library's type. It is
                // rethrown wrapped in ADException.
                throw (new ADException("LdapException in GetObjects()", ldapEx));
            }

            return adObjects;
        }


        /// <summary> Query Active Directory, using filter and search root
        ///  that expects one result returned. 
        ///  Returns the first ADObject found or null if none is found
        /// </summary>
        /// <returns> ADObject, matching query or null
        /// </returns>
        public ADObject GetObject()
        {
            // The limit is written to the shared filter, not to a copy. It therefore stays 1 for
            // any later GetObjects call on this instance and on the caller's filter object, until
            // someone resets it. With a limit of 1 the searcher returns at most one entry.
            searchFilter.SizeLimit = 1;

            ADObjectCollection adObjs = GetObjects();

            ADObject adObject = null;
            if (adObjs != null)
            {
                // A non-null collection from GetObjects holds at least one object, since the
                // search creates its collection only when it adds a result. Index 0 therefore
                // exists.
                adObject = adObjs[0];
            }
            if (adObject != null)
            {
                // The domain is derived in order: first from the DN, so CN=Users,DC=example,DC=com
                // gives example.com; then from the AdsPath through GetDomainString, which takes
                // the first DC= component or the host part.
                if (adObject.Domain == null)
                {
                    ADAttribute adDN = adObject.Attributes.GetAttribute(ADAttributeType.DistinguishedName);
                    if (adDN != null)
                    {
                        adObject.Domain = GetDomainFromDN(adDN.Value);
                    }

                    if (adObject.Domain == null)
                    {
                        adObject.Domain = GetDomainString(adObject.AdsPath);
                    }
                }

                adObject.ADCred = cred;
            }

            return adObject;
        }


        /// <summary> Query Local Active Directory for local users and groups, 
        /// using filter and search root if set
        /// </summary>
        /// <returns> collection of matching local users and groups objects
        /// </returns>
        public ADObjectCollection GetLocalUsers()
        {
            // No root is looked up here: without a SearchRoot the method returns null. The root's
            // direct children are enumerated rather than searched with LDAP, so scope, size limit
            // and the filter's LDAP text play no part. Only the categories and the SAMAccountName
            // attribute narrow the result.
            if (searchFilter.SearchRoot == null)
            {
                return null;
            }

            ADObjectCollection adObjs = null;
            using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))
            {
                // Category schema filters are added to the child enumeration unless the root path
                // equals NT_PROVIDER exactly. A null path also gets the filters.
                if ((entry.Path == null) || (!entry.Path.Equals(NT_PROVIDER)))
                {
                    foreach (String cat in this.categories)
                    {
                        entry.Children.SchemaFilter.Add(cat);
                    }
                }
                foreach (DirectoryEntry obj in entry.Children)
                {
                    // filter by the account name if one was specified
                    ADAttribute samNameAttr = searchFilter.Attributes.GetAttribute(ADAttributeType.SAMAccountName);

                    String strUser;
                    if (samNameAttr != null && samNameAttr.Value != null && !samNameAttr.Value.Equals("*"))
                    {
                        strUser = samNameAttr.Value;
                        if ((samNameAttr.Value.IndexOf("*") == (samNameAttr.Value.Length - 1))
                            && (samNameAttr.Value.Length > 1))
                        {
                            strUser = samNameAttr.Value.Substring(0, samNameAttr.Value.Length - 1);
                        }
                        if (obj.Path.ToLower().IndexOf(strUser.ToLower()) == -1)
                        {
                            // Rejected children are disposed here because continue skips the
                            // disposal at the end of the loop body.
                            obj.Dispose();
                            continue;
                        }
                    }

                    // ObjectClass starts as the schema class name and is replaced below by the
                    // objectclass property when the entry has one.
                    ADObject adObj = new ADObject(obj.Path);
                    adObj.ObjectClass = obj.SchemaClassName;
                    StringCollection strMemberOf = null;


                    if (obj.Properties != null)
                    {
                        // Each property is copied only when its Value is non-null; a property the
                        // entry lacks reads as a null Value and is skipped, so the attribute stays
                        // unset on the ADObject.
                        if (obj.Properties["samAccountName"].Value != null)
                        {
                            adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.SAMAccountName,
                                (String) obj.Properties["samAccountName"].Value));
                        }
                        if (obj.Properties["name"].Value != null)
                        {
                            adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name,
                                (String) obj.Properties["name"].Value));
                        }
                        if (obj.Properties["location"].Value != null)
                        {
                            adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Location,
                                (String) obj.Properties["location"].Value));
                        }
                        if (obj.Properties["description"].Value != null)
                        {
                            adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Comment,
                                (String) obj.Properties["description"].Value));
                        }
                        if (obj.Properties["objectclass"].Value != null)
                        {
                            adObj.ObjectClass = (String) obj.Properties["objectclass"].Value;
                        }
                        if (obj.Properties["distinguishedname"].Value != null)
                        {
                            String dn = (String) obj.Properties["distinguishedname"].Value;
                            adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.DistinguishedName, dn));
                            // The DN gives the dotted domain, for example
                            // CN=Guest,DC=example,DC=com gives example.com. Entries without a DN
                            // get their domain from the path further down.
                            adObj.Domain = GetDomainFromDN(dn);
                        }

                        // memberOf holds the DNs of groups. The collection is created on the first
                        // value, so an empty memberOf leaves strMemberOf null and sends the object
                        // to the network API fallback below.
                        if (obj.Properties.Contains("memberOf"))
                        {
                            PropertyValueCollection values = (obj.Properties["memberOf"]);
                            foreach (String value in values)
                            {
                                if (strMemberOf == null)
                                {
                                    strMemberOf = new StringCollection();
                                }
                                strMemberOf.Add(value);
                            }
                        }
                    }

                    // no group membership found, ask the network API
                    if (strMemberOf == null)
                    {
                        try
                        {
                            // The fallback uses the SAM name, or Name when that is absent. It also
                            // reads the object's IsLocal and Domain, which at this point hold only
                            // what was set above, because both are assigned further down in this
                            // loop.
                            strMemberOf = GetObjectGroupsNetApi(adObj);
                        }
                        catch (COMException comEx)
                        {
                            // A COM failure here only costs the object its group list; the object
                            // is still built and added.
                            tracer.Error(
                                "COMException in GetLocalUsers(). Object may not be valid,ErrorCode : " +
                                    comEx.ErrorCode.ToString(), comEx);
                        }
                    }

                    if (strMemberOf != null)
                    {
                        adObj.MemberOf = strMemberOf;
                    }

                    if (adObjs == null)
                    {
                        adObjs = new ADObjectCollection();
                    }

                    if (adObj.Domain == null)
                    {
                        adObj.Domain = GetDomainString(obj.Path);
                    }
                    
                    adObj.IsLocal = searchFilter.IsLocal;
                    adObj.ADCred = cred;

                    // we need Dispose for the obj before it gets out of scope
                    if (obj != null)
                    {
                        // The child is disposed once its path and property values have been copied
                        // into the ADObject, which keeps no reference to the entry.
                        obj.Dispose();
                    }

                    // Add the object
                    adObjs.Add(adObj);
                }// foreach
            } // using

            // Null when no child passed the filters, never an empty collection, because the
            // collection is created only just before the first Add.
            return adObjs;
        }


        /// <summary> Query Local Active Directory for a local user or group, 
        /// using filter and search root if set
        /// </summary>
        /// <returns> matching local user or group object
        /// </returns>
        public ADObject GetLocalUser()
        {
            // Runs up to two lookups inside one try: first by SAMAccountName, then by Sid. When
            // both attributes are set and both lookups build a result, the SID result replaces the
            // name result. Any directory, COM, not-supported or access exception stops the rest of
            // the try and is only logged, so the method then returns whatever was built before it.
            if (searchFilter.SearchRoot == null)
            {
                return null;
            }

            ADObject adObjResult = null;
            DirectoryEntry resultEntry = null;
            using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))
            {
                try
                {
                    // filter
                    foreach (String cat in categories)
                    {
                        // Unlike GetLocalUsers, the category schema filters are added whatever the
                        // root path is.
                        entry.Children.SchemaFilter.Add(cat);
                    }

                    ADAttribute adSAMAccountName = searchFilter.Attributes.GetAttribute(ADAttributeType.SAMAccountName);
                    if (adSAMAccountName != null)
                    {
                        // For a local filter the name is looked up as a direct child of the root.
                        // DirectoryEntries.Find throws when no child matches; that exception lands
                        // in the outer catches and skips the SID lookup. For a domain filter, the
                        // name is instead translated to a SID through Windows account lookup, and
                        // no entry is read.
                        if(searchFilter.IsLocal)
                        {
                            resultEntry  = entry.Children.Find(adSAMAccountName.Value);
                        }
                        else 
                        {
                            NTAccount account = new NTAccount(adSAMAccountName.Value);
                            if (account != null)
                            {
                                try
                                {
                                    SecurityIdentifier sId =
                                            (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                                    if (sId != null)
                                    {
                                        // The object is built from the translation alone. Its path
                                        // is the search root's path, ObjectClass is user whatever
                                        // kind of account this is, and only the SID and SAM name
                                        // attributes are set.
                                        adObjResult = new ADObject(entry.Path);
                                        adObjResult.Attributes.SetAttribute(
                                            new ADAttribute(ADAttributeType.Sid, sId.ToString()));
                                        adObjResult.Attributes.SetAttribute(
                                            new ADAttribute(ADAttributeType.SAMAccountName, account.Value));
                                        adObjResult.ObjectClass = "user";
                                        adObjResult.IsLocal = searchFilter.IsLocal;
                                    }
                                }
                                catch (IdentityNotMappedException inmEx)
                                {
                                    // A name that cannot be mapped leaves adObjResult null. The
                                    // SID lookup below still runs, because this exception is
                                    // caught inside the outer try.
                                    tracer.Warning("IdentityNotMappedException in GetLocalUser()", inmEx);
                                }
                                catch (SystemException sysEx)
                                {
                                    tracer.Warning("SystemException in GetLocalUser()", sysEx);
                                }
                            } // if (account != null)
                        }// else if(searchFilter.IsLocal)
                    }

                    ADAttribute adSid = searchFilter.Attributes.GetAttribute(ADAttributeType.Sid);
                    if (adSid != null)
                    {
                        // The SID is given in string form. The constructor sits outside the inner
                        // try, and none of the outer catches take the exception it throws for
                        // malformed text, so such an exception leaves the method after entry is
                        // disposed.
                        SecurityIdentifier sId = new SecurityIdentifier(adSid.Value);
                        if (sId != null)
                        {
                            try
                            {
                                NTAccount account =
                                    (NTAccount)sId.Translate(typeof(NTAccount));
                                if (account != null)
                                {
                                    // Built the same way as the name result: the root's path,
                                    // class user, the SID, and the translated account name, which
                                    // NTAccount gives in DOMAIN\name form.
                                    adObjResult = new ADObject(entry.Path);
                                    adObjResult.Attributes.SetAttribute(
                                        new ADAttribute(ADAttributeType.SAMAccountName, account.Value));
                                    adObjResult.Attributes.SetAttribute(
                                        new ADAttribute(ADAttributeType.Sid, sId.ToString()));
                                    adObjResult.ObjectClass = "user";
                                    adObjResult.IsLocal = searchFilter.IsLocal;
                                }
                            }
                            catch (IdentityNotMappedException inmEx)
                            {
                                tracer.Warning("IdentityNotMappedException in GetLocalUser()", inmEx);
                            }
                            catch (SystemException sysEx)
                            {
                                tracer.Warning("SystemException in GetLocalUser()", sysEx);
                            }
                        } // if (sId != null)
                    }// if (adSID != null)
                } // try
                catch (DirectoryServicesCOMException dsEx)
                {
                    tracer.Warning("DirectoryServicesCOMException in GetLocalUser(),ExtendedErrorCode : " +
                        dsEx.ExtendedError.ToString(), dsEx);
                }
                catch (COMException comEx)
                {
                    tracer.Warning("COMException in GetLocalUser(),ErrorCode : " +
                        comEx.ErrorCode.ToString(), comEx);
                }
                catch (NotSupportedException nsEx)
                {
                    tracer.Warning("NotSupportedException in GetLocalUser()", nsEx);
                }
                catch (UnauthorizedAccessException uaEx)
                {
                    tracer.Warning("UnauthorizedAccessException in GetLocalUser()", uaEx);
                }
            } // using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))

            // The entry found by name is read only when no translation produced a result.
            // resultEntry is set only on the local path, so this branch serves local lookups.
            if ((adObjResult == null) && (resultEntry != null))
            {
                adObjResult = new ADObject(resultEntry.Path);
                StringCollection strMemberOf = null;

                if (resultEntry.Properties != null)
                {
                    if (resultEntry.Properties["samAccountName"].Value != null)
                    {
                        adObjResult.Attributes.SetAttribute(new ADAttribute(ADAttributeType.SAMAccountName,
                            (String) resultEntry.Properties["samAccountName"].Value));
                    }
                    if (resultEntry.Properties["name"].Value != null)
                    {
                        adObjResult.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name,
                            (String) resultEntry.Properties["name"].Value));
                    }
                    if (resultEntry.Properties["location"].Value != null)
                    {
                        adObjResult.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Location,
                            (String) resultEntry.Properties["location"].Value));
                    }
                    if (resultEntry.Properties["description"].Value != null)
                    {
                        adObjResult.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Comment,
                            (String) resultEntry.Properties["description"].Value));
                    }
                    if (resultEntry.Properties["distinguishedname"].Value != null)
                    {
                        String dn = (String) resultEntry.Properties["distinguishedname"].Value;
                        adObjResult.Attributes.SetAttribute(new ADAttribute(ADAttributeType.DistinguishedName, dn));
                        adObjResult.Domain = GetDomainFromDN(dn);
                    }
                    if (resultEntry.Properties["objectclass"].Value != null)
                    {
                        adObjResult.ObjectClass = (String) resultEntry.Properties["objectclass"].Value;
                    }
                    if (resultEntry.Properties.Contains("memberOf"))
                    {
                        PropertyValueCollection values = (resultEntry.Properties["memberOf"]);
                        foreach (String value in values)
                        {
                            if (strMemberOf == null)
                            {
                                strMemberOf = new StringCollection();
                            }
                            strMemberOf.Add(value);
                        }
                    }
                }

                // no group membership found, ask the network API
                if (strMemberOf == null)
                {
                    try
                    {
                        // The same fallback as in GetLocalUsers. IsLocal is assigned to the object
                        // only after this call, so the fallback sees its value from construction.
                        strMemberOf = GetObjectGroupsNetApi(adObjResult);
                    }
                    catch (COMException comEx)
                    {
                        tracer.Error(
                            "COMException in GetLocalUser(). Object may not be valid,ErrorCode : " +
                                comEx.ErrorCode.ToString(), comEx);
                    }
                }

                if (strMemberOf != null)
                {
                    adObjResult.MemberOf = strMemberOf;
                }

                 
                    // SchemaClassName overrides any objectclass property read above. Callers
                    // therefore see the store's schema class name, for example User or Group.
                    adObjResult.ObjectClass = resultEntry.SchemaClassName;
                    adObjResult.IsLocal = searchFilter.IsLocal;

                    // we need Dispose for the obj before it gets out of scope
                    if (resultEntry != null)
                    {
                        // resultEntry was obtained inside the using block but lives outside it, so
                        // it is disposed here once its values are copied.
                        resultEntry.Dispose();
                    }
               
            }// if ((adObjResult == null) && (resultEntry != null))

            if (adObjResult != null)
            {
                if (adObjResult.Domain == null)
                {
                    adObjResult.Domain = GetDomainString(adObjResult.AdsPath);
                }
                adObjResult.ADCred = cred;
            }
            return adObjResult;
        }


        /// <summary>  GetGroups 
        ///  </summary>
        public StringCollection GetGroups()
        {
            // Returns an empty collection, not null, when there is no search root or the entry
            // belongs to no groups. The entry at SearchRoot is the one whose groups are expanded,
            // so the root must point at the account itself.
            StringCollection ret = new System.Collections.Specialized.StringCollection();

            if (searchFilter.SearchRoot == null)
            {
                return ret;
            }

            try
            {
                using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))
                {
                    // tokenGroups lists the SIDs of every group the account belongs to, including
                    // nested ones. Translate turns them into NTAccount names in DOMAIN\name form.
                    // Only COMException is handled below, so any other exception, such as one from
                    // Translate, passes out unchanged.
                    IdentityReferenceCollection irc = (ExpandTokenGroups(entry)).Translate(typeof(NTAccount));

                    foreach (object group in irc)
                    {
                        NTAccount account = group as NTAccount;
                        // Duplicates are dropped with a linear Contains check, so the list keeps
                        // the first occurrence of each name in token order.
                        if ((account != null) && (!ret.Contains(account.Value)))
                        {
                            ret.Add(account.Value);
                        }
                    } //foreach(String group in irc)
                } //using(DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))
            }
            catch (COMException comEx)
            {
                tracer.Error("GetGroups() - COMException caught,ErrorCode : " +
                                comEx.ErrorCode.ToString());

                // Errors map as in GetObjects: a logon failure marks the credential Failed and
                // raises an authentication exception for the root's domain. An operations error
                // without a credential does the same. Every other COM error becomes ADException.
                if ((comEx.ErrorCode & ERROR_BITMASK)
                            == ERROR_LOGON_FAILURE)
                {
                    tracer.Error("GetGroups() Logon failure: unknown user name or bad password.", comEx);

                    if (ADCred != null)
                    {
                        ADCred.State = CredentialState.Failed;
                    }

                    StringCollection domains = new StringCollection();
                    if (searchFilter.SearchRoot != null)
                    {
                        domains.Add(GetDomainString(searchFilter.SearchRoot));
                        throw new ActiveDirectoryAuthenticationException(domains);
                    }
                }
                else if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_OPERATIONS_ERROR)
                {
                    tracer.Error("GetGroups() An operations error occurred.", comEx);

                    if (ADCred == null)
                    {
                        StringCollection domains = new StringCollection();
                        if ((searchFilter != null) && (searchFilter.SearchRoot != null))
                        {
                            domains.Add(GetDomainString(searchFilter.SearchRoot));
                            throw new ActiveDirectoryAuthenticationException(domains);
                        }
                    }
                    else
                    {
                        throw (new ADException("COMException in GetGroups()", comEx));
                    }
                }
                else if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_SERVER_DOWN)
                {
                    tracer.Info("GetGroups() - The server is not operational -- Check your DNS suffix search list");
                    throw (new ADException("COMException in GetGroups()", comEx));
                }
                else
                {
                    throw (new ADException("COMException in GetGroups()", comEx));
                }
            } //catch (COMException comEx)

            return ret;
        }


        /// <summary>  GetAllDomains
        ///  </summary>
        public ADObjectCollection GetAllDomains()
        {
            // Gives the domains of the current domain's forest merged with those of the forest
            // root domain's forest, without duplicates. Failures surface as exceptions mapped in
            // GetDomains(DomainType).
            return (GetDomains(DomainType.Domain));
        }


        /// <summary> GetTrustedDomains
        ///  </summary>
        public ADObjectCollection GetAllTrustedDomains()
        {
            // Gives the trusts of the current domain and of the forest root domain that pass the
            // direction and type checks in GetTrustedDomain(TrustRelationshipInformation).
            return (GetDomains(DomainType.TrustedDomain));
        }


        /// <summary>
        /// Resolves one domain by name. The first try uses the current identity. A second try with
        /// the credential happens only after an AuthenticationException or
        /// ActiveDirectoryOperationException, and only when a credential exists. Not-found returns
        /// null on either try. A logon failure marks the credential Failed and throws
        /// ActiveDirectoryAuthenticationException naming the requested domain.
        /// </summary>
        public ADObject GetDomain(String targetDomainName)
        {
            if (targetDomainName == null)
            {
                return null;
            }

            tracer.Debug("Trying to GetDomain(" + targetDomainName + ")");
            ADObject domain = null;
            // The first failure is kept and examined after the catch, so the credential retry runs
            // outside that handler and its own exceptions are mapped separately below.
            Exception exception = null;
           
            DirectoryContext dc = null;
            try
            {
                dc = new DirectoryContext(DirectoryContextType.Domain, targetDomainName);
                domain = GetDomain(dc);
            }
            catch (Exception ex)
            {
                // just log, will try with credentials -- or will exit -- and throw custom exception
                tracer.Error("Error occurred in GetDomain()", ex);
                exception = ex;
            }

            if (exception != null)
            {
                // We might need to try to supply credentials if we have them
                if (((exception is AuthenticationException) ||
                    (exception is ActiveDirectoryOperationException)) && (ADCred != null))
                {
                    tracer.Debug("GetDomain() 1st try failed, trying credentials");
                    try
                    {
                        // The retry passes DomainDomainUser as the user name.
                        // GetDirectoryEntryAuthenticated, by contrast, may switch to DomainUser.
                        dc = new DirectoryContext(DirectoryContextType.Domain,
                            targetDomainName, ADCred.DomainDomainUser, ADCred.Password);
                        domain = GetDomain(dc);
                    }
                    catch (AuthenticationException authEx)
                    {
                        tracer.Error("GetDomain() Logon failure: unknown user name or bad password.", authEx);
                        if (ADCred != null)
                        {
                            ADCred.State = CredentialState.Failed;
                        }
                        throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
                    }
                    catch (ActiveDirectoryObjectNotFoundException adONFEx)
                    {
                        tracer.Error("GetDomain() Object not found", adONFEx);
                        // if found 0, just return NULL
                        return null;
                    }
                    catch (Exception ex)
                    {
                        tracer.Error("Error occurred in GetDomain()", ex);
                        throw (new ADException("An error occurred in GetDomain()", ex));
                    }
                }
                else if (exception is AuthenticationException)
                {
                    tracer.Error("GetDomain() Logon failure: unknown user name or bad password.", exception);
                    if (ADCred != null)
                    {
                        ADCred.State = CredentialState.Failed;
                    }
                    throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
                }
                else if ((exception is ActiveDirectoryOperationException)
                    && (ADCred == null))
                {
                    // Without a credential, an operations error is taken to mean that credentials
                    // are needed, so it is raised as an authentication exception for the requested
                    // domain.
                    tracer.Error("GetDomain() An operations error has occurred.", exception);
                    throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
                }
                else if ((exception is COMException)
                    && (ADCred == null))
                {
                    COMException comEx = (COMException)exception;

                    tracer.Error("GetDomain() - COM exception,ErrorCode : " +
                        comEx.ErrorCode.ToString(), exception);

                    if ((comEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_OPERATIONS_ERROR)
                    {
                        tracer.Error("GetDomain() An operations error has occurred.", exception);
                        throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
                    }

                }
                else if (exception is ActiveDirectoryObjectNotFoundException)
                {
                    // A domain that does not exist is not an error for callers: null is returned
                    // after logging.
                    tracer.Error("GetDomain() Object not found", exception);
                    return null;
                }
                else
                {
                    tracer.Error("Error occurred in GetDomain()", exception);
                    // Any other first-try failure, including an authentication or operations error
                    // that was not retried, ends up wrapped in ADException.
                    throw (new ADException("An error occurred in GetDomain()", exception));
                }
            }

            return (domain);
        }


        /// <summary>  GetTrustedDomains
        ///  </summary>
        public ADObject GetTrustedDomain(string targetDomainName)
        {
            // Looks in the current domain's trusts first and asks the forest root domain only when
            // that yields nothing. Every failure surfaces as an exception: a logon failure marks
            // the credential Failed; an operations error becomes an authentication exception
            // without a credential, or ADException with one; anything else is wrapped in
            // ADException.
            if (targetDomainName == null)
            {
                return null;
            }
            ADObject adObject = null;

            try
            {
                adObject = GetTrustedDomainFromCurrentDomain(targetDomainName);
                if (adObject == null)
                {
                    adObject = GetTrustedDomainFromRootDomain(targetDomainName);
                }
            }
            catch (AuthenticationException authEx)
            {
                tracer.Error("GetTrustedDomain() Logon failure: unknown user name or bad password.", authEx);
                if (ADCred != null)
                {
                    ADCred.State = CredentialState.Failed;
                }
                throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
            }
            catch (ActiveDirectoryOperationException adOpEx)
            {
                tracer.Error("GetTrustedDomain() An operations error has occurred.", adOpEx);
                if (ADCred == null)
                {
                    throw (new ActiveDirectoryAuthenticationException(new StringCollection() { targetDomainName }));
                }
                else
                {
                    throw (new ADException("An error occurred in GetTrustedDomain()", adOpEx));
                }
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetTrustedDomain()", ex);
                throw (new ADException("An error occurred in GetTrustedDomain()", ex));
            }

            return (adObject);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Runs one LDAP search from the filter's SearchRoot and converts each hit. Exceptions pass
        /// through to GetObjects, which maps them. The entry, searcher and result collection are
        /// disposed by nested using blocks, so every needed value is copied into an ADObject inside
        /// the loop.
        /// </summary>
        private ADObjectCollection GetObjectsNoExceptionHandling()
        {
            ADObjectCollection resultCollection = null;
            using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))
            {
                using (DirectorySearcher searcher = new DirectorySearcher(entry))
                {
                    // Combines the categories with the filter's own LDAP text; see
                    // BuildLdapFilterString for a traced example.
                    String filter = BuildLdapFilterString();
                    if (filter != null)
                    {
                        searcher.Filter = filter;
                    }

                    searcher.SearchScope = searchScope;
                    // Each result is read once in the loop below, so results are not cached on the
                    // client.
                    searcher.CacheResults = false;
                    // SizeLimit comes from the filter and is 1 after GetObject. A non-zero
                    // PageSize makes the searcher page through the results, so a large subtree
                    // search can return more entries than one server response allows.
                    searcher.SizeLimit = searchFilter.SizeLimit;
                    searcher.PageSize = searchFilter.PageSize;
                    searcher.ReferralChasing = referralChasing;

                    // Load the props
                    searcher.PropertiesToLoad.Add("name");
                    // Only the listed attributes come back. Any attribute read in the loop must be
                    // requested here, or Contains reports false for it and the attribute is
                    // silently skipped.
                    searcher.PropertiesToLoad.Add("samAccountName");
                    searcher.PropertiesToLoad.Add("objectSid");
                    searcher.PropertiesToLoad.Add("location");
                    searcher.PropertiesToLoad.Add("description");
                    searcher.PropertiesToLoad.Add("objectClass");
                    searcher.PropertiesToLoad.Add("trustAttributes");
                    searcher.PropertiesToLoad.Add("trustDirection");
                    searcher.PropertiesToLoad.Add("memberOf");
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("objectGUID");

                    // if printer add portname
                    if (categories.Contains("printQueue"))
                    {
                        // portName is requested only when printQueue is among the categories, so
                        // PortName is filled only for such searches.
                        searcher.PropertiesToLoad.Add("portName");
                    }

                    // if computer add OS and OS version
                    if (categories.Contains("computer"))
                    {
                        // OS attributes are requested only when computer is among the categories.
                        searcher.PropertiesToLoad.Add("operatingSystem");
                        searcher.PropertiesToLoad.Add("operatingSystemVersion");
                    }

                    searcher.PropertiesToLoad.Add("dnsHostName");
                    searcher.PropertiesToLoad.Add("distinguishedName");

                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        if (results != null)
                        {
                            foreach (SearchResult result in results)
                            {
                                ADObject adObject = new ADObject(result.Path);
                                String objectClass = null;

                                if (result.Properties.Contains("objectClass"))
                                {
                                    // objectClass is multi-valued and lists the class chain from
                                    // the most general class down. The last value is kept, so top,
                                    // person, organizationalPerson, user gives user. Its lowercase
                                    // form is used for the domain-head check below.
                                    int nbClass = result.Properties["objectClass"].Count;
                                    adObject.ObjectClass = result.Properties["objectClass"][nbClass - 1].ToString();
                                    objectClass = adObject.ObjectClass.ToLower();
                                }

                                if (result.Properties.Contains("distinguishedname"))
                                {
                                    // Only the first value of each single-valued attribute is
                                    // read.
                                    String dn =
                                        result.Properties["distinguishedname"][0].ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.DistinguishedName, dn));
                                    adObject.Domain = GetDomainFromDN(dn);
                                }

                                // Without a DN, the domain comes from the result path.
                                // GetDomainString falls back to the process user's domain, so this
                                // leaves Domain non-null.
                                if (adObject.Domain == null)
                                {
                                    adObject.Domain = GetDomainString(result.Path);
                                }

                                if (result.Properties.Contains("name"))
                                {
                                    String strName = (result.Properties["name"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, strName));
                                }

                                // check if object is the AD/LDAP root to set the name to the upper domain
                                // fixes wjp4743
                                if (objectClass != null)
                                {
                                    // A domain head object, with class domain or domainDNS, has
                                    // its Name replaced by the dotted domain name. A root entry
                                    // named example therefore appears as example.com.
                                    if (objectClass.Equals("domain") || objectClass.Equals("domaindns"))
                                    {
                                        if (adObject.Domain != null)
                                        {
                                            adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, adObject.Domain));
                                        }
                                        else
                                        {
                                            // When no domain was derived, the short name is
                                            // resolved through Domain.GetDomain. Any failure,
                                            // including a missing name attribute, is ignored, and
                                            // the object keeps its short name.
                                            ADAttribute adName = adObject.Attributes.GetAttribute(ADAttributeType.Name);
                                            String adDomain = null;

                                            try
                                            {
                                                adDomain = (Domain.GetDomain(new
                                                    DirectoryContext(DirectoryContextType.Domain, adName.Value)).Name);
                                                adObject.Domain = adDomain;
                                                adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, adDomain));
                                            }
                                            catch (Exception)
                                            { }
                                        }
                                    }
                                }

                                if (result.Properties.Contains("samAccountName"))
                                {
                                    String strAccountName =
                                        result.Properties["samAccountName"][0].ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.SAMAccountName, strAccountName));
                                }
                                if (result.Properties.Contains("objectSid"))
                                {
                                    // The binary SID is read from offset 0 and stored in its
                                    // string form, which begins with S-1-.
                                    Byte[] attrValue = (Byte[])result.Properties["objectSid"][0];
                                    SecurityIdentifier sid = new SecurityIdentifier(attrValue, 0);
                                    if (sid != null)
                                    {
                                        adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Sid, sid.ToString()));
                                    }
                                }
                                if (result.Properties.Contains("objectguid"))
                                {
                                    // The 16-byte objectGUID is stored as a GUID string, which
                                    // ADObjectCollection can later compare in ContainsObjectGuid
                                    // when domain lists are merged.
                                    Byte[] attrValue = (Byte[])result.Properties["objectguid"][0];
                                    Guid objectGuid = new Guid(attrValue);
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.ObjectGUID,
                                        objectGuid.ToString()));
                                }
                                if (result.Properties.Contains("location"))
                                {
                                    String strLoc = (result.Properties["location"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Location, strLoc));
                                }
                                if (result.Properties.Contains("description"))
                                {
                                    String strDesc = (result.Properties["description"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Comment, strDesc));
                                }
                                if (result.Properties.Contains("portname"))
                                {
                                    String strPort = (result.Properties["portname"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.PortName, strPort));
                                }
                                if (result.Properties.Contains("trustAttributes"))
                                {
                                    // Trust attributes and direction are kept as the raw integers
                                    // the directory returns, with no decoding here.
                                    adObject.TrustAttributes = (Int32)result.Properties["trustAttributes"][0];
                                }
                                if (result.Properties.Contains("trustDirection"))
                                {
                                    adObject.TrustDirection = (Int32)result.Properties["trustDirection"][0];
                                }
                                // Group DNs are copied. MemberOf stays unset when the attribute
                                // has no values, because the collection is created on the first
                                // value.
                                if (result.Properties.Contains("memberOf"))
                                {
                                    ResultPropertyValueCollection values = (result.Properties["memberOf"]);
                                    StringCollection memberOf = null;
                                    foreach (String value in values)
                                    {
                                        if (memberOf == null)
                                        {
                                            memberOf = new StringCollection();
                                        }
                                        memberOf.Add(value);
                                    }

                                    if (memberOf != null)
                                    {
                                        adObject.MemberOf = memberOf;
                                    }
                                }
                                if (result.Properties.Contains("operatingSystem"))
                                {
                                    String strOS = (result.Properties["operatingSystem"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.OperatingSystem, strOS));
                                }
                                if (result.Properties.Contains("operatingSystemVersion"))
                                {
                                    String strOSVer = (result.Properties["operatingSystemVersion"][0]).ToString();
                                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.OperatingSystemVersion,
                                        strOSVer));
                                }
                                // Created on the first hit only, so a search that matches nothing
                                // yields null rather than an empty collection.
                                if (resultCollection == null)
                                {
                                    resultCollection = new ADObjectCollection();
                                }

                                // IsLocal and the credential are copied from this search onto each
                                // object.
                                adObject.IsLocal = searchFilter.IsLocal;
                                adObject.ADCred = cred;

                                resultCollection.Add(adObject);
                            }// foreach result

                            if (resultCollection != null)
                            {
                                tracer.Debug("GetObjectsNoExceptionHandling() - Found " +
                                    resultCollection.Count.ToString() + " Objects");
                            }

                        } // if (results != null)

                        // Worked is set once the search has completed, even if nothing matched. A
                        // search that throws skips this line.
                        if (ADCred != null)
                        {
                            ADCred.State = CredentialState.Worked;
                        }

                    } // using (SearchResultCollection results = searcher.FindAll())
                } // using(DirectorySearcher searcher = new DirectorySearcher(entry))
            } // using (DirectoryEntry entry = GetDirectoryEntryAuthenticated(searchFilter.SearchRoot))

            return resultCollection;
        }


        /// <summary>  GetSearchRoot
        /// onced invoked, in theory a SearchRoot exists for each authenticated user:
        ///
        /// Get the Users forest. Use the root domain (of forest) as search root.
        /// Use the global catalog.
        /// Technique from http://support.microsoft.com/kb/243965
        /// We try this first to get highest level root, else fall back to rootDSE and GC.
        ///  </summary>
        private String GetSearchRoot()
        {
            // Techniques run in order, and each later one runs only while searchRoot is still
            // null: the forest root domain's entry path, then rootDomainNamingContext from
            // rootDSE, then the first child under GC_PROVIDER. Failures of the first two are
            // logged and fall through. Exceptions from the third reach the outer catches, which
            // map logon and operations errors.
            String searchRoot = null;
            try
            {
                Exception techniqueException = null;
                // Step 1 -- Get Root DirectoryEntry
                try
                {
                    tracer.Info("GetSearchRoot() Using Technique #1 GetForest()");

                    DirectoryEntry rootDE = null;
                    // Uses the current identity. The root domain's entry is obtained inside the
                    // forest's using block but is only read for its path afterwards.
                    using (Forest forest = Forest.GetCurrentForest())
                    {
                        if (forest != null)
                        {
                            rootDE = forest.RootDomain.GetDirectoryEntry();
                        }
                    }

                    // using accepts a null variable and then simply skips Dispose, so a missing
                    // forest leaves searchRoot null without an exception.
                    using(rootDE)
                    {
                        if (rootDE != null)
                        {
                            searchRoot = rootDE.Path;
                        }
                    } // using
                } // try
                catch (Exception ex)
                {
                    // only log -- try again with credentials or try RootDSE
                    tracer.Error("GetSearchRoot() Error Using Technique #1 GetCurrentForest()", ex);
                    techniqueException = ex;
                }

                // Time to try the credentials if applicable
                if (techniqueException != null)
                {
                    // if the credentials are incorrect try again...
                    if ((techniqueException is AuthenticationException) ||
                        (techniqueException is ActiveDirectoryOperationException))
                    {
                        // The credential retry runs only for authentication or operations errors,
                        // and only when a credential exists. It builds a forest context from the
                        // credential's Domain, user and password.
                        if (ADCred != null)
                        {
                            tracer.Debug("GetSearchRoot() Technique #1 GetForest() 1st try failed, trying credentials");

                            DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Forest,
                                ADCred.Domain, ADCred.DomainDomainUser, ADCred.Password);

                            DirectoryEntry rootDE = null;
                            try
                            {
                                using (Forest forest = Forest.GetForest(directoryContext))
                                {
                                    if (forest != null)
                                    {
                                        rootDE = forest.RootDomain.GetDirectoryEntry() ;
                                    }
                                }// using (Forest forest = ...)

                                using(rootDE)
                                {
                                    if (rootDE != null)
                                    {
                                        searchRoot = rootDE.Path;
                                    }
                                }// using(rootDE)
                            } // try
                            catch (AuthenticationException authEx)
                            {
                                // A rejected credential is marked Failed and an exception is
                                // thrown naming the computer's domain or, if that lookup fails,
                                // the logon domain from the environment.
                                tracer.Error("GetSearchRoot() Logon failure: unknown user name or bad password.", authEx);
                                if (ADCred != null)
                                {
                                    ADCred.State = CredentialState.Failed;
                                }
                                StringCollection domains = new StringCollection();

                                String domainName = null;

                                try
                                {
                                    using (Domain d = Domain.GetComputerDomain())
                                    {
                                        domainName = d.Name;
                                    }
                                }
                                catch (Exception)
                                {
                                    domainName = System.Environment.UserDomainName;
                                }

                                domains.Add(domainName);
                                throw (new ActiveDirectoryAuthenticationException(domains));
                            }
                            catch (ActiveDirectoryOperationException adOpEx)
                            {
                                tracer.Error("GetSearchRoot() An operations error has occurred.", adOpEx);
                                if (ADCred == null)
                                {
                                    StringCollection domains = new StringCollection();
                                    String domainName = null;
                                    try
                                    {
                                        using (Domain d = Domain.GetComputerDomain())
                                        {
                                            domainName = d.Name;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        domainName = System.Environment.UserDomainName;
                                    }

                                    domains.Add(domainName);
                                    throw (new ActiveDirectoryAuthenticationException(domains));
                                }
                                else
                                {
                                    throw (new ADException("An error occurred in GetSearchRoot()", adOpEx));
                                }
                            }
                            catch (Exception ex) // log only and try again below
                            {
                                // Any other failure of the retry is logged, and the rootDSE
                                // technique is tried next.
                                tracer.Error("Error occurred in GetSearchRoot()", ex);
                            }
                        } // if (ADCred != null)
                    } // if (techniqueException is AuthenticationException)
                } // if (techniqueException != null)


                // we did not manage to get the root
                // try Root domain controller
                // Step 2
                if (searchRoot == null)
                {
                    tracer.Info("GetSearchRoot() Using Technique #2 RootDSE");

                    // Method 2: use LDAP:://rootDSE
                    try
                    {
                        String dnsDomainName = null;
                        using (DirectoryEntry defaultNamingContext =
                            GetDirectoryEntryAuthenticated("LDAP://rootDSE"))
                        {
                            if ((defaultNamingContext != null) &&
                                (defaultNamingContext.Properties.Contains("rootDomainNamingContext")))
                            {
                                try
                                {
                                    dnsDomainName = (String) (defaultNamingContext.Properties
                                        ["rootDomainNamingContext"].Value);
                                }
                                catch (InvalidCastException icEx)
                                {
                                    // A value that is not a string is logged and leaves
                                    // dnsDomainName null, so the global catalog technique runs.
                                    tracer.Warning("GetSearchRoot() - " +
                                        "Error trying to get 'rootDomainNamingContext' property on DirectoryEntry", icEx);
                                }
                            }
                        } // using (DirectoryEntry defaultNamingContext = ...)

                        if (dnsDomainName != null)
                        {
                            searchRoot = "LDAP://" + dnsDomainName;
                        }
                    } // try
                    catch (Exception ex)
                    {
                        tracer.Error("GetSearchRoot() Error Using Technique #2 RootDSE", ex);
                        // just ignore and let us try next technique
                    }
                    tracer.Info("GetSearchRoot() Using Technique #3 GC:");
                } // if (searchRoot == null)

                // Step 3 - try loop up the GC
                if (searchRoot == null)
                {
                    // Method 3: Loop up the GC
                    using (DirectoryEntry defaultNamingContext =
                        GetDirectoryEntryAuthenticated(GC_PROVIDER))
                    {
                        // Only the first child under GC_PROVIDER is used, and its path becomes the
                        // root. The loop breaks after one item.
                        DirectoryEntry de = null;
                        if (defaultNamingContext != null)
                        {
                            foreach (DirectoryEntry child in defaultNamingContext.Children)
                            {
                                de = child ;
                                break;
                            }
                        }

                        if (de != null)
                        {
                            // de is disposed right after its path is read.
                            using (de)
                            {
                                searchRoot = de.Path;
                            }
                        }
                    } // using
                } // if (searchRoot == null)
            } // try
            catch (COMException comEx)
            {
                tracer.Error("GetSearchRoot() - COMException caught,ErrorCode : " +
                                comEx.ErrorCode.ToString());

                Int32 extendedErrorCode = 0;
                DirectoryServicesCOMException dsComException = comEx as DirectoryServicesCOMException;
                if (dsComException != null)
                {
                    extendedErrorCode = dsComException.ExtendedError;
                }
                // Mapped as in GetObjects, but the exception names the current domain. If that
                // lookup fails, the domain list stays empty and the authentication exception is
                // thrown anyway.
                if ((comEx.ErrorCode & ERROR_BITMASK)
                            == ERROR_LOGON_FAILURE
                    || extendedErrorCode == SEC_E_LOGON_DENIED)
                {
                    tracer.Error("GetSearchRoot() Logon failure: unknown user name or bad password.", comEx);

                    if (ADCred != null)
                    {
                        ADCred.State = CredentialState.Failed;
                    }

                    StringCollection domains = new StringCollection();
                    try
                    {
                        using (Domain d = Domain.GetCurrentDomain())
                        {
                            domains.Add(d.Name);
                        }
                    }
                    catch (Exception)
                    { }

                    throw (new ActiveDirectoryAuthenticationException(domains));
                }
                else if ((comEx.ErrorCode & ERROR_BITMASK)
                            == ERROR_DS_OPERATIONS_ERROR)
                {
                    tracer.Error("GetSearchRoot() An operations error occurred.", comEx);

                    if (ADCred == null)
                    {
                        StringCollection domains = new StringCollection();
                        try
                        {
                            using (Domain d = Domain.GetCurrentDomain())
                            {
                                domains.Add(d.Name);
                            }
                        }
                        catch (Exception)
                        { }

                        throw (new ActiveDirectoryAuthenticationException(domains));
                    }
                }
            } //  catch (COMException
            catch (ActiveDirectoryOperationException adoEx)
            {
                // ActiveDirectoryOperationException carries an ErrorCode too, and it is masked and
                // compared the same way as a COM error.
                if ((adoEx.ErrorCode & ERROR_BITMASK) == ERROR_LOGON_FAILURE)
                {
                    tracer.Error("GetSearchRoot() Logon failure: unknown user name or bad password.", adoEx);

                    if (ADCred != null)
                    {
                        ADCred.State = CredentialState.Failed;
                    }

                    StringCollection domains = new StringCollection();
                    try
                    {
                        using (Domain d = Domain.GetCurrentDomain())
                        {
                            domains.Add(d.Name);
                        }
                    }
                    catch (Exception)
                    { }

                    throw (new ActiveDirectoryAuthenticationException(domains));
                }
                else if ((adoEx.ErrorCode & ERROR_BITMASK) == ERROR_DS_OPERATIONS_ERROR)
                {
                    tracer.Error("GetSearchRoot() An operations error occurred.", adoEx);

                    if (ADCred == null)
                    {
                        StringCollection domains = new StringCollection();
                        try
                        {
                            using (Domain d = Domain.GetCurrentDomain())
                            {
                                domains.Add(d.Name);
                            }
                        }
                        catch (Exception)
                        { }

                        throw (new ActiveDirectoryAuthenticationException(domains));
                    }
                }
            } // catch (ActiveDirectoryOperationException
            catch (AuthenticationException authEx)
            {
                // Any AuthenticationException that escapes the techniques marks the credential
                // Failed and is raised with the current domain's name, when that can be read.
                tracer.Error("GetSearchRoot() Logon failure: unknown user name or bad password.", authEx);

                if (ADCred != null)
                {
                    ADCred.State = CredentialState.Failed;
                }

                StringCollection domains = new StringCollection();
                try
                {
                    using (Domain d = Domain.GetCurrentDomain())
                    {
                        domains.Add(d.Name);
                    }
                }
                catch (Exception)
                { }

                throw (new ActiveDirectoryAuthenticationException(domains));
            }

            // Null when all three techniques came up empty; GetObjects then returns null.
            return (searchRoot);
        }


        /// <summary>  ExpandTokenGroups
        /// This method returns the SIDs of all groups that a the specified user is a member of.
        /// It does this by loading the user's tokenGroups attribute and pushing all values 
        ///    into an IdentityReferenceCollection.</summary>
        /// <param name="user">A user DirectoryEntry.</param>
        /// <returns>A IdentityReferenceCollection of SIDs.</returns>
        private IdentityReferenceCollection ExpandTokenGroups(DirectoryEntry user)
        {
            // tokenGroups is a constructed attribute that the directory computes only on request.
            // RefreshCache must therefore name it before Properties holds any values for it.
            user.RefreshCache(new string[] { "tokenGroups" });

            IdentityReferenceCollection irc = new IdentityReferenceCollection();

            for (int i = 0; i < user.Properties["tokenGroups"].Count; i++)
            {
                // Each value is a binary SID read from offset 0. The loop indexes the collection
                // and re-reads it by name on each pass.
                irc.Add(new SecurityIdentifier((byte[])user.Properties["tokenGroups"][i], 0));
            }

            return irc;
        }


        /// <summary>  GetDomain
        /// </summary>
        private String GetDomainString(String adsPath)
        {
            if (adsPath == null)
            {
                return null;
            }

            String domain = null;
            // Get FQ domain name formatted like ldap://ldap.domain.com/dc=domain,dc=com 
            int indexOfFirst = adsPath.ToLower().IndexOf("dc=");

            if (indexOfFirst != -1)
            {
                indexOfFirst += "dc=".Length;
                // The comma search starts just past dc=, so the component ends at the next comma
                // or at the end of the string.
                int indexOfSecond = adsPath.IndexOf(',', indexOfFirst);

                if (indexOfSecond == -1)
                {
                    domain = adsPath.Substring(indexOfFirst);
                }
                else
                {
                    domain = adsPath.Substring(indexOfFirst, indexOfSecond - indexOfFirst);
                }
            }
            else
            {
                // Get FQ domain name formatted like ldap://domain.com/
                indexOfFirst = adsPath.IndexOf("//");
                if (indexOfFirst != -1)
                {
                    indexOfFirst += "//".Length;
                    int indexOfSecond = adsPath.IndexOf("/", indexOfFirst);

                    if (indexOfSecond == -1)
                    {
                        domain = adsPath.Substring(indexOfFirst);
                    }
                    else
                    {
                        domain = adsPath.Substring(indexOfFirst, indexOfSecond - indexOfFirst);
                    }
                }// if (indexOfFirst != -1)
            } // else

            if (domain == null)
            {
                // Only a path with neither DC= nor // reaches this fallback, so a non-null path
                // always yields a non-null domain.
                domain = System.Environment.UserDomainName;
            }

            return domain;
        }


        /// <summary>  GetDomainFromDN
        /// </summary>
        private String GetDomainFromDN(String dn)
        {
            // Builds a lowercase dotted name from the pieces after the first dc=. For example,
            // CN=Users,DC=Example,DC=com is cut to DC=Example,DC=com, lowered and split into
            // example and com, then joined to example.com. A DN without dc= returns null.
            // Exceptions are swallowed, so the caller gets whatever was built so far.
            if (dn == null)
            {
                return null;
            }

            String strdn = null;
            String domain = null;

            try
            {
                int startIndex = dn.ToLower().IndexOf("dc=");
                // An index of 0 means the DN starts with dc= and is taken whole; -1 leaves strdn
                // null, so the method returns null.
                if (startIndex >= 1)
                {
                    strdn = dn.Substring(startIndex);
                }
                else if (startIndex == 0)
                {
                    strdn = dn;
                }

                if ((strdn != null) && (strdn.ToLower().StartsWith("dc=")))
                {
                    String[] splits =
                        { "dc=",
                          ","
                        };

                    // The split uses both dc= and the comma as separators, and empty entries are
                    // removed, so the leading dc= produces no empty piece.
                    String[] strSplitDN = strdn.ToLower().Split(splits, StringSplitOptions.RemoveEmptyEntries);

                    foreach (String split in strSplitDN)
                    {
                        if (domain != null)
                        {
                            domain += ".";
                        }
                        domain += split;
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return domain;
        }


        /// <summary>
        /// Opens an entry for a path, passing credentials only for non-local searches. A null user
        /// name and password make DirectoryEntry bind as the current identity. Secure
        /// authentication is requested in every case.
        /// </summary>
        private DirectoryEntry GetDirectoryEntryAuthenticated(String directoryString)
        {
            String userName = null;
            String password = null;
            
            if(directoryString != null)
            {
                directoryString = GetNormalizedPathString(directoryString);
            }

            bool isLocal = false;
            if (searchFilter != null)
            {
                if (searchFilter.IsLocal)
			    {
				    isLocal = true;			
			    }
            }

            // credentials should never be used in local queries as
            // local queries are always domain specific...
            
			if (cred != null && !isLocal)
			{
				// DomainDomainUser is preferred when it and the password are both set, unless it
				// begins with \ or /, in which case DomainUser is used instead. Otherwise
				// DomainUser is used with the password. If neither pair is complete, the entry
				// binds without credentials.
				if ((cred.DomainDomainUser != null) && (cred.Password != null))
				{
                    if (cred.DomainDomainUser.StartsWith("\\") || cred.DomainDomainUser.StartsWith("/"))
                    {
                        userName = cred.DomainUser;
                    }
                    else
                    {
                        userName = cred.DomainDomainUser;
                    }
					password = cred.Password;
				}
				else if ((cred.DomainUser != null) && (cred.Password != null))
				{
					userName = cred.DomainUser;
					password = cred.Password;
				}
			}

			DirectoryEntry entry = new DirectoryEntry(directoryString, userName, password, AuthenticationTypes.Secure);
			// Reading NativeObject forces DirectoryEntry to bind now, so a bad path or rejected
			// credential throws here, inside the caller's error handling, rather than at first
			// use. Only NotImplementedException is swallowed.
			try { Object o = entry.NativeObject; } catch (NotImplementedException) { }
			return entry;
		}


        private String GetNormalizedPathString(String path)
		{
            if(path == null)
            {
                return null;
            }
			char a = path[path.Length-1]; 
			if (a.Equals('\\') || path[path.Length-1].Equals('/'))
            {
				path = path.Substring(0, path.Length-1);
			}
           
            try
            {
                path = path.Replace("\\","/");
            }
            catch (ArgumentNullException)
            { }
            catch (ArgumentException)
            { }

            return path;
		}


        /// <summary>
        /// Each category becomes an (objectCategory=value) clause. The filter's own text comes from
        /// searchFilter.GetLdapFilterString.
        /// </summary>
        private String BuildLdapFilterString()
		{
			String strFilter = null;

			if(searchFilter != null)
			{
				strFilter = searchFilter.GetLdapFilterString();
			}


			StringBuilder categoryFilter = new StringBuilder();
			foreach (String val in categories)
			{
				categoryFilter.Append("(objectCategory=");
				categoryFilter.Append(val);
				categoryFilter.Append(")");
			}
			// A single category stays unwrapped; the (|...) OR is added only for two or more
			// categories.
			if (categories.Count > 1)
			{
				categoryFilter.Insert(0, "(|");
				categoryFilter.Append(")");
			}
			// The filter's own text is ANDed after the categories. For example, categories user
			// and group with filter (cn=a*) give
			// (&(|(objectCategory=user)(objectCategory=group))(cn=a*)).
			if(strFilter != null)
			{
				categoryFilter.Insert(0, "(&");
				categoryFilter.Append(strFilter);
				categoryFilter.Append(")");
			}

			return (categoryFilter.ToString());
		}


        /// <summary>
        /// Returns the object's existing MemberOf as is when set. Otherwise it asks the network API
        /// by SAM name, falling back to Name. An object with neither gets null.
        /// </summary>
        private StringCollection GetObjectGroupsNetApi(ADObject adObj)
		{
            if(adObj == null)
            {
                return null;
            }

            if(adObj.MemberOf != null)
            {
                return adObj.MemberOf;
            }
  

            StringCollection scMemberOf = null;

            ADAttribute adAccountName = adObj.Attributes.GetAttribute(ADAttributeType.SAMAccountName);
            String userName = null;
            if (adAccountName != null)
            {
                userName = adAccountName.Value;
            }
            else
            {
                ADAttribute adName = adObj.Attributes.GetAttribute(ADAttributeType.Name);
                if (adName != null)
                {
                    userName = adName.Value;
                }
                else
                {
                    return null;
                }
            }

            // Local objects use the local-groups wrapper with a null first argument. Others pass
            // the object's Domain to the domain wrapper, so Domain should be set before this call.
            if (adObj.IsLocal)
            {
                scMemberOf = NetUserGetLocalGroupsWrapper.GetUserLocalGroups(null,
                    userName, 0);
            }
            else
            {
                scMemberOf = NetUserGetGroupsWrapper.GetUserGroups(adObj.Domain, userName);
            }

            return scMemberOf;
		}


        /// <summary>
        /// Collects domains or trusts from the current domain and from the forest root domain, then
        /// merges them. The helpers rethrow unhandled errors, which are mapped here into
        /// authentication exceptions or ADException.
        /// </summary>
        private ADObjectCollection GetDomains(DomainType domainType)
        {
            ADObjectCollection adObjCurDom = null;
            ADObjectCollection adObjRootDom = null;

            try
            {
                adObjCurDom = GetDomainsFromCurrentDomain(domainType);
                adObjRootDom = GetDomainsFromRootDomain(domainType);

                // merge with current domain results
                if (adObjCurDom == null)
                {
                    return adObjRootDom;
                }
                if (adObjRootDom != null)
                {
                    // A root result is added only when the current list has no object with the
                    // same GUID, path or name. A null current list returns the root list
                    // unchanged, and a null root list leaves the current list as it is.
                    foreach (ADObject adObjFromRoot in adObjRootDom)
                    {
                        // search collection if already there
                        if (!adObjCurDom.ContainsObjectGuid(adObjFromRoot) &&
                            !adObjCurDom.ContainsAdsPath(adObjFromRoot) &&
                            !adObjCurDom.ContainsName(adObjFromRoot))
                        {
                            adObjCurDom.Add(adObjFromRoot);
                        }
                    }
                }
            }
            catch (AuthenticationException authEx)
            {
                tracer.Error("GetDomains() Logon failure: unknown user name or bad password.", authEx);
                if (ADCred != null)
                {
                    ADCred.State = CredentialState.Failed;
                }

                StringCollection domains = new StringCollection();
                String domainName = null;

                try
                {
                    using (Domain d = Domain.GetComputerDomain())
                    {
                        domainName = d.Name;
                    }
                }
                catch (Exception)
                {
                    domainName = System.Environment.UserDomainName;
                }

                domains.Add(domainName);
                throw (new ActiveDirectoryAuthenticationException(domains));
            }
            catch (ActiveDirectoryOperationException adOpEx)
            {
                tracer.Error("GetDomains() An operations error has occurred.", adOpEx);
                if (ADCred == null)
                {
                    StringCollection domains = new StringCollection();
                    String domainName = null;
                    try
                    {
                        using (Domain d = Domain.GetComputerDomain())
                        {
                            domainName = d.Name;
                        }
                    }
                    catch (Exception)
                    {
                        domainName = System.Environment.UserDomainName;
                    }
                    domains.Add(domainName);
                    throw (new ActiveDirectoryAuthenticationException(domains));
                }
                else
                {
                    throw (new ADException("An error occurred in GetDomains()", adOpEx));
                }
            }
            catch (ADException)
            {
                // ADException is rethrown unchanged so that the generic catch below does not wrap
                // it a second time.
                throw;
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetDomains()", ex);
                throw (new ADException("An error occurred in GetDomains()", ex));
            }

            return adObjCurDom;
        }


        /// <summary>
        /// First tries Domain.GetCurrentDomain with the current identity. After an authentication
        /// or operations error, and only with a credential, it retries through a domain context for
        /// the credential's Domain and then reads the forest through a context too (useContext
        /// true). Other errors, or those errors without a credential, are rethrown for
        /// GetDomains(DomainType) to map.
        /// </summary>
        private ADObjectCollection GetDomainsFromCurrentDomain(DomainType domainType)
        {
            ADObjectCollection adObjects = null;
            Exception exception = null;
            try
            {
                using (Domain domain = Domain.GetCurrentDomain())
                {
                    if (domain == null)
                    {
                        tracer.Warning("GetDomainsFromCurrentDomain() Current Domain was NULL");
                        return null;
                    }

                    if (domainType == DomainType.TrustedDomain)
                    {
                        adObjects = GetTrustedDomains(domain); 
                    }
                    else
                    {
                        adObjects = GetDomains(domain);
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetDomainsFromCurrentDomain()", ex);
                exception = ex;
            }

            if (exception != null)
            {
                // We might need to try to supply credentials if we have them
                if (((exception is AuthenticationException) ||
                    (exception is ActiveDirectoryOperationException)) && (ADCred != null))
                {
                    tracer.Debug("GetDomainsFromCurrentDomain() 1st try failed, trying credentials");
                    DirectoryContext directoryContext = new DirectoryContext(
                        DirectoryContextType.Domain,
                        ADCred.Domain, ADCred.DomainDomainUser, ADCred.Password);                              

                    using (Domain domain = Domain.GetDomain(directoryContext))
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetDomainsFromCurrentDomain() Current Domain was NULL");
                            return null;
                        }

                        if (domainType == DomainType.TrustedDomain)
                        {
                            adObjects = GetTrustedDomains(domain);
                        }
                        else
                        {
                            adObjects = GetDomains(domain, true);
                        }
                    }
                }
                else
                {
                    tracer.Error("Error occurred in GetDomainsFromCurrentDomain()", exception);
                    throw exception;
                }
            }

            return adObjects;
        }

        /// <summary>
        /// Same retry pattern as the current-domain lookup, but the retry reaches the root through
        /// the credential's domain, then that domain's forest, then the forest's RootDomain.
        /// </summary>
        private ADObjectCollection GetDomainsFromRootDomain(DomainType domainType)
        {
            ADObjectCollection adObjects = null;
            Exception exception = null;
            try
            {
                using (Forest forest = Forest.GetCurrentForest())
                {
                    if (forest == null)
                    {
                        tracer.Warning("GetDomainsFromRootDomain() Current Forest was NULL");
                        return null;
                    }

                    using (Domain domain = forest.RootDomain)
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetDomainsFromRootDomain() Root Domain was NULL");
                            return null;
                        }

                        if (domainType == DomainType.TrustedDomain)
                        {
                            adObjects = GetTrustedDomains(domain);
                        }
                        else
                        {
                            adObjects = GetDomains(domain);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetDomainsFromRootDomain()", ex);
                exception = ex;
            }

            if (exception != null)
            {
                // We might need to try to supply credentials if we have them
                if (((exception is AuthenticationException) ||
                    (exception is ActiveDirectoryOperationException)) && (ADCred != null))
                {
                    tracer.Debug("GetDomainsFromRootDomain() 1st try failed, trying credentials");
                    DirectoryContext directoryContext = new DirectoryContext(
                        DirectoryContextType.Domain,
                        ADCred.Domain, ADCred.DomainDomainUser, ADCred.Password);

                    using (Domain domain = Domain.GetDomain(directoryContext))
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetDomainsFromRootDomain() Current Domain was NULL");
                            return null;
                        }

                        using (Forest forest = domain.Forest)
                        {
                            if (forest == null)
                            {
                                tracer.Warning("GetDomainsFromRootDomain() Forest for Current Domain was NULL");
                                return null;
                            }

                            using (Domain rootDomain = forest.RootDomain)
                            {
                                if (rootDomain == null)
                                {
                                    tracer.Warning("GetDomainsFromRootDomain() Root Domain was NULL");
                                    return null;
                                }

                                if (domainType == DomainType.TrustedDomain)
                                {
                                    adObjects = GetTrustedDomains(rootDomain);
                                }
                                else
                                {
                                    adObjects = GetDomains(rootDomain, true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    tracer.Error("Error occurred in GetDomainsFromRootDomain()", exception);
                    throw exception;
                }
            }

            return adObjects;
        }

        /// <summary>
        /// Reads one trust of the current domain, retrying through a credential context after an
        /// authentication or operations error. A target with no trust here returns null, so
        /// GetTrustedDomain(string) moves on to the root domain.
        /// </summary>
        private ADObject GetTrustedDomainFromCurrentDomain(string targetDomainName)
        {
            if (targetDomainName == null)
            {
                return null;
            }

            ADObject adObject = null;
            Exception exception = null;

            try
            {
                using (Domain domain = Domain.GetCurrentDomain())
                {
                    if (domain == null)
                    {
                        tracer.Warning("GetTrustedDomainFromCurrentDomain() Current Domain was NULL");
                        return null;
                    }
                                   
                    adObject = GetTrustedDomain(domain, targetDomainName); 
                     
                }
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetTrustedDomainFromCurrentDomain()", ex);
                exception = ex;
            }

            if (exception != null)
            {
                // We might need to try to supply credentials if we have them
                if (((exception is AuthenticationException) ||
                    (exception is ActiveDirectoryOperationException)) && (ADCred != null))
                {
                    tracer.Debug("GetTrustedDomainFromCurrentDomain() 1st try failed, trying credentials");
                    DirectoryContext directoryContext = new DirectoryContext(
                        DirectoryContextType.Domain,
                        ADCred.Domain, ADCred.DomainDomainUser, ADCred.Password);                              

                    using (Domain domain = Domain.GetDomain(directoryContext))
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetTrustedDomainFromCurrentDomain() Current Domain was NULL");
                            return null;
                        }
                        adObject = GetTrustedDomain(domain, targetDomainName);   
                    }
                }
                else
                {
                    tracer.Error("Error occurred in GetTrustedDomainFromCurrentDomain()", exception);
                    throw exception;
                }
            }

            return adObject;
        }

        /// <summary>
        /// Reads one trust of the forest root domain, retrying through the credential's domain and
        /// its forest when the first try fails with an authentication or operations error.
        /// </summary>
        private ADObject GetTrustedDomainFromRootDomain(string targetDomainName)
        {
            ADObject adObject = null;
            Exception exception = null;

            try
            {
                using (Forest forest = Forest.GetCurrentForest())
                {
                    if (forest == null)
                    {
                        tracer.Warning("GetTrustedDomainFromRootDomain() Current Forest was NULL");
                        return null;
                    }

                    using (Domain domain = forest.RootDomain)
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetTrustedDomainFromRootDomain() Root Domain was NULL");
                            return null;
                        }
                        adObject = GetTrustedDomain(domain, targetDomainName);   
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.Error("Error occurred in GetTrustedDomainFromRootDomain()", ex);
                exception = ex;
            }

            if (exception != null)
            {
                // We might need to try to supply credentials if we have them
                if (((exception is AuthenticationException) ||
                    (exception is ActiveDirectoryOperationException)) && (ADCred != null))
                {
                    tracer.Debug("GetTrustedDomainFromRootDomain() 1st try failed, trying credentials");
                    DirectoryContext directoryContext = new DirectoryContext(
                        DirectoryContextType.Domain,
                        ADCred.Domain, ADCred.DomainDomainUser, ADCred.Password);

                    using (Domain domain = Domain.GetDomain(directoryContext))
                    {
                        if (domain == null)
                        {
                            tracer.Warning("GetTrustedDomainFromRootDomain() Current Domain was NULL");
                            return null;
                        }

                        using (Forest forest = domain.Forest)
                        {
                            if (forest == null)
                            {
                                tracer.Warning("GetTrustedDomainFromRootDomain() Forest for Current Domain was NULL");
                                return null;
                            }

                            using (Domain rootDomain = forest.RootDomain)
                            {
                                if (rootDomain == null)
                                {
                                    tracer.Warning("GetTrustedDomainFromRootDomain() Root Domain was NULL");
                                    return null;
                                }
                                
                                adObject = GetTrustedDomain(rootDomain, targetDomainName);
                                
                            }
                        }
                    }
                }
                else
                {
                    tracer.Error("Error occurred in GetTrustedDomainFromRootDomain()", exception);
                    throw exception;
                }
            }

            return adObject;
        }

        /// <summary>
        /// Keeps only the trusts that pass the direction and type checks. Returns null, not an
        /// empty collection, when none qualify.
        /// </summary>
        private ADObjectCollection GetTrustedDomains(Domain domain)
        {
            if (domain == null)
            {
                return null;
            }

            ADObjectCollection adObjs = null;
            TrustRelationshipInformationCollection tric = domain.GetAllTrustRelationships();
            if (tric == null)
            {
                tracer.Warning("GetTrustedDomains() - TrustRelationshipInformationCollection was NULL");
                return null;
            }

            foreach (TrustRelationshipInformation tri in tric)
            {
                tracer.Debug("GetTrustedDomains() - Found TrustRelationship " + tri.TargetName + " TrustDirection=" +
                    tri.TrustDirection.ToString() + " TrustType=" + tri.TrustType.ToString());
                ADObject adObject = GetTrustedDomain(tri);
                if (adObject != null)
                {
                    if (adObjs == null)
                    {
                        adObjs = new ADObjectCollection();
                    }
                    adObjs.Add(adObject);
                }
                else
                {
                    tracer.Debug("GetTrustedDomains() - Did not find trusted Domain for Trust " + tri.TargetName);
                }
            }
            return adObjs;
        }

        /// <summary>
        /// A target that has no trust with this domain returns null. Other exceptions from
        /// GetTrustRelationship propagate to the caller's retry logic.
        /// </summary>
        private ADObject GetTrustedDomain(Domain domain, string targetDomainName)
        {
            if ((domain == null) || (targetDomainName == null))
            {
                return null;
            }

            ADObject adObject = null;
            TrustRelationshipInformation tri = null;

            try
            {
                tri = domain.GetTrustRelationship(targetDomainName);
            }
            catch (ActiveDirectoryObjectNotFoundException adNFex)
            {
                tracer.Warning("GetTrustedDomain() - GetTrustedDomain target domain " + targetDomainName + " not found"
                    , adNFex);
                return null;
            }

            if (tri == null)
            {
                tracer.Warning("GetTrustedDomain() - TrustRelationshipInformation was NULL");
                return null;
            }

            tracer.Debug("GetTrustedDomain() - Found TrustRelationship " + tri.TargetName + " TrustDirection=" +
                tri.TrustDirection.ToString() + " TrustType=" + tri.TrustType.ToString());
            adObject = GetTrustedDomain(tri);

            return adObject;
        }

        private ADObject GetTrustedDomain(TrustRelationshipInformation tri)
        {
            if (tri == null)
            {
                return null;
            }
            ADObject adObject = null;

            bool trustTypeCorrect = true;
            bool trustDirectionCorrect = true;

            // Direction is checked only when IncludeOneWayTrusts is false. Then Bidirectional and
            // Outbound pass and Inbound is dropped; with the flag set, every direction passes.
            if (!(searchFilter.IncludeOneWayTrusts))
            {
                if ((tri.TrustDirection == TrustDirection.Bidirectional) ||
                    (tri.TrustDirection == TrustDirection.Outbound))
                {
                    trustDirectionCorrect = true;
                }
                else
                {
                    trustDirectionCorrect = false;
                }
            }

            // The type must be Forest, External or TreeRoot. A ParentChild or CrossLink trust is
            // therefore dropped even when its direction is Bidirectional.
            if ((tri.TrustType == TrustType.Forest) ||
                (tri.TrustType == TrustType.External) ||
                (tri.TrustType == TrustType.TreeRoot))
            {
                trustTypeCorrect = true;
            }
            else
            {
                trustTypeCorrect = false;
            }
            if (trustTypeCorrect && (trustDirectionCorrect != false))
            {
                tracer.Debug("GetTrustedDomain() - " + tri.TargetName + " TrustDirection=" +
                    tri.TrustDirection.ToString() + " TrustType=" + tri.TrustType.ToString() +
                    "CORRECT trust type and Direction");
                // the path is different -  function ADObjectInterface.GetTrustedDomainList
                // is using this return value "Domains.Add((String)resultObject.Path);"
                adObject = new ADObject("LDAP://" + tri.TargetName);
                adObject.ObjectClass = "trustedDomain";
                adObject.Domain = tri.TargetName;
                adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, tri.TargetName));
            }
            else
            {
                tracer.Debug("GetTrustedDomain() - " + tri.TargetName + " TrustDirection=" +
                    tri.TrustDirection.ToString() + " TrustType=" + tri.TrustType.ToString() +
                    "Not correct TrustType or TrustDirection");
            }

            return adObject;
        }


        /// <summary>
        /// Reads the forest straight from the domain without building a context.
        /// </summary>
        private ADObjectCollection GetDomains(Domain domain)
        {
            return GetDomains(domain, false);
        }


        /// <summary> GetDomains
        ///  Returns the domains of the forest the given domain belongs to. When useContext is set,
        ///  the forest is opened through a directory context, with the credentials if there are any.
        /// </summary> 
        private ADObjectCollection GetDomains(Domain domain, bool useContext)
        {
            if(domain == null)
            {
                tracer.Warning("GetDomains() - Domain was NULL");
                return null;
            }
            ADObjectCollection adObjects = null;
         
            // With useContext, a fresh Forest is fetched by the domain's forest name through a new
            // context that carries DomainDomainUser and the password when a credential exists.
            // Without it, domain.Forest is used directly.
            if (useContext)
            {
                DirectoryContext directoryContext = null;
                if (ADCred != null)
                {
                    directoryContext = new DirectoryContext(
                   DirectoryContextType.Forest,
                   domain.Forest.Name, ADCred.DomainDomainUser, ADCred.Password);
                }
                else
                {
                    directoryContext = new DirectoryContext(
                    DirectoryContextType.Forest,
                    domain.Forest.Name);
                }

                using (Forest forest = Forest.GetForest(directoryContext))
                {
                    adObjects = GetDomains(forest);
                }
            }
            else
            {
                using (Forest forest = domain.Forest)
                {
                    adObjects = GetDomains(forest);
                }
            }

            return (adObjects);
        }

        /// <summary>
        /// Produces one ADObject per domain in the forest: the domain entry's path, its objectGUID
        /// when present, the DNS name as Name and Domain, and class domain. Domains whose entry is
        /// null are skipped, so a forest with no usable domain yields null.
        /// </summary>
        private ADObjectCollection GetDomains(Forest f)
        {
            if (f == null) 
            { 
                tracer.Warning("GetDomains() - Forest was NULL");
                return null;
            }
            ADObjectCollection adObjects = null;
            DomainCollection domains = f.Domains;

            if (domains == null)
            {
                tracer.Warning("GetDomains() DomainCollection was NULL");
                return null;
            }

            foreach (Domain domain in domains)
            {
                tracer.Debug("GetDomains() - Found Domain " + domain.Name);

 
                // Each domain's entry is disposed once its path and GUID are copied.
                using (DirectoryEntry de = domain.GetDirectoryEntry())
                {
                    if (de == null)
                    {
                        tracer.Warning("GetDomains() DirectoryEntry was null for " + domain.Name);
                        continue;
                    }

                    if (adObjects == null)
                    {
                        adObjects = new ADObjectCollection();
                    }


                    ADObject adObject = new ADObject(de.Path);

                    if (de.Properties.Contains("objectguid"))
                    {
                        Byte[] attrValue = (Byte[])de.Properties["objectguid"][0];
                        Guid objectGuid = new Guid(attrValue);
                        adObject.Attributes.
                            SetAttribute(new ADAttribute(ADAttributeType.ObjectGUID, objectGuid.ToString()));
                    }

                    adObject.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, domain.Name));
                    adObject.Domain = domain.Name;
                    adObject.ObjectClass = "domain";
                    adObjects.Add(adObject);
                }// using
            } // foreach

            return adObjects;
        }

        /// <summary>
        /// Name and Domain come from the context's name exactly as the caller gave it, not from the
        /// resolved domain. A request for EXAMPLE therefore comes back as EXAMPLE; only the path
        /// comes from the directory.
        /// </summary>
        private ADObject GetDomain(DirectoryContext dc)
        {
            if (dc == null)
            {
                tracer.Warning("GetDomain() DirectoryContext was NULL");
                return null;
            }

            ADObject adObj = null;
            using (Domain domain = Domain.GetDomain(dc))
            {
                if (domain == null)
                {
                    tracer.Warning("GetDomain() Domain was NULL");
                    return null;
                }

                using (DirectoryEntry de = domain.GetDirectoryEntry())
                {
                    if (de == null)
                    {
                        tracer.Warning("GetDomain() DirectortyEntry was NULL");
                        return null;
                    }

                    adObj = new ADObject(de.Path);
                    adObj.Attributes.SetAttribute(new ADAttribute(ADAttributeType.Name, dc.Name));
                    adObj.Domain = dc.Name;
                    adObj.ObjectClass = "domain";
                }
            }
            return adObj;
        }

        #endregion


        #region Private types

        /// <summary>
        /// Private enum to distinguish between the types of domains being queried for.
        /// </summary>
        enum DomainType
        {
            /// <summary>
            /// Selects forest domains in the helpers that take a DomainType; TrustedDomain selects
            /// trust targets instead.
            /// </summary>
            Domain,
            TrustedDomain
        }

        #endregion
    }

}

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    using System;
    using System.Collections.Specialized;
    using System.DirectoryServices;

    /// <summary>
    /// Methods to query active directory domains recursively using the DotNet DirectorySearcher object.
    /// </summary>
    public interface IADSearch
    {
        #region Properties

        /// <summary>
        /// Credential for Active directory
        /// </summary>
        ActiveDirectoryCredential ADCred { get; set;}

        /// <summary>
        /// Search filter, include with different objects to query
        /// </summary>
        ADSearchFilter SearchFilter { get; set;}

        /// <summary>
        /// Scope of search, currently allowed options are subtree and 
        /// base (allow specialized)
        /// </summary>
        SearchScope SearchScope { get; set;}

        /// <summary>
        /// How far the query follows the organization's referral path
        /// </summary>
        ReferralChasingOption ReferralChasing{ get; set;}

        /// <summary>
        /// Categories supported by this search object. All Objects returned by 
        /// GetObjects() must be of the type within the Categories array and thus will
        /// have a valid Category field set.
        /// </summary>
        StringCollection Categories { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets printers in AD that match the SearchFilter criteria.
        /// </summary>
        /// <returns>Printers matching SearchFilter critera.</returns>
        ADObjectCollection GetObjects();

        /// <summary>
        /// Get Printer
        /// </summary>
        /// <returns>Matched Printer Object</returns>
        ADObject GetObject();

        /// <summary>
        /// Gets User Objects 
        /// </summary>
        /// <returns>Users matching the SearchFilter criteria.</returns>
        ADObjectCollection GetLocalUsers();

        /// <summary>
        /// Gets the first user in the collection above. 
        /// </summary>
        /// <returns>User matching SearchFilter criteria</returns>
        ADObject GetLocalUser();

        /// <summary>
        /// Gets the groups
        /// </summary>
        StringCollection GetGroups();

        /// <summary>
        /// Gets all Domains in local lan
        /// </summary>
        /// <returns></returns>
        ADObjectCollection GetAllDomains();

        /// <summary>
        /// Get all Trusted Domains in local lan
        /// </summary>
        /// <returns></returns>
        ADObjectCollection GetAllTrustedDomains();

        /// <summary>
        /// Gets the Domain in the LAN that matches the targetDomainName
        /// </summary>
        /// <param name="targetDomainName"></param>
        /// <returns></returns>
        ADObject GetDomain(string targetDomainName);

        /// <summary>
        /// Gets the Trusted Domain in the LAN that matches the targetDomainName
        /// </summary>
        /// <param name="targetDomainName"></param>
        /// <returns>Trusted Domain ADObject</returns>
        ADObject GetTrustedDomain(string targetDomainName);

        #endregion
    }
}

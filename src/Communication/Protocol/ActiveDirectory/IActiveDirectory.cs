/*
 * Contract for directory look-ups by object class and filter, under a credential and search scope,
 * returning every match or one object with a chosen referral-chasing option.
 */
using System.DirectoryServices;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Queries a directory for objects of a class.
    /// </summary>
    public interface IActiveDirectory
    {
        ADObjectCollection GetObjects(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope);

        ADObject GetObject(ADClassType classType, ADSearchFilter searchFilter,
            ActiveDirectoryCredential adCred, SearchScope searchScope, ReferralChasingOption referralChasing);
    }
}

using System.DirectoryServices;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Factory returns object to search Active Directory
    /// <example> How to get instance of Factory as below;
    /// <c>ADSearchFactory provider = ADSearchFactory.Instance;</c>
    /// </example>
    /// </summary>
    public class ADSearchFactory
    {
        private static volatile ADSearchFactory _instance;
        private static object syncRoot = new object();
        private IADSearch _adSearchDouble = null;

        /// <summary>
        /// Singleton instance of ADSearchFactory
        /// </summary>
        public static ADSearchFactory Instance
        {
            get 
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ADSearchFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        private ADSearchFactory()
        {
            _adSearchDouble = null;
        }

        /// <summary>
        /// Get a handle to an IADSearch object.
        /// </summary>
        /// <param name="searchFilter">One of the options to filter the Active Directory search such as;
        /// ADSearchFilter.SearchRoot
        /// ADSearchFilter.MemberOf
        /// ADSearchFilter.Attributes.Add()</param>
        /// <param name="searchScope">Required parameter for Active Directory search such as;
        /// SearchScope.Base
        /// SearchScope.OneLevel
        /// SearchScope.Subtree</param>
        /// <param name="referralChasing">One of the below options to be used for referral chasing such as;
        /// ReferralChasingOption.None
        /// ReferralChasingOption.Subordinate
        /// ReferralChasingOption.External
        /// ReferralChasingOption.All </param>
        /// <param name="cred">ActiveDirectoryCredential for Active Directory search</param>
        /// <returns>IADSearch</returns>
        public IADSearch GetADSearch(ADSearchFilter searchFilter, SearchScope searchScope, ReferralChasingOption referralChasing, ActiveDirectoryCredential cred)
        {
            IADSearch search = null;

            if (_adSearchDouble == null)
            {
                search = new ADSearch(searchFilter, searchScope, referralChasing, cred);
            }
            else
            {
                _adSearchDouble.SearchFilter = searchFilter;
                _adSearchDouble.SearchScope = searchScope;
                _adSearchDouble.ReferralChasing = referralChasing;
                _adSearchDouble.ADCred = cred;

                search = _adSearchDouble;
            }

            return search;
        }
    }
}

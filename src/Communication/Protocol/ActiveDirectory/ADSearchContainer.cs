using System;
using System.DirectoryServices;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Container object of search criteria to search Active Directory
    /// </summary>
    [Serializable]
    public class ADSearchContainer
    {
        private ADSearchFilter sf;
        private ADClassType classType;
        private SearchScope scope = SearchScope.Subtree;

        /// <summary>
        /// SearchFilter object that contains the search criteria
        /// </summary>
        public ADSearchFilter SearchFilter
        {
            get { return sf; }
            set { sf = value; }
        }

        /// <summary>
        /// Active Directory objectClass to search on
        /// </summary>
        public ADClassType ClassType
        {
            get { return classType; }
            set { classType = value; }
        }

        /// <summary>
        /// Set to SearchScope.OneLevel if you don't want child containers to be searched
        /// </summary>
        public SearchScope Scope
        {
            get { return scope; }
            set { scope = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sf">Required</param>
        /// <param name="classType">Required</param>
        /// <param name="scope">Search scope</param>
        public ADSearchContainer(ADSearchFilter sf, ADClassType classType, SearchScope scope)
        {
            if (sf == null)
            {
                throw new ADException("Search Filter cannot be null");
            }

            this.sf = sf;
            this.classType = classType;
            this.scope = scope;
        }

        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ADSearchContainer sc = obj as ADSearchContainer;
            if (sc == null)
            {
                return false;
            }
            if (sc.ClassType != this.ClassType)
            {
                return false;
            }
            if (sc.Scope != this.Scope)
            {
                return false;
            }
            if (!sc.SearchFilter.Equals(this.SearchFilter))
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
            return base.GetHashCode ();
        }
  }

    /// <summary>
    /// A collection of ADSearchContainers
    /// </summary>
    [Serializable]
    public class ADSearchContainerCollection : System.Collections.ObjectModel.Collection<ADSearchContainer>
    {
        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ADSearchContainerCollection c = obj as ADSearchContainerCollection;
            if (c == null)
            {
                return false;
            }

            if (c.Count != this.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Count; i++)
            {
                if (!c[i].Equals(this[i]))
                {
                    return false;
                }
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

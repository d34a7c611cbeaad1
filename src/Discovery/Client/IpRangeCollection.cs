using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    [Serializable]
    public class IpRangeCollection : Collection<IpRange>
    {
        public IpRangeCollection() { }

        /// <summary>
        /// Returns whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns><b>true</b> if the specified System.Object is equal to the current System.Object; <b>false</b> otherwise. </returns>
        public override bool Equals(object obj)
        {
            bool isEqual = true;
            IpRangeCollection ranges2 = obj as IpRangeCollection;

            if (ranges2 == null)
            {
                return false;
            }

            if (Count != ranges2.Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if ( !this[i].Equals(ranges2[i]) )
                {
                    isEqual = false;
                    break;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// This method returns the hashcode for this instance of IpRangeCollection.
        /// </summary>
        /// <returns>Hashcode of this instance.</returns>
        public override int GetHashCode()
        {
            return Count;
        }
    }
}

using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// A collection of ADObjects, with look-ups used to skip duplicates.
    /// </summary>
    [Serializable]
    public class ADObjectCollection : Collection<ADObject>
    {
        /// <summary>
        /// True if an object has the same path, regardless of case.
        /// </summary>
        public bool ContainsAdsPath(ADObject obj)
        {
            return Contains(obj, o => o.AdsPath);
        }

        /// <summary>
        /// True if an object has the same name, regardless of case.
        /// </summary>
        public bool ContainsName(ADObject obj)
        {
            return Contains(obj, o => Value(o, ADAttributeType.Name));
        }

        /// <summary>
        /// True if an object has the same name up to its first dot, regardless of case
        /// (corp matches corp.example.com).
        /// </summary>
        public bool ContainsNameUnqualified(ADObject obj)
        {
            return Contains(obj, o => Value(o, ADAttributeType.Name)?.Split('.')[0]);
        }

        /// <summary>
        /// True if an object has the same object GUID.
        /// </summary>
        public bool ContainsObjectGuid(ADObject obj)
        {
            return Contains(obj, o => Value(o, ADAttributeType.ObjectGUID));
        }

        private bool Contains(ADObject obj, Func<ADObject, string> key)
        {
            string value = key(obj);
            if (value == null)
            {
                return false;
            }
            foreach (ADObject o in this)
            {
                if (string.Equals(key(o), value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string Value(ADObject obj, ADAttributeType type)
        {
            ADAttribute attr = obj.Attributes.GetAttribute(type);
            return attr == null ? null : attr.Value;
        }
    }
}

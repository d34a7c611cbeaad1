using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Attributes of a directory object or a search filter, at most one of each type.
    /// </summary>
    [Serializable]
    public class ADAttributeCollection : Collection<ADAttribute>
    {
        /// <summary>
        /// Returns the attribute of the given type, or null.
        /// </summary>
        public ADAttribute GetAttribute(ADAttributeType type)
        {
            foreach (ADAttribute attr in this)
            {
                if (attr.Type == type)
                {
                    return attr;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the attribute, replacing an attribute of the same type.
        /// </summary>
        public void SetAttribute(ADAttribute attr)
        {
            Remove(GetAttribute(attr.Type));
            Add(attr);
        }
    }
}

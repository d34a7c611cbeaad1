using System;
using System.Collections;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// Items kept per type below a root type. Lookups return copies, so callers may change the
    /// tree while they walk a result.
    /// </summary>
    public class TypeTree
    {
        private readonly Type root;
        private readonly Dictionary<Type, ArrayList> items = new Dictionary<Type, ArrayList>();

        public TypeTree(Type root)
        {
            this.root = root;
        }

        public void Add(Type type, object item)
        {
            if (!root.IsAssignableFrom(type))
            {
                throw new ArgumentException(type + " is not a " + root, "type");
            }
            lock (items)
            {
                ArrayList list;
                if (!items.TryGetValue(type, out list))
                {
                    items.Add(type, list = new ArrayList());
                }
                list.Add(item);
            }
        }

        public void Remove(Type type, object item)
        {
            lock (items)
            {
                ArrayList list;
                if (items.TryGetValue(type, out list))
                {
                    list.Remove(item);
                }
            }
        }

        /// <summary>
        /// Items added under exactly this type.
        /// </summary>
        public IList GetItems(Type type)
        {
            lock (items)
            {
                ArrayList list;
                return items.TryGetValue(type, out list) ? new ArrayList(list) : new ArrayList();
            }
        }

        /// <summary>
        /// Items added under this type and under each of its base types up to the root.
        /// </summary>
        public IList GetItemsForAncestors(Type type)
        {
            ArrayList result = new ArrayList();
            lock (items)
            {
                for (Type t = type; t != null && root.IsAssignableFrom(t); t = t.BaseType)
                {
                    ArrayList list;
                    if (items.TryGetValue(t, out list))
                    {
                        result.AddRange(list);
                    }
                }
            }
            return result;
        }
    }
}

/*
 * Abstract identifier made of an ordered list of GUIDs, with value equality, hashing and a text
 * form. ToString writes "TypeName,guid;guid", and the string constructor reads that shape back by
 * dropping the text up to the first comma and parsing the rest. Equals(object), == and != all
 * route to the virtual Equals(MuiID), which requires the same runtime type and the same GUIDs in
 * the same order.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    [Serializable()]
    public abstract class MuiID
    {
        /// <summary>
        /// The list is private: the property getter hands out an array copy and the setter copies
        /// its input, so outside arrays never share this list.
        /// </summary>
        private List<Guid> itsGuids = new List<Guid>();
        protected MuiID() { }

        protected MuiID(string guids)
        {
            // Null or empty input leaves the list empty.
            if (string.IsNullOrEmpty(guids)) return;

            // A comma counts as the type-name separator only when it is not the first character.
            // Text without one is parsed whole.
            int pos = guids.IndexOf(',');
            if (pos > 0)
                guids = guids.Substring(pos + 1);

            string[] tokens = guids.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in tokens)
            {
                // new Guid throws FormatException on a token that is not a GUID, e.g. "abc". Empty
                // tokens, such as those from ";;", were already dropped by RemoveEmptyEntries.
                itsGuids.Add(new Guid(token));
            }
        }

        /// <summary>
        /// A set of identifiers for the resource
        /// </summary>
        public virtual Guid[] ManagedUnitIDArray
        {
            get
            {
                return itsGuids.ToArray();
            }
            set
            {
                // Assigning null is ignored, and the current GUIDs are kept.
                if (value != null)
                {
                    itsGuids = new List<Guid>(value);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="System.Object"/>.</param>
        /// <returns><code>true</code> if the specified <see cref="System.Object"/> is equal to the current <see cref="System.Object"/>; otherwise, <code>false</code>.</returns>
        public override bool Equals(object obj)
        {
            // A non-MuiID argument becomes null here, and == then returns false.
            MuiID other = obj as MuiID;
            return this == other;
        }

        /// <summary>
        /// Determines whether another MuiID is equal to the current MuiID
        /// </summary>
        /// <param name="other">The MuiID to compare against</param>
        /// <returns>True if the identifiers are the same, false otherwise</returns>
        public virtual bool Equals(MuiID other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (ReferenceEquals(other , null))
                return false;

            // Two different subclasses holding identical GUIDs are still unequal.
            if (this.GetType() != other.GetType())
                return false;

            Guid[] guidThis = this.ManagedUnitIDArray;
            Guid[] guidOther = other.ManagedUnitIDArray;

            if (guidThis.Length != guidOther.Length)
                return false;

            for (int i = 0; i < guidThis.Length; i++)
            {
                if (guidThis[i] != guidOther[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator == (MuiID m1, MuiID m2)
        {
            if (ReferenceEquals(m1, m2))
                return true;

            if (ReferenceEquals(m1, null) || ReferenceEquals(m2, null))
                return false;

            return m1.Equals(m2);
        }

        public static bool operator != (MuiID m1, MuiID m2)
        {
            if (ReferenceEquals(m1, m2))
                return false;

            if (ReferenceEquals(m1, null) || ReferenceEquals(m2, null))
                return true;

            return !m1.Equals(m2);
        }
        
        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"></see>.</returns>
        public override int GetHashCode()
        {
            // Hashes only the first GUID, or uses 1 when there are none. Objects that are equal
            // under Equals share the same first GUID, so they get the same hash.
            int hash = 1;
            if (ManagedUnitIDArray.Length > 0)
            hash = ManagedUnitIDArray[0].GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format("{0},{1}", TypeName, ManagedUnitIdentifiersString);
        }

        public string TypeName
        {
            get { return this.GetType().FullName; }
        }

        public string ManagedUnitIdentifiersString
        {
            get
            {
                // Joins the GUIDs with ';' but leaves out Guid.Empty, e.g. [A, Empty, B] gives
                // "A;B" and [Empty] gives "". The one- and two-element branches produce the same
                // text as the general loop. As a result, parsing the ToString result back yields
                // only the non-empty GUIDs.
                int guidCount = 0;
                string result = String.Empty;
                Guid[] guids = ManagedUnitIDArray;
                if (guids.Length == 1)
                {
                    if (guids[0] != Guid.Empty)
                        result = guids[0].ToString();
                }
                else if (guids.Length == 2)
                {
                    if (guids[0] != Guid.Empty)
                    {
                        if (guids[1] != Guid.Empty)
                            result = guids[0].ToString() + ";" + guids[1].ToString();
                        else
                            result = guids[0].ToString();
                    }
                    else if (guids[1] != Guid.Empty)
                        result = guids[1].ToString();
                }
                else
                {
                    foreach (Guid guid in guids)
                    {
                        if (guid != Guid.Empty)
                        {
                            // guidCount counts the GUIDs already written, so a separator goes
                            // before every one after the first.
                            if (guidCount++ > 0)
                            {
                                result += ";";
                            }
                            result += guid.ToString();
                        }
                    }
                }
                return result;
            }
        }
    }
}

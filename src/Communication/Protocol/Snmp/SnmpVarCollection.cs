/*
 * Holds SnmpVar items keyed by their normalized OID, so adding and looking up by OID text both use
 * the same macro expansion and leading-dot stripping. Adding an OID that is already present is
 * silently ignored, and the first item is kept.
 */
using System;
using System.Collections.ObjectModel;


namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
	public class SnmpVarCollection : KeyedCollection<string, SnmpVar>
	{
		#region Methods

		protected override string GetKeyForItem(SnmpVar item)
        {
            return item.Oid;
        }

        public void Add(string key)
        {
            this.Add(new SnmpVar(key));
        }

        public new void Add(SnmpVar item)
        {
            if (!this.Contains(this.GetKeyForItem(item)))
                base.Add(item);
        }

        public new SnmpVar this[string key]
		{
			// The indexer also expands TREE_ names, so "TREE_MIB2.1" finds an item keyed
			// "1.3.6.1.2.1.1". A key that is absent throws KeyNotFoundException.
			get 
            {
                // ensure the key is consistent: this.Oid strips the leading '.'
                return base[(new SnmpVar(key)).Oid];
            }
		}
        #endregion
	}
}

/*
 * Holds a device-access credential's bookkeeping, namely scope, state, when it last worked and
 * descriptive strings, with equality left to subclasses, plus a list type that can put credentials
 * at the front and pick out those waiting for a prompt.
 */
using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
        /// <summary>
        /// A credential for device access.
        /// </summary>
        [Serializable]
        public abstract class Credential
        {
                private DateTime timestamp;
                private MuiID muid;
                private string purpose;
                private string initiator;
                private string notes;
                private CredentialScope scope;
                private CredentialState state;

                /// <summary>
                /// Subclasses must supply equality and hashing, which lookups such as Contains and
                /// IndexOf on CredentialList rely on.
                /// </summary>
                public abstract override int GetHashCode();
                public abstract override bool Equals(object obj);

                /// <summary>
                /// Constructor.
                /// </summary>	
                protected Credential()
                {
                        // DateTime.MinValue stands for never having worked; State sets the real
                        // time.
                        this.timestamp = DateTime.MinValue;
                }

                /// <summary>
                /// Sets the scope but leaves State at the default value of CredentialState.
                /// </summary>
                protected Credential(CredentialScope s)
                {
                        this.scope = s;
                        this.timestamp = DateTime.MinValue;
                }

                /// <summary>
                /// Credential state, unknown by default
                /// </summary>
                public CredentialState State
                {
                        get { return state;}
                        set
                        { 
                                state = value;
                                // Each assignment of Worked, even a repeated one, restamps the
                                // time in UTC; other states leave the previous timestamp.
                                if(value==CredentialState.Worked) timestamp = System.DateTime.UtcNow;
                        }
                }
                /// <summary>
                /// Credential scope.
                /// </summary>
                public CredentialScope Scope
                {
                        get { return scope;}
                        set
                        { scope = value;}
                }
                /// <summary>
                /// Timestamp for the credential
                /// </summary>
                public DateTime Timestamp
                {
                        get { return timestamp; }
                        set { timestamp = value; }
                }
                /// <summary>
                /// MUID for the credential
                /// </summary>
                public MuiID MUID
                {
                        get { return muid;}
                        set { muid = value; }
                }
                
                /// <summary>
                /// Purpose for which it was acquired
                /// </summary>
                public string Purpose
                {
                        get { return purpose; }
                        set { purpose = value; }
                }

                /// <summary>
                /// Who invoked CMS to get it
                /// </summary>                
                public string Initiator
                {
                        get { return initiator; }
                        set { initiator = value; }
                }

                public string Notes
                {
                        get { return notes;}
                        set { notes = value;}
                }
        }

    [Serializable]
    public class CredentialList : Collection<Credential>
    {
        public object SyncRoot
        {
            get 
            {
                // Returns the list itself for callers to lock on; the collection methods take no
                // lock themselves.
                return this;
            }
        }

        public void AddToHead(Credential value)
        {
            // Inserting at index 0 shifts every existing entry up one, so the credential added
            // last this way comes first.
            base.Insert(0, value);
        }

        /// <summary>
        /// Builds a new list of the same Credential instances whose State is Prompt, in their
        /// current order; the list is empty if none match.
        /// </summary>
        public CredentialList GetPromptList()
        {
            CredentialList cl = new CredentialList();
            foreach(Credential c in this)
            {
                if(c.State == CredentialState.Prompt)
                {
                    cl.Add(c);
                }
            }

            return cl;
        }
    }

}

using System;
using System.Runtime.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System.Collections.Specialized;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Exception thrown when authentication error occurs when accessing Active Directory
    /// </summary>
    [Serializable()]
    public class ActiveDirectoryAuthenticationException : WjpException
    {
        const string domainCollectionKey = "98A6C024-A41A-40d1-8483-DC1A738DF319";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainCollection">domain Collection</param>
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection)
            : base("Logon failure: unknown user name or bad password.")
        {
            Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainCollection">domain Collection</param>
        /// <param name="message">message</param>
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection, string message)
            : base(message)
        {
            Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainCollection">domain Collection</param>
        /// <param name="message">message</param>
        /// <param name="e">exception</param>
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection, string message, Exception e)
            : base(message, e)
        {
            Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// ISerializable constructor
        /// </summary>
        protected ActiveDirectoryAuthenticationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// List of domains that were questioned
        /// </summary>
        public StringCollection DomainCollection
        {
            get
            {
                if (this.Data.Contains(domainCollectionKey))
                {
                    return (StringCollection)this.Data[domainCollectionKey];
                }
                return new StringCollection();
            }
        }
    }
}

using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Windows;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Credential class for ActiveDirectory
    /// </summary>
    [Serializable]
    public class ActiveDirectoryCredential : WindowsCredential
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveDirectoryCredential() : base() { }

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public ActiveDirectoryCredential(string username, string password) : base(username, password) { }
    }
}

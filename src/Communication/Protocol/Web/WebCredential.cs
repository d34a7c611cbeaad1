using System;
using System.Net;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web
{
    /// <summary>
    /// Credential class for WEB operations
    /// </summary>
    [Serializable]
    public class WebCredential : Credential
    {
        private string networkuser;
        private string networkpass;
        #region Constructor/Destructor

        public WebCredential()
        {
        }

        public WebCredential(string username, string passwd)
        {
            networkuser = username;
            networkpass = passwd;
        }

        #endregion Constructor/Destructor

        public string WebUsername
        {
            get { return networkuser; }
            set { networkuser = value; }
        }
        public string Password
        {
            get { return networkpass; }
            set { networkpass = value; }
        }
        public NetworkCredential NetworkCredential
        {
            get
            {
                return new System.Net.NetworkCredential(networkuser, networkpass);
            }
            set
            {
                networkuser = value.UserName;
                networkpass = value.Password;
            }
        }

        /// <summary>
        /// Checks if specified WEB credential object is equal to the current WEB credential object
        /// </summary>
        /// <param name="obj">The second object to compare with the current WEB credential object</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            WebCredential objWebCredential = obj as WebCredential;

            if (null != objWebCredential)
            {
                if (objWebCredential.networkuser == networkuser && objWebCredential.networkpass == networkpass)
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Part of override of Equals, this will simply override the HashCode any
        /// time an ovierride of Equals is used.
        /// </summary>
        /// <returns>int of .GetHashCode</returns>
        public override int GetHashCode()
        {

            return (networkuser ?? string.Empty).GetHashCode() & (networkpass ?? string.Empty).GetHashCode();

        }      

    }
}

using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Moabdevice.Client
{
	/// <summary>
	/// Class to hold WMI login credentials.
	/// </summary>
	[Serializable]
	public class WmiCredential : Credential
	{
		private string wmiUser;
		private string password;
		private string domain;

		/// <summary>
		/// Constructor.
		/// </summary>
		public WmiCredential() : this(null, null, null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		public WmiCredential(string username, string password) : this(username, password, null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="username">username</param>
		/// <param name="password">password</param>
		/// <param name="domain">Domain name.</param>
		public WmiCredential(string username, string password, string domain)
		{
			wmiUser = username;
			this.password = password;
			this.domain= domain;
		}

		/// <summary>
		/// password accessor.
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Domain name accessor.
		/// </summary>
		public string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				domain = value;
			}
		}

        /// <summary>
        /// Get Username
        /// </summary>
        public string Username
        {
            get
            {
                return wmiUser;
            }
            set
            {
                wmiUser = value;
            }
        }

        /// <summary>
        /// Overrides the base. Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            WmiCredential wmiCredential = obj as WmiCredential;
            if (wmiCredential == null)
                return false;

            if (string.Equals(wmiCredential.Domain, this.domain) && string.Equals(wmiCredential.wmiUser, this.wmiUser) && string.Equals(wmiCredential.Password, this.password))
                return true;

            return false;
        }

        /// <summary>
        /// Hash code is required when overriding equals.
        /// </summary>
        /// <returns> Returns -1.</returns>
        public override int GetHashCode()
        {
            return -1;
        }
    }
}

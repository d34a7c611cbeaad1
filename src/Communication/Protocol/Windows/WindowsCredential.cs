using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Windows
{
    /// <summary>
    /// Credential class for Windows operations
    /// </summary>
    [Serializable]
    public class WindowsCredential : Credential
    {
        private string password = string.Empty;
        private string domainUser = string.Empty;
        private string domain = string.Empty;

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value ?? string.Empty; }
        }

        /// <summary>
        /// Username part of domain\user
        /// </summary>
        public string DomainUser
        {
            get { return domainUser; }
            set { domainUser = value ?? string.Empty; }
        }

        /// <summary>
        /// Domain part of domain\user
        /// </summary>
        public string Domain
        {
            get { return domain; }
            set { domain = value ?? string.Empty; }
        }

        /// <summary>
        /// Domain & Username in the Domain\Username
        /// </summary>
        public string DomainDomainUser
        {
            get { return domain + "\\" + domainUser; }
            set
            {
                if (!TryParse(value ?? string.Empty, out domainUser, out domain))
                {
                    throw new System.FormatException("Invalid Format, expected \'domain/username\'");
                }
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public WindowsCredential()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scope">CredentialScope</param>
        public WindowsCredential(CredentialScope scope) : base(scope) { }

        /// <summary>
        /// Constructor that handles domain parsing
        /// </summary>
        /// <param name="domainDomainUser">DOMAIN\USER domain and username</param>
        /// <param name="password">Password</param>
        public WindowsCredential(string domainDomainUser, string password)
        {
            TryParse(domainDomainUser ?? string.Empty, out domainUser, out domain);
            this.password = password ?? string.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domain">Windows domain</param>
        /// <param name="user">Username part of domain\user</param>
        /// <param name="password">Password</param>
        public WindowsCredential(string domain, string user, string password)
        {
            this.domainUser = user ?? string.Empty;
            this.domain = domain ?? string.Empty;
            this.password = password ?? string.Empty;
        }

        /// <summary>
        /// Parses string in format "DOMAIN\\USERNAME" into a username and domain
        /// </summary>
        /// <param name="domainDomainUser">fully qualified username in the form DOMAIN\\USERNAME</param>
        /// <param name="domainUser">output parsed username, if the format is incorrect, returns the original string without a leading '\\'</param>
        /// <param name="domain">output parsed domain, or string.empty if an invalid format was passed</param>
        /// <returns></returns>
        public static bool TryParse(string domainDomainUser, out string domainUser, out string domain)
        {
            // Parsing the string with the '\' delimiter.
            char[] delimiters = { '\\' };
            string[] creds = domainDomainUser.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            // Check the length of the string that split.
            if (creds.Length == 2)
            {
                domainUser = creds[1];
                domain = creds[0];
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(domainDomainUser))
                {
                    domainUser = domainDomainUser.TrimStart(delimiters);
                    domain = string.Empty;
                    return true;
                }
                else
                {
                    domainUser = string.Empty;
                    domain = string.Empty;
                    return false;
                }
            }
        }

        /// <summary>
        /// Return material at an instance level, without the password
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Domain = " + this.Domain + "\nUsername = " + this.DomainUser;
        }

        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="obj">The second object to compare with the current WindowsCredential</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            WindowsCredential objWindowsCredential = obj as WindowsCredential;

            if (null == objWindowsCredential)
                return false;

            // Check source objects for equality  
            if (null != objWindowsCredential)
            {
                // Because ToString is overridden to return material at instance level, we can 
                // use it here, with the password, to check for equality
                if (objWindowsCredential.ToString().Equals(this.ToString()) && objWindowsCredential.Password == this.Password)
                    return true;
                else
                    return false;
            }

            // Default
            return false;
        }


        /// <summary>
        /// GetHashCode override
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Not to be used on ICORE, but can be used for client-side applications
        /// </summary>
        /// <param name="muiID"></param>
        /// <returns></returns>
        public static Credential GetPromptCredential(MuiID muiID)
        {
            Credential windowsCredential = new WindowsCredential();
            windowsCredential.MUID = muiID;
            windowsCredential.State = CredentialState.Prompt;
            return windowsCredential;
        }
    }
}

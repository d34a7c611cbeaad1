using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Credentials of a discovery request: a domain account for Active Directory and the SNMP
    /// credentials tried on the devices.
    /// </summary>
    public class DiscoveryCredentials
    {
        public string domainName;
        public string userName;
        public string password;
        public List<string> snmpV1credentials;
        public List<SnmpV3Credential> snmpV3credentials;
    }

    public class SnmpV3Credential
    {
        public string userName;
        public string authPassword;
        public string privPassword;
        public SnmpV3AuthenticationProtocolType snmpV3AuthenticationProtocolType;
        public SnmpV3PrivacyProtocolType snmpV3PrivacyProtocolType;
        public string contextstring;
    }
}

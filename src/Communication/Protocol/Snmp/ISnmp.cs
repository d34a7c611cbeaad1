namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// SNMP requests to devices, and encoded request datagrams for broadcast discovery.
    /// </summary>
    public interface ISnmp
    {
        int MaxConcurrentOids { get; set; }

        SnmpResults SnmpRequest(BaseSnmpArgs args);

        byte[] CreateEncodedSnmpPacket(SnmpVar var, SnmpRequestType type, SnmpVersionType version, string communityName);
    }

    public enum SnmpRequestType
    {
        Get,
        GetNext
    }

    public enum SnmpVersionType
    {
        Version1,
        Version2C,
        Version3
    }

    /// <summary>
    /// Error of a request or of one variable; the numbered members carry their RFC 1157 error-status.
    /// </summary>
    public enum SnmpErrorType
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        GeneralError = 5,
        /// <summary>An OID that is not in dotted-number form; it is never sent.</summary>
        BadOid = 100
    }

    /// <summary>
    /// Value types of a variable binding.
    /// </summary>
    public enum SnmpValueType
    {
        Null,
        Integer,
        OctetString,
        ObjectIdentifier,
        IPAddress,
        Counter32,
        Gauge32,
        UnsignedInteger,
        TimeTicks,
        Opaque,
        NSAPAddress,
        Counter64
    }

    /// <summary>
    /// Generic trap kind of an SNMPv1 trap. The code names none of its values.
    /// </summary>
    public enum SnmpGenericTrapType
    {
    }

    public enum SnmpV3AuthenticationProtocolType
    {
        MD5,
        SHA
    }

    public enum SnmpV3PrivacyProtocolType
    {
        DES,
        AES
    }
}

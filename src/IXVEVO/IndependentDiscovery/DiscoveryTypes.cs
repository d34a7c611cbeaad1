namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Names of the tracer levels, as DiscoveryFacade.LoggingLevel reads and writes them.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        NONE
    }

    /// <summary>
    /// Kind of a requested OID; DiscoveryHelper maps it to the framework's OidType.
    /// </summary>
    public enum OidType
    {
        HP,
        Common,
        MultiVendor,
        MultiVendorHex
    }

    /// <summary>
    /// Result handed to IDiscoveryObject.DiscoveryCompleted.
    /// </summary>
    public enum DiscoveryResult
    {
        Success,
        Failure,
        Stopped,
        Canceled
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

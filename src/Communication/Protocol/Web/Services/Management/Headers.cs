namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management
{
    /// <summary>WS-Management wsman:ResourceURI header</summary>
    public class ResourceURI
    {
    }

    /// <summary>WS-Management wsman:SelectorSet header</summary>
    public class SelectorSet
    {
    }

    /// <summary>WS-Management wsman:Locale header</summary>
    public class Locale
    {
    }
}

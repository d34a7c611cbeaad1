/*
 * Empty types naming WS-Addressing endpoint-reference parts; none declares members, so they carry
 * no data of their own.
 */
namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing
{
    /// <summary>WS-Addressing (2004/08) endpoint reference parts</summary>
    public class AttributedURI
    {
    }

    public class ReferencePropertiesType
    {
    }

    public class ReferenceParametersType
    {
    }

    public class AttributedQName
    {
    }

    public class ServiceNameType
    {
    }
}

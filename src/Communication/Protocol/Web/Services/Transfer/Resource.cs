using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer
{
    /// <summary>WS-Transfer resource contract</summary>
    [ServiceContract(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/transfer")]
    [XmlSerializerFormat]
    public interface Resource
    {
        // Returns Message: under Mono a typed reply with an XmlAnyElement body always comes back null.
        [OperationContract(Action = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get",
                           ReplyAction = "http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse")]
        Message Get(GetRequest request);
    }

    /// <summary>Message class representing a client wsxf:Get request</summary>
    [MessageContract(IsWrapped = false)]
    public class GetRequest
    {
        [MessageHeader(Namespace = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd")]
        public ResourceURI ResourceURI;

        [MessageHeader(Namespace = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd")]
        public SelectorSet SelectorSet;
    }

    /// <summary>A wsxf:GetResponse: the first element of the reply's body</summary>
    public class GetResponse
    {
        public XmlElement Body;

        public static implicit operator GetResponse(Message message)
        {
            return new GetResponse { Body = (XmlElement)new XmlDocument().ReadNode(message.GetReaderAtBodyContents()) };
        }
    }

    /// <summary>Body of a wsxf:CreateResponse</summary>
    public class CreateResponseType
    {
    }
}

using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;

/// <summary> Web Services Transfer messages</summary>
namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer
{
    /// <summary>Message class representing a client wsxf:Put request</summary>
    [MessageContract(IsWrapped = false)]
    public class PutRequest
    {
        [MessageHeader(Namespace = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd")]
        public ResourceURI ResourceURI;
        
        [MessageHeader(Namespace = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd")]
        public Locale Locale;
        
        [MessageHeader(Namespace = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd")]
        public SelectorSet SelectorSet;

        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlAnyElementAttribute()]
        public XmlElement Body;

        public PutRequest()
            :base()
        {
        }

        public PutRequest(ResourceURI ResourceURI, Locale Locale, SelectorSet SelectorSet, XmlElement Body)
        {
            this.ResourceURI = ResourceURI;
            this.Locale = Locale;
            this.SelectorSet = SelectorSet;
            this.Body = Body;
        }
    }

    /// <summary>Message class representing a server PutResponse</summary>
    [MessageContract(IsWrapped = false)]
    public class PutResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [XmlAnyElementAttribute()]
        public System.Xml.XmlElement Body;

        public PutResponse()
        {
        }

        public PutResponse(XmlElement Body)
        {
            this.Body = Body;
        }
    }

    // The service responds to a client request to delete the resource that is being addressed.
    [MessageContract(IsWrapped = false)]
    public class DeleteResponse
    {
        // Empty Response
    }

    /// <summary>Message class representing a server wxsf:CreateResponse</summary>
    [MessageContract(IsWrapped = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CreateResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="",Order=0)]
        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer.CreateResponseType Body;
        
        public CreateResponse()
        {
        }
        
        public CreateResponse(IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer.CreateResponseType Body)
        {
            this.Body = Body;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.0000")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    [System.Xml.Serialization.XmlRootAttribute("ResourceCreated", Namespace = "http://schemas.xmlsoap.org/ws/2004/09/transfer", IsNullable = false)]
    public class ResourceCreated
    {
        private IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.AttributedURI addressField;

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ReferencePropertiesType referencePropertiesField;

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ReferenceParametersType referenceParametersField;

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.AttributedQName portTypeField;

        private IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ServiceNameType serviceNameField;

        private System.Xml.XmlElement[] anyField;

        private System.Xml.XmlAttribute[] anyAttrField;

        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.AttributedURI Address
        {
            get
            {
                return this.addressField;
            }
            set
            {
                this.addressField = value;
            }
        }

        /// <remarks/>
        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ReferencePropertiesType ReferenceProperties
        {
            get
            {
                return this.referencePropertiesField;
            }
            set
            {
                this.referencePropertiesField = value;
            }
        }

        /// <remarks/>
        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ReferenceParametersType ReferenceParameters
        {
            get
            {
                return this.referenceParametersField;
            }
            set
            {
                this.referenceParametersField = value;
            }
        }

        /// <remarks/>
        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.AttributedQName PortType
        {
            get
            {
                return this.portTypeField;
            }
            set
            {
                this.portTypeField = value;
            }
        }

        /// <remarks/>
        public IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Addressing.ServiceNameType ServiceName
        {
            get
            {
                return this.serviceNameField;
            }
            set
            {
                this.serviceNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
            }
        }
    }

}

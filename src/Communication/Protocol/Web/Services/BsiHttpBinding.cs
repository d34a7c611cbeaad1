using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// This class uses the .NET WS2007HTTPBinding and makes the following changes:
    ///     - Messages are now SOAP 1.2 Messages.
    ///      (this allows us to use the long style or MSCH URL as recommended by MS)
    /// </summary>
    public class BsiHttpBinding : WS2007HttpBinding
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BsiHttpBinding()
            : base()
        {
        }

        /// <summary>
        /// Constructor with mode
        /// </summary>
        /// <param name="securityMode">Mode required for this binding to work</param>
        public BsiHttpBinding(SecurityMode securityMode)
            : base(securityMode)
        {
        }

        /// <summary>
        /// Constructor to be used with the App.config.
        /// </summary>
        /// <param name="configurationName">The endpoint name.</param>
        public BsiHttpBinding(string configurationName)
                        : this()
        {
            ApplyConfiguration(configurationName);
        }

        private void ApplyConfiguration(string configurationName)
        {
            BsiHttpBindingElement element = BsiHttpBindingCollectionElement.GetBindingCollectionElement().Bindings[configurationName];
            if (element == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Could not find configuration element '{0}'", configurationName));
            }
            element.ApplyConfiguration(this);
        }

        /// <summary>
        /// Method to return the collection of binding elements.
        /// </summary>
        /// <returns>Collection representing BSI HTTP Binding Element.</returns>
        public override BindingElementCollection CreateBindingElements()
        {
            // modify the existing HTTPS binding to output SOAP 1.2 WS-Addressing August 2004 format
            // Issue: The bindings must be homogenous: so Message Addressing must be
            // at this level, so users don't need to know how Binding is implemented
            //.Net 3.0 uses Basic Profile 1.2, but Long Style URLs won't work without specifying
            // WSAddressingAugust2004.
            // Implementing an alternative approach of adding a message addressing element, 
            // which would not effect the SOAP items being sent out does not work, since it will
            // result in the client sending out responses using Basic Profile 1.2 format.
            // Resulting in errors in 401 responses.

            BindingElementCollection bec = base.CreateBindingElements();
            // Find the existing Text Message Encoding Method.
            TextMessageEncodingBindingElement textMessageEncodingBinding = bec.Find<TextMessageEncodingBindingElement>();
            if (textMessageEncodingBinding != null)
            {
                textMessageEncodingBinding.MessageVersion = MessageVersion.Soap12WSAddressingAugust2004;
            }

            MtomMessageEncodingBindingElement mtomMessageEncodingBindingElement = bec.Find<MtomMessageEncodingBindingElement>();
            if (mtomMessageEncodingBindingElement != null)
            {
                mtomMessageEncodingBindingElement.MessageVersion = MessageVersion.Soap12WSAddressingAugust2004;
            }
            return bec;
        }
    }

    public class BsiHttpBindingCollectionElement : StandardBindingCollectionElement<BsiHttpBinding, BsiHttpBindingElement>
    {
        internal static BsiHttpBindingCollectionElement GetBindingCollectionElement()
        {
            BindingCollectionElement bindingCollectionElement = null;
            BindingsSection section = ConfigurationManager.GetSection("system.serviceModel/bindings") as BindingsSection;
            if (section == null)
                throw new InvalidOperationException("'bindings' section not found");
            try
            {
                bindingCollectionElement = section["bsiHttpBinding"];
            }
            catch (KeyNotFoundException)
            {
                throw new InvalidOperationException("Could not find 'bsiHttpBinding' element");
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException("Could not find 'bsiHttpBinding' element");
            }
            return (BsiHttpBindingCollectionElement)bindingCollectionElement;
        }
    }

    public class BsiHttpBindingElement : WS2007HttpBindingElement
    {
        public BsiHttpBindingElement()
            : this(null)
        {
        }

        public BsiHttpBindingElement(string name)
            : base(name)
        {
        }

        protected override Type BindingElementType
        {
            get { return typeof(BsiHttpBinding); }
        }
    }
}

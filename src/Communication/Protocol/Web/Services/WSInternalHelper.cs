/*
 * Shared helpers for the web-service clients: the WS-Discovery Probe envelope, HTTP bindings built
 * on BsiHttpBinding with timeouts and a size limit taken from WSConfig, and HTTP Basic credentials
 * on a channel factory. Each binding setting is read under the binding's name, and a missing one
 * is written back with its default so later reads find it. Every binding returned is a
 * CustomBinding, which SetTransportCredentials depends on when it casts the endpoint binding.
 */
using System;
using System.Globalization;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    internal static class WSInternalHelper
    {
        /// <summary>
        /// The placeholder {0} is the MessageID; the Probe body has no Types or Scopes, which under
        /// WS-Discovery matches every listening device.
        /// </summary>
        private const string ProbeFormat =
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\">" +
            "<s:Header><a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action><a:MessageID>{0}</a:MessageID>" +
            "<a:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header><s:Body><d:Probe/></s:Body></s:Envelope>";

        /// <summary>
        /// Devices present self-signed certificates: accepts any server certificate.
        /// </summary>
        internal static void SetCertificatePolicy()
        {
            ServicePointManager.ServerCertificateValidationCallback = delegate { return true; };
        }

        /// <summary>
        /// A WS-Discovery Probe (SOAP 1.2 envelope) with the given message id.
        /// </summary>
        internal static string GetProbeDocumentString(string messageId)
        {
            // No XML escaping is applied, so messageId must already be text valid inside an
            // element, such as a urn:uuid: value.
            return string.Format(CultureInfo.InvariantCulture, ProbeFormat, messageId);
        }

        internal static Binding GetBsiHttpBindingSecurityModeNone(string name)
        {
            return Configure(new BsiHttpBinding(SecurityMode.None), name);
        }

        internal static Binding GetBsiHttpBindingSecurityModeTransport(string name)
        {
            return Configure(new BsiHttpBinding(SecurityMode.Transport), name);
        }

        /// <summary>
        /// Sends the credential, if any, by HTTP Basic authentication.
        /// </summary>
        internal static void SetTransportCredentials(ChannelFactory channel, WebCredential cred)
        {
            // Without a credential the binding keeps its built-in authentication scheme; otherwise
            // the endpoint binding must be a CustomBinding holding an HttpTransportBindingElement,
            // as Configure returns, or the cast throws.
            if (cred == null)
                return;

            ((CustomBinding)channel.Endpoint.Binding).Elements.Find<HttpTransportBindingElement>().AuthenticationScheme = AuthenticationSchemes.Basic;
            channel.Credentials.UserName.UserName = cred.WebUsername;
            channel.Credentials.UserName.Password = cred.Password;
        }

        // Timeouts in milliseconds. Mono always adds a TransactionFlowBindingElement, with which closing
        // the channel factory throws: the binding is returned without it.
        private static Binding Configure(BsiHttpBinding binding, string name)
        {
            // Timeouts are stored in milliseconds; e.g. an unset open timeout is stored as 60000
            // and becomes 60 seconds, while the receive timeout defaults to 600000 ms, ten
            // minutes.
            binding.OpenTimeout = TimeSpan.FromMilliseconds(Setting(WSConfig.GetBindingOpenTimeout, WSConfig.SetBindingOpenTimeout, name, 60000));
            binding.CloseTimeout = TimeSpan.FromMilliseconds(Setting(WSConfig.GetBindingCloseTimeout, WSConfig.SetBindingCloseTimeout, name, 60000));
            binding.SendTimeout = TimeSpan.FromMilliseconds(Setting(WSConfig.GetBindingSendTimeout, WSConfig.SetBindingSendTimeout, name, 60000));
            binding.ReceiveTimeout = TimeSpan.FromMilliseconds(Setting(WSConfig.GetBindingReceiveTimeout, WSConfig.SetBindingReceiveTimeout, name, 600000));
            // This limit is in bytes, not milliseconds, and defaults to 65536.
            binding.MaxReceivedMessageSize = Setting(WSConfig.GetBindingMaxReceivedMessageSize, WSConfig.SetBindingMaxReceivedMessageSize, name, 65536);

            // Wrapping moves the elements and the timeouts set above into a CustomBinding, whose
            // element list can be edited.
            CustomBinding custom = new CustomBinding(binding);
            custom.Elements.Remove<TransactionFlowBindingElement>();
            return custom;
        }

        /// <summary>
        /// On a ConfigurationException from get, stores defaultValue through set (value first, then
        /// name) and returns it; any other exception reaches the caller.
        /// </summary>
        private static int Setting(Func<string, int> get, Action<int, string> set, string name, int defaultValue)
        {
            try
            {
                return get(name);
            }
            catch (ConfigurationException)
            {
                set(defaultValue, name);
                return defaultValue;
            }
        }
    }
}

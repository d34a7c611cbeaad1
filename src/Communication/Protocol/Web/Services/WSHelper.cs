/*
 * Parses WS-Discovery and device-profile XML messages, and reads or defaults a few LEDM endpoint
 * settings from the shared ConfigurationHelper. Most parsers accept IXPathNavigable but go on only
 * when the argument is an XmlElement, so callers holding an XmlDocument must pass its
 * DocumentElement or get null, false or -1. Element lookups use GetElementsByTagName with explicit
 * namespaces and take the first match anywhere in the subtree. The URI and port properties read
 * configuration on each access. When a value is absent, or for ports unparseable, they write a
 * default back so later reads find it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.XPath;
using IXVEVO.Imaging.Wjp.Communication.Library;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
	/// <exclude />
	public static class WSHelper
	{
		#region properties
		#region public properties
		public static IPAddress MulticastAddress
		{
			// A new IPAddress is parsed from the literal on each access.
			get { return IPAddress.Parse("239.255.255.250"); }
		}

		public static IPAddress LocalIPAddress
		{
			get { return IPTools.LocalIPV4Address; }
		}

		public static Uri LedmAdaptorUri
		{
			get
			{
				Uri result = null;
				try
				{
					// GetLedmAdaptorUri throws ConfigurationException when the item is missing,
					// which drives the default branch below. A stored string that is not a valid
					// URI throws UriFormatException instead, and that is not caught here.
					result = GetLedmAdaptorUri(typeof (WSHelper).FullName);
				}
					// if there isn't a config value for LedmAdaptorUri in the UCM, write one.
				catch (ConfigurationException)
				{
					var ledmAdaptorUri = string.Format(CultureInfo.InvariantCulture,
					                                   "https://{0}:{1}/ledmadaptor/digitalsending", "localhost", 7627);
					result = new Uri(ledmAdaptorUri);
					// Persisting the default means the next access takes the try branch and
					// returns the stored value rather than rebuilding this one.
					SetLedmAdaptorUri(result, typeof (WSHelper).FullName);
				}

				return result;
			}
		}

		public static int LedmProxyDiscoveryPort
		{
			get
			{
				// The discovery and listener ports share this default value, so both resolve to
				// the same port unless configuration sets them differently.
				var defaultPort = 27893;
				var port = GetLedmProxyDiscoveryPort(typeof (WSHelper).FullName, defaultPort);
				return port;
			}
		}

		public static int LedmProxyListenerPort
		{
			get
			{
				var defaultPort = 27893;
				var port = GetLedmProxyListenerPort(typeof (WSHelper).FullName, defaultPort);
				return port;
			}
		}

		#endregion

		#region private properties

		#endregion
		#endregion

		public static Uri GetIpv4TransferUriFromProbeMatch(IXPathNavigable xmlDoc)
		{
			// Without the adapted flag, the endpoint identifier is appended to each XAddrs URL
			// before the IPv4 check.
			return GetIpv4TransferUriFromProbeMatch(xmlDoc, false);
		}

		/// <summary>
		/// IOT's ProbeMatch will advertise the IPv6 Transfer URI first, and don't stop there.
		/// We are working on this problem with IOT, but in the mean time we have to check for an IPv4 URI.
		/// </summary>
		/// <param name="xmlDoc"></param>
		/// <param name="adaptedProbeMatch"></param>
		/// <returns></returns>
		public static Uri GetIpv4TransferUriFromProbeMatch(IXPathNavigable xmlDoc, bool adaptedProbeMatch)
		{
			var endpoint = GetIpv4TransferEndpointAddressFromProbeMatch(xmlDoc, adaptedProbeMatch);
			if (endpoint == null)
			{
				return null;
			}

			return endpoint.Uri;
		}

		/// <summary>
		/// Builds an EndpointAddress from the first IPv4 XAddrs entry plus any reference parameters
		/// in the message. Returns null when the input is not an XmlElement, when there is no
		/// XAddrs or EndpointReference element, or when no XAddrs entry has an IPv4 host.
		/// </summary>
		public static EndpointAddress GetIpv4TransferEndpointAddressFromProbeMatch(IXPathNavigable xmlDoc, bool adaptedProbeMatch)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			EndpointAddress endpoint = null;
			Uri uri = null;

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return null;
			}
			var endpointRefList = doc.GetElementsByTagName("EndpointReference", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
			var xaddrsList = doc.GetElementsByTagName("XAddrs", "http://schemas.xmlsoap.org/ws/2005/04/discovery");
			var refParamList = doc.GetElementsByTagName("ReferenceParameters", "http://schemas.xmlsoap.org/ws/2004/08/addressing");

			if (xaddrsList != null && endpointRefList != null)
			{
				string[] uriList;
				// Only the first XAddrs element is used; its text holds space-separated URLs.
				if (xaddrsList.Count > 0)
				{
					// ProbeMatch messages may include multiple service address url's
					uriList = xaddrsList.Item(0).InnerXml.Split(' ');
				}
				else
				{
					return null;
				}

				string[] endpointRefItems;
				// The identifier is the text after the last colon of the first EndpointReference,
				// so "uuid:abc" gives "abc". Text without a colon is used whole.
				if (endpointRefList.Count > 0)
				{
					// EndpointReference text includes the following syntax
					// "uuid:d5dd9a9b-5cca-464b-b2b9-085fdbab1b4f"
					endpointRefItems = endpointRefList.Item(0).InnerText.Split(':');
				}
				else
				{
					return null;
				}

				// Find the first IPv4 address in the XAddr list
				foreach (var url in uriList)
				{
					var urlAddr = url;
					uri = null;
					if (adaptedProbeMatch == false)
					{
						// A missing trailing slash is added so the identifier becomes a new path
						// segment instead of extending the last one.
						if (!urlAddr.EndsWith(@"/", StringComparison.OrdinalIgnoreCase))
						{
							urlAddr += @"/";
						}

						var endpointId = endpointRefItems[endpointRefItems.Length - 1];

						var concatenatedAddr = urlAddr + endpointId;

						uri = new Uri(concatenatedAddr);
					}
					else
					{
						uri = new Uri(urlAddr);
					}

					// When no entry is IPv4, the loop ends with uri holding the last entry tried,
					// which the check after the loop rejects.
					if (uri.HostNameType == UriHostNameType.IPv4)
					{
						break;
					}
				}

				// no IPv4 address in the list
				if (uri.HostNameType != UriHostNameType.IPv4)
				{
					return null;
				}
			}

			if (refParamList != null && refParamList.Count > 0)
			{
				// Each child of the first ReferenceParameters element becomes an address header
				// named by its local name, with "/" appended to its namespace and its inner text
				// as the value.
				var parameterList = refParamList[0].ChildNodes;
				var addressHeaderArray = new AddressHeader[parameterList.Count];

				for (var i = 0; i < parameterList.Count; ++i)
				{
					var parameter = parameterList[i];
					addressHeaderArray[i] = AddressHeader.CreateAddressHeader(parameter.LocalName, parameter.NamespaceURI + "/", parameter.InnerText);
				}

				endpoint = new EndpointAddress(uri, addressHeaderArray);
			}

			// Reached when there are no reference parameters, so the endpoint carries no headers.
			if (endpoint == null)
			{
				endpoint = new EndpointAddress(uri, new AddressHeader[0]);
			}

			return endpoint;
		}

		public static IPAddress GetIpv4AddressFromProbeMatch(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			IPAddress ip = null;
			string ipv4Address = null;

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return null;
			}
			// Only the first IPv4Address element is read. IPAddress.Parse throws FormatException
			// for text that is not an address, and that is not caught here.
			var ipList = doc.GetElementsByTagName("IPv4Address", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0");

			if (ipList != null && ipList.Count > 0)
			{
				ipv4Address = ipList[0].InnerXml;
				ip = IPAddress.Parse(ipv4Address);
			}

			return ip;
		}

		public static Uri GetRelatesToFromProbeMatch(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			Uri relatesTo = null;

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return null;
			}
			var relatesToList = doc.GetElementsByTagName("RelatesTo", "http://schemas.xmlsoap.org/ws/2004/08/addressing");

			if (relatesToList == null || relatesToList.Count <= 0)
			{
				return null;
			}

			var xmlElement = relatesToList[0];

			if (xmlElement == null)
			{
				return null;
			}
			// new Uri throws UriFormatException if the RelatesTo text is not an absolute URI.
			relatesTo = new Uri(xmlElement.InnerXml);
			return relatesTo;
		}
		
		public static bool IsProbeMatch(IXPathNavigable xmlDoc)
		{
			var doc = xmlDoc as XmlElement;

			if (doc == null)
			{
				return false;
			}

			var probeMatchList = doc.GetElementsByTagName("ProbeMatches", "http://schemas.xmlsoap.org/ws/2005/04/discovery");

			if (probeMatchList == null)
			{
				return false;
			}

			if (probeMatchList.Count <= 0)
			{
				return false;
			}

			return true;
		}

		public static bool MatchesMessageId(string messageId, IXPathNavigable xmlDoc)
		{
			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return false;
			}

			var relatesTo = GetRelatesToFromProbeMatch(doc);
			if (relatesTo == null)
			{
				return false;
			}

			// The comparison is an exact, case-sensitive string match against Uri.ToString's
			// canonical form, not against the raw element text.
			if (relatesTo.ToString() == messageId)
			{
				return true;
			}

			return false;
		}

		public static bool IsDuplicateProbeMatch(Collection<XmlDocument> xmlDocs, IXPathNavigable xmlDoc)
		{
			var result = false;

			if (xmlDocs == null || xmlDoc == null)
			{
				return false;
			}

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return false;
			}

			// Since we base identity on the enumerated XAddr item, try to find it in the supplied xmlDoc
			var thisIpv4XAddr = GetIpv4TransferUriFromProbeMatch(doc);
			if (thisIpv4XAddr == null) // if this is null then nothing about this IP address is taken...this is NOT a duplicate
			{
				return false;
			}

			// Each stored document is compared through its DocumentElement, because the parser
			// rejects anything but XmlElement. Uri's equality operator compares the two addresses
			// by value, and both include the appended endpoint identifier.
			foreach (var checkDoc in xmlDocs)
			{
				var xAddrIp = GetIpv4TransferUriFromProbeMatch(checkDoc.DocumentElement);
				if (xAddrIp != null && xAddrIp == thisIpv4XAddr)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		public static bool IsHello(string message)
		{
			if (message == null)
			{
				return false;
			}

			var xmlDoc = new XmlDocument();
			// A null resolver keeps LoadXml from fetching external DTDs or entities referenced by
			// the message.
			xmlDoc.XmlResolver = null;
			try
			{
				// Malformed XML is not reported to the caller; the answer still comes from the
				// Hello lookup below.
				xmlDoc.LoadXml(message);
			}
			catch (XmlException)
			{
			}

			if (xmlDoc == null)
			{
				return false;
			}

			// Matches a Hello element anywhere in the document, not only at the root.
			var helloList = xmlDoc.GetElementsByTagName("Hello", "http://schemas.xmlsoap.org/ws/2005/04/discovery");

			if (helloList.Count <= 0)
			{
				return false;
			}

			return true;
		}

		public static bool IsHPDevice(string xmlDocStr)
		{
			if (xmlDocStr == null)
			{
				return false;
			}

			XmlDocument xmlDoc = null;
			try
			{
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				// Unlike IsHello, a parse failure here clears the document and returns false
				// directly.
				xmlDoc.LoadXml(xmlDocStr);
			}
			catch (XmlException)
			{
				xmlDoc = null;
			}

			if (xmlDoc == null)
			{
				return false;
			}

			// DocumentElement is passed because the element overload rejects anything but
			// XmlElement.
			return IsHPDevice(xmlDoc.DocumentElement);
		}

		public static bool IsHPDevice(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return false;
			}

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return false;
			}

			var typesList = doc.GetElementsByTagName("Types", "http://schemas.xmlsoap.org/ws/2005/04/discovery");

			if (typesList == null || typesList.Count <= 0)
			{
				return false;
			}

			var xmlElement = typesList[0];

			if (xmlElement == null)
			{
				return false;
			}

			// This is a plain substring search over the raw inner XML of the first Types element.
			// A type whose qualified name contains the marker anywhere, with any prefix, also
			// matches.
			var innerTypes = xmlElement.InnerXml;
			if (innerTypes != null && innerTypes.Contains("hpDevice"))
			{
				return true;
			}

			return false;
		}

		public static bool IsHPLedmDevice(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return false;
			}

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return false;
			}

			var typesList = doc.GetElementsByTagName("Types", "http://schemas.xmlsoap.org/ws/2005/04/discovery");

			if (typesList == null || typesList.Count <= 0)
			{
				return false;
			}

			var xmlElement = typesList[0];

			if (xmlElement == null)
			{
				return false;
			}

			var innerTypes = xmlElement.InnerXml;
			// Uses the same substring rule as IsHPDevice with a different marker, so one message
			// can satisfy both checks.
			if (innerTypes != null && innerTypes.Contains("hpLEDMDeviceType"))
			{
				return true;
			}

			return false;
		}

		public static bool IsProxiedDevice(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return false;
			}

			var doc = xmlDoc as XmlElement;
			if (doc == null)
			{
				return false;
			}

			var deviceProxiedList = doc.GetElementsByTagName("DeviceProxied", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0");

			if (deviceProxiedList == null || deviceProxiedList.Count <= 0)
			{
				return false;
			}

			var xmlElement = deviceProxiedList[0];

			if (xmlElement == null)
			{
				return false;
			}

			var innerProxiedFlag = xmlElement.InnerXml;
			// Only "1" or "true" in any case, after trimming whitespace, counts as proxied. "0",
			// "false" or any other text returns false.
			if (innerProxiedFlag != null && (innerProxiedFlag.Trim() == "1" || innerProxiedFlag.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}

			return false;
		}

		public static string GetHardwareAddressStringFromProbeMatch(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			var xmlElement = xmlDoc as XmlElement;

			if (xmlElement == null)
			{
				return null;
			}

			// An absent element yields an empty string; null is returned only for null or
			// non-XmlElement input.
			var hwAddress = String.Empty;

			var hwAddressList = xmlElement.GetElementsByTagName("HardwareAddress", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0");

			if (hwAddressList.Count > 0)
			{
				hwAddress = hwAddressList[0].InnerText;
			}

			return hwAddress;
		}

		public static string GetDeviceIdStringFromProbeMatch(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			var xmlElement = xmlDoc as XmlElement;

			if (xmlElement == null)
			{
				return null;
			}

			var deviceIdString = String.Empty;

			// The tag and namespace differ from GetDeviceIdFromAdaptedProbeMatch, which looks for
			// "DeviceID". XML names are case-sensitive, so each method finds only its own form.
			var xmlList = xmlElement.GetElementsByTagName("DeviceId", "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0");

			if (xmlList.Count > 0)
			{
				deviceIdString = xmlList[0].InnerText;
			}

			return deviceIdString;
		}

		#region Get proprietary information from IXVEVO ProbeMatch message
		public static string GetNicModelFromProbeMatch(IXPathNavigable probeMatch)
		{
			return GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:NICIdentification/dd:MakeAndModel");
		}

		public static string GetNicFirmwareVersionFromProbeMatch(IXPathNavigable probeMatch)
		{
			// Revision is preferred and Date is read only when no Revision node exists. An empty
			// Revision returns an empty string and does not fall back.
			var result = GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:NICIdentification/dd:Version/dd:Revision");

			// IOT devices provide the Version/Date element instead.
			if (result == null)
			{
				result = GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:NICIdentification/dd:Version/dd:Date");
			}

			return result;
		}

		public static string GetDeviceModelFromProbeMatch(IXPathNavigable probeMatch)
		{
			return GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:DeviceIdentification/dd:MakeAndModel");
		}

		public static string GetDeviceFirmwareVersionFromProbeMatch(IXPathNavigable probeMatch)
		{
			var result = GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:DeviceIdentification/dd:Version/dd:Revision");
			if(result == null)
			{
				result = GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:DeviceIdentification/dd:Version/dd:Date");
			}

			return result;
		}

		public static int GetPositionFromProbeMatch(IXPathNavigable probeMatch)
		{
			var positionString = GetVendorExtensionValueFromProbeMatch(probeMatch, @"dd:Position");
			var position = -1;
			// TryParse returns false for null, so a missing Position element and non-numeric text
			// both yield -1.
			if (int.TryParse(positionString, out position))
			{
				return position;
			}

			return -1;
		}

		private static string GetVendorExtensionValueFromProbeMatch(IXPathNavigable probeMatch, string xpath)
		{
			if (probeMatch == null)
			{
				return null;
			}

			var xmlElement = probeMatch as XmlElement;
			if (xmlElement == null)
			{
				return null;
			}
			// The prefixes are bound here only for the XPath query below, so the prefixes the
			// message itself uses do not matter.
			var namespaceManager = new XmlNamespaceManager(xmlElement.OwnerDocument.NameTable);
			namespaceManager.AddNamespace("hpd", "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19");
			namespaceManager.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0");

			var probeMatchList = xmlElement.GetElementsByTagName("ProbeMatch", "http://schemas.xmlsoap.org/ws/2005/04/discovery");
			if (probeMatchList != null && probeMatchList.Count > 0)
			{
				// The XPath is relative to the first ProbeMatch element: "dd:Position" becomes
				// "hpd:VendorExtension/dd:Position". InnerXml returns markup if the node has child
				// elements.
				var node = probeMatchList[0].SelectSingleNode("hpd:VendorExtension/" + xpath, namespaceManager);

				if (node != null)
				{
					return node.InnerXml;
				}
			}

			return null;
		}
		#endregion

		public static string GetDeviceIdFromAdaptedProbeMatch(IXPathNavigable xmlDoc)
		{
			if (xmlDoc == null)
			{
				return null;
			}

			var xmlElement = xmlDoc as XmlElement;

			if (xmlElement == null)
			{
				return null;
			}

			string deviceId = null;

			var deviceIdList = xmlElement.GetElementsByTagName("DeviceID", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0");

			if (deviceIdList.Count > 0)
			{
				// Returns null, not an empty string, when the element is absent.
				deviceId = deviceIdList[0].InnerXml;
			}

			return deviceId;
		}

		#region Extract fields from XML transfer get message

		public static string GetSerialNumberFromTransferGet(IXPathNavigable xmlElement)
		{
			return GetWsdpItemFromTransferGet(xmlElement, "SerialNumber");
		}

		public static string GetManufacturerFromTransferGet(IXPathNavigable xmlElement)
		{
			return GetWsdpItemFromTransferGet(xmlElement, "Manufacturer");
		}

		public static string GetModelNumberFromTransferGet(IXPathNavigable xmlElement)
		{
			return GetWsdpItemFromTransferGet(xmlElement, "ModelNumber");
		}

		internal static string GetWsdpItemFromTransferGet(IXPathNavigable xmlDoc, string wsdpItem)
		{
			return GetItemFromTransferGetWithNamespace(xmlDoc, wsdpItem, "http://schemas.xmlsoap.org/ws/2006/02/devprof");
		}

		internal static string GetItemFromTransferGetWithNamespace(IXPathNavigable xmlDoc, string item, string nameSpace)
		{
			if (xmlDoc == null || item == null || nameSpace == null)
			{
				return null;
			}

			var xmlElement = xmlDoc as XmlElement;

			if (xmlElement == null)
			{
				return null;
			}

			string itemValue = null;

			// The first element with this name and namespace anywhere below xmlElement wins, and
			// later matches are ignored.
			var xmlList = xmlElement.GetElementsByTagName(item, nameSpace);

			if (xmlList != null && xmlList.Count > 0)
			{
				itemValue = xmlList[0].InnerXml;
			}

			return itemValue;
		}
		#endregion

		internal static Uri GetLedmAdaptorUri(string configXmlFileName)
		{
			var helper = ConfigurationHelper.Instance;

			// Unlike the port getters, this one does not default; it throws and leaves defaulting
			// to LedmAdaptorUri.
			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSHelper.LedmAdaptorUri");
			if (cfgItem != null && cfgItem.StringValue != null)
			{
				var ledmAdaptorUri = new Uri(cfgItem.StringValue);
				return ledmAdaptorUri;
			}

			throw new ConfigurationException();
		}

		internal static void SetLedmAdaptorUri(Uri uri, string configXmlFileName)
		{
			// Null arguments are rejected with ConfigurationException, the same type
			// LedmAdaptorUri catches from the getter.
			if (uri == null || configXmlFileName == null)
			{
				throw new ConfigurationException("cannot have null params");
			}

			var helper = ConfigurationHelper.Instance;

			var item = new ConfigurationItemString("WSHelper.LedmAdaptorUri", null)
				{
					StringValue = uri.ToString()
				};
			helper.SetConfigurationItem(item);
		}

		internal static int GetLedmProxyDiscoveryPort(string configXmlFileName, int defaultPort)
		{
			var port = -1;

			var helper = ConfigurationHelper.Instance;

			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSHelper.LedmProxyDiscoveryPort");
			// Example: a missing item leaves port at -1. A stored "abc" fails TryParse, which sets
			// port to 0, so it is reset to -1. Both cases then take the default and write it back.
			// A stored "8080" is returned unchanged, but a stored "-1" is also replaced by the
			// default.
			if (cfgItem != null && cfgItem.StringValue != null && !int.TryParse(cfgItem.StringValue, out port))
			{
				port = -1;
			}

			if (port == -1)
			{
				port = defaultPort;
				SetLedmProxyDiscoveryPort(port, configXmlFileName);
			}
			return port;
		}

		internal static void SetLedmProxyDiscoveryPort(int port, string configXmlFileName)
		{
			if (configXmlFileName == null)
			{
				throw new ConfigurationException("cannot have null params");
			}

			var helper = ConfigurationHelper.Instance;

			// Writes under the same key the getter reads, so a defaulted port persists for later
			// calls.
			var item = new ConfigurationItemString("WSHelper.LedmProxyDiscoveryPort", null)
				{
					StringValue = port.ToString(CultureInfo.InvariantCulture)
				};
			helper.SetConfigurationItem(item);
		}

		internal static int GetLedmProxyListenerPort(string configXmlFileName, int defaultPort)
		{
			var port = -1;

			var helper = ConfigurationHelper.Instance;

			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSHelper.LedmProxyListenerPort");
			// Same rules as the discovery port: missing, unparseable or -1 values fall back to
			// defaultPort and are written back.
			if (cfgItem != null && cfgItem.StringValue != null && !int.TryParse(cfgItem.StringValue, out port))
			{
				port = -1;
			}

			if (port == -1)
			{
				port = defaultPort;
				SetLedmProxyListenerPort(port, configXmlFileName);
			}

			return port;
		}

		internal static void SetLedmProxyListenerPort(int port, string configXmlFileName)
		{
			if (configXmlFileName == null)
			{
				throw new ConfigurationException("cannot have null params");
			}

			var helper = ConfigurationHelper.Instance;

			var item = new ConfigurationItemString("WSHelper.LedmProxyListenerPort", null)
				{
					StringValue = port.ToString(CultureInfo.InvariantCulture)
				};
			helper.SetConfigurationItem(item);
		}
	}
}

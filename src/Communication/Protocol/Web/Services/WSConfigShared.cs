/*
 * Reads and writes WS-Discovery tuning values through the shared ConfigurationHelper instance,
 * storing each integer as a string under a fixed key prefixed "WSConfigShared.". Each getter looks
 * up its key, parses the stored text with Convert.ToInt32, and throws ConfigurationException when
 * the item or its value is absent. A value must therefore be written, by the matching setter or by
 * other configuration, before it is read. GetTtl returns a constant instead of a stored value.
 */
using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
	/// <exclude />
	public sealed class WSConfigShared
	{
		private static string configXmlFileName = typeof (WSConfigShared).FullName;

		/// <summary>
		/// GetTtl returns this value on every call, whatever has been stored.
		/// </summary>
		private const int DEFAULT_TTL = 4;

		public static int GetTtl()
		{
			return DEFAULT_TTL;
		}

		public static void SetTtl(int ttl)
		{
		}

		public static int GetWSDiscoverySocketBufferSize()
		{
			var helper = ConfigurationHelper.Instance;

			// The cast assumes the stored item is a ConfigurationItemString. An item of another
			// type makes it throw InvalidCastException rather than ConfigurationException.
			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSConfigShared.WsDiscoverySocketBufferSize");
			if (cfgItem != null && cfgItem.StringValue != null)
			{
				// Convert.ToInt32 throws FormatException for non-numeric text and
				// OverflowException for values outside the int range, and neither is caught here.
				var bufferSize = Convert.ToInt32(cfgItem.StringValue);
				return bufferSize;
			}

			throw new ConfigurationException();
		}


		public static void SetWSDiscoverySocketBufferSize(int bufferSize)
		{
			var helper = ConfigurationHelper.Instance;

			// The key must match the one GetWSDiscoverySocketBufferSize reads, character for
			// character, or the getter keeps throwing ConfigurationException.
			var item = new ConfigurationItemString("WSConfigShared.WsDiscoverySocketBufferSize", null)
				{
					StringValue = bufferSize.ToString()
				};
			helper.SetConfigurationItem(item);
		}


		public static int GetNumberProbeTransmissions()
		{
			var helper = ConfigurationHelper.Instance;

			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSConfigShared.NumProbeTransmissions");
			if (cfgItem != null && cfgItem.StringValue != null)
			{
				var numberProbeTransmissions = Convert.ToInt32(cfgItem.StringValue);
				return numberProbeTransmissions;
			}

			throw new ConfigurationException();
		}


		public static void SetNumberProbeTransmissions(int numberProbeTransmissions)
		{
			var helper = ConfigurationHelper.Instance;

			var item = new ConfigurationItemString("WSConfigShared.NumProbeTransmissions", null)
				{
					StringValue = numberProbeTransmissions.ToString()
				};
			helper.SetConfigurationItem(item);
		}


		public static int GetProbeRetransmissionDelay()
		{
			var helper = ConfigurationHelper.Instance;

			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSConfigShared.RetransmissionDelay");
			if (cfgItem != null && cfgItem.StringValue != null)
			{
				var retransmissionDelay = Convert.ToInt32(cfgItem.StringValue);
				return retransmissionDelay;
			}

			throw new ConfigurationException();
		}


		public static void SetProbeRetransmissionDelay(int retransmissionDelay)
		{
			var helper = ConfigurationHelper.Instance;

			var item = new ConfigurationItemString("WSConfigShared.RetransmissionDelay", null)
				{
					StringValue = retransmissionDelay.ToString()
				};
			helper.SetConfigurationItem(item);
		}


		public static int GetProbeReceiveTimeout()
		{
			var helper = ConfigurationHelper.Instance;

			var cfgItem = (ConfigurationItemString) helper.GetConfigurationItem("WSConfigShared.ReceiveTimeout");
			if (cfgItem != null && cfgItem.StringValue != null)
			{
				var receiveTimeout = Convert.ToInt32(cfgItem.StringValue);
				return receiveTimeout;
			}

			throw new ConfigurationException();
		}


		public static void SetProbeReceiveTimeout(int receiveTimeout)
		{
			var helper = ConfigurationHelper.Instance;

			var item = new ConfigurationItemString("WSConfigShared.ReceiveTimeout", null)
				{
					StringValue = receiveTimeout.ToString()
				};
			helper.SetConfigurationItem(item);
		}
	}
}

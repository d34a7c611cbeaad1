/*
 * Reads and writes ITransfer binding settings as string items in ConfigurationHelper.Instance: the
 * open, close, send and receive timeouts and the maximum received message size. Each getter parses
 * the stored string with Convert.ToInt32 and throws ConfigurationException when the item or its
 * value is missing, so callers can catch it and fall back to a default. Each setter stores a new
 * string item under the same key, so a later get returns the value just set.
 */
using System;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Management;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.Transfer;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services
{
    /// <summary>
    /// Holds no state of its own; every call goes through ConfigurationHelper.Instance, so values
    /// are shared with anything else that uses that instance.
    /// </summary>
    public static class WSConfig
    {
        public static int GetBindingOpenTimeout(String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            // The cast requires the stored item to be a ConfigurationItemString; an item of
            // another type throws InvalidCastException, not ConfigurationException.
            ConfigurationItemString BindingItem = (ConfigurationItemString)configHelper.GetConfigurationItem("ITransfer.BindingOpenTimeout");

            if (BindingItem != null && BindingItem.StringValue != null)
            {
                // A stored string that is not a valid Int32 makes Convert.ToInt32 throw
                // FormatException or OverflowException, not ConfigurationException.
                return Convert.ToInt32(BindingItem.StringValue);
            }

            throw new ConfigurationException();
        }

        public static void SetBindingOpenTimeout(int timeout, String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            // A new item is built for the key, and the value is stored as its decimal string so
            // the matching getter can parse it back.
            ConfigurationItemString BindingItem = new ConfigurationItemString("ITransfer.BindingOpenTimeout", null);
            BindingItem.StringValue = timeout.ToString();
            configHelper.SetConfigurationItem(BindingItem);
        }

        public static int GetBindingCloseTimeout(String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = (ConfigurationItemString)configHelper.GetConfigurationItem("ITransfer.BindingCloseTimeout");

            if (BindingItem != null && BindingItem.StringValue != null)
            {
                return Convert.ToInt32(BindingItem.StringValue);
            }

            throw new ConfigurationException();
        }

        public static void SetBindingCloseTimeout(int timeout, String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = new ConfigurationItemString("ITransfer.BindingCloseTimeout", null);
            BindingItem.StringValue = timeout.ToString();
            configHelper.SetConfigurationItem(BindingItem);
        }

        public static int GetBindingSendTimeout(String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = (ConfigurationItemString)configHelper.GetConfigurationItem("ITransfer.BindingSendTimeout");

            if (BindingItem != null && BindingItem.StringValue != null)
            {
                return Convert.ToInt32(BindingItem.StringValue);
            }

            throw new ConfigurationException();
        }

        public static void SetBindingSendTimeout(int timeout, String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = new ConfigurationItemString("ITransfer.BindingSendTimeout", null);
            BindingItem.StringValue = timeout.ToString();
            configHelper.SetConfigurationItem(BindingItem);

        }

        public static int GetBindingReceiveTimeout(String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = (ConfigurationItemString)configHelper.GetConfigurationItem("ITransfer.BindingReceiveTimeout");

            if (BindingItem != null && BindingItem.StringValue != null)
            {
                return Convert.ToInt32(BindingItem.StringValue);
            }

            throw new ConfigurationException();
        }

        public static void SetBindingReceiveTimeout(int timeout, String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            ConfigurationItemString BindingItem = new ConfigurationItemString("ITransfer.BindingReceiveTimeout", null);
            BindingItem.StringValue = timeout.ToString();
            configHelper.SetConfigurationItem(BindingItem);
        }

        public static int GetBindingMaxReceivedMessageSize(String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            // Uses the same lookup as the timeout getters. The size is read as an Int32, so values
            // above Int32.MaxValue cannot be stored or parsed here.
            ConfigurationItemString BindingItem = (ConfigurationItemString)configHelper.GetConfigurationItem("ITransfer.BindingMaxReceivedMessageSize");

            if (BindingItem != null && BindingItem.StringValue != null)
            {
                return Convert.ToInt32(BindingItem.StringValue);
            }

            throw new ConfigurationException();
        }


        public static void SetBindingMaxReceivedMessageSize(int msgSize, String configXmlFileName)
        {
            ConfigurationHelper configHelper = ConfigurationHelper.Instance;
            // Stored the same way as the timeouts, under its own key.
            ConfigurationItemString BindingItem = new ConfigurationItemString("ITransfer.BindingMaxReceivedMessageSize", null);
            BindingItem.StringValue = msgSize.ToString();
            configHelper.SetConfigurationItem(BindingItem);
        }
    }
}

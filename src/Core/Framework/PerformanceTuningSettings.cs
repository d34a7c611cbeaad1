using System;
using System.Collections.Generic;
using System.IO;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    public class PerformanceTuningSettings
    {
        private static object _creationObject = new Object();
        private static PerformanceTuningSettings _instance = null;

        private const int MAX_VALUE = 1024; // For sanity sake, even large machines shouldn't have more than this

        public static PerformanceTuningSettings Instance
        {
            get
            {
                lock (_creationObject)
                {
                    if (_instance == null)
                    {
                        _instance = new PerformanceTuningSettings();
                    }
                    return _instance;
                }
            }
        }

        private ITracer tracer;
        private ConfigurationHelper configHelper;

        private PerformanceTuningSettings()
        {
            tracer = InstrumentationFactory.CreateTracer(typeof(PerformanceTuningSettings));
            configHelper = ConfigurationHelper.Instance;

            // Check to see if our config file is empty
            if ((configHelper.HasEntries == false) &&
                File.Exists("C:\\creatperf.file"))
            {
                    
                // This is a cheesy system check to smarten up the environment.
                // Users will very occasionally be able to upgrade their machines to 
                // multi-core servers with this feature creating a perf.file in C:\
                // and a valid service.config file in the usual spot.

                // If Multicore CPUs arent present the max threads on single core
                // machines become exhausted due to too many threads waiting for the 
                // processor.  The Service could go into a very slow state as a result.
                Dictionary<string, string> defaults = new TwoCoreDefaultSettings();
                int numLogicalCpus = System.Environment.ProcessorCount;

                if (numLogicalCpus > 7)
                {
                    defaults = new EightCoreDefaultSettings();
                }

                if ((numLogicalCpus < 8) && (numLogicalCpus > 3))
                {
                    defaults = new FourCoreDefaultSettings();
                }

                foreach (string key in defaults.Keys)
                {
                    SetConfigItem(key, defaults[key]);
                }
            }
            // The file isn't empty, so just let them be.
        }

        public string GetConfigItem( string componentName, 
                                     string itemName, 
                                     string itemDefault )
        {
            string itemValue = itemDefault;
            bool found = false;
            string name = componentName + "." + itemName;
            try
            {
                ConfigurationItemString storedItemValue = configHelper.GetConfigurationItem(name, null) as ConfigurationItemString;
                if (storedItemValue != null)
                {
                    found = true;
                    itemValue = storedItemValue.StringValue;
                }
            }
            catch (Exception)
            {
                itemValue = itemDefault;
            }

                        
            if ( found == false )
            {
                SetConfigItem(name, itemValue);
            }

            tracer.Debug("GetConfigItem() - Returning value \"{0}\" for {1} (default value was \"{2}\")", itemValue, name, itemDefault);

            return itemValue;
        }

        // itemName must be a full "component.item" name, i.e.  "DiscoveryMethodIpRange.PingThreadCount"
        private void SetConfigItem(string itemName, string itemValue)
        {
            try
            {
                ConfigurationItemString item = new ConfigurationItemString(itemName, null);
                item.StringValue = itemValue;
                configHelper.SetConfigurationItem(item);
            }
            catch (Exception ex)
            {
                tracer.Warning("SetConfigItem - Exception trying to set {0} in config file", itemName, ex);
            }
        }

        public int GetIntConfigItem(string componentName, string itemName, int defaultVal)
        {
            int itemValue = defaultVal;
            string configItemDefaultString = defaultVal.ToString();
            string configItemString = GetConfigItem(componentName, itemName, configItemDefaultString);
            if (!int.TryParse(configItemString, out itemValue))
                itemValue = defaultVal;

            // Sanity Check
            if (itemValue < 1)
                itemValue = 1;
            else if (itemValue > MAX_VALUE)
                itemValue = MAX_VALUE;

            return itemValue;
        }

        public bool GetBoolConfigItem(string componentName, string itemName, bool defaultVal)
        {
            bool itemValue = defaultVal;
            string configItemDefaultString = defaultVal.ToString();
            string configItemString = GetConfigItem(componentName, itemName, configItemDefaultString);
            if (!bool.TryParse(configItemString, out itemValue))
                itemValue = defaultVal;

            return itemValue;
        }

        private class TwoCoreDefaultSettings : Dictionary<string, string>
        {
            internal TwoCoreDefaultSettings()
            {
                // Settings known working on 2 cores and 75 devices
                // The defaults set in the dav components are ((cpuCount*25)+25)
                this.Add("DevicePollingReceiver.NumManualPollerThreads", "25");
                this.Add("NotificationManager.NumNotificationThreads", "50");
                this.Add("DavEmailNotifierComponent.Threads", "50");
                this.Add("DavSnmpTrapGenerator.Threads", "50");
                this.Add("DavAlertL2FComponent.Threads", "25");
                this.Add("DiscoveryMethodIpRange.PingThreadCount", "100");
                this.Add("DiscoveryManager.NumResolverThreads", "25");
                this.Add("MoabDevice.MoabThreadPoolSize", "50");
                this.Add("MoabDevice.MaxConcurrentThreadsInResolution", "25");
                this.Add("AlertSubscriptionTask.ConcurrentSubscriptions", "15");
            }
        }

        private class FourCoreDefaultSettings : Dictionary<string, string>
        {
            internal FourCoreDefaultSettings()
            {
                // Until we have an enhanced default for 4 cores and 
                // plenty of RAM, this is better than the defaults

                // The defaults set in the dav components are ((cpuCount*25)+25)
                this.Add("DevicePollingReceiver.NumManualPollerThreads", "100");
                this.Add("NotificationManager.NumNotificationThreads", "200");
                this.Add("DavEmailNotifierComponent.Threads", "100");
                this.Add("DavSnmpTrapGenerator.Threads", "100");
                this.Add("DavAlertL2FComponent.Threads", "50");
                this.Add("DiscoveryMethodIpRange.PingThreadCount", "200");
                this.Add("DiscoveryManager.NumResolverThreads", "75");
                this.Add("MoabDevice.MoabThreadPoolSize", "150");
                this.Add("MoabDevice.MaxConcurrentThreadsInResolution", "50");
                this.Add("AlertSubscriptionTask.ConcurrentSubscriptions", "25");
            }
        }

        private class EightCoreDefaultSettings : Dictionary<string, string>
        {
            internal EightCoreDefaultSettings()
            {

                // As stated above, until we have an enhanced default for 8 cores and 
                // plenty of RAM, this is better than the defaults

                // The defaults set in the dav components are ((cpuCount*25)+25)
                this.Add("DevicePollingReceiver.NumManualPollerThreads", "100");
                this.Add("NotificationManager.NumNotificationThreads", "200");
                this.Add("DavEmailNotifierComponent.Threads", "100");
                this.Add("DavSnmpTrapGenerator.Threads", "100");
                this.Add("DavAlertL2FComponent.Threads", "50");
                this.Add("DiscoveryMethodIpRange.PingThreadCount", "200");
                this.Add("DiscoveryManager.NumResolverThreads", "75");
                this.Add("MoabDevice.MoabThreadPoolSize", "150");
                this.Add("MoabDevice.MaxConcurrentThreadsInResolution", "50");
                this.Add("AlertSubscriptionTask.ConcurrentSubscriptions", "50");
            }
        }
    }
}

/*
 * Reads and writes typed settings of one section through the shared ConfigurationHelper, storing
 * each as a string item keyed "section.key". A getter falls back to the caller's default only when
 * no string item exists under that key. Values are written and parsed with the invariant culture,
 * so a value stored by SetSetting parses back the same whatever the current culture is.
 */
using System;
using System.Globalization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication
{
    /// <summary>
    /// A named section of settings kept through ConfigurationHelper as "section.key" items.
    /// </summary>
    public class CommunicationSettings
    {
        private readonly string section;

        public CommunicationSettings(string section)
        {
            this.section = section;
        }

        public int GetIntSetting(string key, int defaultValue)
        {
            string value = GetValue(key);
            // A stored value that is not an integer makes int.Parse throw instead of returning the
            // default.
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public TimeSpan GetTimeSpanSetting(string key, TimeSpan defaultValue)
        {
            string value = GetValue(key);
            return value == null ? defaultValue : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        public void SetSetting(string key, int value)
        {
            SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetSetting(string key, TimeSpan value)
        {
            // The "c" format writes [-][d.]hh:mm:ss[.fffffff], e.g. 90 seconds as "00:01:30",
            // which TimeSpan.Parse in GetTimeSpanSetting reads back.
            SetValue(key, value.ToString("c", CultureInfo.InvariantCulture));
        }

        private string GetValue(string key)
        {
            // For section "s" and key "k" the item "s.k" is looked up; a missing item or one of
            // another type yields null.
            ConfigurationItemString item = ConfigurationHelper.Instance.GetConfigurationItem(section + "." + key) as ConfigurationItemString;
            return item == null ? null : item.StringValue;
        }

        private void SetValue(string key, string value)
        {
            ConfigurationItemString item = new ConfigurationItemString(section + "." + key, null);
            item.StringValue = value;
            ConfigurationHelper.Instance.SetConfigurationItem(item);
        }
    }
}

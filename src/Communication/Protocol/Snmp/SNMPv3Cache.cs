/*
 * Keeps SNMPv3 data per key along with a timestamp, so that old entries can be dropped. The
 * generic cache maps keys to AbstractSNMPInfo objects. Set stores an entry and restarts its
 * timestamp, Get returns the entry or null, and Purge removes each entry whose Age is greater than
 * a given TimeSpan. AbstractSNMPInfo holds that timestamp. The engine-info subclass restarts it on
 * every property write, while the engine-ID subclass is stamped only when it is built or when it
 * goes through Set.
 */
using System;
using System.Collections.Generic;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    public class SNMPv3Cache<keyType>
    {
        Dictionary<keyType, AbstractSNMPInfo> cache;
        /// <summary>
        /// Because this static field is in a generic class, each closed type such as
        /// SNMPv3Cache&lt;string&gt; gets its own tracer.
        /// </summary>
        static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(SNMPv3Cache<keyType>));

        /// <summary>
        /// Constructor
        /// </summary>
        public SNMPv3Cache()
        {
            cache = new Dictionary<keyType, AbstractSNMPInfo>();
        }
        /// <summary>
        /// Get the information that was stored in the cache
        /// </summary>
        /// <param name="key">Cache entry key</param>
        /// <returns>Cached object, or null if the entry is not in the cache</returns>
        public AbstractSNMPInfo Get(keyType key)
        {
            // A missing key gives null and a debug trace instead of KeyNotFoundException. A null
            // key still throws ArgumentNullException from the dictionary.
            if (cache.ContainsKey(key))
            {
                return cache[key];
            }
            else
            {
                tracer.Debug("Didn't find the entry in the cache");
                return null;
            }
        }
        public void Set(keyType key, AbstractSNMPInfo info)
        {
            // Any exception from Add or Refresh is logged and swallowed, so the caller cannot tell
            // that the store failed.
            try
            {
                // Removing first means Add never meets a duplicate, so an existing key is replaced
                // instead of throwing ArgumentException.
                cache.Remove(key);
                cache.Add(key, info);
                // Restarts the age at insertion, so Purge measures from the last Set rather than
                // from when the info object was built.
                info.Refresh();
            }
            catch (Exception ex)
            {
                tracer.Error("Could not add entry to cache: " + ex.Message);
            }
        }
        public int Count
        {
            get
            {
                return cache.Count;
            }
        }
        public void Purge(TimeSpan ttl)
        {
            // Keys are gathered first and removed in a second loop, because removing from a
            // Dictionary while enumerating its Keys throws InvalidOperationException.
            List<keyType> removals = new List<keyType>();
            Dictionary<keyType, AbstractSNMPInfo>.KeyCollection keys = cache.Keys;
            try
            {
                // build a list of expired keys
                foreach (keyType key in keys)
                {
                    AbstractSNMPInfo info = cache[key];
                    TimeSpan age = info.Age;
                    // The comparison is strict: with a ttl of 5 minutes, an entry exactly 5
                    // minutes old is kept.
                    if (age > ttl)
                    {
                        removals.Add(key);
                    }
                }
                // remove the items
                foreach (keyType key in removals)
                {
                    cache.Remove(key);
                }
            }
            catch (Exception ex)
            {
                // If the exception comes during the first loop, no entry is removed.
                tracer.Error("Caught unknown exception during Purge: " + ex.Message);
            }
        }
    }
    public abstract class AbstractSNMPInfo
    {
        DateTime timeStamp;

        public AbstractSNMPInfo()
        {
            this.timeStamp = DateTime.Now;
        }
        public TimeSpan Age
        {
            get
            {
                // Age is computed on every read as local DateTime.Now minus the stamp. For
                // example, an entry stamped 30 seconds ago reports 30 seconds.
                DateTime now = DateTime.Now;
                TimeSpan age = TimeSpan.FromTicks((now.Ticks - this.timeStamp.Ticks));
                return age;
            }
        }
        public void Refresh()
        {
            this.timeStamp = DateTime.Now;
        }
    }
    public class SNMPv3EngineInfo : AbstractSNMPInfo
    {
        private int authoritativeEngineBoots;
        private int authoritativeEngineTime;

        public SNMPv3EngineInfo()
        {
        }

        public int AuthoritativeEngineBoots
        {
            get { return authoritativeEngineBoots; }
            // Every write, even of an unchanged value, resets the age and keeps the entry alive
            // through Purge.
            set 
            {
                this.Refresh();
                authoritativeEngineBoots = value; 
            }
        }
        public int AuthoritativeEngineTime
        {
            get { return authoritativeEngineTime; }
            set 
            {
                this.Refresh();
                authoritativeEngineTime = value; 
            }
        }
    }
    public class SNMPv3EngineID : AbstractSNMPInfo
    {
        /// <summary>
        /// Only the constructor and Set stamp this entry. Replacing ID does not reset its age.
        /// </summary>
        byte[] engineID;

        public SNMPv3EngineID(byte[] id)
        {
            // The caller's array is stored as is, so later changes to it show through ID.
            engineID = id;
        }
        public byte[] ID
        {
            get { return engineID; }
            set { engineID = value; }
        }
    }
}

/*
 * Public entry point that validates discovery requests, wraps each one in an agent and queues it
 * so requests run one at a time in the background. Each StartDiscovery overload checks its input
 * and copies the facade's current settings into a new IPRangeDiscoveryAgent or AutoDiscoveryAgent.
 * Those settings are slice count, thread pool size, the OneWatt flag and PC-connected discovery.
 * The agent is enqueued in MultipleRequestsThreadSafe under its discovery id. Only a request that
 * leaves the queue holding exactly one item is started here, on a fire-and-forget thread, so the
 * caller returns at once. Settings must be set before StartDiscovery to affect a request, and both
 * cancel methods work through the same queue by discovery id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Principal;
using System.Diagnostics;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using System.Text.RegularExpressions;
using System.Net;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// public facade  class to interact with API DLL
    /// </summary>
    public class DiscoveryFacade:IDiscoveryFacade
    {
        #region Variables, Events & Delegates, Constants
        /// <summary>
        /// Bounds for NotificationSlice. The setter ignores values outside 1 to 1000 and keeps the
        /// previous value, so the count starts at 1 until a valid value is set.
        /// </summary>
        private const int _minSliceValue = 1;
        private const int _maxSliceValue = 1000;   
        private int _notificationSlicingCount = 1;
        /// <summary>
        /// Bounds for ThreadPoolSize. Values outside 128 to 1024 are ignored by the setter, which
        /// leaves the default of 512 or the last accepted value.
        /// </summary>
        private const int _minThreadPoolSize = 128;
        private const int _maxThreadPoolSize = 1024;
        private int _threadPoolSize = 512;
        private bool _isOneWattCheckNeeded;
        /// <summary>
        /// Pattern for four dot-separated groups of one to three digits. It does not limit a group
        /// to 255, so such values are left to the later parsing and range checks.
        /// </summary>
        private string _ipRangeRegEx = @"\b(?:\d{1,3}\.){3}\d{1,3}\b";
        /// <summary>
        /// Highest first octet accepted by IpRangeCustomValidation; first octets of 0 or above 253
        /// are refused.
        /// </summary>
        private const int MaxFirstOctetValue = 253;
        private bool _refreshConfigurationItems;
        private bool _enablePCConnectDiscovery;

        // Following are used for synchronous debugging.
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryFacade));

        /// <summary>
        /// Matches the parameterless void Discover and Cancel methods of the agents, so they can be
        /// handed to ThreadUtil.FireAndForget.
        /// </summary>
        internal delegate void StartStopDiscoveryDelegate();

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks if the IP Range input by the user is valid
        /// </summary>
        /// <param name="ipRangeCollection"> IP Range Collection</param>
        /// <returns>true if valid</returns>
        private bool IsValidIPRangeCollection(IPRangeCollection ipRangeCollection)
        {
            // Ranges are checked in order, and the first failing range ends the check with false.
            // An empty collection returns true, though StartDiscovery refuses empty collections
            // before calling this.
            foreach (IPRange Range in ipRangeCollection)
            {
                try
                {
                    // Regex.Match is not anchored, so the pattern only has to occur somewhere in
                    // the string. Any extra text is left to IPAddress.Parse below, and an
                    // exception from it is turned into false by the catch block.
                    if (!Regex.Match(Range.StartIpAddress, _ipRangeRegEx).Success)
                    {
                        _tracer.Debug("IsValidIPRangeCollection() - StartIP is not in correct format");
                        return false;
                    }
                    if (!Regex.Match(Range.EndIpAddress, _ipRangeRegEx).Success)
                    {
                        _tracer.Debug("IsValidIPRangeCollection() - EndIP is not in correct format");
                        return false;
                    }
                    IPAddress ipAddressStart = IPAddress.Parse(Range.StartIpAddress);
                    IPAddress ipAddressEnd = IPAddress.Parse(Range.EndIpAddress);
                    if (!IpRange.IsValidRange(ipAddressStart, ipAddressEnd))
                    {
                        _tracer.Debug("IsValidIPRangeCollection() - not a valid range");
                        return false;
                    }
                    if (IpRange.IsOutOfRange(ipAddressStart, ipAddressEnd, false))
                    {
                        _tracer.Debug("IsValidIPRangeCollection() - out of range");
                        return false;
                    }
                    // Runs last, after both strings have matched the pattern, so each contains a
                    // dot and the prefix parsing in IpRangeCustomValidation has a dot to find.
                    if (!IpRangeCustomValidation(Range))
                    {
                        _tracer.Debug("IsValidIPRangeCollection() - custom validation failed");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from parsing or from the checks counts as an invalid
                    // collection, so callers get false rather than the exception.
                    _tracer.Debug("IsValidIPRangeCollection() - exception caught", e);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if the IP Range is valid
        /// </summary>
        /// <param name="ipRange">IP Range string</param>
        /// <returns>true if valid</returns>
        private bool IpRangeCustomValidation(IPRange ipRange)
        {
            int indexOfStartDot = ipRange.StartIpAddress.IndexOf(".");
            int indexOfEndDot = ipRange.EndIpAddress.IndexOf(".");
            String startIpSubValue = ipRange.StartIpAddress.Substring(0, indexOfStartDot);
            String endIpSubValue = ipRange.EndIpAddress.Substring(0, indexOfEndDot);
            // Start and end each need a first octet from 1 to 253. The two checks are independent,
            // so no ordering between start and end is tested in this method.
            if ((Convert.ToInt32(startIpSubValue) == 0) || (Convert.ToInt32(startIpSubValue) > MaxFirstOctetValue))
            {
                return false;
            }
            if ((Convert.ToInt32(endIpSubValue) == 0) || (Convert.ToInt32(endIpSubValue) > MaxFirstOctetValue))
            {
                return false;
            }
            return true;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// converts the LDAP path to upper case string.
        /// QT: 4318597. AD Discovery is not supported when LDAP path sent from client is in lowercase.
        /// </summary>
        /// <param name="ldapPath"></param>
        /// <returns></returns>
        private string ConvertLdapPath(string ldapPath)
        {
            // Only paths longer than four characters whose first four letters spell ldap in any
            // case are changed; null, empty and other paths are returned unchanged.
            if (!String.IsNullOrEmpty(ldapPath) && ldapPath.Length > 4)
            {
                string fourLetters = ldapPath.Substring(0, 4);
                if ((fourLetters.ToLower() == "ldap"))
                {
                    string modifiedLdapPath = fourLetters.ToUpper() + ldapPath.Substring(4, ldapPath.Length - 4);
                    return modifiedLdapPath;
                }
            }
            return ldapPath;
        }
        /// <summary>
        /// Number of slices in which callback will return the results.
        /// </summary>
        public int NotificationSlice 
        {
            get
            {
                return _notificationSlicingCount;
            }
            set
            {
                // Out-of-range values are dropped silently rather than clamped or rejected with an
                // exception.
                if (value >= _minSliceValue && value <= _maxSliceValue)
                {
                    _notificationSlicingCount = value;
                }
            }
        }

        /// <summary>
        /// Whether or not to refresh Configuration Items on Start Discovery calls.
        /// Refreshing configuration should be avoided because it puts a heavy load on the system
        /// </summary>
        public bool RefreshConfigurationItems 
        {
            get
            {
                return _refreshConfigurationItems;
            }
            set
            {
                // When true, each StartDiscovery call runs
                // ConfigurationHelper.Instance.UpdateConfigurationItems before queuing its
                // request.
                _refreshConfigurationItems = value;
            }
        }

        /// <summary>
        /// LoggingLevel for the Tracer instance. Can have the following values DEBUG, INFO, WARN, ERROR, NONE.
        /// </summary>
        public static LogLevel LoggingLevel
        {
            get
            {
                // The level is stored on the static tracer as a string and read back with
                // Enum.Parse, which is case-sensitive here, so the stored name must match a
                // LogLevel member exactly. The level is shared by all facade instances.
                return (LogLevel)Enum.Parse(typeof(LogLevel), _tracer.LoggingLevel);
            }
            set
            {
                _tracer.LoggingLevel = Enum.GetName(typeof(LogLevel), value);
            }
        }

        /// <summary>
        /// The size of the thread pool which is used for the purpose of discovery.
        /// </summary>
        public int ThreadPoolSize
        {
            get
            {
                return _threadPoolSize;
            }
            set
            {
                // Silently ignores values outside 128 to 1024; the accepted value is copied into
                // each agent created by a later StartDiscovery call.
                if (value >= _minThreadPoolSize && value <= _maxThreadPoolSize)
                {
                    _threadPoolSize = value;
                }
            }
        }

        /// <summary>
        /// Whether or not to OneWatt should be used during resolution.
        /// </summary>
        public bool OneWattCheckNeeded
        {
            get
            {
                return _isOneWattCheckNeeded;
            }
            set
            {
                _isOneWattCheckNeeded = value;
            }
        }

        /// <summary>
        /// Property that will enable AD mocking - only for internal testing.
        /// </summary>
        public bool EnableADMock { get; set; }

        /// <summary>
        /// Whether or not PC-Connected Devices should be discovered.
        /// </summary>
        public bool EnablePCConnectDiscovery
        {
            get
            {
                return _enablePCConnectDiscovery;
            }
            set
            {
                _enablePCConnectDiscovery = value;
            }
        }
        

        /// <summary>
        /// Overload method for StartDiscovery: where all the params used must be by reference instead of by copy.
        /// This is to reconstruct the impact if any of the params passed is changed by caller after returning from discovery Start.
        /// This is for Multiple discovery calls API support.
        /// </summary>
        /// <param name="discoveryId">guid to Track Individual Discoveries</param>
        /// <param name="ipCollection">IP Collection which the discovery will be run upon</param>
        /// <param name="dc">Credentials to use for store and device discovery</param>
        /// <param name="callbackObj">Provides a mechanism to notify instalAgent</param>
        public void StartDiscovery(Guid discoveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObj)
        {
            // Delegates to the full IP range overload with no OIDs and no supported-model list.
            StartDiscovery(discoveryId, ipCollection, dc, callbackObj, null, null);
        }

        /// <summary>
        /// Overload method for StartDiscovery: To allow for optionally specifying OIDs to send in native/standard SNMP gets.
        /// </summary>
        /// <param name="discoveryId">guid to Track Individual Discoveries</param>
        /// <param name="ipCollection">IP Collection which the discovery will be run upon</param>
        /// <param name="dc">Credentials to use for store and device discovery</param>
        /// <param name="callbackObj">Provides a mechanism to notify instalAgent</param>
        /// <param name="oidCollection">Oids to use to run normal snmp gets. Can be ignored by passing null</param>
        /// <param name="hpSupportedDeviceModelCollection">Device models that are supported. Can be ignored by passing null</param>
        public void StartDiscovery(Guid discoveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObj, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _tracer.Debug("StartDiscovery() - IPRANGE - ENTRY");

            // Validation runs in a fixed order. An empty id throws ArgumentException, a null
            // collection throws ArgumentNullException, and an empty or invalid collection throws
            // EAPDiscoveryException. A null credential set is replaced by an empty one between
            // these checks.
            if (discoveryId.Equals(Guid.Empty))
            {
                // bad guid. throw exception. Debug trace will happen at constructor level
                throw new ArgumentException("StartDiscovery() - IPRANGE - Guid Cannot be empty", "discoveryId");
            }

            if (ipCollection == null)
            {
                throw new ArgumentNullException("ipCollection", "StartDiscovery() - IPRANGE - IPRangeCollection is Null");
            }

            // set default values in discovery credentials
            if (dc == null)
            {
                // without discoveryCredential very little can be done anyway..but we will try...at least store discovery
                dc = new DiscoveryCredentials();
            }

            if (ipCollection.Count == 0)
            {
                throw new EAPDiscoveryException("StartDiscovery() - IPRANGE - IPRangeCollection does not have any IP Range set");
            }

            if (!IsValidIPRangeCollection(ipCollection))
            {
                throw new EAPDiscoveryException("StartDiscovery() - IPRANGE - IPRangeCollection is Not Valid");
            }

            // creating a new discovery agent instace to start discovery honoring configuration, notification master, and  slicing.
            if (_refreshConfigurationItems)
            {
                _tracer.Debug("StartDiscovery() - IPRANGE - Refreshing configuration items");
                // The refresh happens only after validation passes, so rejected requests never
                // trigger the costly reload.
                ConfigurationHelper.Instance.UpdateConfigurationItems();
            }

            // The agent captures the facade's current settings now, so changing NotificationSlice,
            // ThreadPoolSize or the flags after this call does not affect this request.
            IPRangeDiscoveryAgent discoveryAgent = new IPRangeDiscoveryAgent(discoveryId, ipCollection, dc, callbackObj, _notificationSlicingCount, _threadPoolSize, _isOneWattCheckNeeded, _enablePCConnectDiscovery, oidCollection, hpSupportedDeviceModelCollection);

            // enqueue the request and discovery guid to a thread safe singleton queue
            _tracer.Debug("StartDiscovery() - IPRANGE - Enqueue the request : " + discoveryId);

            // The request is queued under its id, and Enqueue tells under the queue's lock whether it
            // is the only item in the queue; otherwise this method does not start it.
            if (MultipleRequestsThreadSafe.Enqueue(discoveryId, discoveryAgent))
            {
                _tracer.Debug("StartDiscovery() - IPRANGE - first item in queue - Start it");
                MultipleRequestsThreadSafe.Peek();

                // start the process in a new thread
                StartStopDiscoveryDelegate del = new StartStopDiscoveryDelegate(discoveryAgent.Discover);
                // Discover runs on a fire-and-forget thread, so StartDiscovery returns before
                // discovery begins.
                ThreadUtil.FireAndForget(del, null);
            }

            _tracer.Debug("StartDiscovery() - IPRANGE - EXIT");
        }

        /// <summary>
        /// Overloaded method: to accomodate the OIDCollection from user for normal snmp get.
        /// With this overloaded method we can use other settings as well along with OIDCollection
        /// start a discovery process for auto AutoDiscoveryWithADSettings.
        /// </summary>
        /// <param name="discoveryId"> unique discovery Id</param>
        /// <param name="ldapTree">path of the LDAP tree. (string)</param>
        /// <param name="skipAd">(bool)</param>
        /// <param name="numberOfRouterHops">number of router hops. (int)</param>
        /// <param name="dc">auth credentials required</param>
        /// <param name="callbackObj">callbackObject</param>
        /// <param name="oidCollection">dictionary containing opt string & it's value.(OID type)</param>
        /// <param name="hpSupportedDeviceModelCollection"></param>
        public void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials dc, IDiscoveryObject callbackObj, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _tracer.Debug("StartDiscovery() - AUTO - ENTRY");

            // Only the id is validated here. The LDAP path, skipAd flag, hop count and callback
            // are passed on unchecked, and a null credential set becomes an empty one.
            if (discoveryId.Equals(Guid.Empty))
            {
                // bad guid. throw exception. Debug trace will happen at constructor level
                throw new ArgumentException("StartDiscovery() - AUTO - Guid Cannot be empty", "discoveryId");
            }

            // set default values in discovery credentials
            if (dc == null) 
            {
                // without discoveryCredential very little can be done anyway..but we will try...at least store discovery
                dc = new DiscoveryCredentials();
            }

            // creating a new discovery agent instace to start discovery honoring configuration, notification master, and  slicing.
            AutoDiscoveryAgent discoveryAgent = new AutoDiscoveryAgent(
                discoveryId, ConvertLdapPath(ldapTree), skipAd, numberOfRouterHops, dc, callbackObj, 
                _notificationSlicingCount, _threadPoolSize, _isOneWattCheckNeeded, _enablePCConnectDiscovery, 
                oidCollection, hpSupportedDeviceModelCollection);
            // The test-only AD mock flag is copied right after construction, so it is fixed for
            // this request like the other settings.
            discoveryAgent.EnableADMock = EnableADMock;

            // Unlike the IP range overload, the refresh runs after the agent is built, though
            // still before it is queued.
            if (_refreshConfigurationItems)
            {
                _tracer.Debug("StartDiscovery() - AUTO - Refreshing configuration items");
                ConfigurationHelper.Instance.UpdateConfigurationItems();
            }

            // enqueue the request and discovery guid to a thread safe singleton queue
            _tracer.Debug("StartDiscovery() - AUTO - Enqueue the request : " + discoveryId);

            // Same start rule as the IP range overload: the request is queued first and started
            // here only when it is the only item in the queue.
            if (MultipleRequestsThreadSafe.Enqueue(discoveryId, discoveryAgent))
            {
                _tracer.Debug("StartDiscovery() - AUTO - first item in queue - Start it");
                MultipleRequestsThreadSafe.Peek();

                // start the process in a new thread
                StartStopDiscoveryDelegate del = new StartStopDiscoveryDelegate(discoveryAgent.Discover);
                ThreadUtil.FireAndForget(del, null);
            }


            _tracer.Debug("StartDiscovery() - AUTO - EXIT");
        }

        /// <summary>
        /// Overload method for StartDiscovery: starts an automatic discovery without OIDs or supported device models.
        /// </summary>
        /// <param name="discoveryId"> unique discovery Id</param>
        /// <param name="ldapTree">path of the LDAP tree. (string)</param>
        /// <param name="skipAd">(bool)</param>
        /// <param name="numberOfRouterHops">number of router hops. (int)</param>
        /// <param name="dc">auth credentials required</param>
        /// <param name="callbackObj">callbackObject</param>
        public void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials dc, IDiscoveryObject callbackObj)
        {
            // Delegates to the full automatic overload with no OIDs and no supported-model list.
            StartDiscovery(discoveryId, ldapTree, skipAd, numberOfRouterHops, dc, callbackObj, null, null);
        }

        /// <summary>
        /// Overload method for StartDiscovery: discovers the printers at the given addresses or host names.
        /// </summary>
        /// <param name="discoveryId">unique discovery Id</param>
        /// <param name="addresses">IPv4 addresses or host names</param>
        /// <param name="dc">auth credentials required</param>
        /// <param name="callbackObj">callbackObject</param>
        public void StartDiscovery(Guid discoveryId, List<string> addresses, DiscoveryCredentials dc, IDiscoveryObject callbackObj)
        {
            Enqueue(discoveryId, new SpecifiedAddressAgent(discoveryId, addresses, dc, callbackObj, _notificationSlicingCount, _threadPoolSize, _isOneWattCheckNeeded));
        }

        /// <summary>
        /// Finds the one printer at an IPv4 address or host name.
        /// </summary>
        /// <param name="discoveryId">unique discovery Id</param>
        /// <param name="address">IPv4 address or host name</param>
        /// <param name="dc">auth credentials required</param>
        /// <param name="callbackObj">callbackObject</param>
        public void QuickFind(Guid discoveryId, string address, DiscoveryCredentials dc, IDiscoveryObject callbackObj)
        {
            // Refused here as the agent would refuse it, so that no request is left in the queue.
            UriHostNameType hostNameType = Uri.CheckHostName(address);
            if (hostNameType != UriHostNameType.IPv4 && hostNameType != UriHostNameType.Dns)
            {
                throw new EAPDiscoveryException("QuickFind() - Invalid ip address or hostname: " + address);
            }
            Enqueue(discoveryId, new QuickFindDiscoveryAgent(discoveryId, address, dc, callbackObj, _isOneWattCheckNeeded));
        }

        /// <summary>
        /// Queues the request, and starts it in a new thread when no other request is queued.
        /// </summary>
        private void Enqueue(Guid discoveryId, IDiscoveryBase discoveryAgent)
        {
            if (MultipleRequestsThreadSafe.Enqueue(discoveryId, discoveryAgent))
            {
                MultipleRequestsThreadSafe.Peek();
                ThreadUtil.FireAndForget(new StartStopDiscoveryDelegate(discoveryAgent.Discover), null);
            }
        }

        /// <summary>
        /// Tells Indy to stop the ongoing discovery process and return a partial
        /// set of results.
        /// </summary>
        /// <param name="discoveryId">Unique identifier for the discovery process</param>
        public void CancelDiscovery(Guid discoveryId)
        {
            _tracer.Debug("CancelDiscovery() - ENTRY");

            // get this from the entire list . this might be in the queue, maybe or current has been created and request added to queue
            // chances are it is not in queue as we keep only the list of guids in queue and not the actual agent objects
            // The agent objects are created by the thread on start and then removed from the list

            bool ret = MultipleRequestsThreadSafe.RemoveFromList(discoveryId);
            // RemoveFromList returns false when the id is not held, which is logged as an error
            // and thrown as EAPDiscoveryException.
            if (ret)
            {
                _tracer.Debug("CancelDiscovery() - Removed the GUID from List");
                // Cancel is called only on the request that is currently running; a queued request
                // that has not started is only removed from the list here.
                if (MultipleRequestsThreadSafe.IsCurrent(discoveryId)) 
                {
                    _tracer.Debug("CancelDiscovery() - Canceling the current request");

                    // start new thread and work with fire and forget mechanism
                    // in case it hangs...we dont want the client hanging
                    IDiscoveryBase currentItem = null;
                    // The current item is fetched after the IsCurrent check. Its Cancel runs on a
                    // fire-and-forget thread, so a hanging cancel does not block the caller.
                    currentItem = MultipleRequestsThreadSafe.GetCurrentQueueItem();
                    StartStopDiscoveryDelegate del = new StartStopDiscoveryDelegate(currentItem.Cancel);
                    ThreadUtil.FireAndForget(del, null);
                }

                // if it did not find the current request in queue then probably it is the get or something else
                // as we have no way to abort it then not going to do anything about that case
            }
            else
            {
                _tracer.Error("CancelDiscovery() - The GUID requested is invalid: " + discoveryId);
                throw new EAPDiscoveryException(string.Format("CancelDiscovery() - The GUID requested is invalid: {0}",discoveryId.ToString()));
            }
            _tracer.Debug("CancelDiscovery() - EXIT");
        }

        /// <summary>
        /// Tells Indy to stop all the ongoing discovery processes and return a partial
        /// set of results.
        /// We will not throw any exception here, even if no discovery is running
        /// </summary>
        public void CancelAllDiscovery() 
        {
            _tracer.Debug("CancelAllDiscovery() - ENTRY");

            // get all guids from list and set status to deleted
            MultipleRequestsThreadSafe.RemoveAllFromList();

            // The list is cleared first, and then only the current item is cancelled, if there is
            // one. When GetCurrentQueueItem returns null the method returns without throwing.
            IDiscoveryBase currentItem = MultipleRequestsThreadSafe.GetCurrentQueueItem();
            if (currentItem != null)
            {
                _tracer.Debug("CancelAllDiscovery() - Canceling the current request");
                // start new thread and work with fire and forget mechanism
                // in case it hangs...we dont want the client hanging
                StartStopDiscoveryDelegate del = new StartStopDiscoveryDelegate(currentItem.Cancel);
                // As in CancelDiscovery, cancelling runs on a separate thread so the caller is not
                // held if it hangs.
                ThreadUtil.FireAndForget(del, null);
            }
            _tracer.Debug("CancelAllDiscovery() - EXIT");
        }
    
        #endregion
    }
}

/*
 * Performs synchronous SNMP Get and GetNext against one device address at a time, and defines the
 * argument, result and trap data objects those calls use. The public SnmpRequest takes a
 * per-address slot from the throttle. The private overload then cuts the OID list into batches no
 * larger than MaxConcurrentOids and hands each one to ProcessRequest. ProcessRequest builds a
 * version-specific manager, retries management failures and maps protocol errors to this
 * component's exceptions. CopyResults and ConvertFromNTWVariable turn library variables into
 * SnmpVar entries keyed by OID in one SnmpResults. A TooBig error restarts the whole request with
 * half the batch limit.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;

using IXVEVO.Imaging.Wjp.Communication.Throttle;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Dns;

using log4net.Core;

using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;


namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// Class that performs SNMP GET and GET NEXT SNMP operations.
    /// </summary>
    public class Snmp : ISnmp, IDisposable
    {
        #region CommunicationSettings
        /// <summary>
        /// Keys looked up in the "Snmp" CommunicationSettings section. Each property getter
        /// re-reads its key on every call, so a changed setting takes effect on the next request.
        /// </summary>
        private const string retriesSetting = "SnmpRetries";
        private const string timeoutV1Setting = "Snmpv1Timeout";
        private const string timeoutV3Setting = "Snmpv3Timeout";
        private const string portSetting = "SnmpPort";
        private const string packetSizeSetting = "SnmpMaxPacketSize";
        private const string maxConcurrentOids = "Snmp.MaxConcurrentOids";
        #endregion
        #region Defaults
        /// <summary>
        /// Fallbacks returned when a key is absent. ProcessRequest writes defaultPort straight into
        /// args when args.Port is 0, without going through the DefaultPort setting.
        /// </summary>
        private const int defaultRetries = 3;
        private const int defaultV1Timeout = 500;
        private const int defaultV3Timeout = 1000;
        private const int defaultPort = 161;
        private const int defaultPacketSize = 4096;
        private const int defaultMaxConcurrentOids = 25;
        private const int defaultPingTimeout = 5000;
        #endregion

        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(Snmp));
        private const string oidNotInTimeWindows = "1.3.6.1.6.3.15.1.1.2.0";
        private const string oidUnknownUserNames = "1.3.6.1.6.3.15.1.1.3.0";
        private const string oidWrongDigests = "1.3.6.1.6.3.15.1.1.5.0";

        /// <summary>
        /// Prefix that selects octet-string values for proprietary decoding in
        /// ConvertFromNTWVariable. It is a plain text prefix test on the OID string.
        /// </summary>
        private const string HPEnterpriseOid = "1.3.6.1.4.1.11";
        private const string sysUpTimeOid = "1.3.6.1.2.1.1.3.0";
        private const string snmpTrapOid = "1.3.6.1.6.3.1.1.4.1.0";

        /// <summary>
        /// Supplies a fresh request ID for each packet built by CreateEncodedSnmpPacket.
        /// </summary>
        private Random random;
        private CommunicationSettings settings;
        /// <summary>
        /// Limits concurrent requests per address string. SnmpRequest pairs every successful
        /// WaitOne with a Release in finally.
        /// </summary>
        private IThrottle throttle;
        private IDns dnsComponent;
        /// <summary>
        /// SNMPv3 caches that are touched only by OnCleanup, which passes each one a different age.
        /// </summary>
        private SNMPv3Cache<AbstractAddress> engineIDCache;
        private SNMPv3Cache<byte[]> engineInfoCache;

        private IEventRouter iEventRouter;

        /// <summary>
        /// Initializes a new instance of the Snmp class
        /// </summary>
        public Snmp(IEventRouter iEventRouter,
           IPThrottle iThrottle, 
                    IDns iDns)
        {
            // Only the throttle and DNS arguments are checked; iEventRouter is stored as given,
            // even if null.
            Guard.ArgumentNotNull(iThrottle, "iThrottle");
            Guard.ArgumentNotNull(iDns, "iDns");

            this.throttle = iThrottle;
            this.dnsComponent = iDns;

            random = new Random();
            settings = new CommunicationSettings("Snmp");
            engineIDCache = new SNMPv3Cache<AbstractAddress>();
            engineInfoCache = new SNMPv3Cache<byte[]>();

            this.iEventRouter = iEventRouter;

            // OnStart has an empty body, so construction sends nothing on the network.
            OnStart();
        }

        /// <summary>
        /// Passes false, so OnStop is skipped and the finalizer does no further work.
        /// </summary>
        ~Snmp()
        {
            Dispose(false);
        }

        #region Settings

        /// <summary>
        /// Attempts per batch, used by ProcessRequest when args.Retries is zero or less. A stored
        /// value of zero or less makes that retry loop run no times.
        /// </summary>
        public int Retries
        {
            get
            {
                return settings.GetIntSetting(retriesSetting, defaultRetries);
            }
            set
            {
                settings.SetSetting(retriesSetting, value);
            }
        }

        /// <summary>
        /// Default time in milliseconds to wait for an SNMP response.
        /// </summary>
        public int TimeoutV1
        {
            get
            {
                return settings.GetIntSetting(timeoutV1Setting, defaultV1Timeout);
            }
            set
            {
                settings.SetSetting(timeoutV1Setting, value);
            }
        }
        /// <summary>
        /// Alias for TimeoutV1; it reads and writes the same setting key.
        /// </summary>
        public int Timeout
        {
            get
            {
                return TimeoutV1;
            }
            set
            {
                TimeoutV1 = value;
            }
        }


        /// <summary>
        /// Default time in milliseconds to wait for an SNMPv3 response.
        /// </summary>
        public int TimeoutV3
        {
            get
            {
                return settings.GetIntSetting(timeoutV3Setting, defaultV3Timeout);
            }
            set
            {
                settings.SetSetting(timeoutV3Setting, value);
            }
        }


        /// <summary>
        /// Default port to listen, send SNMP requests, and listen for SNMP Traps. Default value is 161.
        /// </summary>
        public int DefaultPort
        {
            get
            {
                return settings.GetIntSetting(portSetting, defaultPort);
            }
            set
            {
                settings.SetSetting(portSetting, value);
            }
        }


        /// <summary>
        /// Maximum SNMP packet size when sending and receiving. Packets sizes larger than the MaxPacktetSize may be dropped.
        /// </summary>
        public int MaxPacketSize
        {
            get
            {
                return settings.GetIntSetting(packetSizeSetting, defaultPacketSize);

            }
            set
            {
                settings.SetSetting(packetSizeSetting, value);
            }
        }

        /// <summary>
        /// Maximum number of concurrent oid to be used in SNMP request. This value dictates the number of OID that can be sent to device at a time.
        /// Default is 25.
        /// </summary>
        public int MaxConcurrentOids
        {
            // Upper bound on OIDs per batch. The private SnmpRequest uses the smaller of this
            // value and its own halving limit.
            get
            {
                return settings.GetIntSetting(maxConcurrentOids, defaultMaxConcurrentOids);
            }
            set
            {
                settings.SetSetting(maxConcurrentOids, value);
            }
        }
        #endregion
        #region ISNMP Implementation
        /// <summary>
        /// Creates an SNMP PDU based on the SnmpRequestType in args which is an instance of BaseSnmpArgs. 
        /// All args should be properly filled out depending on the version specified in the specific derived SnmpArgs class.
        /// The collection of  SnmpVar added to the list are expected to be default SnmpVar instances which have the ValueType 
        /// set to Null (zero). The task is to obtain oid values from the device into these SnmpVar instances. The member Value 
        /// will be initialized with an instance of the respective type if a match is found given the oid.
        /// </summary>
        /// <param name="args">An SnmpArgs instance that has all members properly filled out depending on the SNMP version.</param>
        /// <returns>returns an instance of SnmpResults.</returns>
        public SnmpResults SnmpRequest(
            /* [in]  */  BaseSnmpArgs args)
        {
            tracer.Debug("SnmpLib SnmpRequest() - ENTRY");
            if (args == null)
            {
                tracer.Debug("SnmpLib SnmpRequest() - argument exception occured.");
                throw new ArgumentNullException("args");
            }

            SnmpResults results;
            // The AbstractIPAddress string form is the throttle key, and the same string is used
            // for both WaitOne and Release.
            string address = (string)(AbstractIPAddress)args.Address;

            try
            {
                // Blocks until the throttle grants a slot for this address. A TimeoutException
                // becomes SnmpTimeoutException, and no Release follows because no slot was taken.
                throttle.WaitOne(address);
            }
            catch (TimeoutException)
            {
                tracer.Debug("SnmpLib SnmpRequest() - Timeout exception occured.");
                throw new SnmpTimeoutException("SnmpLib SnmpRequest() - Throttle timedout");
            }

            try
            {
                // Starts with the full OID count as the limit, so the first pass batches by
                // MaxConcurrentOids unless the request is smaller.
                results = SnmpRequest(args, args.Count);
            }
            finally
            {
                // Released in finally, so an exception from any batch still frees the slot for the
                // next caller.
                throttle.Release(address);
                tracer.Debug("SnmpLib SnmpRequest() - EXIT");
            }

            return results;
        }

        /// <summary>
        /// Walks args in order, sends consecutive slices of at most recordCounter OIDs, and merges
        /// every response into one SnmpResults. Example with 60 OIDs and MaxConcurrentOids 25:
        /// slices 0-24 and 25-49 are sent, then recordCounter drops to 10 for 50-59 and the loop
        /// ends at 60.
        /// </summary>
        private SnmpResults SnmpRequest(BaseSnmpArgs args, int maxConcurrentOid)
        {
            int iOidCount = 0;
            int recordCounter = (MaxConcurrentOids > maxConcurrentOid) ? maxConcurrentOid : MaxConcurrentOids;
            SnmpResults results = new SnmpResults();
            results.RequestArgs = args;
            try
            {
                while (iOidCount < args.Count)
                {
                    List<string> arrOids = new List<string>();
                    // Shrinks only the last slice so indexing never passes args.Count. This branch
                    // is reached only when fewer OIDs remain than recordCounter, which means it is
                    // the final pass.
                    if (recordCounter + iOidCount > args.Count)
                    {
                        recordCounter = args.Count - iOidCount;
                    }
                    for (int iOidThrottleCount = 0; iOidThrottleCount < recordCounter; iOidThrottleCount++)
                    {
                        arrOids.Add(args[iOidCount + iOidThrottleCount].Oid);
                    }
                    // Every batch writes into the same results object, so a later batch replaces
                    // an entry that has an equal OID.
                    ProcessRequest(args, arrOids.ToArray(), results);
                    iOidCount += recordCounter;
                }
            }
            catch (SnmpTooBigDataException)
            {
                // A TooBig reply from any batch throws away everything gathered so far and resends
                // all OIDs with the limit halved. Example with 10 OIDs and MaxConcurrentOids 25:
                // batches of 10, then 5, then 2, then 1. Halving 1 gives 0, and the TooBig
                // exception goes to the caller.
                maxConcurrentOid = maxConcurrentOid / 2;
                if (maxConcurrentOid == 0)
                {
                    throw;
                }
                // The recursive call builds a fresh SnmpResults from OID 0 and may itself catch
                // TooBig and halve again. The limit halves at each level and recursion stops when
                // it reaches 0.
                results = SnmpRequest(args, maxConcurrentOid);
            }
            return results;
        }


        /// <summary>
        /// Creates a manager for the SNMP version of the args and performs a synchronous Get or GetNext request
        /// for the given OIDs. The response variables are converted and added to the results collection using the CopyResults function.
        /// <param name="args">An SnmpArgs instance that has all members properly filled out depending on the SNMP version.</param>
        /// </summary>
        private void ProcessRequest(    
    /* [in]    */  BaseSnmpArgs args,
    /* [in]    */  string[] arrOIDs,
    /* [in/out]*/  SnmpResults results)
        {
            tracer.Debug("SnmpLib ProcessRequest() - ENTRY");
            ManagerFactory managerFactory = null;
            IManager managerClient = null;

            // A positive args.Retries wins; otherwise the Retries setting applies. Each attempt
            // creates its own factory and manager.
            int retries = args.Retries;
            if (retries <= 0)
            {
                retries = Retries;
            }
            // Attempts are numbered from 1 to retries, and a success breaks out right after
            // CopyResults, so a batch is sent at most retries times. When retries is zero or less
            // the body never runs and the batch adds nothing to results.
            for (int i = 1; i <= retries; i++)
            {
                try
                {
                    managerFactory = new ManagerFactory();

                    // The SNMP version is chosen by runtime type, so subclasses of Snmpv1Args such
                    // as SnmpPcArgs take the v1 branch.
                    if (args is Snmpv1Args)
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Get V1 Manager");
                        managerClient = managerFactory.GetVersion1Manager(((Snmpv1Args)args).CommunityName);
                    }
                    else if (args is Snmpv2cArgs)
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Get V2 Manager");
                        managerClient = managerFactory.GetVersion2CManager(((Snmpv2cArgs)args).CommunityName);
                    }
                    else if (args is Snmpv3Args)
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Get V3 Manager");
                        Snmpv3Args snmpArgs = args as Snmpv3Args;
                        SnmpContextInformation context = new SnmpContextInformation();
                        context.Name = snmpArgs.Context;
                        context.EngineID = null; // mark the engine ID unknown

                        // Any auth protocol other than SHA maps to MD5. Any privacy protocol other
                        // than AES maps to DES, and AES maps to AES128.
                        SnmpAuthenticationAlgorithm auth = SnmpAuthenticationAlgorithm.MD5;
                        if (snmpArgs.AuthProtocolType == SnmpV3AuthenticationProtocolType.SHA)
                        {
                            auth = SnmpAuthenticationAlgorithm.SHA;
                        }

                        SnmpPrivacyAlgorithm priv = SnmpPrivacyAlgorithm.DES;
                        if (snmpArgs.PrivacyProtocolType == SnmpV3PrivacyProtocolType.AES)
                        {
                            priv = SnmpPrivacyAlgorithm.AES128;
                        }

                        managerClient = managerFactory.GetVersion3Manager(
                                  snmpArgs.Username, snmpArgs.AuthPassword,
                                  auth, snmpArgs.PrivatePassword, priv,
                                  context);
                    }
                    else
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Unsupported SnmpVersion" + args.GetType());
                        // Thrown inside the try, so the general catch below wraps it in a second
                        // SnmpException whose inner exception is this one.
                        throw new SnmpException("ProcessRequest() - Unsupported SnmpVersion " + args.GetType());
                    }

                    SnmpVariableCollection variables = null;
                    string address = (string)(AbstractIPAddress)args.Address;
                    // Port 0 means unset. The defaultPort constant is written back into args, so
                    // later batches and retries reuse it.
                    if (args.Port == 0)
                    {
                        args.Port = defaultPort;
                    }
                    if (args.Type == SnmpRequestType.Get)
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Get of response variables for " + address);
                        // args.Timeout goes to the manager unchanged as the wait for this batch.
                        variables = managerClient.Get(address, args.Port, arrOIDs, args.Timeout);
                    }
                    else if (args.Type == SnmpRequestType.GetNext)
                    {
                        tracer.Debug("SnmpLib ProcessRequest() - Get Next of response variables for " + address);
                        variables = managerClient.GetNext(address, args.Port, arrOIDs, args.Timeout);
                    }
                    tracer.Debug("SnmpLib ProcessRequest() - Copy Results of response variables for " + address);
                    CopyResults(results, variables);
                    // Leaves the retry loop after the first successful response.
                    break;
                }
                catch (SnmpManagementException managementEx)
                {
                    // Three error statuses in a response PDU end the batch at once without
                    // retrying: AUTH_ERROR, NO_SUCH_NAME and TOO_BIG, each mapped to its own
                    // exception. TOO_BIG keeps the library exception as its inner exception so the
                    // batch caller can halve and resend.
                    if (managementEx.SnmpMessage != null)
                    {
                        ResponsePdu responsePdu = managementEx.SnmpMessage.PDU as ResponsePdu;
                        if (responsePdu != null)
                        {
                            if (responsePdu.ErrorStatus == SnmpErrorStatus.AUTH_ERROR)
                            {
                                tracer.Error("SnmpLib ProcessRequest() - AuthorizationError caught");
                                throw new SnmpCredentialsException("SnmpLib ProcessRequest() - AuthorizationError");
                            }
                            else if (responsePdu.ErrorStatus == SnmpErrorStatus.NO_SUCH_NAME)
                            {
                                tracer.Warning("SnmpLib ProcessRequest() - NoSuchName caught, Oid requested does not exist on the device");
                                throw new SnmpNoSuchNameException("SnmpLib ProcessRequest() - NoSuchNameError");
                            }
                            else if (responsePdu.ErrorStatus == SnmpErrorStatus.TOO_BIG)
                            {
                                tracer.Warning("SnmpLib ProcessRequest() - TooBig caught, Oid requested return too big data error");
                                throw new SnmpTooBigDataException("SnmpLib ProcessRequest() - TooBigError", managementEx);
                            }
                        }
                        else
                        {
                            // Get the report pdu.
                            ReportPdu reportPdu = managementEx.SnmpMessage.PDU as ReportPdu;
                            // A report PDU is only logged by the OID of its first variable, then
                            // falls through to the retry logic like any other management failure.
                            if (reportPdu != null && reportPdu.Variables[0] != null)
                            {
                                tracer.Error("SnmpLib ProcessRequest() - ReportPdu - OID : " + reportPdu.Variables[0].ObjectIdentifier);
                            }
                        }
                    }
                    tracer.Error("SnmpLib ProcessRequest() - SnmpManagementException caught", managementEx);
                    // Other management failures, including timeouts and report PDUs, are retried
                    // until the last attempt, which throws SnmpTimeoutException. Example with 3
                    // retries: attempts 1 and 2 continue, attempt 3 throws.
                    if (i != retries)
                    {
                        tracer.Error("SnmpLib ProcessRequest() - Retrying on SnmpManagementException");
                        continue; // retry upon timeout
                    }
                    tracer.Error("SnmpLib ProcessRequest() - Throwing TimeOut Exception after retring");
                    throw new SnmpTimeoutException("SnmpLib ProcessRequest() - Snmp Communication Timeout");
                }
                catch (NetToolWorks.Snmp.SnmpException snmpEx)
                {
                    // The library's SnmpException is a different type from this namespace's
                    // SnmpException. It is wrapped at once rather than retried.
                    tracer.Error("SnmpLib ProcessRequest() - SnmpException caught", snmpEx);
                    throw new SnmpException("SnmpRequest() - Unexpected Snmp Exception", snmpEx);
                }
                catch (Exception ex)
                {
                    // Any other exception, including enum conversion failures in CopyResults, is
                    // wrapped without retrying.
                    tracer.Debug("SnmpLib ProcessRequest() - exception caught", ex);
                    throw new SnmpException("SnmpLib ProcessRequest() - Unexpected Exception", ex);
                }
                finally
                {
                    // Runs after break, continue and throw alike, so each attempt's manager is
                    // disposed before the next one is created.
                    if (managerClient != null)
                    {
                        managerClient.Dispose();
                        managerClient = null;
                    }
                    if (managerFactory != null)
                    {
                        managerFactory = null;
                    }
                }
            }
            tracer.Debug("SnmpLib ProcessRequest() - EXIT");
        }

        /// <summary>
        /// Creates an encoded SNMP datagram pakcet based on the var member in SnmpVar structure, the type of SNMP request (Set, Get, GetNext, etc),
        /// Snmp version Type (SNMPv1, SNMPv2, etc), and the community name.
        /// </summary>
        /// <param name="var">SnmpVar structure containing OID information.</param>
        /// <param name="type">SnmpRequestType enumeration member describing the type of request (Set, Get, etc).</param>
        /// <param name="version">SnmpVersionType enumeration member describing the version of the SNMP protocol.</param>
        /// <param name="communityName">Community name which is needed for SNMPv1 and SNMPv2c messages. Must be an empty string or null for SNMPv3 messages.</param>
        /// <returns>byte array of encoded SNMP message packet.</returns>
        public byte[] CreateEncodedSnmpPacket(
          /* [in] */     SnmpVar var,
          /* [in] */     SnmpRequestType type,
          /* [in] */     SnmpVersionType version,
          /* [in] */     string communityName)
        {
            SnmpResults results = new SnmpResults();
            // Random.Next yields a non-negative int, drawn fresh for each packet.
            int requestID = random.Next();
            // CreatePdu handles only Get; for any other type snmpPdu is null. An OID that fails
            // CheckOidFormat leaves the Get PDU with no variables.
            PduBase snmpPdu = CreatePdu(var, type, requestID, results);
            switch (version)
            {
                case SnmpVersionType.Version1:
                    SnmpVersion1 snmpMsgV1 = new SnmpVersion1();
                    snmpMsgV1.Community = communityName;
                    snmpMsgV1.PDU = snmpPdu;
                    return snmpMsgV1.Encode();
                case SnmpVersionType.Version2C:
                    SnmpVersion2C snmpMsgV2C = new SnmpVersion2C();
                    snmpMsgV2C.Community = communityName;
                    snmpMsgV2C.PDU = snmpPdu;
                    return snmpMsgV2C.Encode();
                // The v3 message receives only the PDU; no user or security parameters are set
                // here.
                case SnmpVersionType.Version3:
                    SnmpVersion3 snmpMsgV3 = new SnmpVersion3();
                    snmpMsgV3.PDU = snmpPdu;
                    return snmpMsgV3.Encode();
                default:
                    tracer.Debug("CreateEncodedSnmpPacket() - unknown version");
                    break;
            }
            // Reached only for an unrecognized version.
            return null;
        }
        #endregion

        protected void OnStart()
        {

        }

        public void OnStop()
        {
            tracer.Debug("OnStop() - starting");


            tracer.Debug("OnStop() - finished");
        }

        /// <summary>
        /// Passes an age of 24 hours to engineIDCache and 150 seconds to engineInfoCache. A failure
        /// is logged and swallowed, and an exception from the first purge skips the second.
        /// </summary>
        protected void OnCleanup()
        {
            tracer.Debug("OnCleanup() - starting");
            try
            {
                // purge cache every 24 hours
                engineIDCache.Purge(TimeSpan.FromHours(24));

                engineInfoCache.Purge(TimeSpan.FromSeconds(150));
            }
            catch (Exception ex)
            {
                tracer.Error("OnCleanup() - Caught unexpected exception: " + ex.Message);
            }
            tracer.Debug("OnCleanup() - finished");
        }

        private bool CheckOidFormat(string oid)
        {
            string[] strOids = oid.Split('.');
            foreach (string seperatedIntegers in strOids)
            {
                if (seperatedIntegers == null)
                    return false;
                Int32 num = -1;
                if (!Int32.TryParse(seperatedIntegers, out num))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Records the response's error status on results and marks the failing variable.
        /// ErrorIndex is 1-based: a value of 2 marks Variables[1], replacing any earlier entry for
        /// that OID. A value of 0 gives -1 and marks every variable not already present. Returns
        /// the 0-based index, or -1.
        /// </summary>
        private int ParseError(ResponsePdu response, SnmpResults results)
        {
            int iIndex = response.ErrorIndex - 1;
            SnmpErrorType errorType = ConvertFromNTWSnmpError(response.ErrorStatus);
            results.Error = errorType;
            if (iIndex < 0)
            {
                foreach (SnmpVariable current in response.Variables)
                {
                    if (!results.Contains(current.ObjectIdentifier))
                    {
                        results.Add(new SnmpVar(current.ObjectIdentifier, errorType));
                    }
                }
            }
            else
            {
                string oid = response.Variables[iIndex].ObjectIdentifier;
                SnmpVar var = new SnmpVar(oid, errorType);
                if (results.Contains(oid))
                {
                    results.Remove(oid);
                }
                results.Add(var);
            }
            return iIndex;
        }

        /// <summary>
        /// Merges a response into results, one SnmpVar per variable. An existing entry with the
        /// same OID is removed first because KeyedCollection.Add throws on a duplicate key.
        /// results.Error ends up holding the error of the last failing variable, and a later
        /// success does not clear it.
        /// </summary>
        private void CopyResults(SnmpResults results, SnmpVariableCollection variables)
        {
            foreach (SnmpVariable current in variables)
            {
                SnmpVar item = ConvertFromNTWVariable(current);
                if (item.Error != SnmpErrorType.NoError)
                {
                    results.Error = item.Error;
                }
                if (results.Contains(current.ObjectIdentifier))
                {
                    results.Remove(current.ObjectIdentifier);
                }
                results.Add(item);
            }
        }

        private void AddVariable(SnmpVariableCollection vars, string oid, SnmpValueType type)
        {
            // Maps the requested value type to the library type by enum member name. A name
            // missing from SnmpVariableType makes Enum.Parse throw ArgumentException. The values
            // given below only fill the slot for a request.
            SnmpVariableType myType = (SnmpVariableType)Enum.Parse(typeof(SnmpVariableType), type.ToString());
            SnmpVariable var = null;
            string emptyStr = null;
            switch (myType)
            {
                case SnmpVariableType.OctetString:
                    var = new SnmpOctetStringVariable(oid, null);
                    break;
                case SnmpVariableType.Integer:
                    var = new SnmpIntegerVariable(oid, -1);
                    break;
                case SnmpVariableType.UnsignedInteger:
                    var = new SnmpUnsignedIntegerVariable(oid, (uint)0);
                    break;
                case SnmpVariableType.ObjectIdentifier:
                    var = new SnmpObjectIdentifierVariable(oid, null);
                    break;
                case SnmpVariableType.IPAddress:
                    var = new SnmpIPAddressVariable(oid, null);
                    break;
                case SnmpVariableType.TimeTicks:
                    var = new SnmpTimeTicksVariable(oid, (uint)0);
                    break;
                case SnmpVariableType.Counter32:
                    var = new SnmpCounter32Variable(oid, (uint)0);
                    break;
                case SnmpVariableType.Gauge32:
                    var = new SnmpGauge32Variable(oid, (uint)0);
                    break;
                case SnmpVariableType.Opaque:
                    var = new SnmpOpaqueVariable(oid, emptyStr);
                    break;
                case SnmpVariableType.NSAPAddress:
                    var = new SnmpNSAPVariable(oid, emptyStr);
                    break;
                case SnmpVariableType.Counter64:
                    var = new SnmpCounter64Variable(oid, 0);
                    break;
                // Unsupported types are logged, and no variable is added.
                default:
                    tracer.Warning("AddVariable() - variable type " + myType + " not supported");
                    break;
            }
            if (var != null)
            {
                vars.Add(var);
            }
        }

        private PduBase CreatePdu(SnmpVar var, SnmpRequestType type, int requestID, SnmpResults results)
        {
            PduBase pduBase = null;
            switch (type)
            {
                case SnmpRequestType.Get:
                    GetPdu getPdu = new GetPdu();
                    getPdu.RequestID = requestID;
                    // An OID that fails CheckOidFormat is recorded as BadOid in results instead of
                    // being placed in the PDU.
                    if (CheckOidFormat(var.Oid))
                    {
                        AddVariable(getPdu.Variables, var.Oid, var.Type);
                    }
                    else
                    {
                        results.Add(new SnmpVar(var.Oid, SnmpErrorType.BadOid));
                    }
                    pduBase = getPdu;
                    break;
                default:
                    tracer.Debug("CreatePdu() - Request type " + type + " not supported");
                    break;
            }
            return pduBase;
        }

        private SnmpVar ConvertFromNTWVariable(SnmpVariable variable)
        {
            string oid = variable.ObjectIdentifier;

            tracer.Debug("ConvertFromNTWVariable() - type " + variable.Type.ToString());
            switch (variable.Type)
            {
                // These per-variable exception values become a NoSuchName entry rather than an
                // exception, so one missing OID does not fail its batch.
                case SnmpVariableType.Error:
                case SnmpVariableType.NoSuchInstance:
                case SnmpVariableType.EndOfMibView:
                    return new SnmpVar(oid, SnmpErrorType.NoSuchName);
                case SnmpVariableType.OctetString:
                    {
                        SnmpOctetStringVariable strVar = variable as SnmpOctetStringVariable;
                        // OIDs under HPEnterpriseOid (its text and a dot) are re-decoded, and the
                        // decoded text and bytes overwrite the library variable before they are
                        // copied out.
                        if (strVar.ObjectIdentifier.ToString().StartsWith(HPEnterpriseOid + "."))
                        {
                            HPProprietaryOctetString hpPropStr = HPProprietaryOctetString.Create(strVar);
                            strVar.Value = hpPropStr.ToString();
                            strVar.ValueByteArray = hpPropStr.ValueByteArray;
                        }
                        return new SnmpVar(oid, SnmpValueType.OctetString, strVar.Value, strVar.ValueByteArray);
                    }
                default:
                    // Other types map by enum member name, so SnmpValueType needs a member named
                    // like each SnmpVariableType that arrives. Otherwise Enum.Parse throws, and
                    // ProcessRequest wraps the error in SnmpException.
                    SnmpValueType parsedType = (SnmpValueType)Enum.Parse(typeof(SnmpValueType), variable.Type.ToString());
                    return new SnmpVar(oid, parsedType, variable.GetObjectValue());
            }
        }

        /// <summary>
        /// Same name-based mapping: an SnmpErrorStatus name absent from SnmpErrorType makes
        /// Enum.Parse throw.
        /// </summary>
        private SnmpErrorType ConvertFromNTWSnmpError(SnmpErrorStatus error)
        {
            return (SnmpErrorType)Enum.Parse(typeof(SnmpErrorType), error.ToString());
        }

        private void ProcessServerStartedEvent()
        {
        }

        #region Disposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path, where disposing is true, calls OnStop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnStop();
            }
        }
        #endregion
    }


    #region data objects
    /// <summary>
    /// Plain holder pairing a listen identifier with a port; both stay settable after construction.
    /// </summary>
    public class SnmpListenArgs
    {
        private string listenID;
        private int port;

        public SnmpListenArgs(string listenID, int port)
        {
            this.listenID = listenID;
            this.port = port;
        }

        public string ListenID
        {
            get
            {
                return listenID;
            }
            set
            {
                listenID = value;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
    }


    /// <summary>
    /// Community arguments for SNMPv1 requests, and the base of SnmpPcArgs. The address
    /// constructors default the community to "public", while the parameterless constructor leaves
    /// it null.
    /// </summary>
    public class Snmpv1Args : BaseSnmpArgs
    {
        private const string defaultCommunityName = "public";

        private string communityName;
        private bool useDefaultJDPort;

        public Snmpv1Args()
        {
            this.useDefaultJDPort = false;
        }

        public Snmpv1Args(
            /* [in] */    AbstractAddress address,
            /* [in] */    SnmpRequestType request)
        {
            this.Address = address;
            this.Type = request;
            this.communityName = defaultCommunityName;
        }

        public Snmpv1Args(
            /* [in] */    AbstractAddress address,
            /* [in] */    SnmpRequestType request,
            /* [in] */    string communityName)
            : this(address, request)
        {
            this.communityName = communityName;
        }

        /// <summary>
        /// Chains through the other constructors: the community is set to the default, then
        /// overwritten, and Port is set last.
        /// </summary>
        public Snmpv1Args(
            /* [in] */    AbstractAddress address,
            /* [in] */    int    port,
            /* [in] */    SnmpRequestType request,
            /* [in] */    string communityName)
            : this(address, request, communityName)
        {
            this.Port = port;
        }

        public string CommunityName
        {
            get
            {
                return communityName;
            }
            set
            {
                communityName = value;
            }
        }


        public bool UseDefaultJDPort
        {
            get
            {
                return useDefaultJDPort;
            }
            set
            {
                useDefaultJDPort = value;
            }
        }


        /// <summary>
        /// The base Clone(args, item) fills the shared request fields for item, then the v1-only
        /// fields are copied from this instance.
        /// </summary>
        public override BaseSnmpArgs Clone(SnmpVar item)
        {
            Snmpv1Args args = new Snmpv1Args();
            args = (Snmpv1Args)this.Clone(args, item);
            args.communityName = this.communityName;
            args.useDefaultJDPort = this.useDefaultJDPort;
            return args;
        }
    }


    /// <summary>
    /// v1 arguments whose OIDs can be rewritten under the redirectorOID prefix plus the address's
    /// JDExPortNumber, and restored afterwards by UnModifyOID.
    /// </summary>
    public class SnmpPcArgs : Snmpv1Args
    {
        public SnmpPcArgs()
        {
        }

        public SnmpPcArgs(
            /* [in] */    AbstractAddress address,
            /* [in] */    SnmpRequestType request)
            : base(address, request)
        {
        }

        public SnmpPcArgs(
            /* [in] */    AbstractAddress address,
            /* [in] */    SnmpRequestType request,
            /* [in] */    string communityName)
            : base(address, request, communityName)
        {
        }

        /// <summary>
        /// Rewrites each redirectable OID in place as redirectorOID, then the port, then the
        /// original OID, joined by dots. OIDs that already start with redirectorOID are skipped, so
        /// a second call does not nest prefixes. Example with port 2: "1.3.6.1.2.1.43.5" becomes
        /// redirectorOID + ".2.1.3.6.1.2.1.43.5".
        /// </summary>
        public void ModifyOID()
        {
            foreach (SnmpVar var in this.Dictionary.Values)
            {
                if (var.Oid.StartsWith(redirectorOID) == false)
                {
                    if (RedirectableOID(var.Oid) == true)
                    {
                        var.Oid = redirectorOID + "." + (int)Address.JDExPortNumber + "." + var.Oid;
                    }
                }
            }
        }

        /// <summary>
        /// The order of the tests decides the answer. The excluded port-count OID is checked before
        /// the broader prefix it falls under. The "1.3.6.1.2.1.43" and "1.3.6.1.2.1.25" prefixes
        /// are checked before "1.3.6.1.2.1", which would otherwise return false for them. Anything
        /// unmatched returns true.
        /// </summary>
        public static bool RedirectableOID(string oid)
        {
            // not redirecting X-port master port count
            if (oid == OID_NP_PORT_NUM_PORTS)
                return false;

            // hp non JD capable printers use TREE_ or 1.3.6.1.4.1.11
            if (oid.StartsWith("TREE_HP") ||
                oid.StartsWith("1.3.6.1.4.1.11"))
                return true;
            // standard printer mibs
            if (oid.StartsWith("TREE_STD") ||
                oid.StartsWith("1.3.6.1.2.1.43"))
                return true;
            if (oid.StartsWith("TREE_RES_MIB")||
                oid.StartsWith("1.3.6.1.2.1.25"))
                return true;
            if (oid.StartsWith("TREE_MIB2") ||
                oid.StartsWith("1.3.6.1.2.1"))
                return false;

            return true;
        }

        public static string UnModifyOID(string oid)
        {
            if (oid.StartsWith(redirectorOID))
            {
                oid = oid.Substring(redirectorOID.Length + 1);
                int iPos = oid.IndexOf('.');
                oid = oid.Substring(iPos + 1);
            }
            return oid;
        }

        private static string redirectorOID = "1.3.6.1.4.1.11.2.3.9.14.1.5";
        private static string OID_NP_PORT_NUM_PORTS = "1.3.6.1.4.1.11.2.4.3.13.1";    // exclude this guy
    }

    /// <summary>
    /// Keyed by each SnmpVar's Oid, so it holds one entry per OID; Add throws on a duplicate, which
    /// is why CopyResults and ParseError remove first. Error holds one status for the whole
    /// request, and RequestArgs holds the args it answered.
    /// </summary>
    public class SnmpResults : KeyedCollection<string, SnmpVar>
    {
        private SnmpErrorType error;
        private BaseSnmpArgs requestArgs;

        protected override string GetKeyForItem(SnmpVar item)
        {
            return item.Oid;
        }

        public SnmpErrorType Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
            }
        }

        public BaseSnmpArgs RequestArgs
        {
            get
            {
                return requestArgs;
            }
            set
            {
                requestArgs = value;
            }
        }

        /// <summary>
        /// Hides the base string indexer. The key is passed through a new SnmpVar and that object's
        /// Oid is used for the lookup. A missing key throws KeyNotFoundException.
        /// </summary>
        public SnmpVar this[string key]
        {
            get
            {
                return base[new SnmpVar(key).Oid];
            }
        }

        /// <summary>
        /// KeyedCollection creates its Dictionary only when the first item is added, so the null
        /// check makes an empty collection return false instead of throwing.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return Dictionary != null && Dictionary.ContainsKey(key);
        }
    }

    /// <summary>
    /// Each trap starts with its own empty SnmpVarCollection. The setter can replace it with any
    /// collection, including null.
    /// </summary>
    public abstract class BaseSnmpTrap
    {
        SnmpVarCollection variableBindings;

        public BaseSnmpTrap()
        {
            this.variableBindings = new SnmpVarCollection();
        }

        public SnmpVarCollection VariableBindings
        {
            get
            {
                return this.variableBindings;
            }
            set
            {
                this.variableBindings = value;
            }
        }
    }


    /// <summary>
    /// Carries the trap identifier as text alongside the inherited variable bindings.
    /// </summary>
    public class SnmpV2cTrap : BaseSnmpTrap
    {
        private string snmpTrap;

        public SnmpV2cTrap()
        {
        }

        public string SnmpTrap
        {
            get
            {
                return this.snmpTrap;
            }
            set
            {
                this.snmpTrap = value;
            }
        }
    }


    /// <summary>
    /// The enterprise OID starts as the HPEnterpriseOid constant. Only derived classes can change
    /// it, because EnterpriseOid is protected.
    /// </summary>
    public class SnmpV1Trap : BaseSnmpTrap
    {
        private const string HPEnterpriseOid = "1.3.6.1.4.1.11";

        private string enterpriseOid;
        private SnmpGenericTrapType genericTrap;
        private int specificTrap;

        public SnmpV1Trap()
        {
            this.enterpriseOid = HPEnterpriseOid;
        }

        public SnmpGenericTrapType GenericTrap
        {
            get
            {
                return this.genericTrap;
            }
            set
            {
                this.genericTrap = value;
            }
        }

        public int SpecificTrap
        {
            get
            {
                return this.specificTrap;
            }
            set
            {
                this.specificTrap = value;
            }
        }

        protected string EnterpriseOid
        {
            get
            {
                return this.enterpriseOid;
            }
            set
            {
                this.enterpriseOid = value;
            }
        }
    }


    #endregion
}

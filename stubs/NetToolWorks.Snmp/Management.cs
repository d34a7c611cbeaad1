/*
 * Stands in for the commercial SNMP library the code was written against.
 * Managers that send one Get or GetNext datagram over UDP and wait for the answer with the same
 * request ID (v1, v2c) or message ID (v3). SNMPv3 managers first discover the agent's engine
 * (RFC 3414 4), then send the request at the security level that the passwords give.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NetToolWorks.Snmp.Management;

namespace NetToolWorks.Snmp
{
    public class SnmpException : Exception
    {
        public SnmpException()
        {
        }

        public SnmpException(string message) : base(message)
        {
        }

        public SnmpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace NetToolWorks.Snmp.Management
{
    public enum SnmpAuthenticationAlgorithm
    {
        MD5,
        SHA
    }

    public enum SnmpPrivacyAlgorithm
    {
        DES,
        AES128
    }

    /// <summary>The v3 context: its name, and its engine ID (null: the discovered engine's).</summary>
    public class SnmpContextInformation
    {
        public string Name { get; set; }

        public byte[] EngineID { get; set; }
    }

    /// <summary>
    /// The agent did not answer in time (SnmpMessage is null), answered with an error-status, or
    /// answered with a Report (SnmpMessage holds the decoded answer).
    /// </summary>
    public class SnmpManagementException : SnmpException
    {
        public SnmpManagementException()
            : base("No response from the SNMP agent")
        {
        }

        public SnmpManagementException(SnmpMessage snmpMessage)
            : base(Describe(snmpMessage))
        {
            SnmpMessage = snmpMessage;
        }

        public SnmpMessage SnmpMessage { get; private set; }

        private static string Describe(SnmpMessage message)
        {
            ResponsePdu response = message.PDU as ResponsePdu;
            if (response != null)
            {
                return "SNMP error " + response.ErrorStatus + " at index " + response.ErrorIndex;
            }
            SnmpVariable first = message.PDU.Variables[0];
            return "SNMP report " + (first == null ? string.Empty : first.ObjectIdentifier);
        }
    }

    public interface IManager : IDisposable
    {
        /// <summary>Gets the OIDs from the agent; timeout in milliseconds.</summary>
        SnmpVariableCollection Get(string ipAddress, int port, string[] oids, int timeout);

        /// <summary>Gets the successor of each OID from the agent; timeout in milliseconds.</summary>
        SnmpVariableCollection GetNext(string ipAddress, int port, string[] oids, int timeout);
    }

    public class ManagerFactory
    {
        public IManager GetVersion1Manager(string community)
        {
            return new CommunityManager(0, community);
        }

        public IManager GetVersion2CManager(string community)
        {
            return new CommunityManager(1, community);
        }

        public IManager GetVersion3Manager(string userName, string authPassword, SnmpAuthenticationAlgorithm authAlgorithm,
            string privPassword, SnmpPrivacyAlgorithm privAlgorithm, SnmpContextInformation context)
        {
            return new UserManager(new Usm(userName, authPassword, authAlgorithm, privPassword, privAlgorithm), context);
        }
    }

    internal abstract class Manager : IManager
    {
        private const int DefaultTimeout = 1000;
        private readonly byte[] buffer = new byte[65536];
        private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        public SnmpVariableCollection Get(string ipAddress, int port, string[] oids, int timeout)
        {
            return Request(new GetPdu(), ipAddress, port, oids, timeout);
        }

        public SnmpVariableCollection GetNext(string ipAddress, int port, string[] oids, int timeout)
        {
            return Request(new GetNextPdu(), ipAddress, port, oids, timeout);
        }

        public void Dispose()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>Sends the PDU as this manager's version and returns the matching answer.</summary>
        protected abstract SnmpMessage Exchange(PduBase pdu, IPEndPoint agent, int timeout);

        /// <summary>
        /// Sends one datagram and returns the first decodable answer that matches; other datagrams
        /// are dropped. Throws SnmpManagementException without a message when the time runs out.
        /// </summary>
        protected SnmpMessage SendAndReceive(SnmpMessage request, IPEndPoint agent, int timeout, Usm security, Func<SnmpMessage, bool> matches)
        {
            try
            {
                socket.SendTo(request.Encode(), agent);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (true)
                {
                    int left = (int)Math.Ceiling((deadline - DateTime.UtcNow).TotalMilliseconds);
                    if (left <= 0 || !socket.Poll(left * 1000, SelectMode.SelectRead))
                    {
                        throw new SnmpManagementException();
                    }
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int length;
                    try
                    {
                        length = socket.ReceiveFrom(buffer, ref sender);
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        continue;
                    }
                    SnmpMessage answer;
                    try
                    {
                        answer = SnmpMessage.Decode(Ber.Slice(buffer, 0, length), security);
                    }
                    catch (SnmpException)
                    {
                        continue;
                    }
                    if (answer != null && matches(answer))
                    {
                        return answer;
                    }
                }
            }
            catch (SocketException e)
            {
                throw new SnmpException("SNMP socket error: " + e.Message, e);
            }
        }

        private SnmpVariableCollection Request(PduBase pdu, string ipAddress, int port, string[] oids, int timeout)
        {
            if (oids == null)
            {
                throw new ArgumentNullException("oids");
            }
            if (socket == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            foreach (string oid in oids)
            {
                pdu.Variables.Add(new SnmpNullVariable(oid, SnmpVariableType.Null));
            }
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address))
            {
                address = Array.Find(Dns.GetHostAddresses(ipAddress), a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address == null)
                {
                    throw new SnmpException("No IPv4 address for " + ipAddress);
                }
            }
            SnmpMessage answer = Exchange(pdu, new IPEndPoint(address, port), timeout > 0 ? timeout : DefaultTimeout);
            ResponsePdu response = answer.PDU as ResponsePdu;
            if (response == null || response.ErrorStatus != SnmpErrorStatus.NO_ERROR)
            {
                throw new SnmpManagementException(answer);
            }
            return response.Variables;
        }
    }

    internal sealed class CommunityManager : Manager
    {
        private readonly int version;
        private readonly string community;

        internal CommunityManager(int version, string community)
        {
            this.version = version;
            this.community = community;
        }

        protected override SnmpMessage Exchange(PduBase pdu, IPEndPoint agent, int timeout)
        {
            pdu.RequestID = PduBase.NextId();
            SnmpMessage request = (version == 0)
                ? (SnmpMessage)new SnmpVersion1 { Community = community, PDU = pdu }
                : new SnmpVersion2C { Community = community, PDU = pdu };
            return SendAndReceive(request, agent, timeout, null,
                answer => answer.GetType() == request.GetType() && answer.PDU.RequestID == pdu.RequestID);
        }
    }

    internal sealed class UserManager : Manager
    {
        private const string NotInTimeWindowsOid = "1.3.6.1.6.3.15.1.1.2.0";
        private readonly Usm security;
        private readonly SnmpContextInformation context;
        private byte[] engineId;
        private int engineBoots;
        private int engineTime;
        private DateTime engineTimeTaken;

        internal UserManager(Usm security, SnmpContextInformation context)
        {
            this.security = security;
            this.context = context ?? new SnmpContextInformation();
        }

        protected override SnmpMessage Exchange(PduBase pdu, IPEndPoint agent, int timeout)
        {
            if (engineId == null)
            {
                Discover(agent, timeout);
            }
            SnmpVersion3 answer = Send(pdu, agent, timeout);
            // An authenticated notInTimeWindows report carries the engine's clock: resend once with it.
            if (answer.PDU is ReportPdu && (answer.Flags & SnmpVersion3.Authenticated) != 0
                && answer.PDU.Variables[0] != null && answer.PDU.Variables[0].ObjectIdentifier == NotInTimeWindowsOid)
            {
                SetClock(answer);
                answer = Send(pdu, agent, timeout);
            }
            return answer;
        }

        private void Discover(IPEndPoint agent, int timeout)
        {
            SnmpVersion3 request = new SnmpVersion3 { PDU = new GetPdu { RequestID = PduBase.NextId() } };
            SnmpVersion3 answer = (SnmpVersion3)SendAndReceive(request, agent, timeout, null,
                message => message is SnmpVersion3 && ((SnmpVersion3)message).MessageId == request.MessageId);
            if (!(answer.PDU is ReportPdu) || answer.EngineId.Length == 0)
            {
                throw new SnmpManagementException(answer);
            }
            engineId = answer.EngineId;
            SetClock(answer);
            security.Localize(engineId);
        }

        private void SetClock(SnmpVersion3 answer)
        {
            engineBoots = answer.EngineBoots;
            engineTime = answer.EngineTime;
            engineTimeTaken = DateTime.UtcNow;
        }

        private SnmpVersion3 Send(PduBase pdu, IPEndPoint agent, int timeout)
        {
            pdu.RequestID = PduBase.NextId();
            SnmpVersion3 request = new SnmpVersion3
            {
                PDU = pdu,
                Flags = (byte)(SnmpVersion3.Reportable | security.Level),
                EngineId = engineId,
                EngineBoots = engineBoots,
                EngineTime = engineTime + (int)(DateTime.UtcNow - engineTimeTaken).TotalSeconds,
                UserName = security.UserName,
                ContextEngineId = context.EngineID ?? engineId,
                ContextName = context.Name ?? string.Empty,
                Security = security
            };
            // A Response must come at the requested security level; a Report may come at a lower one.
            return (SnmpVersion3)SendAndReceive(request, agent, timeout, security, message =>
            {
                SnmpVersion3 answer = message as SnmpVersion3;
                return answer != null && answer.MessageId == request.MessageId
                    && (answer.PDU is ReportPdu || (answer.Flags & 3) == security.Level);
            });
        }
    }
}

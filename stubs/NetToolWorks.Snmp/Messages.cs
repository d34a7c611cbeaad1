/*
 * Stands in for the commercial SNMP library the code was written against.
 * PDUs (RFC 3416) and the messages that carry them: community-based v1 (RFC 1157) and v2c
 * (RFC 1901), and v3 with the User-based Security Model (RFC 3412, 3414).
 */
using System;
using System.Text;
using System.Threading;

namespace NetToolWorks.Snmp
{
    /// <summary>error-status values of RFC 3416 (v1 uses 0 to 5).</summary>
    public enum SnmpErrorStatus
    {
        NO_ERROR = 0,
        TOO_BIG = 1,
        NO_SUCH_NAME = 2,
        BAD_VALUE = 3,
        READ_ONLY = 4,
        GEN_ERR = 5,
        NO_ACCESS = 6,
        WRONG_TYPE = 7,
        WRONG_LENGTH = 8,
        WRONG_ENCODING = 9,
        WRONG_VALUE = 10,
        NO_CREATION = 11,
        INCONSISTENT_VALUE = 12,
        RESOURCE_UNAVAILABLE = 13,
        COMMIT_FAILED = 14,
        UNDO_FAILED = 15,
        AUTH_ERROR = 16,
        NOT_WRITABLE = 17,
        INCONSISTENT_NAME = 18
    }

    /// <summary>generic-trap values of an SNMPv1 Trap-PDU (RFC 1157).</summary>
    public enum SnmpGenericTrapType
    {
        ColdStart = 0,
        WarmStart = 1,
        LinkDown = 2,
        LinkUp = 3,
        AuthenticationFailure = 4,
        EgpNeighborLoss = 5,
        EnterpriseSpecific = 6
    }

    public abstract class PduBase
    {
        private readonly SnmpVariableCollection variables = new SnmpVariableCollection();

        internal PduBase()
        {
        }

        public int RequestID { get; set; }

        public SnmpVariableCollection Variables
        {
            get { return variables; }
        }

        internal abstract byte Tag { get; }

        internal int Status { get; private set; }

        internal int Index { get; private set; }

        internal byte[] Encode()
        {
            byte[][] bindings = new byte[variables.Count][];
            for (int i = 0; i < bindings.Length; i++)
            {
                bindings[i] = variables[i].Encode();
            }
            return Ber.Constructed(Tag, Ber.Int(RequestID), Ber.Int(0), Ber.Int(0),
                Ber.Constructed(Ber.Sequence, bindings));
        }

        internal static PduBase Decode(BerReader message)
        {
            byte tag;
            BerReader content = message.Read(out tag);
            PduBase pdu;
            switch (tag)
            {
                case 0xA2: pdu = new ResponsePdu(); break;
                case 0xA8: pdu = new ReportPdu(); break;
                default: throw new SnmpException(string.Format("Unexpected PDU type 0x{0:X2}", tag));
            }
            pdu.RequestID = (int)content.ReadInteger();
            pdu.Status = (int)content.ReadInteger();
            pdu.Index = (int)content.ReadInteger();
            BerReader list = content.Read(Ber.Sequence);
            while (!list.AtEnd)
            {
                pdu.Variables.Add(SnmpVariable.Decode(list.Read(Ber.Sequence)));
            }
            return pdu;
        }

        /// <summary>Request IDs and v3 message IDs: positive, distinct within the process.</summary>
        internal static int NextId()
        {
            return Interlocked.Increment(ref lastId) & 0x7FFFFFFF;
        }

        private static int lastId = new Random().Next();
    }

    public sealed class GetPdu : PduBase
    {
        internal override byte Tag
        {
            get { return 0xA0; }
        }
    }

    internal sealed class GetNextPdu : PduBase
    {
        internal override byte Tag
        {
            get { return 0xA1; }
        }
    }

    public sealed class ResponsePdu : PduBase
    {
        internal ResponsePdu()
        {
        }

        public SnmpErrorStatus ErrorStatus
        {
            get { return (SnmpErrorStatus)Status; }
        }

        /// <summary>1-based index of the failing variable; 0 when none is named.</summary>
        public int ErrorIndex
        {
            get { return Index; }
        }

        internal override byte Tag
        {
            get { return 0xA2; }
        }
    }

    /// <summary>A v3 Report (e.g. unknown engine ID, wrong digest); its first variable names the counter.</summary>
    public sealed class ReportPdu : PduBase
    {
        internal ReportPdu()
        {
        }

        internal override byte Tag
        {
            get { return 0xA8; }
        }
    }

    public abstract class SnmpMessage
    {
        internal SnmpMessage()
        {
        }

        public PduBase PDU { get; set; }

        public abstract byte[] Encode();

        internal byte[] EncodedPdu()
        {
            if (PDU == null)
            {
                throw new SnmpException("The message has no PDU");
            }
            return PDU.Encode();
        }

        /// <summary>
        /// Decodes a received datagram. Returns null for a v3 message that fails authentication or
        /// cannot be decrypted with the given security (which may be null).
        /// </summary>
        internal static SnmpMessage Decode(byte[] data, Usm security)
        {
            BerReader message = new BerReader(data).Read(Ber.Sequence);
            long version = message.ReadInteger();
            if (version == 3)
            {
                return SnmpVersion3.DecodeBody(data, message, security);
            }
            string community = Encoding.UTF8.GetString(message.ReadOctets());
            PduBase pdu = PduBase.Decode(message);
            switch (version)
            {
                case 0: return new SnmpVersion1 { Community = community, PDU = pdu };
                case 1: return new SnmpVersion2C { Community = community, PDU = pdu };
                default: throw new SnmpException("Unsupported SNMP version " + version);
            }
        }

        internal static byte[] EncodeCommunity(int version, string community, byte[] pdu)
        {
            return Ber.Constructed(Ber.Sequence, Ber.Int(version), Ber.Octets(community), pdu);
        }
    }

    public sealed class SnmpVersion1 : SnmpMessage
    {
        public string Community { get; set; }

        public override byte[] Encode()
        {
            return EncodeCommunity(0, Community, EncodedPdu());
        }
    }

    public sealed class SnmpVersion2C : SnmpMessage
    {
        public string Community { get; set; }

        public override byte[] Encode()
        {
            return EncodeCommunity(1, Community, EncodedPdu());
        }
    }

    /// <summary>
    /// An SNMPv3 message. As built by callers (only PDU set) it encodes as the engine-discovery
    /// request of RFC 3414 4: reportable, noAuthNoPriv, empty engine ID, user and context.
    /// </summary>
    public sealed class SnmpVersion3 : SnmpMessage
    {
        private const int MaxMessageSize = 65507;
        private const int UsmSecurityModel = 3;

        public SnmpVersion3()
        {
            MessageId = PduBase.NextId();
            Flags = Reportable;
            EngineId = new byte[0];
            UserName = string.Empty;
            ContextEngineId = new byte[0];
            ContextName = string.Empty;
        }

        internal const byte Authenticated = 0x01;
        internal const byte Private = 0x02;
        internal const byte Reportable = 0x04;

        internal int MessageId { get; set; }
        internal byte Flags { get; set; }
        internal byte[] EngineId { get; set; }
        internal int EngineBoots { get; set; }
        internal int EngineTime { get; set; }
        internal string UserName { get; set; }
        internal byte[] ContextEngineId { get; set; }
        internal string ContextName { get; set; }

        /// <summary>Keys for the Authenticated and Private flags; null for noAuthNoPriv.</summary>
        internal Usm Security { get; set; }

        public override byte[] Encode()
        {
            byte[] scopedPdu = Ber.Constructed(Ber.Sequence, Ber.Octets(ContextEngineId), Ber.Octets(ContextName), EncodedPdu());
            byte[] salt = new byte[0];
            byte[] data = (Flags & Private) != 0
                ? Ber.Octets(Security.Encrypt(scopedPdu, EngineBoots, EngineTime, out salt))
                : scopedPdu;
            bool authenticated = (Flags & Authenticated) != 0;
            byte[] privParameters = Ber.Octets(salt);
            byte[] securityParameters = Ber.Constructed(Ber.Sequence, Ber.Octets(EngineId), Ber.Int(EngineBoots),
                Ber.Int(EngineTime), Ber.Octets(UserName), Ber.Octets(new byte[authenticated ? 12 : 0]), privParameters);
            byte[] message = Ber.Constructed(Ber.Sequence, Ber.Int(3),
                Ber.Constructed(Ber.Sequence, Ber.Int(MessageId), Ber.Int(MaxMessageSize), Ber.Octets(new[] { Flags }), Ber.Int(UsmSecurityModel)),
                Ber.Octets(securityParameters), data);
            if (authenticated)
            {
                // The 12 zero bytes of msgAuthenticationParameters sit just before privParameters and the data.
                Security.Sign(message, message.Length - data.Length - privParameters.Length - 12);
            }
            return message;
        }

        internal static SnmpVersion3 DecodeBody(byte[] raw, BerReader message, Usm security)
        {
            SnmpVersion3 result = new SnmpVersion3();
            BerReader header = message.Read(Ber.Sequence);
            result.MessageId = (int)header.ReadInteger();
            header.ReadInteger();
            byte[] flags = header.ReadOctets();
            result.Flags = flags.Length == 1 ? flags[0] : (byte)0;
            if (header.ReadInteger() != UsmSecurityModel)
            {
                return null;
            }
            BerReader usm = message.Read(Ber.OctetString).Read(Ber.Sequence);
            result.EngineId = usm.ReadOctets();
            result.EngineBoots = (int)usm.ReadInteger();
            result.EngineTime = (int)usm.ReadInteger();
            result.UserName = Encoding.UTF8.GetString(usm.ReadOctets());
            BerReader authParameters = usm.Read(Ber.OctetString);
            byte[] salt = usm.ReadOctets();

            if ((result.Flags & Authenticated) != 0
                && (security == null || !security.Verify(raw, authParameters.Offset, authParameters.Length)))
            {
                return null;
            }
            BerReader scopedPdu;
            if ((result.Flags & Private) != 0)
            {
                if (security == null || !security.Encrypts)
                {
                    return null;
                }
                byte[] plain = security.Decrypt(message.ReadOctets(), salt, result.EngineBoots, result.EngineTime);
                scopedPdu = new BerReader(plain).Read(Ber.Sequence);
            }
            else
            {
                scopedPdu = message.Read(Ber.Sequence);
            }
            result.ContextEngineId = scopedPdu.ReadOctets();
            result.ContextName = Encoding.UTF8.GetString(scopedPdu.ReadOctets());
            result.PDU = PduBase.Decode(scopedPdu);
            return result;
        }
    }
}

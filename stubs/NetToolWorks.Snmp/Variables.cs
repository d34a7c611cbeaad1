/*
 * Stands in for the commercial SNMP library the code was written against.
 * Variable bindings: one class per SMI type that callers create (RFC 2578), the v2c exception
 * values (RFC 3416) as variable types, and the collection a PDU carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace NetToolWorks.Snmp
{
    /// <summary>
    /// Value types of a variable. Member names match the caller's own value-type enum, which maps to
    /// and from this one by name. noSuchObject and undecodable values arrive as Error.
    /// </summary>
    public enum SnmpVariableType
    {
        Null,
        Integer,
        OctetString,
        ObjectIdentifier,
        IPAddress,
        Counter32,
        Gauge32,
        TimeTicks,
        Opaque,
        NSAPAddress,
        Counter64,
        UnsignedInteger,
        NoSuchInstance,
        EndOfMibView,
        Error
    }

    /// <summary>One variable binding: an OID (kept without a leading dot), its type and its value.</summary>
    public abstract class SnmpVariable
    {
        private readonly string objectIdentifier;
        private readonly SnmpVariableType type;
        private readonly object value;

        internal SnmpVariable(string objectIdentifier, SnmpVariableType type, object value)
        {
            this.objectIdentifier = (objectIdentifier ?? string.Empty).TrimStart('.');
            this.type = type;
            this.value = value;
        }

        public string ObjectIdentifier
        {
            get { return objectIdentifier; }
        }

        public SnmpVariableType Type
        {
            get { return type; }
        }

        /// <summary>
        /// INTEGER as int; Counter32, Gauge32, TimeTicks and Unsigned32 as uint; Counter64 as ulong;
        /// OCTET STRING and OBJECT IDENTIFIER as string; IpAddress as IPAddress; Opaque and
        /// NsapAddress as hex text; null for Null and the exception types.
        /// </summary>
        public virtual object GetObjectValue()
        {
            return value;
        }

        internal byte[] Encode()
        {
            // Only Get and GetNext are sent, whose values are always NULL (RFC 3416 4.2.1).
            return Ber.Constructed(Ber.Sequence, Ber.Oid(objectIdentifier), Ber.NullValue());
        }

        internal static SnmpVariable Decode(BerReader binding)
        {
            string oid = binding.Read(Ber.ObjectIdentifier).ToOid();
            byte tag;
            BerReader value = binding.Read(out tag);
            try
            {
                switch (tag)
                {
                    case 0x02: return new SnmpIntegerVariable(oid, checked((int)value.ToInteger()));
                    case 0x04: return SnmpOctetStringVariable.FromBytes(oid, value.ToBytes());
                    case 0x06: return new SnmpObjectIdentifierVariable(oid, value.ToOid());
                    case 0x40: return new SnmpIPAddressVariable(oid, new IPAddress(value.ToBytes()));
                    case 0x41: return new SnmpCounter32Variable(oid, checked((uint)value.ToUnsigned()));
                    case 0x42: return new SnmpGauge32Variable(oid, checked((uint)value.ToUnsigned()));
                    case 0x43: return new SnmpTimeTicksVariable(oid, checked((uint)value.ToUnsigned()));
                    case 0x44: return new SnmpOpaqueVariable(oid, Hex(value.ToBytes()));
                    case 0x45: return new SnmpNSAPVariable(oid, Hex(value.ToBytes()));
                    case 0x46: return new SnmpCounter64Variable(oid, value.ToUnsigned());
                    case 0x47: return new SnmpUnsignedIntegerVariable(oid, checked((uint)value.ToUnsigned()));
                    case 0x05: return new SnmpNullVariable(oid, SnmpVariableType.Null);
                    case 0x81: return new SnmpNullVariable(oid, SnmpVariableType.NoSuchInstance);
                    case 0x82: return new SnmpNullVariable(oid, SnmpVariableType.EndOfMibView);
                    default: return new SnmpNullVariable(oid, SnmpVariableType.Error);
                }
            }
            catch (Exception e) when (e is OverflowException || e is ArgumentException || e is SnmpException)
            {
                return new SnmpNullVariable(oid, SnmpVariableType.Error);
            }
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }

    public sealed class SnmpOctetStringVariable : SnmpVariable
    {
        private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private string text;
        private byte[] bytes;

        public SnmpOctetStringVariable(string objectIdentifier, string value)
            : base(objectIdentifier, SnmpVariableType.OctetString, null)
        {
            Value = value;
            ValueByteArray = Encoding.UTF8.GetBytes(Value);
        }

        /// <summary>The value as text (UTF-8 when the bytes are valid UTF-8, else ISO-8859-1); never null.</summary>
        public string Value
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        /// <summary>The value's raw bytes; never null.</summary>
        public byte[] ValueByteArray
        {
            get { return bytes; }
            set { bytes = value ?? new byte[0]; }
        }

        public override object GetObjectValue()
        {
            return Value;
        }

        internal static SnmpOctetStringVariable FromBytes(string objectIdentifier, byte[] raw)
        {
            SnmpOctetStringVariable variable = new SnmpOctetStringVariable(objectIdentifier, null);
            variable.ValueByteArray = raw;
            try
            {
                variable.Value = StrictUtf8.GetString(raw);
            }
            catch (ArgumentException)
            {
                variable.Value = Latin1.GetString(raw);
            }
            return variable;
        }
    }

    public sealed class SnmpIntegerVariable : SnmpVariable
    {
        public SnmpIntegerVariable(string objectIdentifier, int value)
            : base(objectIdentifier, SnmpVariableType.Integer, value)
        {
        }
    }

    public sealed class SnmpUnsignedIntegerVariable : SnmpVariable
    {
        public SnmpUnsignedIntegerVariable(string objectIdentifier, uint value)
            : base(objectIdentifier, SnmpVariableType.UnsignedInteger, value)
        {
        }
    }

    public sealed class SnmpObjectIdentifierVariable : SnmpVariable
    {
        public SnmpObjectIdentifierVariable(string objectIdentifier, string value)
            : base(objectIdentifier, SnmpVariableType.ObjectIdentifier, value)
        {
        }
    }

    public sealed class SnmpIPAddressVariable : SnmpVariable
    {
        public SnmpIPAddressVariable(string objectIdentifier, IPAddress value)
            : base(objectIdentifier, SnmpVariableType.IPAddress, value)
        {
        }
    }

    public sealed class SnmpTimeTicksVariable : SnmpVariable
    {
        public SnmpTimeTicksVariable(string objectIdentifier, uint value)
            : base(objectIdentifier, SnmpVariableType.TimeTicks, value)
        {
        }
    }

    public sealed class SnmpCounter32Variable : SnmpVariable
    {
        public SnmpCounter32Variable(string objectIdentifier, uint value)
            : base(objectIdentifier, SnmpVariableType.Counter32, value)
        {
        }
    }

    public sealed class SnmpGauge32Variable : SnmpVariable
    {
        public SnmpGauge32Variable(string objectIdentifier, uint value)
            : base(objectIdentifier, SnmpVariableType.Gauge32, value)
        {
        }
    }

    public sealed class SnmpCounter64Variable : SnmpVariable
    {
        public SnmpCounter64Variable(string objectIdentifier, ulong value)
            : base(objectIdentifier, SnmpVariableType.Counter64, value)
        {
        }
    }

    /// <summary>Opaque value, as hex text.</summary>
    public sealed class SnmpOpaqueVariable : SnmpVariable
    {
        public SnmpOpaqueVariable(string objectIdentifier, string value)
            : base(objectIdentifier, SnmpVariableType.Opaque, value)
        {
        }
    }

    /// <summary>NsapAddress value, as hex text.</summary>
    public sealed class SnmpNSAPVariable : SnmpVariable
    {
        public SnmpNSAPVariable(string objectIdentifier, string value)
            : base(objectIdentifier, SnmpVariableType.NSAPAddress, value)
        {
        }
    }

    /// <summary>A binding without a value: the NULL of a request, or an exception in a response.</summary>
    internal sealed class SnmpNullVariable : SnmpVariable
    {
        internal SnmpNullVariable(string objectIdentifier, SnmpVariableType type)
            : base(objectIdentifier, type, null)
        {
        }
    }

    /// <summary>The variable bindings of a PDU, in order. An index past the end reads as null.</summary>
    public sealed class SnmpVariableCollection : IEnumerable<SnmpVariable>
    {
        private readonly List<SnmpVariable> items = new List<SnmpVariable>();

        public int Count
        {
            get { return items.Count; }
        }

        public SnmpVariable this[int index]
        {
            get { return (index >= 0 && index < items.Count) ? items[index] : null; }
        }

        public void Add(SnmpVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            items.Add(variable);
        }

        public IEnumerator<SnmpVariable> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

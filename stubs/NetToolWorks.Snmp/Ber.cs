/*
 * Stands in for the commercial SNMP library the code was written against.
 * The BER (ITU-T X.690) encoder and decoder shared by every SNMP message: definite lengths,
 * INTEGER, OCTET STRING, NULL, OBJECT IDENTIFIER and constructed types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NetToolWorks.Snmp
{
    internal static class Ber
    {
        internal const byte Integer = 0x02;
        internal const byte OctetString = 0x04;
        internal const byte Null = 0x05;
        internal const byte ObjectIdentifier = 0x06;
        internal const byte Sequence = 0x30;

        internal static byte[] Tlv(byte tag, byte[] content)
        {
            List<byte> head = new List<byte> { tag };
            if (content.Length < 0x80)
            {
                head.Add((byte)content.Length);
            }
            else
            {
                List<byte> length = new List<byte>();
                for (int n = content.Length; n > 0; n >>= 8)
                {
                    length.Insert(0, (byte)n);
                }
                head.Add((byte)(0x80 | length.Count));
                head.AddRange(length);
            }
            return Concat(head.ToArray(), content);
        }

        internal static byte[] Constructed(byte tag, params byte[][] parts)
        {
            return Tlv(tag, Concat(parts));
        }

        internal static byte[] Int(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80) && !(value == -1 && bytes[0] >= 0x80));
            return Tlv(Integer, bytes.ToArray());
        }

        internal static byte[] Octets(byte[] value)
        {
            return Tlv(OctetString, value);
        }

        internal static byte[] Octets(string value)
        {
            return Tlv(OctetString, Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        internal static byte[] NullValue()
        {
            return Tlv(Null, new byte[0]);
        }

        /// <summary>Encodes a dotted OID such as "1.3.6.1.2.1.1.1.0" (a leading dot is allowed).</summary>
        internal static byte[] Oid(string oid)
        {
            string[] parts = (oid ?? string.Empty).TrimStart('.').Split('.');
            uint[] ids = new uint[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!uint.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out ids[i]))
                {
                    throw new SnmpException("Invalid object identifier: " + oid);
                }
            }
            if (ids.Length < 2 || ids[0] > 2 || (ids[0] < 2 && ids[1] >= 40))
            {
                throw new SnmpException("Invalid object identifier: " + oid);
            }
            List<byte> body = new List<byte>();
            for (int i = 1; i < ids.Length; i++)
            {
                ulong id = (i == 1) ? ids[0] * 40UL + ids[1] : ids[i];
                int at = body.Count;
                body.Add((byte)(id & 0x7F));
                while ((id >>= 7) > 0)
                {
                    body.Insert(at, (byte)(0x80 | (id & 0x7F)));
                }
            }
            return Tlv(ObjectIdentifier, body.ToArray());
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            int length = 0;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }
            byte[] result = new byte[length];
            int at = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, result, at, part.Length);
                at += part.Length;
            }
            return result;
        }

        internal static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        internal static byte[] BigEndian(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }

    /// <summary>
    /// Reads TLVs from a window of one byte array. The content of a TLV is returned as a reader over
    /// the same array, so Offset stays an absolute position (used to check a message's HMAC).
    /// </summary>
    internal sealed class BerReader
    {
        private readonly byte[] data;
        private readonly int start;
        private readonly int end;
        private int position;

        internal BerReader(byte[] data) : this(data, 0, data.Length)
        {
        }

        private BerReader(byte[] data, int start, int end)
        {
            this.data = data;
            this.start = start;
            this.end = end;
            this.position = start;
        }

        internal int Offset
        {
            get { return start; }
        }

        internal int Length
        {
            get { return end - start; }
        }

        internal bool AtEnd
        {
            get { return position >= end; }
        }

        internal BerReader Read(out byte tag)
        {
            if (end - position < 2)
            {
                throw new SnmpException("Truncated BER data");
            }
            tag = data[position++];
            int length = data[position++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                if (count == 0 || count > 3 || end - position < count)
                {
                    throw new SnmpException("Unsupported BER length");
                }
                length = 0;
                while (count-- > 0)
                {
                    length = (length << 8) | data[position++];
                }
            }
            if (length > end - position)
            {
                throw new SnmpException("Truncated BER data");
            }
            BerReader content = new BerReader(data, position, position + length);
            position += length;
            return content;
        }

        internal BerReader Read(byte expectedTag)
        {
            byte tag;
            BerReader content = Read(out tag);
            if (tag != expectedTag)
            {
                throw new SnmpException(string.Format("Expected BER tag 0x{0:X2}, found 0x{1:X2}", expectedTag, tag));
            }
            return content;
        }

        internal long ReadInteger()
        {
            return Read(Ber.Integer).ToInteger();
        }

        internal byte[] ReadOctets()
        {
            return Read(Ber.OctetString).ToBytes();
        }

        internal byte[] ToBytes()
        {
            return Ber.Slice(data, start, end - start);
        }

        internal long ToInteger()
        {
            if (Length == 0 || Length > 8)
            {
                throw new SnmpException("Invalid BER integer");
            }
            long value = (sbyte)data[start];
            for (int i = start + 1; i < end; i++)
            {
                value = (value << 8) | data[i];
            }
            return value;
        }

        internal ulong ToUnsigned()
        {
            if (Length == 0 || Length > 9)
            {
                throw new SnmpException("Invalid BER unsigned integer");
            }
            ulong value = 0;
            for (int i = start; i < end; i++)
            {
                value = (value << 8) | data[i];
            }
            return value;
        }

        internal string ToOid()
        {
            StringBuilder text = new StringBuilder();
            ulong id = 0;
            for (int i = start; i < end; i++)
            {
                id = (id << 7) | (uint)(data[i] & 0x7F);
                if ((data[i] & 0x80) != 0)
                {
                    continue;
                }
                if (text.Length == 0)
                {
                    ulong first = (id < 40) ? 0UL : (id < 80) ? 1UL : 2UL;
                    text.Append(first).Append('.').Append(id - 40 * first);
                }
                else
                {
                    text.Append('.').Append(id);
                }
                id = 0;
            }
            return text.ToString();
        }
    }
}

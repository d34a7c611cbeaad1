/*
 * Represents one SNMP variable binding (an OID, a value type, a value, its raw bytes and an error
 * status) and converts octet-string text to and from bytes. OIDs given to the constructors and to
 * the Oid setter are normalized by SubstituteOidMacros, which either strips a leading dot or
 * expands TREE_ names into numeric prefixes. The Auto conversions read the first two bytes or
 * characters as a code page to choose a decoder. The Convert helpers add or strip a two-unit
 * prefix on request. Every string result is cut at its first null character.
 */
using System;
using System.Text;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
	public class SnmpVar
	{
		private SnmpErrorType error;
		private string oid;
		private SnmpValueType type;
		private object value;
		/// <summary>
		/// This stays null when the four-argument constructor gets neither bytes nor a string
		/// value, and the shorter constructors never set it.
		/// </summary>
		private byte[] valueBytes;

		/// <summary>
		/// Shared by every public constructor through this(), so error starts as NoError and type
		/// starts as Null unless they are overwritten.
		/// </summary>
		private SnmpVar()
		{
			this.oid   = null;
			this.error = SnmpErrorType.NoError;
			this.type  = SnmpValueType.Null;
			this.value = null;
		}

        public SnmpVar(string oid)
            : this()
        {
            this.oid = this.SubstituteOidMacros(oid);
        }

        public SnmpVar(string oid, SnmpErrorType error)
            : this()
        {
            this.oid = this.SubstituteOidMacros(oid);
            this.error = error;
        }

        public SnmpVar(string oid, SnmpValueType type, object value)
            : this(oid, type, value, null)
        {
        }

        public SnmpVar(string oid, SnmpValueType type, object value, byte[] valueBytes)
            : this()
        {
            this.oid = this.SubstituteOidMacros(oid);
            this.type = type;
            this.value = value;
            // Bytes the caller supplies win; otherwise they are derived from a string value by
            // looking at its first two characters.
            if (valueBytes != null)
            {
                this.valueBytes = valueBytes;
            }
            else
            {
                // A non-string value, such as a boxed integer, fails the as-cast and leaves
                // valueBytes null.
                string val = value as string;
                if ((val != null) && (val is System.String))
                {
                    // addHPBytes is false here because the two prefix characters are already in
                    // val and are encoded along with the rest.
                    if (val.StartsWith("\x01\x15"))
                    {
                        // Roman8 string with IXVEVO bytes already in place
                        this.valueBytes = ConvertStringToRoman8OctetString(val, false);
                    }
                    else if (val.StartsWith("ýè"))
                    {
                        // UTF7 string with IXVEVO bytes: encode the text after them and put them back.
                        this.valueBytes = ConvertUTF7StringToBytes(val.Substring(2), true);
                    }
                    else
                    {
                        // assume UTF8 with no IXVEVO bytes
                        this.valueBytes = ConvertUTF8StringToBytes(val, false);
                    }
                }
            }
        }

		/// <summary>
		/// Gets/Sets error type
		/// </summary>
		public SnmpErrorType Error
		{
			get { return error; }
			set { error = value; }
		}

		/// <summary>
		/// Gets/Sets OID identifier, e.g. "1.2.3.4.5.6"
		/// </summary>
		public string Oid
		{
			get { return oid; }
			// Normalizing in the setter too keeps Oid consistent with the constructors, which
			// SnmpVarCollection relies on for its keys.
			set { oid = this.SubstituteOidMacros(value); }
		}

		/// <summary>
		/// Gets/Sets OID value type, e.g. Null, Integer, 
		/// OctetString
		/// </summary>
		public SnmpValueType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// Gets/Sets the value of the OID. converted according
        /// to type
		/// </summary>
		public object Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Gets/Sets the value of the OID as a byte array.
		/// </summary>
        public byte[] ValueBytes
        {
            get { return this.valueBytes; }
            set { this.valueBytes = value; }
        }

        /// <summary>
        /// Automatically convert based on the first two bytes of the array (codepage)
        /// </summary>
        public static string AutoConvertBytesToString(byte[] bytes, bool removeHPBytes)
        {
            string s = string.Empty;
            Encoding encoding = null;

            // An array of two bytes or fewer returns an empty string, so a payload holding only
            // the prefix decodes to nothing. A null array throws NullReferenceException here.
            if (bytes.Length <= 2)
            {
                return s;
            }

            // Checked before the code-page path, so this pair never reaches Encoding.GetEncoding.
            if (bytes[0] == 1 && bytes[1] == 21)
            {
                // Roman8Hack COID=0
                encoding = IXVEVO.Imaging.Wjp.Communication.Text.HPRoman8Encoding.GetEncoding("HPRoman8-printer0");
            }
            else
            {
                // The first byte is the high half of the code page: bytes 0x00, 0x6A give
                // 0*256+106 = 106.
                int codepage = (bytes[0] * 256) + bytes[1];
                try
                {
                    encoding = Encoding.GetEncoding(codepage);
                }
                catch (Exception)
                {
                    // The assignment above is the only thing that can throw, so encoding is still
                    // null here and the fallback always runs when GetEncoding fails.
                    if (encoding == null)
                    {
                        if (bytes[0] == 0xFD && bytes[1] == 0xE8)
                        {
                            encoding = Encoding.UTF7;
                        }
                        else
                        {
                            encoding = Encoding.UTF8;
                        }
                    }
                }
            }

            // Without removal, the two prefix bytes are decoded as characters in front of the
            // text.
            if (removeHPBytes)
            {
                // remove the first two bytes
                s = encoding.GetString(bytes, 2, bytes.Length-2);
            }
            else
            {
                s = encoding.GetString(bytes);
            }
            return TrimNullCharacter(s);
        }
        /// <summary>
        /// Treats each character of snmpString as one byte value. The first two characters pick the
        /// encoding in the same way as in AutoConvertBytesToString, and the text is then
        /// round-tripped through that encoding into UTF-8.
        /// </summary>
        public static string AutoConvertEncodedStringToString(string snmpString, bool removeHPBytes)
        {
            string s = string.Empty;
            Encoding encoding = null;

            if (snmpString.Length <= 2)
            {
                return s;
            }

            if (snmpString.StartsWith("\x01\x15"))
            {
                // Roman8Hack COID=0
                encoding = IXVEVO.Imaging.Wjp.Communication.Text.HPRoman8Encoding.GetEncoding("HPRoman8-printer0");
            }
            else
            {
                // Character codes stand in for bytes here: characters U+0001 and U+0000 would give
                // 1*256+0 = 256.
                int codepage = (snmpString[0] * 256) + snmpString[1];
                try
                {
                    encoding = Encoding.GetEncoding(codepage);
                }
                catch (Exception)
                {
                    // use UTF8 by default
                    if (encoding == null)
                    {
                        if (snmpString.StartsWith("ýè"))
                        {
                            encoding = Encoding.UTF7;
                        }
                        else
                        {
                            encoding = Encoding.UTF8;
                        }
                    }
                }
            }

            byte[] bytes;

            if (removeHPBytes)
            {
                // Strips two characters before encoding, not two encoded bytes.
                bytes = encoding.GetBytes(snmpString.Substring(2));
            }
            else
            {
                bytes = encoding.GetBytes(snmpString);
            }

            byte[] converted = Encoding.Convert(encoding, Encoding.UTF8, bytes);

            s = Encoding.UTF8.GetString(converted);
            return TrimNullCharacter(s);
        }
        /// <summary>
        /// Same round trip as AutoConvertEncodedStringToString, but the encoding is always the
        /// Roman8 one, whatever the first two characters are.
        /// </summary>
        public static string ConvertRoman8OctetStringToString(string snmpString, bool removeHPBytes)
        {
            Encoding encoding = IXVEVO.Imaging.Wjp.Communication.Text.HPRoman8Encoding.GetEncoding("HPRoman8-printer0");
            byte[] bytes;
            
            if (removeHPBytes)
            {
                bytes = encoding.GetBytes(snmpString.Substring(2));
            }
            else
            {
                bytes = encoding.GetBytes(snmpString);
            }

            byte[] converted = Encoding.Convert(encoding, Encoding.UTF8, bytes);

            string s = Encoding.UTF8.GetString(converted);
            return TrimNullCharacter(s);
        }
        public static string ConvertRoman8OctetStringToString(byte[] byteArray, bool removeHPBytes)
        {
            Encoding encoding = IXVEVO.Imaging.Wjp.Communication.Text.HPRoman8Encoding.GetEncoding("HPRoman8-printer0");

            // The whole array is converted first, so any prefix bytes are converted along with the
            // text.
            byte[] converted = Encoding.Convert(encoding, Encoding.UTF8, byteArray);

            // The offset is applied to the converted UTF-8 bytes. If they number fewer than two,
            // for example 1 byte (length 1-2 = -1), the whole array is decoded instead of
            // throwing. Exactly two bytes gives an empty string.
            int offset = 0;
            int length = converted.Length;
            if (removeHPBytes)
            {
                offset = 2;
                length -= 2;
                if (length < 0)
                {
                    offset = 0;
                    length = converted.Length;
                }
            }
            string s = Encoding.UTF8.GetString(converted, offset, length);
            return TrimNullCharacter(s);
        }
        public static byte[] ConvertStringToRoman8OctetString(string unicodeString, bool addHPBytes)
        {
            Encoding encoding = IXVEVO.Imaging.Wjp.Communication.Text.HPRoman8Encoding.GetEncoding("HPRoman8-printer0");
            byte[] unicodeBytes;
            if (addHPBytes)
            {
                // The prefix is added as text before conversion, so it goes through the Roman8
                // encoder like the other characters.
                unicodeBytes = Encoding.UTF8.GetBytes("\x01\x15" + unicodeString);
            }
            else
            {
                unicodeBytes = Encoding.UTF8.GetBytes(unicodeString);
            }

            return Encoding.Convert(Encoding.UTF8, encoding, unicodeBytes);
        }
        /// <summary>
        /// Only the optional prefix characters are added; the output is otherwise plain UTF-8
        /// bytes.
        /// </summary>
        public static byte[] ConvertUTF8StringToBytes(string uString, bool addHPBytes)
        {
            byte[] uBytes;
            if (addHPBytes)
            {
                uBytes = Encoding.UTF8.GetBytes("\x01\x15" + uString);
            }
            else
            {
                uBytes = Encoding.UTF8.GetBytes(uString);
            }

            return uBytes;
        }
        public static string ConvertBytesToUTF8String(byte[] bytes, bool removeHPBytes)
        {
            string s = string.Empty;
            if (removeHPBytes)
            {
                // Needs at least two bytes: with fewer, the count is negative and GetString throws
                // ArgumentOutOfRangeException.
                s = Encoding.UTF8.GetString(bytes, 2, bytes.Length - 2);
            }
            else
            {
                s = Encoding.UTF8.GetString(bytes);
            }
            return TrimNullCharacter(s);
        }
        public static byte[] ConvertUTF7StringToBytes(string uString, bool addHPBytes)
        {
            byte[] uBytes;
            if (addHPBytes)
            {
                // the marker is the two bytes 0xFD 0xE8 (code page 65000), not UTF7 text
                byte[] textBytes = Encoding.UTF7.GetBytes(uString);
                // Two slots are reserved for the marker ahead of the encoded text: "ab" is 2 UTF-7
                // bytes, giving a 4-byte array.
                uBytes = new byte[textBytes.Length + 2];
                uBytes[0] = 0xFD;
                uBytes[1] = 0xE8;
                textBytes.CopyTo(uBytes, 2);
            }
            else
            {
                uBytes = Encoding.UTF7.GetBytes(uString);
            }

            return uBytes;
        }
        public static string ConvertBytesToUTF7String(byte[] bytes, bool removeHPBytes)
        {
            string s = string.Empty;
            if (removeHPBytes)
            {
                // As with the UTF-8 version, fewer than two bytes makes the count negative and
                // throws.
                s = Encoding.UTF7.GetString(bytes, 2, bytes.Length - 2);
            }
            else
            {
                s = Encoding.UTF7.GetString(bytes);
            }
            return TrimNullCharacter(s);
        }
        private static string TrimNullCharacter(string encodedString)
        {
            // Cuts at the first null character, not only at trailing ones: "ABC\0\0" becomes
            // "ABC", and "\0ABC" becomes an empty string.
            int firstNullCharPos = encodedString.IndexOf('\0');
            if (firstNullCharPos >= 0)
            {
                encodedString = encodedString.Substring(0, firstNullCharPos);
            }
            return encodedString;
        }

        private string SubstituteOidMacros(string oid)
        {
            string _oid = oid;

            // An OID with a leading dot is returned without macro expansion: ".1.3.6" becomes
            // "1.3.6", and ".TREE_MIB2" stays "TREE_MIB2". A null oid throws
            // NullReferenceException here.
            if (oid.Length > 0 && oid[0] == '.')
            {
                return oid.Substring(1);
            }
            
            // Each name is replaced wherever it appears, so "TREE_STD.5.1" becomes
            // "1.3.6.1.2.1.43.5.1".
            _oid = _oid.Replace("TREE_MIB2"           , "1.3.6.1.2.1");
            _oid = _oid.Replace("TREE_RES"            , "1.3.6.1.2.1.25");
            _oid = _oid.Replace("TREE_STD"            , "1.3.6.1.2.1.43");
            _oid = _oid.Replace("TREE_HP"             , "1.3.6.1.4.1.11");
            _oid = _oid.Replace("TREE_PML"            , "1.3.6.1.4.1.11.2.3.9.4.2");
            _oid = _oid.Replace("TREE_SCANNER"        , "1.3.6.1.4.1.11.2.3.9.5");
            _oid = _oid.Replace("TREE_802DOT11"       , "1.2.840.10036");
            _oid = _oid.Replace("TREE_SNMPV2"         , "1.3.6.1.6");
            _oid = _oid.Replace("TREE_IC"             , "1.3.6.1.4.1.2699.1.3");
            // This must come before TREE_VENDOR1. Otherwise "TREE_VENDOR1_EXT" would turn into
            // "1.3.6.1.4.1.1602_EXT".
            _oid = _oid.Replace("TREE_VENDOR1_EXT"    , "1.3.6.1.4.1.1602.1.11");
            _oid = _oid.Replace("TREE_VENDOR1"        , "1.3.6.1.4.1.1602");
            return _oid;
        }
	}
}

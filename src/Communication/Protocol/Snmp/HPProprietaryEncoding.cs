/*
 * Picks a text encoding from the first two bytes of a byte array by looking them up in a fixed
 * table keyed by their hex text. IsProprietaryEncoding reports whether those bytes are a key, and
 * GetWindowsEncoding returns the mapped encoding or falls back to Encoding.Default.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    public class HPProprietaryEncoding
    {
        /*
                       MS Windows encoding name/codepage
                       28592 - Latin 2
                       28599 - Latin 5
                       28595 - Latin/Cyrillic
                       65001 - UTF-8
                       UTF-16 - Unicode (in MS .Net this is an alias for "Unicode" because Microsoft now calls it "UTF-16".)
             */

        private const string Latin2Bytes = "00-4E",
                             Latin5Bytes = "00-AE",
                             LatinCyrillicBytes = "01-4E",
                             Utf8Bytes = "FD-E8",
                             USUnicodeBytes = "02-4E",
                             Kana8Bytes = "01-0B",
                             OEBytes = "00-0E",
                             Roman8Bytes = "01-15";



        /// <summary>
        /// Keys are in BitConverter.ToString form, two uppercase hex bytes joined by a hyphen, and
        /// several keys map to Encoding.Default.
        /// </summary>
        private static readonly Dictionary<string, Encoding> encodingBytesToWindowsEncoding =
            new Dictionary<string, Encoding>
            {
                { Kana8Bytes, System.Text.Encoding.Default },
                { Latin2Bytes, Encoding.GetEncoding(28592) },
                { Latin5Bytes, Encoding.GetEncoding(28599) },
                { LatinCyrillicBytes, Encoding.GetEncoding(28595) },
                { OEBytes, Encoding.Default },
                { Roman8Bytes, Encoding.Default },
                { USUnicodeBytes, Encoding.Unicode },
                { Utf8Bytes, Encoding.UTF8 }
            };

        public HPProprietaryEncoding()
        {
        }

        public static bool IsProprietaryEncoding(byte[] bytes)
        {
            // The length check runs first, so an array shorter than two bytes returns false and
            // ToString is never asked to read past its end.
            return (bytes.Length >= 2) &&
                     encodingBytesToWindowsEncoding.ContainsKey(BitConverter.ToString(bytes, 0, 2));
        }

        public static Encoding GetWindowsEncoding(byte[] bytes)
        {
            Encoding encoding = System.Text.Encoding.Default;
            if ((bytes.Length >= 2) &&
                !encodingBytesToWindowsEncoding.TryGetValue(BitConverter.ToString(bytes, 0, 2),
                    out encoding))
            {
                // A failed TryGetValue leaves encoding null, so the default is restored here,
                // while arrays under two bytes skip the lookup and keep the initial default.
                encoding = Encoding.Default;
            }
            return encoding;
        }
    }
}

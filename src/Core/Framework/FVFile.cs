/*
 * Holds a file name, a directory and an MD5 value. The hash is kept as raw bytes and converted to
 * and from Base64 text by the string constructor and by MD5String.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    public class FVFile
    {
        public FVFile()
        {
        }

        public FVFile(string filename, string directory, byte[] md5)
        {
            this.filename = filename;
            this.directory = directory;
            this.md5 = md5;
        }

        public FVFile(string filename, string directory, string md5)
        {
            this.filename = filename;
            this.directory = directory;
            this.md5 = StringToByteArray(md5);
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }
        private string filename;

        public string Directory
        {
            get { return directory; }
            set { directory = value; }
        }
        private string directory;

        public byte[] MD5
        {
            get { return md5; }
            set { md5 = value; }
        }
        private byte[] md5;

        /// <summary>
        /// Reads and writes the same md5 field as MD5, in Base64 form. Convert throws
        /// FormatException on text that is not valid Base64, and ArgumentNullException when md5 is
        /// still null, as it is after the parameterless constructor.
        /// </summary>
        public string MD5String
        {
            get { return ByteArrayToString(md5); }
            set { md5 = StringToByteArray(value); }
        }

        private string ByteArrayToString(byte[] byteArray)
        {
            return Convert.ToBase64String(byteArray);
        }

        private byte[] StringToByteArray(string str)
        {
            return Convert.FromBase64String(str);
        }
    }
}

using System;
using System.Management;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    /// <summary>
    /// Class to handle exception of win32printer
    /// </summary>
    [Serializable]
    public class Win32PrinterException : Discovery.Client.DiscoveryException
    {
        /// <summary>
        /// Default
        /// </summary>
        public Win32PrinterException() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public Win32PrinterException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public Win32PrinterException(string message, Exception innerException) :
            base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Win32PrinterException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}

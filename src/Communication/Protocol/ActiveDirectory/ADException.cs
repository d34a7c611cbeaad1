using System;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    /// <summary>
    /// Exception thrown when a directory query fails.
    /// </summary>
    public class ADException : CommunicationException
    {
        public ADException(string message) : base(message) { }

        public ADException(string message, Exception e) : base(message, e) { }
    }
}

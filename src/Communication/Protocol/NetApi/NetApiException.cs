namespace IXVEVO.Imaging.Wjp.Communication.Protocol.NetApi
{
    /// <summary>
    /// Create an exception for NetAPI.
    /// </summary>
    public class NetApiException : CommunicationException
	{

        public NetApiException() { }

        ///<summary>
        /// An Exception dedicated to NetAPI
        ///</summary>
        ///<param name="message">Exception message</param>
        public NetApiException(string message) : base(message) { }

        /// <summary>
        /// An Exception dedicated to NetAPI
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="e">Inner Exception</param>
        public NetApiException(string message, System.Exception e) : base(message, e) {}

	}
}

using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// This class is the base class used for all WJP exceptions.
    /// </summary>
    [Serializable]
    public class WjpException : Exception
    {
        #region constructors

        /// <summary>
        /// Default constructor - necessary for some frameworks, such as the .NET 
        /// Remoting, but should not be used in general.
        /// </summary>
        public WjpException()
            : base()
        {
        } // ctor

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="msg">Exception message</param>
        public WjpException(String msg)
            : base(msg)
        {
        } // ctor

        /// <summary>
        /// This constructor is used to create a new WjpException that
        /// requires wrapping of an inner exception. Common usage is the 
        /// construction of a WjpException based on some other one thrown
        /// in lower levels of the code.
        /// </summary>
        /// <param name="msg">Exception message</param>
        /// <param name="inner">
        /// The original exception to be wrapped
        /// </param>
        public WjpException(String msg, Exception inner)
            : base(msg, inner)
        { } // ctor

        /// <summary>
        /// For serialization support
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        protected WjpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        } // ctor

        #endregion constructors

    } // class WjpException
} 

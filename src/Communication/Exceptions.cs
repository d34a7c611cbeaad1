using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication
{

    /// <summary>
    /// Generic communications exception.
    /// </summary>
    public abstract class CommunicationException : WjpException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CommunicationException()
            : base()
        {

        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// exception message.
        /// </param>
        public CommunicationException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// Exception message.
        /// </param>
        /// <param name="e">
        /// Inner exception.
        /// </param>
        public CommunicationException(string message, Exception e)
            : base(message, e)
        {

        }
    }

    /// <summary>
    /// Exception thrown when a communications protocol error is encountered.
    /// </summary>
    public class ProtocolException : CommunicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProtocolException()
            : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// Exception message.
        /// </param>
        public ProtocolException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// Exception message.
        /// </param>
        /// <param name="e">
        /// Inner exception
        /// </param>
        public ProtocolException(string message, Exception e)
            : base(message, e)
        {
        }
    }

    /// <summary>
    /// Exception thrown when the maximum concurrency limit for web service 
    /// calls  is exceeded.
    /// </summary>
    public class ThrottleException : CommunicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ThrottleException()
            : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// Exception message.
        /// </param>
        public ThrottleException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">
        /// Exception message.
        /// </param>
        /// <param name="e">
        /// Inner exception
        /// </param>
        public ThrottleException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}

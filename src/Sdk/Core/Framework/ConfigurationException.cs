using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
        /// <summary>
        /// Exceptions thrown by the core frame work are instances of this class.
        /// </summary>
        [Serializable]
        public class CoreFrameworkException : WjpException
        {
                /// <summary>
                /// Constructor.
                /// </summary>
                public CoreFrameworkException()
                    :
                        base()
                        { }

                /// <summary>
                /// Constructor.
                /// </summary>
                /// <param name="msg">Exception message</param>
                public CoreFrameworkException(String msg)
                        : base(msg)
                        { }

                /// <summary>
                /// Constructor.
                /// </summary>
                /// <param name="msg">Exception message</param>
                /// <param name="inner">Original excpetion to wrap</param>
                public CoreFrameworkException(String msg, Exception inner)
                        : base(msg, inner)
                        { }

                /// <summary>
                /// Constructor used for serialization.
                /// </summary>
                /// <param name="info">info</param>
                /// <param name="context">context</param>
                protected CoreFrameworkException(SerializationInfo info, StreamingContext context) 
                        : base(info, context) 
                { 
                } // ctor
        }

  /// <summary>
        /// Exception thrown when a problem in NeuronConfiguration is encountered
        /// </summary>
  [Serializable]
        public class ConfigurationException : CoreFrameworkException
        {
                /// <summary>
                /// Default constructor
                /// </summary>
                public ConfigurationException()
                        : base()
                {

                }

                /// <summary>
                /// Overloaded constructor
                /// </summary>
                /// <param name="message">Exception Message</param>
                public ConfigurationException(String message) : base(message)
                {}

                /// <summary>
                /// Overloaded constructor
                /// </summary>
                /// <param name="message">Exception Message</param>
                /// <param name="innerException">the original exception</param>
                public ConfigurationException(String message, Exception innerException)
                        : base(message, innerException)
                { }

        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="info">Serialized object info</param>
        /// <param name="context">Serialization context</param>
        protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        }
}

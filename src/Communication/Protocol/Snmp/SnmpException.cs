/*
 * Defines the exception types the Snmp class throws. All of them derive from SnmpException, so one
 * catch handles any SNMP failure, while callers that care can tell timeout, credential,
 * missing-OID and oversize errors apart. Each type offers the same three constructors. The form
 * that takes a message and an exception keeps the underlying cause as the inner exception.
 */
using System;
using IXVEVO.Imaging.Wjp.Communication;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp
{
    /// <summary>
    /// ProcessRequest also throws this type directly to wrap library and unexpected exceptions, and
    /// those cases are never retried.
    /// </summary>
    public class SnmpException : CommunicationException
    {
        public SnmpException()
        { 
        }

        /// <summary>
        /// Create a new SnmpException with the specified message.
        /// </summary>
        /// <param name="message">Exception message describing the issue.</param>
        public SnmpException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Create a new SnmpException with the specified exception.
        /// </summary>
        /// <param name="e">The exception that occurred.</param>
        public SnmpException(string message, Exception e)
            : base(message, e)
        { 
        }
    }


    /// <summary>
    /// Thrown when the throttle wait for an address times out, and when every retry of a batch has
    /// failed with a management error.
    /// </summary>
    public class SnmpTimeoutException : SnmpException
    {
        public SnmpTimeoutException()
        { 
        }

        /// <summary>
        /// Create a new SnmpTimeoutException with the specified message.
        /// </summary>
        /// <param name="message">Exception message describing the issue.</param>
        public SnmpTimeoutException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Create a new SnmpTimeoutException with the specified exception.
        /// </summary>
        /// <param name="e">The exception that occurred.</param>
        public SnmpTimeoutException(string message, Exception e)
            : base(message, e)
        { 
        }
    }

    /// <summary>
    /// Thrown at once, without retrying, when a response PDU carries AUTH_ERROR status.
    /// </summary>
    public class SnmpCredentialsException : SnmpException
    {
        public SnmpCredentialsException() 
        { 
        }
        
        /// <summary>
        /// Create a new SnmpCredentialsException with the specified message.
        /// </summary>
        /// <param name="message">Exception message describing the issue.</param>
        public SnmpCredentialsException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Create a new SnmpCredentialsException with the specified exception.
        /// </summary>
        /// <param name="e">The exception that occurred.</param>
        public SnmpCredentialsException(string message, Exception e)
            : base(message, e)
        { 
        }
    }

    /// <summary>
    /// Thrown when a whole response carries NO_SUCH_NAME status. A single missing variable instead
    /// becomes a NoSuchName entry in the results.
    /// </summary>
    public class SnmpNoSuchNameException : SnmpException
    {
        public SnmpNoSuchNameException()
        { 
        }

        /// <summary>
        /// Create a new SnmpNoSuchNameException with the specified message.
        /// </summary>
        public SnmpNoSuchNameException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Create a new SnmpNoSuchNameException with the specified exception.
        /// </summary>
        public SnmpNoSuchNameException(string message, Exception e)
            : base(message, e)
        { 
        }
    }

    /// <summary>
    /// Thrown on TOO_BIG status with the library exception as its cause. The private SnmpRequest
    /// overload catches it, halves its batch limit and starts over. It rethrows only once that
    /// limit reaches 0.
    /// </summary>
    public class SnmpTooBigDataException : SnmpException
    {
        public SnmpTooBigDataException()
        {
        }

        /// <summary>
        /// Create a new SnmpTooBigDataException with the specified message.
        /// </summary>
        public SnmpTooBigDataException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Create a new SnmpTooBigDataException with the specified exception.
        /// </summary>
        public SnmpTooBigDataException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}

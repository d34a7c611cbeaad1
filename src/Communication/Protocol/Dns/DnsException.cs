/*
 * Exception raised when a DNS operation fails, built on CommunicationException. It carries a
 * DnsEnabled flag recording whether DNS was enabled when the request was made. Every constructor
 * takes this flag explicitly and stores it, and the property can still be changed afterwards.
 */
using System;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Dns
{
	/// <summary>
	/// A <c>DnsException</c> results when a a dns operation fails for some reason.  
	/// The <c>DnsEnabled</c> property can be set to <c>true</c> to indicate that a 
	/// request was made inappropriately when dns was disabled at the time of the 
    /// request.  
	/// </summary>
	public class DnsException : CommunicationException
	{
        ///<summary>
        /// returns true if the Dns Protocol is enabled.
        ///</summary>
        public bool DnsEnabled
        {
            get
            {
                return dnsEnabled;
            }
            set
            {
                dnsEnabled = value;
            }

        }

        /// <summary>
        /// Starts as true, but every constructor overwrites it with its argument.
        /// </summary>
        private bool dnsEnabled = true;

        /// <summary>
        /// Creates a new instance of <c>DnsException</c>
        /// </summary>
        /// <param name="dnsEnabled">describes whether or not the request was made while dns was enabled</param>
        public DnsException( bool dnsEnabled ) 
        {
            // No message or inner exception is passed, so the base exception's parameterless
            // constructor runs.
            this.dnsEnabled = dnsEnabled;
        }


        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="dnsEnabled">Is this protocol enabled</param>
        /// <param name="message"></param>
        public DnsException(bool dnsEnabled, string message)
            : base(message)
        {
            // The message goes to the base class; only the flag is kept here.
            this.dnsEnabled = dnsEnabled;
        }


        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="dnsEnabled">Is this protocol enabled</param>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public DnsException(bool dnsEnabled, string message, Exception e)
            : base(message, e)
        {
            // Wraps the causing exception as the inner exception, with the flag stored alongside.
            this.dnsEnabled = dnsEnabled;
        }


    }
}

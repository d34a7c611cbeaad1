using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// Exception thrown by the worker thread pool.
	/// </summary>
    [Serializable]
    public class WorkerThreadPoolException : Exception
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadPoolException ()
        {		
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadPoolException (string msg) : base (msg)
        {	
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadPoolException (string msg, System.Exception inner) : base (msg, inner)
        {	
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        protected WorkerThreadPoolException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
	}
}

using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// The EventRouter is paused.  This exception will be thrown
    /// when a client attempts to send an event when the router
    /// is not accepting events.
    /// </summary>
    [Serializable]
    public class EventRouterPausedException : CoreFrameworkException
    {
        public EventRouterPausedException()
            : base()
        {
        }

        public EventRouterPausedException(string msg)
            : base(msg)
        {
        }

        public EventRouterPausedException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected EventRouterPausedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

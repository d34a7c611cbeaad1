using System;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Diagnostics
{
    /// <summary>
    /// What SafeThreadStart does with an exception that escapes the thread's method.
    /// </summary>
    public enum ThreadExceptionBehavior
    {
        /// <summary>Log it and end the thread; the process goes on.</summary>
        Ignore
    }

    /// <summary>
    /// Wraps a thread's method so that an exception escaping it is handled as the behavior says
    /// instead of ending the process. Converts to ThreadStart for the Thread constructor.
    /// </summary>
    public class SafeThreadStart
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(SafeThreadStart));

        private readonly ThreadStart start;
        private readonly ThreadExceptionBehavior behavior;

        public SafeThreadStart(ThreadStart start, ThreadExceptionBehavior behavior)
        {
            this.start = start;
            this.behavior = behavior;
        }

        public static implicit operator ThreadStart(SafeThreadStart safeStart)
        {
            return safeStart.Run;
        }

        private void Run()
        {
            try
            {
                start();
            }
            catch (Exception ex)
            {
                tracer.Error("Run() - Thread " + Thread.CurrentThread.Name + " ended by an exception (" + behavior + ")", ex);
            }
        }
    }
}

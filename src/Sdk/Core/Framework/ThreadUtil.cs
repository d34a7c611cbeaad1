using System;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    public static class ThreadUtil
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ThreadUtil));

        /// <summary>
        /// Runs the delegate with the given arguments on a pool thread. An exception it throws is
        /// logged and never reaches the caller.
        /// </summary>
        public static void FireAndForget(Delegate d, params object[] args)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    tracer.Error("FireAndForget() - " + d.Method.Name + " threw", ex);
                }
            });
        }
    }
}

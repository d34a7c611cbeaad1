using System.Threading;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Performance ThreadPool Class
    /// </summary>
    public class PerformanceWorkerThreadPool : WorkerThreadPool
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PerformanceWorkerThreadPool (int numThreads, string poolName) : base (numThreads, poolName)
		{
        }
    }
}

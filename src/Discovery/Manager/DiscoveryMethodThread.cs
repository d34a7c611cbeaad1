/*
 * Wraps one blocking call to a discovery method. Start creates no thread itself; whoever calls it
 * supplies the thread.
 */
using System;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Manager
{
    /// <summary>
    /// Runs one discovery method on its own thread; the discovery thread polls Finished and
    /// Exception while it publishes the method's progress.
    /// </summary>
    internal class DiscoveryMethodThread
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryMethodThread));

        private readonly IDiscoveryMethod method;
        private readonly DiscoverySettings settings;
        private readonly CredentialList credentials;

        public DiscoveryMethodThread(IDiscoveryMethod method, DiscoverySettings settings, CredentialList credentials)
        {
            this.method = method;
            this.settings = settings;
            this.credentials = credentials;
        }

        /// <summary>
        /// Volatile so that a polling thread sees the write without a lock. Finished is written
        /// only after DiscoveredNodes is assigned, so a poller that reads it as true also sees the
        /// result.
        /// </summary>
        public volatile bool Finished;
        /// <summary>
        /// After Start returns, exactly one of the two flags is true, so a poller must check both.
        /// A method that throws leaves DiscoveredNodes null.
        /// </summary>
        public volatile bool Exception;
        public NetworkNodeCollection DiscoveredNodes { get; private set; }

        public void Start()
        {
            try
            {
                DiscoveredNodes = method.StartDiscovery(settings, credentials);
                Finished = true;
            }
            catch (System.Exception e)
            {
                tracer.Warning("Start() - " + method.MethodName + " failed", e);
                Exception = true;
            }
        }
    }
}

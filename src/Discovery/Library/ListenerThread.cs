/*
 * Drives one IListener on its own background thread, using the listener's State as the switch.
 * Start marks the listener Running and starts the thread the first time. Run keeps calling
 * listener.Start while the state is Running and polls once a second while it is Stopped. Stop only
 * flips the state, while Shutdown also sets a flag that ends the loop, after which Run disposes
 * the listener and clears the references.
 */
using System;
using System.Threading;
using System.Security.Principal;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Diagnostics;
using IXVEVO.Imaging.Wjp.Discovery.Client;

namespace IXVEVO.Imaging.Wjp.Discovery.Library
{
	public class ListenerThread
    {
        #region Member Fields
        private IListener listener;
        private Thread listenerThread;

        /// <summary>
        /// Set by Start, Stop or Shutdown when they catch an exception; never cleared.
        /// </summary>
        private bool exception;
        /// <summary>
        /// Read by the Run loop on each pass. Once it is true, the loop ends after the current
        /// listener.Start call returns, or within about a second while polling.
        /// </summary>
        private bool shutdown;

        private ITracer tracer;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listener"></param>
        public ListenerThread(IListener listener)
        {
            tracer = InstrumentationFactory.CreateTracer(typeof(ListenerThread));

            this.listener = listener;
            this.listenerThread = new Thread(new ThreadStart(this.Run));
            // The type name and listener name are joined with no separator. The listener is used
            // here, so a null listener fails in the constructor.
            this.listenerThread.Name = typeof(ListenerThread).Name + listener.Name;
            this.listenerThread.IsBackground = true;
        }
        #endregion

        #region Start/Stop/Shutdown
        public void Start()
        {
            try
            {
                // After Run ends the field is null, so a later Start logs a warning and returns.
                if (this.listener == null)
                {
                    tracer.Warning("Start() - Listener was NULL and could not be started.");
                    return;
                }

                // The state is set before the thread starts, so Run's first check already sees
                // Running.
                this.listener.State = ListenerState.Running;
                tracer.Debug("Start() - " + listener.Name + " ListenerState = Running");

                // A background thread that has never started reports exactly Background|Unstarted.
                // On later calls the check skips Thread.Start, and only the state change takes
                // effect, which resumes a stopped listener.
                if (this.listenerThread.ThreadState == (System.Threading.ThreadState.Background | System.Threading.ThreadState.Unstarted))
                {
                    this.listenerThread.Start();
                    tracer.Debug("Start() - " + listener.Name + " Thread was Started.");
                }
            }
            catch (DiscoveryException e)
            {
                tracer.Warning("Start() - " + listener.Name + ": DiscoveryException caught", e);
                this.exception = true;
            }
            catch (ThreadStateException e)
            {
                tracer.Warning("Start() - " + listener.Name + ": ThreadStateException caught", e);
                this.exception = true;
            }
        }

        public void Stop()
        {
            try
            {
                if (this.listener != null)
                {
                    // The thread stays alive; Run sees Stopped and polls once a second until the
                    // state is Running again or Shutdown is called.
                    this.listener.State = ListenerState.Stopped;
                    tracer.Debug("Stop() - " + listener.Name + " ListenerState = Stopped");
                }
                else
                {
                    tracer.Debug("Stop() - Listener was NULL and likely already Shutdown");
                }
            }
            catch (DiscoveryException e)
            {
                tracer.Warning("Stop() - " + listener.Name + ": DiscoveryException caught", e);
                this.exception = true;
            }
            catch (ThreadStateException e)
            {
                tracer.Warning("Stop() - " + listener.Name + ": ThreadStateException caught", e);
                this.exception = true;
            }
        }

        public void Shutdown()
        {
            try
            {
                if (this.listener != null)
                {
                    this.listener.State = ListenerState.Stopped;
                    tracer.Debug("Shutdown() - " + listener.Name + " ListenerState = Stopped");
                }
                else
                {
                    tracer.Debug("Shutdown() - Listener was NULL and likely already Shutdown");
                }

                // The flag is set even when the listener is already null.
                this.shutdown = true;
                tracer.Debug("Shutdown() - Shutdown = true");
            }
            catch (DiscoveryException e)
            {
                tracer.Warning("Shutdown() - " + listener.Name + ": An error occurred in Shutdown", e);
                this.exception = true;
            }
            catch (ThreadStateException e)
            {
                tracer.Warning("Shutdown() - " + listener.Name + ": An error occurred in Shutdown", e);
                this.exception = true;
            }
        }
        #endregion

        #region Thread Runner
		private void Run()
        {
            while (this.shutdown != true)
            {
                // Each time listener.Start returns while the state is still Running, it is called
                // again on the next pass.
                if (this.listener.State == ListenerState.Running)
                {
                    try
                    {
                        this.listener.Start();
                        tracer.Debug("Run() - " + listener.Name + " was Started");
                    }
                    catch (Exception e)
                    {
                        tracer.Error("Run() - An unexpected Error occurred in " + listener.Name, e);
                        // Any exception from listener.Start ends the loop and leads to disposal.
                        // It is logged but does not set the Exception flag.
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }

            tracer.Debug("Run() - " + listener.Name + " is exiting the Run() Loop and will be Shutdown.");
            // The listener is disposed on the listener thread itself. Clearing the field
            // afterwards sends Start, Stop and Shutdown down their null branches.
            this.listener.Dispose();
            this.listener = null;

            // 2000 milliseconds
            this.listenerThread.Join(2000);
            this.listenerThread = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// True once Start, Stop or Shutdown has caught a DiscoveryException or
        /// ThreadStateException.
        /// </summary>
        public bool Exception
        {
            get
            {
                return this.exception;
            }
        }
		#endregion
    }
}

/*
 * Runs queued callbacks on a fixed set of background threads that all pull from one shared Queue,
 * which also serves as the monitor for every queue, idle-count and pulse operation.
 * QueueUserWorkItem wraps each callback with the caller's culture and a creation time, enqueues it
 * and wakes one waiter. Each thread's ThreadProc loops through DequeueUserWorkItem, runs the item
 * and folds its timings into running averages. A ManualResetEvent is set once every thread is
 * idle, and WaitForAllItems waits on it. ShutDown raises a flag, wakes all waiters and joins the
 * threads; Dispose calls it once with a 1 ms join timeout.
 */
using System;
using System.Collections;
using System.Threading;
using System.Globalization;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework.Diagnostics;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Performance ThreadPool class.
    /// 
    /// The .net ThreadPool has never performed well under high load. The performance trouble
    /// generally appears as a significant increase in average work item queue time. Every attempt
    /// to change the .net implementation in hopes of approving performance has resulted in 
    /// regressing other scenarios. Our IP team has generally concluded that any performance gains
    /// we get by changing from the .net ThreadPool to the IXVEVO ThreadPool is offset by the performance 
    /// impact of not enjoying the same range of world class thread tuning that is internal to the
    /// .net Framework. 
    /// 
    /// Having determined that the IXVEVO ThreadPool is not worth pursuing for performance, we are 
    /// developing the IXVEVO ThreadPool to track metrics so we can research at later date if a good case 
    /// for embracing a build in IXVEVO.NET ThreadPool can be made.
    /// </summary>
    // note: We have implemented the ThreadPool by executing poolSize number of threads. This
    // implementation is tantamont to executing a ThreadPool of userWorkItems, however it is somewhat
    // more expensive due to the allocation of additional threads.
    
	public class WorkerThreadPool : IXVEVO.Imaging.Wjp.Sdk.Core.Framework.IThreadPool, IDisposable
	{
        #region Dispose

        /// <summary>
        /// Shutdown running Threads when this object is garbage collected.
        /// </summary>
        /// <remarks>
        /// This is a safety precaution only. A clean thread shutdown should have occurred before
        /// this object was garbage collected.
        /// </remarks>
        ~WorkerThreadPool()
        {
            // The finalizer passes false, so it neither shuts the pool down nor closes the event;
            // only Dispose() does that work.
            Dispose (false);
        }

        /// <summary>
        /// Shutdown and cleanup running Threads.
        /// </summary>
        public void Dispose ()
        {
            Dispose (true);
            // Suppressing finalization after the managed cleanup keeps the finalizer from running
            // Dispose(false) again.
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Shutdown and cleanup running Threads.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            if (disposing)
            {
                // Cleanup managed resources
                if (!m_isShuttingDown)
                {
                    try
                    {
                        // With a 1 ms timeout each Join returns almost at once. Threads still
                        // running an item keep going as background threads and leave their loop
                        // after that item, because m_isShuttingDown is now set. Every exception is
                        // swallowed here, including the one ShutDown throws when another caller
                        // started shutting down first.
                        ShutDown (1); // 1 = too short for a thread to finish
                    }
                    catch (Exception)
                    {
                        // ignore any exception thrown during shutdown
                    }
                }
                if (allThreadsIdleEvent != null) 
                {
                    // The event is closed only on the disposing path, after ShutDown has already
                    // Set it to release any WaitForAllItems callers.
                    allThreadsIdleEvent.Close();
                }
            }
        }

        #endregion

        #region IThreadPool Members

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadPool (int numThreads) : this (numThreads, "WorkerThreadPool")
        {
        }

        /// <summary>
        /// Name given to the constructor; it also prefixes each worker thread's Name.
        /// </summary>
        protected string m_poolName = string.Empty;
        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadPool (int numThreads, string poolName)
        {
            // Zero or negative counts are rejected before any queue or thread exists.
            if (numThreads < 1) 
            {
                throw new WorkerThreadPoolException ("Invalid number of threads");
            }

            m_isShuttingDown = false;
            m_poolName = poolName;

            // The queue, the event and the idle counter must exist before the first thread starts,
            // because a started thread enters DequeueUserWorkItem at once and uses all three. The
            // event starts unsignaled and is set only when every thread has reached its first
            // wait.
            WorkItemQueue = new Queue ();
            allThreadsIdleEvent = new ManualResetEvent (false);
            numIdleThreads = 0;
            this.Threads = new Thread [numThreads];

            for (int i = 0; i < this.Threads.Length; i++)
            {
    		    this.Threads[i] = new Thread (new SafeThreadStart (new ThreadStart (this.ThreadProc), ThreadExceptionBehavior.Ignore));
                // Threads are named "<poolName> <index>", e.g. "WorkerThreadPool 0" with the
                // default name.
                this.Threads[i].Name = poolName + " " + i;
                // Background threads do not keep the process alive, so a pool that is never shut
                // down does not block process exit.
                this.Threads[i].IsBackground = true;
                this.Threads[i].Start ();
            }
        }

        /// <summary>
        /// Key of the named thread-local data slot that each worker tags with its pool in
        /// ThreadProc; IsShuttingDown and IsMyThreadPool read it back.
        /// </summary>
        protected const string WORKER_THREAD_POOL_SLOT_NAME = "WorkerThreadPool";
        protected const string DEFAULT_THREAD_POOL_NAME = "WorkerThreadPool";

        #endregion

        #region Public Properties / Methods

        public string Name
        {
            get
            {
                return m_poolName;
            }
        }

        /// <summary>
        /// Changed with Interlocked by the workers and read without a lock, so the value can be
        /// stale by the time the caller uses it.
        /// </summary>
        public int NumWorkItemsRunning
        {
            get
            {
                return numItemsRunning;
            }
        }

        /// <summary>
        /// Number of worker threads, not of items; EstimatedTimeToFinish divides by it.
        /// </summary>
        internal int Count
        {
            get
            {
                return this.Threads.Length;
            }
        }
        
        public int NumWorkItemsInQueue
        {
            get
            {
                int ret = 0;
                // Takes the same monitor as the producers and consumers, so the count is never
                // read in the middle of an Enqueue or Dequeue.
                Monitor.Enter (WorkItemQueue);
                try
                {
                    ret = this.WorkItemQueue.Count;
                }
                finally
                {
                    Monitor.Exit (WorkItemQueue);
                }
                return ret;
            }
        }

        public bool WaitForAllItems ()
        {
            // Timeout.Infinite blocks until every thread is idle or the pool shuts down.
            return WaitForAllItems (Timeout.Infinite);
        }

        public bool WaitForAllItems (int millisecondsTimeout)
        {
            if (this.m_isShuttingDown)
            {
                throw new WorkerThreadPoolException ("WaitForAllItems() - Pool is shutting down");
            }

            // True once the event has been set, either by the last thread to go idle or by
            // ShutDown; false when the timeout passes first.
            bool ret = allThreadsIdleEvent.WaitOne (millisecondsTimeout, false);

            // The second check tells a wake-up caused by ShutDown, which also sets the event,
            // apart from a real all-idle signal, and turns it into an exception instead of true.
            if (this.m_isShuttingDown)
            {
                throw new WorkerThreadPoolException ("WaitForAllItems() - Pool has been shut down");
            }

            return ret;
        }

        public bool ShutDown (int millisecondsTimeout)
        {
            bool ret = true;

            // A second ShutDown caller waits on lock(this) until the first has finished joining,
            // then throws because the flag is already set.
            lock (this)
            {
                if (m_isShuttingDown)
                {
                    throw new WorkerThreadPoolException ("ShutDown() - Pool is already shutting down");
                }

                //signal all of the threads to exit
                this.m_isShuttingDown = true;

                lock (WorkItemQueue)
                {
                    // PulseAll wakes every thread parked in Monitor.Wait so each re-checks
                    // m_isShuttingDown and leaves DequeueUserWorkItem. The flag is written before
                    // the pulse, so no woken thread goes back to waiting.
                    Monitor.PulseAll (WorkItemQueue);
                }

                // wait for all of the thread to exit
                for (int i = 0; i < Threads.Length; i++)	
                {
                    // Each thread gets its own full timeout, so 4 threads and 1000 ms can block
                    // for up to about 4000 ms. A thread still alive makes the result false but
                    // does not stop the others from being joined.
                    if (!Threads[i].Join(millisecondsTimeout)) 
                    {
                        ret = false;
                    }
                }
            }

            // Setting the event after the joins releases any WaitForAllItems caller, which then
            // sees the flag and throws.
            allThreadsIdleEvent.Set();
            return ret;
        }

        public void QueueUserWorkItem (WaitCallback callback)
        {
            QueueUserWorkItem (callback, null);
        }

        public void QueueUserWorkItem (WaitCallback callback, object data)
		{
            // New work is refused once ShutDown has set the flag. Work queued earlier runs only if
            // a worker dequeues it before leaving its loop.
            if (this.m_isShuttingDown)
            {
                throw new WorkerThreadPoolException ("QueueUserWorkItem() - pool is shutting down");
            }

            // The item captures the calling thread's culture and the enqueue time now, not when a
            // worker picks it up.
            WorkerThreadWorkItem queueItem = new WorkerThreadWorkItem (callback, data);

            // Enter the synchronized region
            lock (WorkItemQueue)
            {
                WorkItemQueue.Enqueue (queueItem);
                // The reset happens under the lock, so WaitForAllItems callers block from the
                // moment the item is visible. A single Pulse wakes one idle worker, because one
                // item needs only one thread.
                this.allThreadsIdleEvent.Reset ();
                Monitor.Pulse (WorkItemQueue);
            }

            // The extra detail is gathered only when debug tracing is on, since
            // NumWorkItemsInQueue takes the queue lock again.
            if (_tracer.IsDebugEnabled)
            {
                object target = callback.Target;
                // A static method has no Target, so it is logged as "static".
                string callbackType = (target == null) ? "static" : target.GetType().ToString();
                _tracer.Debug ("QueueUserWorkItem() - Queued Thread Pool Work Item: pool={0}, callback={1}.{2}, running={3}, queued={4}",
                    m_poolName, callbackType, callback.Method.Name, NumWorkItemsRunning, NumWorkItemsInQueue);
            }
        }

        protected WorkerThreadWorkItem DequeueUserWorkItem ()
        {
            WorkerThreadWorkItem item = null;

            lock (WorkItemQueue)
            {
                // This is a while loop, not an if, because Monitor.Wait can return after the
                // PulseAll at shutdown or after another worker has already taken the item, so the
                // condition must be checked again.
                while (WorkItemQueue.Count < 1 && !m_isShuttingDown)
                {
                    numIdleThreads++;

                    // The idle counter is touched only under the queue lock, so exactly one thread
                    // sees it reach Threads.Length. With 3 threads, the third to start waiting
                    // sets the event.
                    if (numIdleThreads == this.Threads.Length)           // Is this the last thread to start idling?
                    {
                        allThreadsIdleEvent.Set ();                 // signal that all threads are idle
                    }

                    // Wait releases the queue lock while parked and takes it back before
                    // returning, which lets QueueUserWorkItem enqueue and pulse in the meantime.
                    Monitor.Wait (WorkItemQueue);                   // Release the lock & wait for work item

                    numIdleThreads--;                               // no longer idle, we are working.

                    // Any wake-up clears the all-idle signal, even one that finds the queue still
                    // empty and loops back to waiting.
                    allThreadsIdleEvent.Reset ();                   // no longer idle, we are working.
                }

                // During shutdown the loop exits even with an empty queue, and null is returned.
                // If items remain, one is still handed out.
                if (WorkItemQueue.Count > 0)
                {
                    item = WorkItemQueue.Dequeue () as WorkerThreadWorkItem;
                }
            }

            // Null means shutdown with no work left; ThreadProc skips null items.
            return item;
        }

        /// <summary>
        /// Being static, this lets callback code ask whether the pool running it is shutting down
        /// without holding a reference to it. On a thread that ThreadProc never tagged, the slot is
        /// empty and the answer is false.
        /// </summary>
        public static bool IsShuttingDown
        {
            get
            {
                LocalDataStoreSlot id = Thread.GetNamedDataSlot (WORKER_THREAD_POOL_SLOT_NAME);
                WorkerThreadPool wtp = Thread.GetData (id) as WorkerThreadPool;
                if (null == wtp)
                {
                    return false;
                }

                return wtp.m_isShuttingDown;
            }
        }

        public bool IsMyThreadPool
        {
            get
            {
                LocalDataStoreSlot id = Thread.GetNamedDataSlot (WORKER_THREAD_POOL_SLOT_NAME);
                WorkerThreadPool wtp = Thread.GetData (id) as WorkerThreadPool;

                // True only on a worker thread of this instance; false on other pools' threads and
                // on ordinary threads.
                return object.ReferenceEquals (wtp, this);
            }
        }

        public WorkerThreadPool UnderlyingPool
        {
            get
            {
                return this;
            }
        }
        #endregion Public Properties / Methods

        #region Protected helper methods

        protected void ThreadProc ()
        {
            try
            {
                // Tag the thread-data slot for the current thread.
                LocalDataStoreSlot id = Thread.GetNamedDataSlot (WORKER_THREAD_POOL_SLOT_NAME);
                // The tag must be set before the first item runs so that IsShuttingDown and
                // IsMyThreadPool work inside callbacks.
                Thread.SetData (id, this);

                // Pump the work-item queue, until we are told to stop.
                while (!this.m_isShuttingDown) 
                {
                    // Wait for new work-items to process.
                    WorkerThreadWorkItem workItem = this.DequeueUserWorkItem ();

                    // Process new work-items.
                    if (null != workItem)
                    {
                        // The counter goes up before Execute and down after RecordMetrics, so
                        // NumWorkItemsRunning also counts items whose timings are still being
                        // recorded.
                        Interlocked.Increment (ref numItemsRunning);

                        if (_tracer.IsDebugEnabled)
                        {
                            _tracer.Debug ("ThreadProc() - Starting Thread Pool Work Item: pool={0}, callback={1}, running={2}, queued={3}",
                                m_poolName, workItem.CallbackName, NumWorkItemsRunning, NumWorkItemsInQueue);
                        }

                        // An exception from the callback is logged and the loop continues; metrics
                        // are still recorded for the failed item.
                        try
                        {
                            workItem.Execute (); // execute the synchronous function call.
                        }
                        catch (Exception ex)
                        {
                            // We don't want to unwind this thread.
                            _tracer.Warning ("ThreadProc() - Thread pool work item threw exception", ex);
                        }

                        // Get statistics
                        RecordMetrics (workItem);

                        Interlocked.Decrement (ref numItemsRunning);

                        if (_tracer.IsDebugEnabled)
                        {
                            _tracer.Debug ("ThreadProc() - Completed Thread Pool Work Item: pool={0}, callback={1}, running={2}, queued={3}",
                                m_poolName, workItem.CallbackName, NumWorkItemsRunning, NumWorkItemsInQueue);
                        }
                    }
                }
            }
            catch (ThreadAbortException taex)
            {
                // Ignore Exception: Used by Abort to terminate this thread. Reset to Finish cleanly.
                System.Diagnostics.Debug.WriteLine ("ThreadProc() - Resetting ThreadAbortException - Exception Ignored: " + taex.Message);
                // ResetAbort cancels the automatic re-raise of ThreadAbortException so ThreadProc
                // returns normally. The loop sits inside this try, so the thread still ends here.
                Thread.ResetAbort ();
            }
            catch (Exception err)
            {
                // Any other exception that escapes the loop ends ThreadProc, and the thread is not
                // restarted.
                if (_tracer.IsDebugEnabled)
                {
                    _tracer.Error ("ThreadProc() - ThreadProc threw an unhandled exception. pool={0}", m_poolName, err);
                }

                // Ignore Exception: We never want a worker thread to die.
            }
        }

        #endregion

        #region Record Metrics - Average times queued, processed, finished
        /// <summary>
        /// Records work item processing arithmetic mean of:
        /// - wait time in the queue
        /// - processing time
        /// - total time
        /// - number of samples
        /// </summary>
        /// <note>
        /// Average of Averages is inherently wrong, but gives a decent approximation.
        /// </note>
        /// <param name="item"></param>
        private void RecordMetrics (WorkerThreadWorkItem item)
        {
            // Worker threads finish items at the same time; one at a time updates the averages.
            lock (WorkItemQueue)
            {
                try
                {
                    // rollover
                    if (samples == UInt64.MaxValue)
                    {
                        // When the counter reaches UInt64.MaxValue it restarts. The pre-increment
                        // below then makes the next sample count as the second, so that sample gets
                        // half the weight of the average.
                        samples = 1;
                    }

                    // NOTE: converted to local copy and used ++ operator to avoid jenkins error.
                    ulong numberOfSamples = ++samples;
                    // Incremental mean: new = (old * (n-1) + x) / n. Example: an average of 100 ms
                    // over 3 samples plus a new 200 ms item gives n = 4 and (100*3 + 200) / 4 = 125
                    // ms.
                    averageProcessingTime = ((averageProcessingTime * (numberOfSamples - 1)) + item.ExecutionTime.TotalMilliseconds) / numberOfSamples;
                    averageQueueWait      = ((averageQueueWait * (numberOfSamples - 1))      + item.QueueTime.TotalMilliseconds)     / numberOfSamples;
                    averageTotalTime      = ((averageTotalTime * (numberOfSamples - 1))      + item.TotalTime.TotalMilliseconds)     / numberOfSamples;
                    samples = numberOfSamples;
                }
                catch (Exception)
                {
                    // Just in case there is any overflow or other arithmetic error. No need to
                    // stop the processing thread.
                }
            }
        }
        #endregion

        #region Statistics
        public double AverageProcessingTime
        {
            get
            {
                return averageProcessingTime;
            }
        }

        public double AverageQueueWait
        {
            get
            {
                return averageQueueWait;
            }
        }

        public double AverageTotalTime
        {
            get
            {
                return averageTotalTime;
            }
        }

        public double EstimatedTimeToFinish
        {
            get
            {
                // Items still to finish, spread over the threads, times the average total time.
                // Example: 3 queued + 1 running, 2 threads and a 500 ms average give (4 / 2) * 500
                // = 1000 ms.
                double estimatedTimeToFinish = ((NumWorkItemsInQueue + NumWorkItemsRunning) / (double)Count) * averageTotalTime;
                // With nothing queued or running the estimate is 0 and is returned as is, so an
                // idle pool never reports the one-item floor.
                if (estimatedTimeToFinish > 0)
                {
                    // Since the various statistics are changing based on other threads, there
                    // are cases when the calculated remaining wait will be LESS than the average
                    // time the code has taken for recent runs. In this case, it is better to 
                    // value a larger wait time, because the code will actually have to wait it out.
                    estimatedTimeToFinish = Math.Max (estimatedTimeToFinish, averageTotalTime);
                }

                return estimatedTimeToFinish;
            }
        }
        #endregion

        /// <summary>
        /// Set once by ShutDown and never cleared, so a pool cannot be restarted.
        /// </summary>
        protected bool m_isShuttingDown = false;            // TRUE if thread pool is shutting down
        /// <summary>
        /// Non-generic Queue of WorkerThreadWorkItem objects; it is also the lock object for the
        /// idle count and for the pulses.
        /// </summary>
        protected Queue WorkItemQueue = null;               // stores user work items
        /// <summary>
        /// Changed only under the WorkItemQueue lock in DequeueUserWorkItem.
        /// </summary>
        protected int numIdleThreads = 0;                   // number of threads that are currently idling
        protected int numItemsRunning = 0;                  // number of work items being processed.
        /// <summary>
        /// Set when all threads go idle or at shutdown; reset on every enqueue and whenever a
        /// worker wakes.
        /// </summary>
        protected ManualResetEvent allThreadsIdleEvent;     // signal event - all threads in the pool are idle
        protected Thread[] Threads = null;                  // storage for running threads in thread pool
        private static ITracer _tracer = InstrumentationFactory.CreateTracer (typeof(WorkerThreadPool));

        private double averageQueueWait = 0.0;
        private double averageProcessingTime = 0.0;
        private double averageTotalTime = 0.0;
        /// <summary>
        /// Number of items averaged so far; the three averages above are in milliseconds.
        /// </summary>
        private ulong samples = 0;

        #region Nested Classes

        /// <summary>
        /// WorkerThreadWorkItem class.
        /// </summary>
        // This class stores the state of a user work-item that will be queued and
        // executed by a worker thread in a thread pool.
        // 
        // We require our own work-item structure as the .NET thread-pool does not
        // provide a way for WaitHandle synchronization of user queued work items.
        protected class WorkerThreadWorkItem
        {
            /// <summary>
            /// Captures the queuing thread's culture and DateTime.Now at enqueue time; the start
            /// and finish times stay unset until Execute runs.
            /// </summary>
            public WorkerThreadWorkItem (WaitCallback callback, object data)
            {
                this.callback = callback;
                this.data = data;
                this.culture = Thread.CurrentThread.CurrentCulture;

                this.creationTime = DateTime.Now;
            }

            public string CallbackName
            {
                get
                {
                    // The name is "Method" for a static callback and "TypeName.Method" for an
                    // instance one.
                    string name = callback.Method.Name;
                    if (null != callback.Target)
                    {
                        name = callback.Target.GetType().Name + "." + name;
                    }
                    return name;
                }
            }

            public void Execute ()
            {
                // Applying the captured culture makes formatting inside the callback match the
                // thread that queued it. The worker keeps that culture until the next item sets
                // its own.
                Thread.CurrentThread.CurrentCulture = culture;
                startExecutionTime = DateTime.Now;
                try
                {
                    callback (data); // execute the synchronous function call.
                }
                finally
                {
                    // Set also when the callback throws, so the item's times stay true.
                    finishExecutionTime = DateTime.Now;
                }
            }
            
            public TimeSpan ExecutionTime
            {
                get
                {
                    return (finishExecutionTime - startExecutionTime);
                }
            }
            
            /// <summary>
            /// Time between creation in QueueUserWorkItem and the start of Execute; an item created
            /// at t and started at t+250 ms reports 250 ms.
            /// </summary>
            public TimeSpan QueueTime
            {
                get
                {
                    return (startExecutionTime - creationTime);
                }
            }

            /// <summary>
            /// Equals QueueTime plus ExecutionTime.
            /// </summary>
            public TimeSpan TotalTime
            {
                get
                {
                    return (finishExecutionTime - creationTime);
                }
            }

            protected WaitCallback callback;
            protected object data;
            protected CultureInfo culture;

            private DateTime creationTime;
            private DateTime startExecutionTime;
            private DateTime finishExecutionTime;
        }
        #endregion Nested Classes

        #endregion IThreadPool Members
	}
}

/*
 * Keeps one process-wide queue of discovery requests, so that only the request at its head runs,
 * together with a list of the identifiers still wanted. Enqueue adds a request and tells whether
 * it is alone in the queue, and Peek records the head as the current item. OnComplete drops the
 * finished head, reports and skips any queued requests whose identifiers were removed from the
 * list, and starts the next one on another thread. All state is static, and every member takes
 * the same lock.
 */
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.IndependentDiscovery
{
    class MultipleRequestsThreadSafe
    {
        /// <summary>
        /// The head of the queue is the running request; only OnComplete dequeues it.
        /// </summary>
        private static Queue<IDiscoveryBase> _queue = new Queue<IDiscoveryBase>();
        private static Object _thisLockObject = new Object();
        /// <summary>
        /// Identifiers of queued requests that have not been canceled. A queued request whose id is
        /// missing here is treated as canceled.
        /// </summary>
        private static List<Guid> _list = new List<Guid>();
        /// <summary>
        /// Set by Peek to the id of the head, or to Guid.Empty when the queue was empty at the last
        /// Peek.
        /// </summary>
        private static Guid _currentGuid = Guid.Empty;
        private static IDiscoveryBase _currentItem = null;
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(MultipleRequestsThreadSafe));

        /// <summary>
        /// Returns true when the request was queued and is the only item, so that the caller starts it.
        /// </summary>
        public static bool Enqueue(Guid id, IDiscoveryBase obj)
        {
            lock (_thisLockObject)
            {
                // The duplicate check runs before the reset below, so an id still in the list
                // blocks reuse even when the queue is empty.
                if (_list.Contains(id))
                {
                    throw new EAPDiscoveryException("Enqueue() - There is already a request with the same GUID: " + id.ToString());
                }

                //make sure that the static collections are reset when they become empty.
                if (_queue.Count == 0)
                {
                    // Replacing both collections when the queue is empty also drops any ids left
                    // in the list.
                    _queue = null;
                    _list = null;
                    _queue = new Queue<IDiscoveryBase>();
                    _list = new List<Guid>();
                }

                //Enqueue the request, and add the DiscoveryId to the list.
                if (obj != null)
                {
                    _tracer.Debug("Enqueue() - enqueue the request and add it to the list");

                    // Enqueue does not start discovery. A null request is ignored, and its id is
                    // not recorded.
                    _queue.Enqueue(obj);
                    _list.Add(id);
                    return _queue.Count == 1;
                }
                return false;
            }
        }

        /// <summary>
        /// Peek at the current item.
        /// </summary>
        public static IDiscoveryBase Peek()
        {
            lock (_thisLockObject)
            {
                if (_queue.Count > 0)
                {
                    IDiscoveryBase newObj = _queue.Peek();

                    _currentGuid = newObj.DiscoveryId;
                    _currentItem = newObj;

                    return newObj;
                }
                else
                {
                    _currentGuid = Guid.Empty;
                    _currentItem = null;

                    return null;
                }
            }
        }

        /// <summary>
        /// After a discovery request completes and discovery starts on the next item, we we call this method to remove the discoveryId from the list.
        /// </summary>
        public static bool RemoveFromList(Guid id)
        {
            lock (_thisLockObject)
            {
                return _list.Remove(id);
            }
        }

        /// <summary>
        /// There was a problem starting discovery, so remove them from the list.
        /// </summary>
        public static void RemoveAllFromList()
        {
            lock (_thisLockObject)
            {
                _list.Clear();
            }
        }

        /// <summary>
        /// After StopDiscovery is called, then if necessary, start discovery of the remaining items in queue.
        /// </summary>
        public static IDiscoveryBase GetCurrentQueueItem()
        {
            lock (_thisLockObject)
            {
                return _currentItem;
            }
        }

        public static Int32 Count()
        {
            lock (_thisLockObject)
            {
                return _queue.Count;
            }
        }

        public static void OnComplete(Guid id)
        {
            lock (_thisLockObject)
            {
                //Remove the id from the list and dequeue the item
                _list.Remove(id);
                // Assumes the finished request is at the head: it dequeues the head whatever id is
                // passed, and Dequeue throws InvalidOperationException if the queue is empty.
                _queue.Dequeue();

                //Start the next item in the queue
                IDiscoveryBase nextObj = Peek();

                //if the Guid is not in the list, then we must have removed it because it was canceled while in queue.
                while (nextObj != null && !_list.Contains(nextObj.DiscoveryId))
                {
                    // Each skipped request is reported as canceled and dequeued, and then Peek
                    // moves to the next head.
                    _tracer.Debug("OnComplete() - request was canceled while in queue. Do cleanup and remove from queue: " + nextObj.DiscoveryId);

                    //This call will end the session that was opened in SendDiscoveryBegin()
                    nextObj.Agent.SendDiscoveryComplete(nextObj.DiscoveryId, DiscoveryResult.Canceled, 0);
                    _queue.Dequeue();
                    nextObj = Peek();
                }

                if (nextObj != null)
                {
                    _tracer.Debug("OnComplete() - Start the next item in queue");

                    DiscoveryFacade.StartStopDiscoveryDelegate startDiscovery = new DiscoveryFacade.StartStopDiscoveryDelegate(nextObj.Discover);
                    // Discover runs on another thread, so OnComplete returns and releases the lock
                    // instead of waiting for the next discovery.
                    ThreadUtil.FireAndForget(startDiscovery, null);
                }
                else
                {
                    _tracer.Debug("OnComplete() - Queue is empty");
                }
            }
        }

        public static bool IsCurrent(Guid id)
        {
            lock (_thisLockObject)
            {
                // Compares against the id recorded by the last Peek, so it returns false for every
                // id if the queue was empty at that time.
                return id.Equals(_currentGuid);
            }
        }
    }
}

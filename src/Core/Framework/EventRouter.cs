/*
 * Publish/subscribe hub. Subscriptions live in a TypeTree keyed by event type. PublishEvent takes
 * the candidates for an event's type, keeps those whose type and filter match, and delivers the
 * event at most once per listener, either inline on the caller's thread or through queues. For
 * queued delivery each listener has a FIFO of events stamped with a global sequence number, and pendingListeners
 * holds every listener with pending work exactly once, keyed by the number of its head event.
 * Worker loops wait on eventReady, take the lowest key, deliver one event, then requeue the
 * listener under its next head. Each listener therefore sees events in publish order and one at a
 * time, while different listeners run in parallel.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;


namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// The EventRouter class implements the IEventRouter interface.
    /// An event router should only be created by the CoreFramework
    /// </summary>
    public class EventRouter : IEventRouter, IDisposable
    {



        #region Static stuff


        /// <summary>
        /// A handler running longer than this many seconds is only logged as a warning; delivery is
        /// not interrupted.
        /// </summary>
        const int MAX_EVENT_DELIVERY_SECONDS = 1;
        /// <summary>
        /// Default number of delivery loops started by the parameterless constructor.
        /// </summary>
        const int NUM_EVENT_DELIVERY_THREADS = 10;

        static private ITracer tracer = InstrumentationFactory.CreateTracer(typeof(EventRouter));

        /// <summary>
        /// create this collection of events and it will be added to whenever publish event
        /// is called on this thread.  Be sure to set it to null when complete.
        /// </summary>
        [ThreadStatic]
        static PublishedEventsCollection publishedEvents = null;

        /// <summary>
        /// create this collection of events and it will be added to whenever publish event
        /// is called on this thread.  Be sure to set it to null when complete.
        /// </summary>
        /// <remarks>
        /// Whenever Publish Event is called on this thread while this is set, 
        /// the event is added to the list.  If this is set to null, no events are added.
        /// </remarks>
        public static PublishedEventsCollection PublishedEvents
        {
            get { return publishedEvents; }
            set { publishedEvents = value; }
        }
        #endregion

        /// <summary>
        /// Place to store the list of listeners in.
        /// </summary>
        private Dictionary<IEventListener, EventListenerWrapper> Listeners;
        /// <summary>
        /// holds items in order.   the listener points to the head of the event list for that listener.
        /// that listener has been place in the sort in the correct location (the one with the same sequence)
        /// to guarantee that events go out in order.
        /// </summary>
        private SortedDictionary<long, IEventListener> pendingListeners;
        /// <summary>
        /// Incremented under lock(pendingListeners) before each use, so the first queued event gets number 1.
        /// </summary>
        private long nextSeqNumber;

        /// <summary>
        /// Each Set releases a single waiting worker; workers pass the signal on themselves when
        /// more work remains.
        /// </summary>
        private AutoResetEvent eventReady = null;

        private TypeTree subscriptionTree = null;
        private IXVEVO.Imaging.Wjp.Sdk.Core.Framework.WorkerThreadPool threadPool = null;

        /// <summary>
        /// Read without a lock by PublishEvent and the workers; written under lock(this) by Pause
        /// and Resume.
        /// </summary>
        private bool isPaused = false;



        /// <summary>
        /// Sets up the router and starts the delivery threads.
        /// </summary>
        private void EventRouterSetup(int numThreads)
        {
            // Rooted at Event, so any event type can be subscribed to.
            subscriptionTree = new TypeTree(typeof(Event));
            eventReady = new AutoResetEvent(false);
            Listeners = new Dictionary<IEventListener, EventListenerWrapper>();
            pendingListeners = new SortedDictionary<long, IEventListener>();


            threadPool = new IXVEVO.Imaging.Wjp.Sdk.Core.Framework.WorkerThreadPool(NUM_EVENT_DELIVERY_THREADS, "Event Router Thread Pool");
            // all threads wait at the DeliverEvent for the event to be set, then all available threads then try to handle the messages
            for (int i = 0; i < numThreads; i++)
            {
                // Each queued DeliverEvent call loops for as long as waits succeed, so each
                // occupies one pool thread for the router's life.
                threadPool.QueueUserWorkItem(new WaitCallback(DeliverEvent));
            }
        }

        /// <summary>
        /// Creates a new event router instance.
        /// </summary>
        public EventRouter()
        {
            EventRouterSetup(NUM_EVENT_DELIVERY_THREADS);
        }

        /// <summary>
        /// Creates a new event router instance with the given number of delivery threads.
        /// </summary>
        /// <param name="numDeliveryThreads">Number of threads to use to deliver events, range is 1 to 10</param>
        public EventRouter( int numDeliveryThreads )
        {
            EventRouterSetup(numDeliveryThreads);
        }




        #region IEventRouter Implementation
        /// <summary>
        /// Subscribes to events of a particular type on this router.  This method indicates
        /// that the given listener would like to receive all events of the given type.
        /// </summary>
        /// <param name="listener">listener with a protocol established to call subscribers back</param>
        /// <param name="eventType">Type of event to subscribe to.</param>
        public IEventSubscription SubscribeEvent(IEventListener listener, Type eventType)
        {
            return SubscribeEvent(listener, eventType, null);
        }


        /// <summary>
        /// Subscribes to events of a particular type on this router, while 
        /// filtering down the received events via a filter expression.  This
        /// method will invoke the given listener only with those events matching 
        /// the filter expression given.
        /// </summary>
        /// <param name="listener">listener with a protocol established to call subscribers back</param>
        /// <param name="eventType">Type of event to subscribe to.</param>
        /// <param name="filter">The filter expression to use.</param>
        /// <returns>ID that represents the subscription and can be used to unsubscribe</returns>
        public IEventSubscription SubscribeEvent(IEventListener listener, Type eventType, EventFilter filter)
        {
            // Nothing checks for duplicates: subscribing the same listener twice gives two
            // subscriptions, but PublishEvent still delivers once per listener.
            EventSubscription es = new EventSubscription(listener, eventType, filter);
            subscriptionTree.Add(eventType, es);
            return es;
        }

        /// <summary>
        /// Removes previously registered event subscription.
        /// </summary>
        /// <param name="iSubscription">subscription to remove</param>
        public void UnsubscribeEvent(IEventSubscription iSubscription)
        {
            // Subscriptions not created by this class fail the cast and are ignored without error.
            EventSubscription sub = iSubscription as EventSubscription;

            if (sub != null)
            {
                subscriptionTree.Remove(sub.EventType, sub);
            }
        }

        /// <summary>
        /// Removes a previously-registered event subscription that was made for the given
        /// listener and event type without a filter.
        /// </summary>
        /// <param name="listener">The previously-registered listener</param>
        /// <param name="eventType">The original event type being listening to</param>
        public void UnsubscribeEvent(IEventListener listener, Type eventType)
        {
            UnsubscribeEvent(listener, eventType, null);
        }

        /// <summary>
        /// Removes a previously-registered event subscription that was made for the given
        /// listener, event type and filter expression.
        /// </summary>
        /// <param name="listener">The previously-registered listener</param>
        /// <param name="eventType">The original event type being listening to</param>
        public void UnsubscribeEvent(IEventListener listener, Type eventType, EventFilter filter)
        {
            // Looks up subscriptions registered under exactly this event type.
            IList matchingSubscriptions = subscriptionTree.GetItems(eventType);

            foreach (EventSubscription es in matchingSubscriptions)
            {
                // We only remove the event subscription if the event, filter, and listener are all really the same object.
                if (es.EventType.Equals(eventType) && es.Filter == filter && es.Listener == listener)
                {
                    subscriptionTree.Remove(eventType, es);
                }
            }
        }

        /// <summary>
        /// Published an event to this router for asynchronous delivery.  In this case, the event
        /// is only delivered to those listeners that have registered an interest in 
        /// the given type of event via the SubscribeEvent method.  As soon as this method returns,
        /// the event may or may not have been delivered to the listeners.
        /// </summary>
        /// <param name="evt">The event to deliver</param>
        public void PublishEvent(Event evt)
        {
            this.PublishEvent(evt, false);
        }

        /// <summary>
        /// Published an event to this router for delivery.  In this case, the event
        /// is only delivered to those listeners that have registered an interest in 
        /// the given type of event via the SubscribeEvent method.  When asynchronous, as soon
        /// as it returns, the event may or may not have been delivered to the listeners.
        /// This method is expected to be called whenever some module
        /// wants to notify others of an important or interesting occurrence.
        /// </summary>
        /// <param name="evt">The event to deliver</param>
        /// <param name="isSynchronous">Whether to perform this operation synchronously</param>
        public void PublishEvent(Event evt, Boolean isSynchronous)
        {
            tracer.Debug("PublishEvent() - event={0}, synchronous={1}", evt.GetType(), isSynchronous);

            // Queued publishes are still accepted while paused and wait for Resume; only
            // synchronous publishes are refused, with EventRouterPausedException.
            if (isPaused)
            {
                if (isSynchronous)
                    throw new EventRouterPausedException("PublishEvent() - Synchronous event delivery not permitted when the event router is paused");
            }

            // Recorded before any matching, so events with no subscriber are recorded too.
            if (publishedEvents != null)
            {
                publishedEvents.Add(evt);
            }

            // Every returned subscription is still checked by es.Matches, which requires the event
            // to be an instance of the subscribed type and to pass the filter.
            IList matchingSubscriptions = subscriptionTree.GetItemsForAncestors(evt.GetType());


            // Ensures a listener receives each event once even when several of its subscriptions
            // match; the first matching subscription wins.
            Dictionary<IEventListener, Boolean> alreadyHandled = new Dictionary<IEventListener, Boolean>();


            foreach (EventSubscription es in matchingSubscriptions)
            {
                // if the event is for this listener and it has not already been identified as
                // delivered to this listener.
                if (es.Matches(evt) && ! alreadyHandled.ContainsKey(es.Listener))
                {
                    // Synchronous delivery runs on the caller's thread in subscription order and
                    // bypasses the per-listener queue.
                    if (isSynchronous)
                    {
                        try {
                            if (tracer.IsDebugEnabled)
                            {
                                tracer.Debug("PublishEvent() - SynchronousEvent(Begin): listener={0}, event={1}", es.Listener.GetType().Name, evt.GetType().Name);
                            }
                            es.Listener.OnEvent(evt);

                            if (tracer.IsDebugEnabled)
                            {
                                tracer.Debug("PublishEvent() - SynchronousEvent(End): listener={0}, event={1}", es.Listener.GetType().Name, evt.GetType().Name);
                            }
                        } catch (Exception ex)
                        {
                            // The exception is logged and swallowed so the remaining listeners are
                            // still called.
                            tracer.Warning("PublishEvent() - OnEvent handler threw exception: listener={0}, event={1}", es.Listener.GetType().Name, evt.GetType().Name, ex);
                        }
                    }
                    else
                    {
                        // Lock the message queue while we manipulate it so all events will be added in the correct sequence.
                        lock (pendingListeners)
                        {
                            // Numbers are taken per queued listener-event pair, not per event; an
                            // event going to two listeners uses n+1 and n+2.
                            nextSeqNumber++;

                            EventListenerWrapper listenerWrapper;
                            // create a wrapper for the listener, if there is none yet.
                            bool found = Listeners.TryGetValue(es.Listener, out listenerWrapper);
                            if (!found)
                            {
                                listenerWrapper = new EventListenerWrapper(es.Listener);
                                Listeners.Add(es.Listener, listenerWrapper);
                            }

                            // Queue up the event so it will be added in order.  This can happen while
                            // a worker thread is possibly working on a listener's messages, as long
                            // as the listener is alread known, and the event is added in order.
                            // (other functions are locked to protect the sequence)
                            listenerWrapper.Enqueue(nextSeqNumber, evt);
                            tracer.Debug("PublishEvent() - Adding Listener {0}, Event {1}, Seq {2}",
                                                es.Listener, evt, nextSeqNumber);

                            // if the listener is busy working an event, the sort contains the LOWEST
                            // sequence number (successor to the current one) and more events can be added
                            // to be handled before the present event is complete.
                            // IF someone is not busy with the present event and it is the only event, then
                            // the listener gets put in the sort with the CURRENT sequence number to indicate
                            // that this event should be handled.
                            // When a listener has more than one event inthe queue, it has stuck itself in
                            // Sort with the event sequence number to which it is to be delivered after it is
                            // done with its current one.
                            if (listenerWrapper.Count() == 1)
                            {
                                tracer.Debug("PublishEvent() - Queuing Listener {0}, Starting with Seq {1}", es.Listener, nextSeqNumber);
                                // nextSeqNumber is now the sequence number of the latest event deleivered.
                                pendingListeners.Add(nextSeqNumber, es.Listener);


                                // this sets the event might not actually wake up the thread, which would seem to cause a problem
                                // but in fact if all the threads were busy, then the event router will loop around
                                // and call it again.  When a thread is finished it comes right back to this wait,
                                // which is set in this case.
                                eventReady.Set();
                            }
                        }
                    }
                    // Marked in both the synchronous and the queued paths.
                    alreadyHandled.Add(es.Listener, true);
                }
            }

            tracer.Debug("PublishEvent() - running={0}, queued={1}"
                        , threadPool.NumWorkItemsRunning
                        , threadPool.NumWorkItemsInQueue);               
        }


        /// <summary>
        /// Pauses the event router by preventing new events from being sent to listeners.  Events
        /// will still be accepted/queued.  Events that are presently being processed
        /// (being delivered) will still complete delivery.
        /// </summary>
        public void Pause()
        {
            // Taking lock(this) here orders this write with Resume, but readers check the flag
            // without locking.
            lock (this)
            {
                this.isPaused = true;
            }
        }

        /// <summary>
        /// Resumes delivery of events if the event router is currently paused.
        /// </summary>
        public void Resume()
        {
            lock (this)
            {
                this.isPaused = false;
                // Wakes one worker; that worker passes the signal on if pendingListeners still holds entries, so
                // queued work restarts after a pause.
                eventReady.Set();
            }
        }

        /// <summary>
        /// Indicates whether the event router is currently paused.
        /// </summary>
        public Boolean IsPaused
        {
            get
            {
                return this.isPaused;
            }
        }


        /// <summary>
        /// This actually delivers the event to the listener.
        /// Only one thread is assigned to a listener at any given time.
        /// </summary>
        /// <param name="stateInfo"></param>
        private void DeliverEvent(Object stateInfo)
        {
            // Background threads do not keep the process alive at shutdown.
            Thread.CurrentThread.IsBackground = true;
            IEventListener listener;
            EventListenerWrapper el;

            while (eventReady.WaitOne())
            {
                // The signal is used up and the worker waits again; queued work stays in pendingListeners until
                // Resume signals.
                if (isPaused)
                {
                    tracer.Debug("DeliverEvent() - Router is paused.  Suspending DeliverEvent");
                    continue;
                }

                listener = null;
                el = null;
                // lock will protect events from being added while this threads select
                // what to work on.
                lock (pendingListeners)
                {
                    if (pendingListeners.Count != 0)
                    {
                        // A SortedDictionary enumerates in key order, so the first entry is the
                        // listener whose head event is the oldest of all pending ones.
                        IEnumerator<KeyValuePair<long, IEventListener>> ii = pendingListeners.GetEnumerator();
                        if (ii.MoveNext())
                        {
                            KeyValuePair<long, IEventListener> kvp = ii.Current;
                            listener = kvp.Value;
                            // Removing the entry gives this worker sole ownership of the listener
                            // until it re-adds it below.
                            pendingListeners.Remove(kvp.Key);

                            // wakeup other threads that are in the eventReady wait if
                            // there is more to do
                            eventReady.Set();

                            bool found = Listeners.TryGetValue(listener, out el);
                            if (!found)
                            {
                                tracer.Critical("DeliverEvent() - Expected to find {0} in Listeners.", listener.GetType().Name);
                            }

                            if (el == null)
                            {
                                tracer.Critical("DeliverEvent() - Unexpected null listenerWrapper for {0}.", listener.GetType().Name);
                            }
                        }
                    }
                } // Unlock so other threads may add new events and manipulate the listener list

                // At this point there is a listener that is being worked on by this thread
                // All other threads waiting for work can also get listeners that are still queued
                // for other threads.  This list is synchronized so only one thread will get each listener
                // and it can only be on the list AFTER the event with the lowest sequence for that listener
                // has been "Dequeued" below.  As long as the Dequeue of the event happens on the listener
                // separate threads will not handle may events of the same type for the same listener.
                if (el != null)
                {

                    // the head of the queue is the next item to be delivered.
                    EventWrapper evt = el.Peek();

                    // handle OnEvent
                    DateTime startTime = DateTime.Now;
                    try {

                        tracer.Debug("DeliverEvent() - [{0}]: event={1}, listener={2}", evt.SeqNumber, evt.InternalEvent.GetType(), el.InternalListener.GetType());
                        if (el.InternalListener != null)
                        {
                            el.InternalListener.OnEvent(evt.InternalEvent);
                        }
                    } catch (Exception except)
                    {
                        // The failure is logged and the event still counts as delivered; the loop
                        // moves on to the listener's next event.
                        tracer.Warning("DeliverEvent() - OnEvent handler threw exception: listener={0}, event={1}", evt.InternalEvent.GetType(), el.InternalListener.GetType(), except);
                    }
                    DateTime endTime = DateTime.Now;
                    TimeSpan deliveryTime = endTime.Subtract(startTime);

                    // detect event delivery that takes more than a predetermined number of seconds.
                    if (deliveryTime.TotalSeconds > MAX_EVENT_DELIVERY_SECONDS)
                    {
                        tracer.Warning("DeliverEvent() - Event delivery took {0} seconds which is longer than the {1} second threshold; event={2}, listener={3}"
                                        , deliveryTime.TotalSeconds, MAX_EVENT_DELIVERY_SECONDS, evt.InternalEvent.GetType(), el.InternalListener.GetType());
                    }


                    // The event was handled, and a new one should be queued for this listener if more are in its
                    // queue.
                    lock (pendingListeners)
                    {
                        // get the handled event out of the way

                        el.Dequeue();
                        if (el.Count() > 0)
                        {
                            // since it was taken ouf of the sort, put the listener back in at the successor.
                            pendingListeners.Add(el.Peek().SeqNumber, el.InternalListener);
                            // pendingListeners items only change (added) when eventReady is set.
                            eventReady.Set();
                        } else
                        {
                            // Dropping the drained wrapper means the next publish creates a fresh
                            // one with count 1, which takes the path that adds it to pendingListeners.
                            Listeners.Remove(listener);

                        }
                    }
                } // if listener was found from (pendingListeners) queue.
            }
        }


        #endregion



        #region IDisposable Members

        /// <summary>
        /// Disposes all resources allocated by this event router
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// provides a finalizer for this class
        /// </summary>
        ~EventRouter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the resources allocated by the event router
        /// </summary>
        /// <param name="disposing">Indicates whether full disposal is requested</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the pool and the wait handle; the finalizer path
            // releases nothing.
            if (disposing)
            {
                if (threadPool != null)
                {
                    threadPool.Dispose();
                }

                if (eventReady != null)
                {
                    eventReady.Close();
                }
            }
        }


        #endregion


    }// End of EventRouter class

    /// <summary>
    /// Immutable record of one subscription: listener, subscribed type and optional filter.
    /// </summary>
    internal class EventSubscription : IEventSubscription
    {
        private IEventListener listener;
        private Type eventType;
        private EventFilter filter;

        public EventSubscription(IEventListener listener, Type eventType, EventFilter filter)
        {
            this.listener = listener;
            this.eventType = eventType;
            this.filter = filter;
        }

        public IEventListener Listener
        {
            get { return listener; }
        }

        public Type EventType
        {
            get { return eventType; }
        }

        public EventFilter Filter
        {
            get { return filter; }
        }

        public Boolean Matches(Event evt)
        {
            // IsInstanceOfType also accepts derived types, so a subscription to a base event type
            // receives subclasses too; a null filter accepts every event of that type.
            if (eventType.IsInstanceOfType(evt))
            {
                if (filter == null || filter.Matches(evt))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Pairs a queued event with the global sequence number it was given at publish time.
    /// </summary>
    class EventWrapper
    {
        long _seqNumber;
        Event _event;

        public EventWrapper(long s, Event e)
        {
            _seqNumber = s;
            _event = e;
        }

        public long SeqNumber
        {
            get
            {
                return _seqNumber;
            }
        }

        public Event InternalEvent
        {
            get
            {
                return _event;
            }
        }
    }

    /// <summary>
    /// One listener's pending events, oldest first. It has no locking of its own; the router calls
    /// Enqueue and Dequeue under lock(pendingListeners).
    /// </summary>
    class EventListenerWrapper
    {
        IEventListener _listener;
        /// <summary>
        /// head of list is the oldest event and will be delivered first
        /// new events will be added to the tail.
        /// </summary>
        Queue<EventWrapper> events;

        public EventListenerWrapper(IEventListener listener)
        {
            _listener = listener;
            events = new Queue<EventWrapper>();
        }

        public IEventListener InternalListener
        {
            get
            {
                return _listener;
            }
        }

        public void Enqueue(long seqNumber, Event e)
        {
            EventWrapper ew = new EventWrapper(seqNumber, e);
            events.Enqueue(ew);
        }

        public EventWrapper Dequeue()
        {
            return events.Dequeue();
        }

        public EventWrapper Peek()
        {
            return events.Peek();
        }
        public int Count()
        {
            return events.Count;
        }
    }




    /// <summary>
    /// Class that provides a simple way to hold and search published event
    /// </summary>
    public class PublishedEventsCollection : List<Event>
    {
        #region Search Methods
        /// <summary>
        /// Interates throught the collection to return a value indicating if the collection contains an event
        /// of the specified type. 
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public bool ContainsEvent(Type eventType)
        {
            foreach (Event e in this)
            {
                if (eventType.IsInstanceOfType(e))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the number of events of the specified type that are in the collection.
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public int GetEventCount(Type eventType)
        {
            int count = 0;
            foreach (Event e in this)
            {
                if (eventType.IsInstanceOfType(e))
                    count++;
            }
            return count;
        }


        /// <summary>
        /// Returns the first occurrence of an event of the specified type.
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns>The event or null if there is not an event of the provided type</returns>
        public Event GetEvent(Type eventType)
        {
            return GetEvent(eventType, 0);
        }

        /// <summary>
        /// returns the occurence #index of the specified type. Index is zero-based. index of of zero
        /// equals the first instance of the event, index of one is second, ...
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="index"></param>
        /// <returns>The event or null if a an event is not found </returns>
        public Event GetEvent(Type eventType, int index)
        {
            // Counts only events of the requested type; with [A, B, A2] where A2 derives from A,
            // GetEvent(typeof(A), 1) returns A2 and index 2 returns null.
            int foundIndex = 0;
            foreach (Event e in this)
            {
                if (eventType.IsInstanceOfType(e))
                {
                    if (foundIndex == index)
                        return e;
                    foundIndex++;
                }
            }
            return null;
        }


        #endregion

    }

    /// <summary>
    /// A PublishedEventsQueue makes a collection of events and assignes it to the static PublishedEvents property
    /// of EventRouter.  When published event is called in the current thread the event is also
    /// added to this collection.
    /// </summary>
    /// <remarks>Publish Event normally returns as soon as the event is enqueued for the Event handlers.
    /// If the event has not yet been handled when you search this you should may need to create a synchroization
    /// event to be sure that the event has been handled.</remarks>
    public class PublishedEventsQueue : PublishedEventsCollection, IDisposable
    {
        #region Constructor and Destructor
        /// <summary>
        /// Constructs a new instance and assigns it to be the static PublishedEvents Collection for EventRouter.
        /// </summary>
        public PublishedEventsQueue()
        {
            // Replaces whatever collection this thread was recording into; only publishes made on
            // the constructing thread are captured.
            EventRouter.PublishedEvents = this;
        }

        /// <summary>
        /// Provides a finalizer in case the client misses disposal
        /// </summary>
        ~PublishedEventsQueue()
        {
            // The finalizer passes false, which clears nothing.
            Dispose(false);
        }

        /// <summary>
        /// Sets the PublishedEvents in the EventRouter back to null.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion



        /// <summary>
        /// Sets the PublishedEvents in the EventRouter back to null.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears the field of the thread that calls Dispose, so disposal must happen on
                // the thread that created the queue to stop its recording.
                EventRouter.PublishedEvents = null;
            }
        }
    }
}

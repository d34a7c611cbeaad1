using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Receives the events it subscribed to on an IEventRouter.
    /// </summary>
    public interface IEventListener
    {
        void OnEvent(Event evt);
    }

    /// <summary>
    /// Handle of one subscription, given back to UnsubscribeEvent.
    /// </summary>
    public interface IEventSubscription
    {
        IEventListener Listener { get; }
        Type EventType { get; }
        EventFilter Filter { get; }
    }

    /// <summary>
    /// Publish/subscribe hub: a subscription to an event type also receives its subclasses.
    /// </summary>
    public interface IEventRouter
    {
        IEventSubscription SubscribeEvent(IEventListener listener, Type eventType);
        IEventSubscription SubscribeEvent(IEventListener listener, Type eventType, EventFilter filter);
        void UnsubscribeEvent(IEventSubscription subscription);
        void UnsubscribeEvent(IEventListener listener, Type eventType);
        void UnsubscribeEvent(IEventListener listener, Type eventType, EventFilter filter);
        void PublishEvent(Event evt);
        void PublishEvent(Event evt, Boolean isSynchronous);
        void Pause();
        void Resume();
        Boolean IsPaused { get; }
    }
}

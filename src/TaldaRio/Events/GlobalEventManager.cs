/*
 * Listeners are kept per event type in two tables, one for permanent listeners and one for
 * one-shot listeners. TriggerEvent dispatches right away on the caller's thread, while QueueEvent
 * defers the dispatch to the main thread through TaskRunner. Dispatch looks up only the event's
 * runtime type, so a listener added for a base type such as AppLifeCycleTravelEvent never receives
 * its subclasses.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Jobs;

namespace TaldaRio.Events
{
    /// <summary>
    /// Application-wide publish/subscribe of events, keyed by the event type.
    /// </summary>
    public static class GlobalEventManager
    {
        /// <summary>
        /// Lists keep the order of adding, which is also the order of calling; adding a listener
        /// twice makes it run twice.
        /// </summary>
        private static readonly Dictionary<Type, List<Delegate>> listeners = new Dictionary<Type, List<Delegate>>();
        private static readonly Dictionary<Type, List<Delegate>> onceListeners = new Dictionary<Type, List<Delegate>>();

        public static void AddListener<TEvent>(Action<TEvent> listener) where TEvent : IEvent
        {
            Add(listeners, typeof(TEvent), listener);
        }

        /// <summary>
        /// The listener is removed after it receives its first event.
        /// </summary>
        public static void AddListenerOnce<TEvent>(Action<TEvent> listener) where TEvent : IEvent
        {
            Add(onceListeners, typeof(TEvent), listener);
        }

        public static void TriggerEvent<TEvent>(TEvent e) where TEvent : IEvent
        {
            Dispatch(e);
        }

        /// <summary>
        /// Delivers the event on the main thread, on the next task runner update.
        /// </summary>
        public static void QueueEvent(IEvent e)
        {
            TaskRunner.QueueOnMainThread(() => Dispatch(e));
        }

        private static void Add(Dictionary<Type, List<Delegate>> table, Type type, Delegate listener)
        {
            List<Delegate> list;
            if (!table.TryGetValue(type, out list))
            {
                list = new List<Delegate>();
                table[type] = list;
            }
            list.Add(listener);
        }

        private static void Dispatch(IEvent e)
        {
            var type = e.GetType();
            // A snapshot is taken, so listeners added while this event is being dispatched first
            // run on the next event.
            var toCall = new List<Delegate>();
            List<Delegate> list;
            if (listeners.TryGetValue(type, out list))
                toCall.AddRange(list);
            if (onceListeners.TryGetValue(type, out list))
            {
                toCall.AddRange(list);
                // The one-shot list is removed before any call, so a listener that adds itself
                // again waits for the next event.
                onceListeners.Remove(type);
            }

            foreach (var listener in toCall)
            {
                try
                {
                    // DynamicInvoke passes the event as its runtime type, and a throwing listener
                    // is logged without stopping the rest.
                    listener.DynamicInvoke(e);
                }
                catch (Exception ex)
                {
                    PSLog.E(CommonLogCategories.Core)(PSLog.Format("Listener of {0} failed: {1}", type.Name, ex));
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace Manager.Operations
{
    /// <summary>
    /// Passes messages between view models by topic. Publish calls every subscriber of the topic
    /// synchronously on the publishing thread; a topic without subscribers does nothing.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<Action<object>>> _subscribers = new Dictionary<string, List<Action<object>>>();

        public static void Subscribe(string a_topic, Action<object> a_callback)
        {
            if (!_subscribers.ContainsKey(a_topic))
                _subscribers[a_topic] = new List<Action<object>>();

            _subscribers[a_topic].Add(a_callback);
        }

        public static void Publish(string a_topic, object a_args)
        {
            if (!_subscribers.ContainsKey(a_topic))
                return;

            foreach (Action<object> callback in _subscribers[a_topic])
            {
                callback(a_args);
            }
        }
    }
}

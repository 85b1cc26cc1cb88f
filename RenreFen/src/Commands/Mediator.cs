using System;
using System.Collections.Generic;

namespace RenreFen.Commands
{
    /// <summary>
    /// Passes a message from a view model to the listeners registered for its token.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();

        public static void Subscribe(string token, Action<object> callback)
        {
            if (!listeners.ContainsKey(token))
                listeners[token] = new List<Action<object>>();
            listeners[token].Add(callback);
        }

        public static void Notify(string token, object args)
        {
            if (listeners.ContainsKey(token))
            {
                foreach (var callback in listeners[token])
                    callback(args);
            }
        }
    }
}

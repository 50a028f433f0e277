using System;
using System.Collections.Generic;
using MireLio.Model;

namespace MireLio.Util
{
    /// <summary>
    /// Process-wide event bus: screens subscribe a handler and get every posted EventMessage until
    /// they unsubscribe.
    /// </summary>
    internal static class MyEventBus
    {
        private static readonly List<Action<EventMessage>> handlers = new List<Action<EventMessage>>();

        public static void subscribe(Action<EventMessage> handler)
        {
            lock (handlers)
                if (!handlers.Contains(handler)) handlers.Add(handler);
        }

        public static void unSubscribe(Action<EventMessage> handler)
        {
            lock (handlers) handlers.Remove(handler);
        }

        /// <summary>Delivers the message to a snapshot of the handlers, so a handler may unsubscribe itself.</summary>
        public static void post(EventMessage message)
        {
            Action<EventMessage>[] current;
            lock (handlers) current = handlers.ToArray();
            foreach (var handler in current) handler(message);
        }
    }

    /// <summary>Names for the EventMessage ids that the user services post.</summary>
    static class MessageType
    {
        public const int USER_PROFILE_CHANGED = EventMessage.EVENT_ACTIVE_USER_CHANGED;
    }
}

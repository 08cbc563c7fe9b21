// Stand-in for Nenuacho.SimpleMessenger (message bus): a synchronous publish/subscribe dispatcher.
using System;
using System.Collections.Generic;

namespace Nenuacho.SimpleMessenger.Scripts
{
    public class Dispatcher
    {
        public static readonly Dispatcher Default = new Dispatcher();

        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Sub<T>(Action<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
            {
                list = new List<Delegate>();
                _handlers[typeof(T)] = list;
            }
            list.Add(handler);
        }

        public void Unsub<T>(Action<T> handler)
        {
            if (_handlers.TryGetValue(typeof(T), out var list))
            {
                list.Remove(handler);
            }
        }

        // Delivers to the subscribers present when the message is published; a handler may subscribe or unsubscribe.
        public void Pub<T>(T message)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
            {
                return;
            }
            foreach (var handler in list.ToArray())
            {
                ((Action<T>)handler)(message);
            }
        }

        public void UnsubAll()
        {
            _handlers.Clear();
        }
    }
}

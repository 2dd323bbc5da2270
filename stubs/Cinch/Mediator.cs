// Stand-in for Cinch (WPF MVVM framework): Mediator, only the members DRADANIX.Common calls.
using System;
using System.Collections.Generic;

namespace Cinch
{
    /// <summary>
    /// Keeps the handlers registered for each message name. Unregister drops every handler whose
    /// target is the given object.
    /// </summary>
    public class Mediator
    {
        private static readonly Mediator _instance = new Mediator();

        private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

        public static Mediator Instance
        {
            get { return _instance; }
        }

        public void RegisterHandler<T>(string message, Action<T> handler)
        {
            lock (_handlers)
            {
                List<Delegate> list;
                if (!_handlers.TryGetValue(message, out list)) _handlers[message] = list = new List<Delegate>();
                list.Add(handler);
            }
        }

        public void Unregister(object colleague)
        {
            lock (_handlers)
            {
                foreach (List<Delegate> list in _handlers.Values) list.RemoveAll(h => h.Target == colleague);
            }
        }
    }
}

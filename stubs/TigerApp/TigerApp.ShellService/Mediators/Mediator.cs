// Stand-in for the maker's TigerApp.ShellService library (not available): named messages between view
// models, delivered at once to every handler registered for that name and argument type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TigerApp.ShellService.Mediators
{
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
                if (!_handlers.TryGetValue(message, out list))
                {
                    _handlers[message] = list = new List<Delegate>();
                }
                list.Add(handler);
            }
        }

        public void NotifyColleagues<T>(string message, T arg)
        {
            List<Action<T>> handlers;
            lock (_handlers)
            {
                List<Delegate> list;
                if (!_handlers.TryGetValue(message, out list))
                {
                    return;
                }
                handlers = list.OfType<Action<T>>().ToList();
            }
            foreach (var handler in handlers)
            {
                handler(arg);
            }
        }
    }
}

// Stand-in for the maker's TigerApp.ShellService library (not available): named commands that the
// shell's bottom bar binds to and that view models register, enable and disable by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace TigerApp.ShellService.Commands
{
    public class CommandHelper
    {
        private static CommandHelper _instance;

        private readonly ConcurrentDictionary<string, NamedCommand> _commands = new ConcurrentDictionary<string, NamedCommand>();

        public static CommandHelper Instance
        {
            get { return _instance ?? (_instance = new CommandHelper()); }
        }

        /// <summary>
        /// The command of that name; the same object before and after it is registered.
        /// </summary>
        public ICommand this[string name]
        {
            get { return _commands.GetOrAdd(name, n => new NamedCommand()); }
        }

        public void RegisterCommand(string name, Action<object> action, bool isEnabled)
        {
            var command = (NamedCommand)this[name];
            command.Action = action;
            command.IsEnabled = isEnabled;
        }

        public void UnRegisterCommand(string name)
        {
            RegisterCommand(name, null, false);
        }

        public void EnableCommand(string name)
        {
            ((NamedCommand)this[name]).IsEnabled = true;
        }

        public void DisableCommand(string name)
        {
            ((NamedCommand)this[name]).IsEnabled = false;
        }

        /// <summary>
        /// Unregisters every command and drops the instance.
        /// </summary>
        public static void Destroy()
        {
            if (_instance != null)
            {
                foreach (var name in _instance._commands.Keys.ToList())
                {
                    _instance.UnRegisterCommand(name);
                }
                _instance = null;
            }
        }

        private class NamedCommand : ICommand
        {
            private readonly List<KeyValuePair<EventHandler, Dispatcher>> _handlers = new List<KeyValuePair<EventHandler, Dispatcher>>();
            private bool _isEnabled;

            public Action<object> Action { get; set; }

            /// <summary>
            /// Each listener hears of a change on the thread it subscribed from.
            /// </summary>
            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    _isEnabled = value;
                    lock (_handlers)
                    {
                        foreach (var handler in _handlers)
                        {
                            handler.Value.BeginInvoke(handler.Key, this, EventArgs.Empty);
                        }
                    }
                }
            }

            public event EventHandler CanExecuteChanged
            {
                add { lock (_handlers) { _handlers.Add(new KeyValuePair<EventHandler, Dispatcher>(value, Dispatcher.CurrentDispatcher)); } }
                remove { lock (_handlers) { _handlers.RemoveAll(h => h.Key == value); } }
            }

            public bool CanExecute(object parameter)
            {
                return _isEnabled;
            }

            public void Execute(object parameter)
            {
                var action = Action;
                if (_isEnabled && action != null)
                {
                    action(parameter);
                }
            }
        }
    }
}

// Stand-in for the maker's DeviceLib library (not available): device arrival and removal found by polling the device bench.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DeviceLib
{
    /// <summary>
    /// One notifier per device type. While any has a handler, devices.txt is polled and each line that
    /// appears or disappears raises OnDeviceArrived or OnDeviceRemoved on its type's notifier.
    /// </summary>
    public class DeviceNotifiers
    {
        private static readonly DeviceNotifiers _instance = new DeviceNotifiers();
        private readonly Dictionary<DevType, DeviceNotifier> _notifiers = new Dictionary<DevType, DeviceNotifier>();
        private BenchPoller _poller;
        private List<BenchDevice> _known;

        private DeviceNotifiers()
        {
            foreach (DevType type in Enum.GetValues(typeof(DevType)))
            {
                _notifiers[type] = new DeviceNotifier(this);
            }
        }

        public static DeviceNotifiers Instance
        {
            get { return _instance; }
        }

        public DeviceNotifier this[DevType type]
        {
            get { return _notifiers[type]; }
        }

        /// <summary>
        /// Starts polling when the first handler is added and stops when the last is removed.
        /// </summary>
        internal void Watch()
        {
            lock (_notifiers)
            {
                bool wanted = _notifiers.Values.Any(n => n.HasHandlers);
                if (wanted && _poller == null)
                {
                    _known = Bench.ReadDevices();
                    _poller = new BenchPoller(Tick);
                }
                else if (!wanted && _poller != null)
                {
                    _poller.Dispose();
                    _poller = null;
                }
            }
        }

        private void Tick()
        {
            List<BenchDevice> now = Bench.ReadDevices();
            List<BenchDevice> before = _known;
            _known = now;
            foreach (BenchDevice device in before.Where(b => !now.Any(n => n.Key == b.Key)))
            {
                _notifiers[device.Type].Raise(false, device);
            }
            foreach (BenchDevice device in now.Where(n => !before.Any(b => b.Key == n.Key)))
            {
                _notifiers[device.Type].Raise(true, device);
            }
        }
    }

    /// <summary>
    /// Like the system's device-change messages, which reach the window's thread, each handler is
    /// called on the synchronization context it was added from (directly when there was none).
    /// </summary>
    public class DeviceNotifier
    {
        private readonly DeviceNotifiers _owner;
        private readonly List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>> _arrived = new List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>>();
        private readonly List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>> _removed = new List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>>();

        internal DeviceNotifier(DeviceNotifiers owner)
        {
            _owner = owner;
        }

        public event EventHandler<DeviceEvent> OnDeviceArrived
        {
            add { Subscribe(_arrived, value); }
            remove { Unsubscribe(_arrived, value); }
        }

        public event EventHandler<DeviceEvent> OnDeviceRemoved
        {
            add { Subscribe(_removed, value); }
            remove { Unsubscribe(_removed, value); }
        }

        internal bool HasHandlers
        {
            get { lock (_owner) { return _arrived.Count > 0 || _removed.Count > 0; } }
        }

        private void Subscribe(List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>> handlers, EventHandler<DeviceEvent> handler)
        {
            lock (_owner)
            {
                handlers.Add(new KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>(handler, SynchronizationContext.Current));
            }
            _owner.Watch();
        }

        private void Unsubscribe(List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>> handlers, EventHandler<DeviceEvent> handler)
        {
            lock (_owner)
            {
                int index = handlers.FindLastIndex(h => h.Key == handler);
                if (index >= 0)
                {
                    handlers.RemoveAt(index);
                }
            }
            _owner.Watch();
        }

        internal void Raise(bool arrived, BenchDevice device)
        {
            var e = new DeviceEvent
            {
                Guid = Bench.GuidOf(device.Type),
                DevicePath = device.Info.DevicePath,
                Vid = device.Info.Vid,
                Pid = device.Info.Pid
            };
            List<KeyValuePair<EventHandler<DeviceEvent>, SynchronizationContext>> handlers;
            lock (_owner)
            {
                handlers = (arrived ? _arrived : _removed).ToList();
            }
            foreach (var handler in handlers)
            {
                if (handler.Value == null)
                {
                    handler.Key(this, e);
                }
                else
                {
                    handler.Value.Post(state => handler.Key(this, e), null);
                }
            }
        }
    }
}

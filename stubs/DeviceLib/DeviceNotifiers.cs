// Stand-in for the maker's DeviceLib library (not available): device arrival and removal found by polling the device bench.
using System;
using System.Collections.Generic;
using System.Linq;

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

    public class DeviceNotifier
    {
        private readonly DeviceNotifiers _owner;
        private EventHandler<DeviceEvent> _arrived;
        private EventHandler<DeviceEvent> _removed;

        internal DeviceNotifier(DeviceNotifiers owner)
        {
            _owner = owner;
        }

        public event EventHandler<DeviceEvent> OnDeviceArrived
        {
            add { _arrived += value; _owner.Watch(); }
            remove { _arrived -= value; _owner.Watch(); }
        }

        public event EventHandler<DeviceEvent> OnDeviceRemoved
        {
            add { _removed += value; _owner.Watch(); }
            remove { _removed -= value; _owner.Watch(); }
        }

        internal bool HasHandlers
        {
            get { return _arrived != null || _removed != null; }
        }

        internal void Raise(bool arrived, BenchDevice device)
        {
            EventHandler<DeviceEvent> handler = arrived ? _arrived : _removed;
            if (handler != null)
            {
                handler(this, new DeviceEvent
                {
                    Guid = Bench.GuidOf(device.Type),
                    DevicePath = device.Info.DevicePath,
                    Vid = device.Info.Vid,
                    Pid = device.Info.Pid
                });
            }
        }
    }
}

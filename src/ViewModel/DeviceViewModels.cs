/*
 * Keeps one DeviceViewModel per DevType. The indexer creates each one on first access from the
 * composition container, initializes it for that type and caches it. The dispose methods take view
 * models out of the cache and call OnRemoveView on each one removed.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using DeviceLib;
using TigerApp.ShellService.MVVM;


namespace NIDV.ViewModel
{
    public class DeviceViewModels
    {
        private ConcurrentDictionary<DevType, DeviceViewModel> _deviceVmMap = new ConcurrentDictionary<DevType, DeviceViewModel>();

        public CompositionContainer ShellContainer { get; private set; }
        public DeviceViewModels(CompositionContainer container)
        {
            ShellContainer = container;
        }

        /// <summary>
        /// When another caller has already added this type, TryAdd keeps the stored instance and
        /// the indexer returns that one.
        /// </summary>
        public DeviceViewModel this[DevType devType]
        {
            get
            {
                if (!_deviceVmMap.ContainsKey(devType))
                {
                    DeviceViewModel devVm = ShellContainer.GetExportedInstance<DeviceViewModel>();
                    devVm.Initialize(devType);
                    _deviceVmMap.TryAdd(devType, devVm);
                }
                return _deviceVmMap[devType];
            }
        }

        public void DisposeViewModel(DevType devType)
        {
            if (_deviceVmMap.ContainsKey(devType))
            {
                DeviceViewModel devVm;
                _deviceVmMap.TryRemove(devType, out devVm);
                devVm.OnRemoveView();
                devVm = null;
            }
        }

        public void DisposeAllViewModels()
        {
            // Every cached view model is notified first; the cache is emptied only after the loop.
            foreach (var devVm in _deviceVmMap.Values)
            {
                devVm.OnRemoveView();
            }
            _deviceVmMap.Clear();
        }
    }
}

/*
 * A per-device-type test screen that lists attached devices of one type, lets the user pick one
 * and swaps in that type's test view. Initialize fixes the type, subscribes to that type's shared
 * notifier, fills the labels and image from translations, and seeds DeviceCollection with the
 * devices present now. Arrival and removal events then keep the list current, and an arrival may
 * pick a device on its own. Every assignment of SelectedDevice fills the details, writes the
 * choice to the registry and opens the test view. _devLock guards the bound list, _scLock
 * serializes the smart card handlers, and OnRemoveView ends the subscription.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Linq;
using DeviceLib;
using System.Collections.Generic;
using TigerApp.ShellService.MVVM;
using NIDV.View;
using TigerApp.ShellService.Commands;
using System.Windows.Data;
using TigerApp.Utility.Extensions;
using NIDV.Infrastructure.Globals;
using TigerApp.Utility.WinRegistry;
using TigerApp.SmartCardHandler;
using System.Threading;
using TigerApp.Localization.Language;
using TigerApp.Logging;

namespace NIDV.ViewModel
{
    /// <summary>
    /// With NonShared, MEF builds a new instance for each import, so each screen has its own
    /// notifier subscription, device list and check status.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until Initialize runs; OnRemoveView checks for that before unsubscribing.
        /// </summary>
        private DeviceNotifier _devNotifier;

        /// <summary>
        /// The constructor registers this lock with WPF binding for DeviceCollection, so binding
        /// takes it while it reads the list; code that changes the list off the UI thread takes it
        /// too.
        /// </summary>
        private object _devLock = new object();
        /// <summary>
        /// Has a count of one. The smart card handlers return at once when it is already taken, so
        /// an event that comes in while another is being handled is dropped, not queued.
        /// </summary>
        private SemaphoreSlim _scLock = new SemaphoreSlim(1, 1);

        #region Commands
        public CommandHandler<object, object> DeviceTestCommand { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Set only by Initialize; until then it holds the enum's default, and every switch on it
        /// in this class picks its branch from this value.
        /// </summary>
        public DevType DeviceType { get; private set; }
        /// <summary>
        /// The Lazy uses the collection's parameterless constructor, but the constructor reads
        /// DeviceCollection at once to register the lock, so the list exists from construction on.
        /// </summary>
        private Lazy<OptimizedObservableCollection<DeviceInfo>> _deviceCollection;
        public OptimizedObservableCollection<DeviceInfo> DeviceCollection
        {
            get
            {
                return _deviceCollection.Value;
            }
        }
        /// <summary>
        /// Holds the key and value pairs of the selected device; ReadyDeviceToTest clears it and
        /// fills it again on each selection.
        /// </summary>
        private Lazy<ObservableDictionary<string, object>> _devDetailsDictionary;
        public ObservableDictionary<string, object> DevDetailsDictionary
        {
            get
            {
                return _devDetailsDictionary.Value;
            }
        }
        /// <summary>
        /// Initialize replaces it with a fresh object. The arrival handlers then change IsChecked
        /// and Status on that object directly, which does not pass through this setter, so no
        /// change notice is raised for those updates.
        /// </summary>
        private DeviceCheck _devCheckStatus;
        public DeviceCheck DevCheckStatus
        {
            get { return _devCheckStatus; }
            set
            {
                _devCheckStatus = value;
                OnPropertyChanged(() => DevCheckStatus);
            }
        }
        private DeviceInfo _selectedDevice;
        public DeviceInfo SelectedDevice
        {
            get { return _selectedDevice; }
            // Raises the change first and then starts ReadyDeviceToTest without waiting for it.
            // This happens on every assignment, including null and the same device again.
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(() => SelectedDevice);
                ReadyDeviceToTest();
            }
        }
        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(() => Description);
            }
        }
        private string _header;
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged(() => Header);
            }
        }
        private object _deviceContent;
        public object DeviceContent
        {
            get { return _deviceContent; }
            set
            {
                _deviceContent = value;
                OnPropertyChanged(() => DeviceContent);
            }
        }
        private string _deviceImage;
        public string DeviceImage
        {
            get { return _deviceImage; }
            set
            {
                _deviceImage = value;
                OnPropertyChanged(() => DeviceImage);
            }
        }
        private string _deviceTestImage;
        public string DeviceTestImage
        {
            get { return _deviceTestImage; }
            set
            {
                _deviceTestImage = value;
                OnPropertyChanged(() => DeviceTestImage);
            }
        }
        /// <summary>
        /// Starts true; the test command sets it to false before it opens a test view.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }
        private string _deviceConnectMsg;
        public string DeviceConnectMsg
        {
            get { return _deviceConnectMsg; }
            set
            {
                _deviceConnectMsg = value;
                OnPropertyChanged(() => DeviceConnectMsg);
            }
        }
        private string _deviceSuccessMsg;
        public string DeviceSuccessMsg
        {
            get { return _deviceSuccessMsg; }
            set
            {
                _deviceSuccessMsg = value;
                OnPropertyChanged(() => DeviceSuccessMsg);
            }
        }
        private string _deviceFailedMsg;
        public string DeviceFailedMsg
        {
            get { return _deviceFailedMsg; }
            set
            {
                _deviceFailedMsg = value;
                OnPropertyChanged(() => DeviceFailedMsg);
            }
        }
        /// <summary>
        /// Holds the translated hint for the current device type; each Initialize branch sets it.
        /// </summary>
        private string _note;

        public string Note
        {
            get { return _note; }
            set
            {
                _note = value; 
                OnPropertyChanged(()=>Note);
            }
        }
        
        private TestBarcodeViewModel _testBarcodeVM;
        public TestBarcodeViewModel TestBarcodeVM
        {
            // The first read resolves an instance from ShellContainer and caches it, so every
            // later test reuses the same view model and the same view.
            get
            {
                if (_testBarcodeVM == null)
                {
                    _testBarcodeVM = CompositeContainer.GetExportedInstance<TestBarcodeViewModel>(ShellContainer);
                }
                return _testBarcodeVM;
            }
        }
        private TestSmartCardViewModel _testSmartCardVM;
        public TestSmartCardViewModel TestSmartCardVM
        {
            get
            {
                if (_testSmartCardVM == null)
                {
                    _testSmartCardVM = CompositeContainer.GetExportedInstance<TestSmartCardViewModel>(ShellContainer);
                }
                return _testSmartCardVM;
            }
        }
        private TestMrzViewModel _testMrzVM;
        public TestMrzViewModel TestMrzVM
        {
            get
            {
                if (_testMrzVM == null)
                {
                    _testMrzVM = CompositeContainer.GetExportedInstance<TestMrzViewModel>(ShellContainer);
                }
                return _testMrzVM;
            }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// MEF calls this with the exported view; the view and the view model are linked both ways
        /// before anything else runs.
        /// </summary>
        [ImportingConstructor]
        public DeviceViewModel(IDeviceView view)
        {
            View = view;
            View.ViewModel = this;
            DeviceTestCommand = new CommandHandler<object, object>(DeviceTestCommandAction);
            _deviceCollection = new Lazy<OptimizedObservableCollection<DeviceInfo>>();
            _devDetailsDictionary = new Lazy<ObservableDictionary<string, object>>();

            // Without this registration, changing the bound list from a thread other than the UI
            // thread would make WPF throw. This line also forces the Lazy list to be created.
            BindingOperations.EnableCollectionSynchronization(DeviceCollection, _devLock);
        }
        #endregion

        #region Commands Implement
        /// <summary>
        /// Run the test of the current device type
        /// </summary>
        /// <param name="obj"></param>
        private async void DeviceTestCommandAction(object obj)
        {
            // The screen is disabled first, then the test view for the current type opens. An
            // unknown type only disables it. Being async void, the command returns to its caller
            // at the first await.
            IsEnabled = false;
            switch (DeviceType)
            {
                case DevType.Barcode:
                    await TestBarcodeDevice();
                    break;
                case DevType.Mrz:
                    await TestMrzDevice();
                    break;
                case DevType.SmartCard:
                    await TestSmartCardDevice();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Access smart card to see if the device working properly
        /// </summary>
        /// <returns></returns>
        private async Task TestSmartCardDevice()
        {
            // The content is cleared on the UI thread, and that step is awaited before the cached
            // view model is initialized again. Binding therefore sees the content go empty and
            // then come back, even though TestSmartCardVM.View is the same object each time.
            await ViewDispatcher.BeginInvoke(new Action(() =>
            {
                DeviceContent = null;
            }));
            TestSmartCardVM.Initialize(SelectedDevice);
            DeviceContent = TestSmartCardVM.View;
        }


        /// <summary>
        /// Access Scanner devices to see if the device working properly
        /// </summary>
        /// <returns></returns>
        private async Task TestBarcodeDevice()
        {
            // The cached view model is initialized again with whatever SelectedDevice holds, which
            // can be null when the command runs before any device is chosen. The content is set
            // directly, without the clearing step that the smart card path uses.
            TestBarcodeVM.Initialize(SelectedDevice);
            DeviceContent = TestBarcodeVM.View;
        }

        private async Task TestMrzDevice()
        {
            TestMrzVM.Initialize(SelectedDevice);
            DeviceContent = TestMrzVM.View;
        }
        #endregion

        #region Commands Implement

        #region Initialize component
        /// <summary>
        /// Initialize the UI Components
        /// </summary>
        /// <param name="devType">The type of devices</param>
        public void Initialize(DevType devType)
        {
            // Call this once per instance. A second call would add another pair of event handlers
            // and append the present devices to the list a second time. The fresh check status
            // lets DeviceArrived accept arrivals again.
            DevCheckStatus = new DeviceCheck
            {
                AttemptId = 1,
                IsChecked = false
            };
            DeviceType = devType;
            // The notifier comes from a table of notifiers keyed by type, so other screens for the
            // same type may share it; its handlers are removed in OnRemoveView.
            _devNotifier = DeviceNotifiers.Instance[devType];
            _devNotifier.OnDeviceArrived += notifier_OnDeviceArrived;
            _devNotifier.OnDeviceRemoved += notifier_OnDeviceRemoved;

            switch (devType)
            {
                case DevType.SmartCard:
                    InitializeSmartCardReaders(devType);
                    break;
                case DevType.Barcode:
                    InitializeBarcodeScanners(devType);
                    break;
                case DevType.Mrz:
                    InitializeMrzReaders(devType);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Save devices to registry
        private void SaveDeviceToRegistry(DeviceInfo deviceInfo)
        {
            // VID and PID are joined as key:value pairs separated by semicolons. For example, Vid
            // "1234" and Pid "ABCD" give "VID:1234;PID:ABCD".
            Dictionary<string, string> deviceInfoDict = new Dictionary<string, string>
            {
                {"VID", deviceInfo.Vid},
                {"PID", deviceInfo.Pid}
            };

            string idInfo = string.Join(";", deviceInfoDict.Select(m => m.Key + ":" + m.Value).ToArray());
            switch (DeviceType)
            {
                // Smart card readers built from the reader list carry only a Description, so the
                // reader name is stored for them instead of the VID/PID string.
                case DevType.SmartCard:
                    RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH,
                        RegistryConstants.SMARTCARD_KEY, deviceInfo.Description);
                    break;
                case DevType.Barcode:
                    RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH,
                        RegistryConstants.BARCODE_KEY, idInfo);
                    break;
                case DevType.Mrz:
                    RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH,
                        RegistryConstants.MRZ_KEY, idInfo);
                    break;
                // Any other type writes nothing.
                default:
                    break;
            }
        }
        #endregion

        #region Ready To Test
        /// <summary>
        /// Load the selected device details, save the device to registry and start its test
        /// </summary>
        private async void ReadyDeviceToTest()
        {
            // This runs on every assignment of SelectedDevice, so choosing a device also
            // overwrites its registry entry and opens its test screen. A cleared selection only
            // clears the details.
            DevDetailsDictionary.Clear();
            if (_selectedDevice == null)
            {
                return;
            }
            // The details are filled and the registry entry is written before the test view opens,
            // so both are in place even if opening the test fails.
            DevDetailsDictionary.AddRange(_selectedDevice.ToDictionary());
            SaveDeviceToRegistry(SelectedDevice);
            switch (DeviceType)
            {
                case DevType.Barcode:
                    await TestBarcodeDevice();
                    break;
                case DevType.Mrz:
                    await TestMrzDevice();
                    break;
                case DevType.SmartCard:
                    await TestSmartCardDevice();
                    break;
                default:
                    break;
            }

        }
        #endregion
        
        #region Init Readers and Scanners
        /// <summary>
        /// Initialize the smart card reader component
        /// </summary>
        /// <param name="devType">The type of device</param>
        private void InitializeSmartCardReaders(DevType devType)
        {
            DeviceConnectMsg = TranslationManager.Instance.Translate("SC_CONNECT_MSG");
            DeviceFailedMsg = TranslationManager.Instance.Translate("SC_FAILED_MSG");
            DeviceSuccessMsg = TranslationManager.Instance.Translate("SC_SUCCESS_MSG");
            Note = TranslationManager.Instance.Translate("NoteSmartcardSkip");
            SetUIComponent(TranslationManager.Instance.Translate("SmartcardReader"), 
                "",
                "pack://application:,,,/Images/smartcard_reader.png");

            // The list on this screen is built from the reader names that SmartCardUtils reports,
            // not from this enumeration. Each name becomes a DeviceInfo that has only its
            // Description set.
            IEnumerable<DeviceInfo> refreshDeviceCollection = DeviceManager.EnumerateDevicesByGuid(devType.Description());
            Console.WriteLine(refreshDeviceCollection.Count());
            string[] readerList = SmartCardUtils.Instance.ReaderList;
            // A null or empty reader list leaves DeviceCollection as it was.
            if (readerList != null && readerList.Length > 0)
            {
                DeviceCollection.AddRange(readerList.Select(r => new DeviceInfo { Description = r }));
            }
        }

        /// <summary>
        /// Initialize the barcode scanner component
        /// </summary>
        /// <param name="devType">The type of device</param>
        private void InitializeBarcodeScanners(DevType devType)
        {
            DeviceConnectMsg = TranslationManager.Instance.Translate("BC_CONNECT_MSG");
            DeviceFailedMsg = TranslationManager.Instance.Translate("BC_FAILED_MSG");
            DeviceSuccessMsg = TranslationManager.Instance.Translate("BC_SUCCESS_MSG");
            Note = TranslationManager.Instance.Translate("NoteBarcodeSkip");
            SetUIComponent(TranslationManager.Instance.Translate("ConnectBarcodeReader"), 
                TranslationManager.Instance.Translate("PleaseConnectBarcodeDevice"),
                "pack://application:,,,/Images/barcode_scanner.jpg");

            // Only devices that are opened and whose ProductName is not "REM", compared without
            // case, are listed. BarcodeScannerArrived refuses the same product name for devices
            // that arrive later.
            IEnumerable<DeviceInfo> devCollection = DeviceManager.EnumerateDevicesByGuid(devType.Description());
            if (devCollection != null)
            {
                DeviceCollection.AddRange(devCollection.Where(d => d.IsOpened && !d.ProductName.Equals("REM", 
                StringComparison.OrdinalIgnoreCase)));
            }
        }



        private void InitializeMrzReaders(DevType devType)
        {
            DeviceConnectMsg = TranslationManager.Instance.Translate("MRZ_CONNECT_MSG");
            DeviceFailedMsg = TranslationManager.Instance.Translate("MRZ_FAILED_MSG");
            DeviceSuccessMsg = TranslationManager.Instance.Translate("MRZ_SUCCESS_MSG");
            Note = TranslationManager.Instance.Translate("NoteMrzSkip");
            SetUIComponent(TranslationManager.Instance.Translate("MrzReader"),
                "",
                "pack://application:,,,/Images/mrz_reader.png");

            // MRZ readers are listed as enumerated, with no filter; a null result adds nothing.
            IEnumerable<DeviceInfo> allDevice = DeviceManager.EnumerateDevicesByGuid(devType.Description());
            if (allDevice != null)
            {
                DeviceCollection.AddRange(allDevice);
            }
        }

        /// <summary>
        /// The smart card and MRZ screens pass an empty description; only the barcode screen shows
        /// a connect prompt here.
        /// </summary>
        private void SetUIComponent(string header, string description, string deviceImagePath)
        {
            Header = header;
            Description = description;
            DeviceImage = deviceImagePath;
        }
        #endregion
        
        #endregion

        #region Events

        #region DEVICE REMOVED
        /// <summary>
        /// Handle remove device event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void notifier_OnDeviceRemoved(object sender, DeviceEvent e)
        {
            // The notifier gets control back at the first await inside RemoveDevice, and the rest
            // of the work runs afterwards.
            await RemoveDevice(e);
        }
        #endregion

        #region DEVICE ARRIVED
        /// <summary>
        /// Handle add new device event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void notifier_OnDeviceArrived(object sender, DeviceEvent e)
        {
            await DeviceArrived(e);
        }
        #endregion
        #endregion
       
        #region Private Methods
        /// <summary>
        /// Update the device list after a device was removed
        /// </summary>
        /// <param name="e"></param>
        private async Task RemoveDevice(DeviceEvent e)
        {
            // For smart cards, the list is rebuilt from scratch out of the current reader names.
            // The event's VID and PID are not used to find an entry.
            if (DeviceType == DevType.SmartCard)
            {
                // A count of zero means another smart card handler holds the semaphore. The check
                // and WaitAsync are separate steps, so two events that both pass the check still
                // run one after the other.
                if (_scLock.CurrentCount == 0)
                {
                    return;
                }
                await _scLock.WaitAsync();
                try
                {
                    // SmartCardUtils is closed and then initialized again before ReaderList is
                    // read, and the list is refilled inside the same lock as the Clear.
                    SmartCardUtils.Close();
                    SmartCardUtils.Instance.Initialize();
                    // Changed under the lock registered for the bound list.
                    lock (_devLock)
                    {
                        DeviceCollection.Clear();
                        string[] readerList = SmartCardUtils.Instance.ReaderList;
                        if (readerList != null && readerList.Length > 0)
                        {
                            DeviceCollection.AddRange(readerList.Select(r =>
                                            new DeviceInfo
                                            {
                                                Description = r
                                            }));
                        }
                    }
                    // Returning inside try or catch still runs finally, so the semaphore is
                    // released. The smart card path never reaches the VID/PID lookup below.
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error("There was an error when handle remove smart card event!", ex, "RemoveDevice");
                    return;
                }
                finally
                {
                    _scLock.Release();
                }
            }

            // Only the first entry that matches is removed. The VID match ignores case, but the
            // PID match is ordinal and case-sensitive: Vid "abcd" matches "ABCD", while Pid "abcd"
            // does not match "ABCD".
            DeviceInfo existingDevice = DeviceCollection.FirstOrDefault
                (d => d.Vid.Equals(e.Vid, StringComparison.OrdinalIgnoreCase) && d.Pid.Equals(e.Pid));
            if (existingDevice != null)
            {
                // Removal runs on the UI thread through the dispatcher; the smart card path uses
                // the lock instead.
                await ViewDispatcher.BeginInvoke((Action)(() =>
                {
                    DeviceCollection.Remove(existingDevice);
                }));
            }
        }

        /// <summary>
        /// Check and add a newly attached device
        /// </summary>
        /// <param name="e"></param>
        private async Task DeviceArrived(DeviceEvent e)
        {
            // Arrivals are handled until a device has passed. With IsChecked false, or IsChecked
            // true and Status anything but true, the check runs. Once a check sets Status to true,
            // later arrivals are ignored entirely and are neither checked nor listed.
            if (DevCheckStatus.IsChecked == false || (DevCheckStatus.IsChecked && DevCheckStatus.Status != true))
            {
                // A device that cannot be found by its GUID and path is ignored.
                DeviceInfo devInfo = DeviceManager.SearchDeviceDevicePath(e.Guid, e.DevicePath);

                if (devInfo != null)
                {
                    // Found at least Device
                    // Do the Checking
                    switch (DeviceType)
                    {
                        case DevType.Barcode:
                            // A refused scanner returns here, before the step that adds it to the
                            // list.
                            if (!await BarcodeScannerArrived(devInfo))
                            {
                                return;
                            }
                            break;
                        case DevType.Mrz:
                            await MrzReaderArrived(devInfo);
                            break;
                        case DevType.SmartCard:
                            // New readers are listed by name in SmartCardReaderArrived.
                            await SmartCardReaderArrived(devInfo);
                            return;
                        default:
                            break;
                    }
                    // The arrived device is added to the list on the UI thread after the
                    // type-specific check, also when that check marked it failed. A barcode
                    // scanner that the check refused is not listed.
                    await ViewDispatcher.BeginInvoke((Action)(() =>
                    {
                        DeviceCollection.Add(devInfo);
                    }));
                }
            }
        }



        /// <summary>
        /// Check if a smart card reader is attached
        /// </summary>
        /// <param name="devInfo"></param>
        private async Task SmartCardReaderArrived(DeviceInfo devInfo)
        {
            if (_scLock.CurrentCount == 0)
            {
                return;
            }
            await _scLock.WaitAsync();
            try
            {
                string[] readerList = SmartCardUtils.Instance.ReaderList;

                if (readerList != null && readerList.Length > 0)
                {
                    // Reader names that end in "CL 0", compared without case, are left out.
                    List<string> contactReaders = readerList.Where(r => 
                    !r.EndsWith("CL 0", StringComparison.OrdinalIgnoreCase)).ToList();
                    if (contactReaders != null && contactReaders.Count > 0)
                    {
                        // Except yields each remaining name once, minus the names already listed,
                        // so only readers that are new to this screen are added.
                        List<string> newDevList = contactReaders
                            .Except(DeviceCollection.Select(dev => dev.Description),
                            new TigerApp.Utility.Comparer.LambdaComparer<string>((x, y) => x.Equals(y)))
                            .ToList();
                        if (newDevList != null && newDevList.Count > 0)
                        {
                            lock (_devLock)
                            {
                                DeviceCollection.AddRange(newDevList.Select(r => new DeviceInfo
                                {
                                    Description = r
                                }));
                            }
                            // Assigning SelectedDevice runs ReadyDeviceToTest, so the first new
                            // reader is written to the registry and its test view opens while the
                            // semaphore is still held.
                            SelectedDevice = DeviceCollection.FirstOrDefault(dev => dev.Description.Equals(newDevList.FirstOrDefault()));
                            DevCheckStatus.IsChecked = true;
                            DevCheckStatus.Status = true;
                        }
                    }
                    else
                    {
                        // Readers were reported, but every one was filtered out, so the check is
                        // marked failed. An empty reader list, or one whose readers are all listed
                        // already, leaves the status unchanged.
                        DevCheckStatus.IsChecked = true;
                        DevCheckStatus.Status = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when check smart card!\nError Details: ", ex, "SmartCardReaderArrived");
            }
            finally
            {
                _scLock.Release();
            }
        }

        /// <summary>
        /// Check if a Barcode scanner is attached
        /// </summary>
        /// <param name="devInfo"></param>
        /// <returns>False when the scanner is refused and not to be listed.</returns>
        private async Task<bool> BarcodeScannerArrived(DeviceInfo devInfo)
        {
            // A device with product name "REM", compared without case, is refused before any
            // attempt to open it.
            if (devInfo.ProductName.Equals("REM", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            
            // Try to open it.
            if (!HidDeviceManager.OpenDevice(devInfo.DevicePath))
            {
                return false;
            }
            
            // The arriving device is not in the list yet at this point. It is picked only when
            // nothing is selected and no listed device has the same PID. Otherwise the check is
            // marked failed, but the scanner is still listed because true is returned. For
            // example, a second scanner with the PID of one already listed is shown but not
            // selected.
            if (SelectedDevice == null && !DeviceCollection.Any(dev => dev.Pid.Equals(devInfo.Pid)))
            {
                SelectedDevice = devInfo;
                DevCheckStatus.IsChecked = true;
                DevCheckStatus.Status = true;
            }
            else
            {
                
                    DevCheckStatus.IsChecked = true;
                    DevCheckStatus.Status = false;
                
            }
            return true;
        }

        private async Task MrzReaderArrived(DeviceInfo devInfo)
        {
            {
                // This is the same selection rule as for barcode scanners, with no product name or
                // open check. The reader is always listed afterwards by DeviceArrived.
                if (SelectedDevice == null && !DeviceCollection.Any(dev => dev.Pid.Equals(devInfo.Pid)))
                {
                    SelectedDevice = devInfo;
                    DevCheckStatus.IsChecked = true;
                    DevCheckStatus.Status = true;
                }
                else
                {
                    DevCheckStatus.IsChecked = true;
                    DevCheckStatus.Status = false;
                }
            }
        }



        
        #endregion

        #region Dispose
        /// <summary>
        /// Nothing happens on load; all setup happens in Initialize, which the owner calls.
        /// </summary>
        public override void OnLoadView()
        {
        }

        /// <summary>
        /// Dispose code here!
        /// </summary>
        public override void OnRemoveView()
        {
            // Removing the handlers stops the notifier from calling into this screen and releases
            // the notifier's reference to this instance. Dispose is called afterwards.
            if (_devNotifier != null)
            {
                _devNotifier.OnDeviceArrived -= notifier_OnDeviceArrived;
                _devNotifier.OnDeviceRemoved -= notifier_OnDeviceRemoved;
            }
            Dispose();
        }
        #endregion
    }

}

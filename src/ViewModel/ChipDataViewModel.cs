/*
 * Drives the smart-card chip screen: it finds the reader name saved in the registry, checks that
 * the reader is attached and a card is present, then reads the chip's records into a Chip object
 * and shows them on two pages, a readonly one and an updateable one. PrepareViewModel runs that
 * sequence. The readonly read is awaited, while the updateable and biometric reads run afterwards
 * as a fire-and-forget continuation. Reader arrival and removal events and card insert and remove
 * events restart or reset that flow. Two semaphores keep reads and device events from overlapping.
 * Popup messages are stored as translation keys so they can be translated again when the language
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLib;
using Microsoft.Win32;
using NIDV.Infrastructure.Globals;
using NIDV.Manager;
using TigerApp.Localization;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.Model;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.Mediators;
using TigerApp.ShellService.MVVM;
using TigerApp.SmartCardHandler;
using TigerApp.Utility.WinRegistry;
using NIDV.View;

namespace NIDV.ViewModel
{
    /// <summary>
    /// MEF export with NonShared creation, so each import gets its own view model and its own event
    /// subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ChipDataViewModel : BaseViewModel {
        /// <summary>
        /// Each entry is a "description|pattern" pair; they are joined with "|" to form the dialog
        /// filter, and an entry's position plus one is its FilterIndex.
        /// </summary>
        private static readonly List<string> SupportedExtensions = new List<string>
        {
           "Text file (*.txt)|*.txt",
           "Json File (*.json)|*.json",
           "Xml File (*.xml)|*.xml"
        };

        #region Private Data Member
        /// <summary>
        /// Reader names from the most recent IsReaderConnected call.
        /// </summary>
        private string [] _readerList;
        /// <summary>
        /// Registry reader name after trimming; an empty value means no reader is configured.
        /// </summary>
        private string _savedReader;
        /// <summary>
        /// Translation key of the popup currently shown, kept so ReLocalizePopupMessage can
        /// translate it again; PrepareViewModel clears it at the start of each attempt.
        /// </summary>
        private string _popupMessageKey;
        private bool _isShowReadonlyData;
        private bool _isDeviceConfigVisible;
        private bool _isShowUpdateableData;
        /// <summary>
        /// Lets only one chip read (readonly, or updateable plus biometric) talk to the card at a
        /// time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreLock = new SemaphoreSlim(1, 1);
	    /// <summary>
	    /// Passed by ref into ParseChipDetails on worker threads, so it can be filled or replaced
	    /// without going through the ChipDetails setter.
	    /// </summary>
	    private Chip _chipDetails = new Chip();
        /// <summary>
        /// Held for the whole of a device arrived or removed handler, so those handlers never run
        /// interleaved.
        /// </summary>
        private readonly SemaphoreSlim _deviceLock = new SemaphoreSlim(1, 1);
        #endregion

        #region Public Methods
        public CommandHandler<object, object> SetupReaderCommand { get; private set; }

        /// <summary>
        /// Chip data bound to the view; replaced with a new Chip by ResetData.
        /// </summary>
        public Chip ChipDetails {
            get { return _chipDetails; }
            set 
            {
                _chipDetails = value;
                OnPropertyChanged(() => ChipDetails);
                // Each assignment also publishes the chip to the WCF data collector, keeping it in
                // step with the screen.
                WcfService.WcfDataCollector.Instance.ChipData = ChipDetails; 
            }
        }

        public bool IsShowReadonlyData {
            get { return _isShowReadonlyData; }
            set {
                _isShowReadonlyData = value;
                OnPropertyChanged(() => IsShowReadonlyData);
            }
        }

        public bool IsDeviceConfigVisible {
            get { return _isDeviceConfigVisible; }
            set {
                _isDeviceConfigVisible = value;
                OnPropertyChanged(() => IsDeviceConfigVisible);
            }
        }

        public bool IsShowUpdateableData {
            get { return _isShowUpdateableData; }
            set {
                _isShowUpdateableData = value;
                OnPropertyChanged(() => IsShowUpdateableData);
            }
        }
        /// <summary>
        /// When true, ReadUpdateableRecords leaves Next and Export disabled; RegisterCommands sets
        /// it back to false.
        /// </summary>
        public bool IsOtherControlLoaded { get; set; }

        /// <summary>
        /// Links the view and this view model in both directions and subscribes to reader and card
        /// events; OnRemoveView detaches them again.
        /// </summary>
        [ImportingConstructor]
        public ChipDataViewModel(IChipDataView view, CompositionContainer compositionContainer)
        {
            View = view;
            View.ViewModel = this;
            ShellContainer = compositionContainer;
            _savedReader = string.Empty;
            _popupMessageKey = string.Empty;
            SetupReaderCommand = new CommandHandler<object, object>(SetupReaderCommandAction);
            // The notifier for the SmartCard device type raises reader attach and detach events,
            // while SmartCardUtils raises card insert and remove events.
            var notifier = DeviceNotifiers.Instance[DevType.SmartCard];
            notifier.OnDeviceArrived += notifier_OnDeviceArrived;
            notifier.OnDeviceRemoved += notifier_OnDeviceRemoved;
            SmartCardUtils.Instance.OnCardInserted += Instance_OnCardInserted;
            SmartCardUtils.Instance.OnCardRemoved += Instance_OnCardRemoved;
        }

        /// <summary>
        /// Returns as soon as the read is started, because InitializeCardReading is async void; its
        /// errors are logged, not thrown.
        /// </summary>
        public void StartReading()
        {
            InitializeCardReading();
        }

        private async void InitializeCardReading()
        {
            try
            {
                // Next stays disabled until ReadUpdateableRecords has verified the updateable data
                // and enables it.
                CommandHelper.Instance.DisableCommand("NextCommand");
                var result = await PrepareViewModel();
                // Each failure status shows a translated popup and records its key; only
                // NO_READER_SAVED shows the device-config action button.
                switch (result)
                {
                    case ReaderStatus.SUCCESS:
                        IsShowReadonlyData = true;
                        break;
                    case ReaderStatus.NO_READER:
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectCardReader"), false);
                        _popupMessageKey = "PleaseConnectCardReader";
                        break;
                    case ReaderStatus.NO_CARD:
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseInsertCardToReader"), false);
                        _popupMessageKey = "PleaseInsertCardToReader";
                        break;
                    case ReaderStatus.NO_READER_SAVED:
                        ShowPopupMessage(TranslationManager.Instance.Translate("SmartcardNotConfigured"), true);
                        _popupMessageKey = "SmartcardNotConfigured";
                        break;
                    case ReaderStatus.UNKNOWN:
                        ShowPopupMessage(TranslationManager.Instance.Translate("ErrReadingData", new CultureInfo(LocaleManager.CurrentCulture)), false);
                        _popupMessageKey = "ErrReadingData";
                        break;
                }

            }
            catch (Exception ex)
            {
                Log.Error("There was an error when reading card details from chip.", ex);
            }
        }

        /// <summary>
        /// Checks run in a fixed order (saved reader, reader attached, card present, readonly
        /// read), and the first failure's status is returned. A wrong or badly seated card still
        /// returns SUCCESS, after ResetData and a popup; an exception returns UNKNOWN.
        /// </summary>
        public async Task<ReaderStatus> PrepareViewModel()
        {
            try
            {
                _popupMessageKey = string.Empty;
                var savedReader = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, 
                    RegistryConstants.SMARTCARD_KEY);
                if (savedReader == null) 
                    return ReaderStatus.NO_READER_SAVED;
                // A whitespace-only value trims to empty and is treated like a missing one, for
                // example "   " gives NO_READER_SAVED.
                _savedReader = savedReader.ToString().Trim();
                if (string.IsNullOrEmpty(_savedReader))
                    return ReaderStatus.NO_READER_SAVED;
                var readerStatus = IsReaderConnected(_savedReader);
                if (readerStatus != ReaderStatus.SUCCESS)
                    return readerStatus;
                readerStatus = CheckCardOnReader(_savedReader);
                if (readerStatus != ReaderStatus.SUCCESS)
                    return readerStatus;
                // The wait popup stays up during the awaited readonly read and is hidden only when
                // that read succeeds.
                ShowPopupMessage(TranslationManager.Instance.Translate("ReadingChipWait", 
                    new CultureInfo(LocaleManager.CurrentCulture)), false);
                _popupMessageKey = "ReadingChipWait";
                var isCorrectCard = await ReadReadonlyRecords();
                if (isCorrectCard)
                {
                    IsShowReadonlyData = true;
                    HidePopupMessage();
                    // Not awaited: PrepareViewModel returns SUCCESS while the updateable and
                    // biometric reads are still running.
                    ReadUpdateableRecords();
                }
                else
                {
                    ResetData();
                    ShowPopupMessage(TranslationManager.Instance.Translate(
                        "PleaseInsertCardToReaderCorrectly"), false);
                    _popupMessageKey = "PleaseInsertCardToReaderCorrectly";
                }

                return ReaderStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when read reader and card info.", ex);
            }
            return ReaderStatus.UNKNOWN;
        }

        private async void notifier_OnDeviceRemoved(object sender, DeviceEvent e)
        {
            // If another device event holds _deviceLock, this event is dropped rather than queued
            // behind it.
            if (_deviceLock.CurrentCount == 0)
                return;
            await _deviceLock.WaitAsync();
            try
            {
                // With no configured reader there is nothing to restart, so only the
                // not-configured popup is shown.
                if (string.IsNullOrEmpty(_savedReader))
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("SmartcardNotConfigured"), true);
                    _popupMessageKey = "SmartcardNotConfigured";
                    return;
                }

                // The card handlers are detached before Close and attached again after Initialize,
                // so each is attached once to the instance used after the restart.
                SmartCardUtils.Instance.OnCardInserted -= Instance_OnCardInserted;
                SmartCardUtils.Instance.OnCardRemoved -= Instance_OnCardRemoved;
                SmartCardUtils.Instance.EndTransaction();
                SmartCardUtils.Close();
                SmartCardUtils.Instance.Initialize();
                SmartCardUtils.Instance.OnCardInserted += Instance_OnCardInserted;
                SmartCardUtils.Instance.OnCardRemoved += Instance_OnCardRemoved;
                // The reader list is checked on a worker thread; if the saved reader is still
                // listed, the removed device was some other one and nothing changes.
                var readerStatus = await Task.Run(() => { return IsReaderConnected(_savedReader); });
                if (readerStatus == ReaderStatus.SUCCESS)
                {
                    return;
                }

                // A chip that has already been read (NewNid set) keeps its data and shows no
                // reconnect popup.
                if (ChipDetails != null)
                {
                    if (!string.IsNullOrEmpty(ChipDetails.NewNid))
                        return;
                }

                ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectCardReader"), false);
                _popupMessageKey = "PleaseConnectCardReader";
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when handle device removed event!", ex, "notifier_OnDeviceRemoved");
            }
            finally
            {
                _deviceLock.Release();
            }
        }

        /// <summary>
        /// Runs the same read sequence as InitializeCardReading after clearing the chip and
        /// releasing the reader handle, so a newly attached reader is opened fresh.
        /// </summary>
        private async void notifier_OnDeviceArrived(object sender, DeviceEvent e)
        {
            if (_deviceLock.CurrentCount == 0)
                return;
            await _deviceLock.WaitAsync();
            try
            {
                // Shares the flag with Instance_OnCardInserted so an arrival during a card-insert
                // handler is ignored.
                if (alreadyReading) return;
                alreadyReading = true;
                DisableCommands();
                ChipDetails.Clear();
                IsShowReadonlyData = false;
                // The old handle is released before PrepareViewModel reopens the reader.
                SmartCardUtils.Instance.DisposeReaderHandle();
                var result = await PrepareViewModel();
                switch (result)
                {
                    case ReaderStatus.SUCCESS:
                        IsShowReadonlyData = true;
                        break;
                    case ReaderStatus.NO_READER:
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectCardReader"), false);
                        _popupMessageKey = "PleaseConnectCardReader";
                        break;
                    case ReaderStatus.NO_CARD:
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseInsertCardToReader"), false);
                        _popupMessageKey = "PleaseInsertCardToReader";
                        break;
                    case ReaderStatus.NO_READER_SAVED:
                        ShowPopupMessage(TranslationManager.Instance.Translate("SmartcardNotConfigured"), true);
                        _popupMessageKey = "SmartcardNotConfigured";
                        break;
                    // In this handler UNKNOWN asks for the reader to be connected, unlike
                    // InitializeCardReading, which shows a read error.
                    case ReaderStatus.UNKNOWN:
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectCardReader"), false);
                        _popupMessageKey = "PleaseConnectCardReader";
                        break;
                }
                alreadyReading = false;
            }
            catch (Exception ex)
            {
                Log.Error("Error when device arrived.", ex);
            }
            finally
            {
                _deviceLock.Release();
            }
        }

        /// <summary>
        /// Each command's starting state follows the current page flags: Next and Export are
        /// enabled only while the readonly page is shown, and Back only while the updateable page
        /// is shown.
        /// </summary>
        public void RegisterCommands()
        {
            IsOtherControlLoaded = false;
            CommandHelper.Instance.RegisterCommand("NextCommand", OnNextCommandAction, IsShowReadonlyData);
            CommandHelper.Instance.RegisterCommand("BackCommand", OnBackCommandAction, IsShowUpdateableData);
            CommandHelper.Instance.RegisterCommand("ExportCommand", OnExportCommandAction, IsShowReadonlyData);
            CommandHelper.Instance.RegisterCommand("VerifyFinCommand", OnVerifyFinAction, false);
        }

        /// <summary>
        /// Refresh and Export are only disabled here, not unregistered.
        /// </summary>
        public void UnRegisterCommands()
        {
            CommandHelper.Instance.UnRegisterCommand("NextCommand");
            CommandHelper.Instance.UnRegisterCommand("BackCommand");
            CommandHelper.Instance.UnRegisterCommand("VerifyFinCommand");
            CommandHelper.Instance.DisableCommand("RefreshCommand");
            CommandHelper.Instance.DisableCommand("ExportCommand");
        }

        /// <summary>
        /// Disables all five commands handled by this screen; callers enable the subset valid for
        /// the next state.
        /// </summary>
        private void DisableCommands()
        {
            CommandHelper.Instance.DisableCommand("NextCommand");
            CommandHelper.Instance.DisableCommand("BackCommand");
            CommandHelper.Instance.DisableCommand("VerifyFinCommand");
            CommandHelper.Instance.DisableCommand("RefreshCommand");
            CommandHelper.Instance.DisableCommand("ExportCommand");
        }

        /// <summary>
        /// Returns from the updateable page to the readonly page and enables the commands for that
        /// page.
        /// </summary>
        private void OnBackCommandAction(object obj)
        {
            DisableCommands();
            CommandHelper.Instance.EnableCommand("NextCommand");
            CommandHelper.Instance.EnableCommand("RefreshCommand");
            CommandHelper.Instance.EnableCommand("ExportCommand");
            IsShowReadonlyData = true;
            IsShowUpdateableData = false;
        }

        private void OnVerifyFinAction(object obj)
        {
            
        }

        /// <summary>
        /// Switches to the updateable page; Export stays disabled there.
        /// </summary>
        private void OnNextCommandAction(object obj)
        {
            DisableCommands();
            CommandHelper.Instance.EnableCommand("BackCommand");
            CommandHelper.Instance.EnableCommand("RefreshCommand");
            IsShowReadonlyData = false;
            IsShowUpdateableData = true;
        }

        /// <summary>
        /// Saves the chip under its NewNid in the format chosen by the extension typed in the
        /// dialog. The dialog opens on the filter used last time, and nothing happens if no NewNid
        /// has been read.
        /// </summary>
        private void OnExportCommandAction(object obj)
        {
            try
            {
                if (ChipDetails == null || string.IsNullOrWhiteSpace(ChipDetails.NewNid)) return;
                object last = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH,
                    RegistryConstants.ChipExportFilter);
                // The stored value is an extension, matched by substring against the filter
                // entries, for example ".xml" matches "Xml File (*.xml)|*.xml".
                string defaultext = last == null
                    ? ".txt"
                    : SupportedExtensions.FirstOrDefault(t => t.Contains(last.ToString()));
                // FilterIndex is one-based, so the entry at index 2 (Xml) becomes FilterIndex 3.
                int chipDataFilter = SupportedExtensions.IndexOf(defaultext) + 1;
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = ChipDetails.NewNid,
                    FilterIndex = chipDataFilter,
                    Filter = string.Join("|", SupportedExtensions),
                    OverwritePrompt = true,
                    CheckPathExists = true
                };
                if (saveFileDialog.ShowDialog() != true) return;
                string fileExtension = Path.GetExtension(saveFileDialog.FileName);
                // The format follows the file name's extension, not the selected filter; any other
                // extension, or none, is written as text.
                switch (fileExtension.ToLower())
                {
                    case ".json":
                        DataExporter.ExportDataToJson(ChipDetails, saveFileDialog.FileName);
                        break;
                    case ".xml":
                        DataExporter.ExportDataToXml(ChipDetails, saveFileDialog.FileName);
                        break;
                    default:
                        DataExporter.ExportDataToText(ChipDetails, saveFileDialog.FileName);
                        break;
                }
                // Remembers this extension for the next export's default filter.
                RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH,
                    RegistryConstants.ChipExportFilter, fileExtension);

            }
            catch (Exception ex)
            {
                Log.Error("There was an error when exporting data.", ex);
            }
        }
        #endregion

        #region Private Methods
        // Reading readonly data records.
        private async Task<bool> ReadReadonlyRecords()
        {
            // Waits for any updateable read still holding the card to finish.
            await _semaphoreLock.WaitAsync();
            try
            {
                var chipRecords = new Dictionary<string, byte[]>();
                // The chip records are read and parsed on a worker thread, and the parse writes
                // straight into _chipDetails through the ref.
                return await Task.Run(() =>
                {
                    // The && skips parsing when reading fails; either failure counts as a wrong
                    // card.
                    return SmartCardUtils.Instance.ReadReadonlyDataDetails(ref chipRecords, _savedReader)
                           && SmartCardUtils.Instance.ParseChipDetails(chipRecords, ref _chipDetails);
                });
                
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when read readonly data.", ex);
            }
            finally
            {
                _semaphoreLock.Release();
            }
            // Reached only after an exception, which is logged and treated as a failed read.
            return false;
        }

        // Reading updateable data records and then the readonly biometric records.
        private async void ReadUpdateableRecords()
        {
            // This waits asynchronously on the semaphore shared with ReadReadonlyRecords, so an
            // overlapping read holding it can finish on the UI thread.
            await _semaphoreLock.WaitAsync();
            try
            {
                var chipRecords = new Dictionary<string, byte[]>();
                // First stage: updateable records. On success Next and Export are enabled and
                // listeners are told the service URI is available; on failure the data is cleared.
                var chipVerified = await Task.Run(() => {
                    return SmartCardUtils.Instance.ReadUpdateableDataDetails(ref chipRecords)
                        && SmartCardUtils.Instance.ParseChipDetails(chipRecords, ref _chipDetails);
                });
                if(chipVerified)
                {
                    if (!IsOtherControlLoaded)
                    {
                        CommandHelper.Instance.EnableCommand("NextCommand");
                        CommandHelper.Instance.EnableCommand("ExportCommand");
                    }
                    Mediator.Instance.NotifyColleagues("NOTIFY_SERVICE_URI", true);
                }
                else
                {
                    ResetData();
                    ShowPopupMessage(TranslationManager.Instance.Translate(
                        "PleaseInsertCardToReaderCorrectly"), false);
                    _popupMessageKey = "PleaseInsertCardToReaderCorrectly";
                }

                // Second stage: readonly biometric records, read after the first stage whatever
                // its result, on the same semaphore hold.
                var bioRecords = new Dictionary<string, byte[]>();
                var bioDataVerified = await Task.Run(() =>
                {
                    return SmartCardUtils.Instance.ReadReadonlyBioDataDetails(ref bioRecords)
                    && SmartCardUtils.Instance.ParseChipDetails(bioRecords, ref _chipDetails);
                });
                if (bioDataVerified)
                {
                    CommandHelper.Instance.EnableCommand("RefreshCommand");
                    if (!IsOtherControlLoaded)
                    {
                        CommandHelper.Instance.EnableCommand("ExportCommand");
                    }
                    Mediator.Instance.NotifyColleagues("NOTIFY_SERVICE_URI", true);
                }
                else
                {
                    // A biometric failure also takes back the Next command enabled by the first
                    // stage.
                    CommandHelper.Instance.DisableCommand("NextCommand");
                    ResetData();
                    ShowPopupMessage(TranslationManager.Instance.Translate(
                       "PleaseInsertCardToReaderCorrectly"), false);
                    _popupMessageKey = "PleaseInsertCardToReaderCorrectly";
                }
                 
                // The parses wrote through the ref and not the setter, so the final chip is
                // published to the WCF collector here.
                WcfService.WcfDataCollector.Instance.ChipData = ChipDetails;
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when read updateable data.", ex);
            }
            finally
            {
                _semaphoreLock.Release();
            }
        }

	    #region event handlers

    /// <summary>
    /// Only ends the card transaction; the shown chip data stays until another event clears it.
    /// </summary>
    private void Instance_OnCardRemoved(object sender, EventArgs e) {
        SmartCardUtils.Instance.EndTransaction();
    }
    /// <summary>
    /// Set while a card-insert or device-arrived handler is working, so a second one that starts
    /// meanwhile returns at once.
    /// </summary>
    private bool alreadyReading = false;
        /// <summary>
        /// Clears the shown chip, hides both pages and disables every command, then sends
        /// NOTIFY_NEW_CARD to other listeners; the card itself is not read here.
        /// </summary>
        private void Instance_OnCardInserted(object sender, EventArgs e) {
            if (alreadyReading == true) return;
            try
            {
                alreadyReading = true;
                DisableCommands();
                ChipDetails.Clear();
                IsShowReadonlyData = false;
                IsShowUpdateableData = false;
                SmartCardUtils.Instance.EndTransaction();
                CommandHelper.Instance.DisableCommand("RefreshCommand");
                CommandHelper.Instance.DisableCommand("ExportCommand");
                Mediator.Instance.NotifyColleagues("NOTIFY_NEW_CARD", true);
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when card inserted.", ex);
            }
            finally
            {
                // Reached only when this handler set the flag; an early return leaves the other
                // read's flag alone.
                alreadyReading = false;
            }
        }

        /// <summary>
        /// Subscribes to both wizard outcomes before opening the wizard, so whichever fires first
        /// can restart reading.
        /// </summary>
        private void SetupReaderCommandAction(object obj)
        {
            SetupManager.Instance.OnWizardClosed += Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone += Instance_OnSetupDone;
            SetupManager.Instance.ShowConfigWizard(ShellContainer, DevType.SmartCard);
        }

        /// <summary>
        /// Detaches both wizard handlers, so whichever outcome fires first detaches the other too
        /// and repeated setups do not pile up handlers.
        /// </summary>
        private void Instance_OnSetupDone(object sender, EventArgs e)
        {
            SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            SetupManager.Close();
            StartReading();
        }

        /// <summary>
        /// Closing the wizard without finishing setup also restarts reading, which shows the
        /// not-configured popup again if still no reader is saved.
        /// </summary>
        private void Instance_OnWizardClosed(object sender, EventArgs e)
        {
            SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            SetupManager.Close();
            StartReading();
        }

        #endregion

        /// <summary>
        /// Translates the stored popup key again, for example after the language changes; with an
        /// empty key there is no popup to update.
        /// </summary>
        public void ReLocalizePopupMessage()
        {
            if (string.IsNullOrEmpty(_popupMessageKey))
                return;
            PopupMessage = TranslationManager.Instance.Translate(_popupMessageKey, Mode.CR);
        }

        /// <summary>
        /// The action button is shown only with the SmartcardNotConfigured message in this class.
        /// </summary>
        private void ShowPopupMessage(string message, bool showActionButton)
        {
            IsDeviceConfigVisible = showActionButton;
	        ShowPopupMessage(message);
        }

        /// <summary>Check registered reader is connected or not.</summary>
        private ReaderStatus IsReaderConnected(string readerName)
        {
            // Needs an exact match of the saved name in the current reader list; a null list gives
            // NO_READER.
            _readerList = SmartCardUtils.Instance.ReaderList;
            return (_readerList == null || !_readerList.Contains(readerName))
                ? ReaderStatus.NO_READER : ReaderStatus.SUCCESS;
        }

        /// <summary>Check the card is on the register reader or not.</summary>
        private ReaderStatus CheckCardOnReader(string readerName)
        {
            var state = false;
            // StartMonitoring reports card presence through the ref flag; false gives NO_CARD.
            SmartCardUtils.Instance.StartMonitoring(readerName, ref state);
            return !state ? ReaderStatus.NO_CARD : ReaderStatus.SUCCESS;
        }

        /// <summary>
        /// Clears the chip and hides both pages. The finally step publishes the current chip to the
        /// WCF collector and sends a service-URI-unavailable notice even if the reset throws.
        /// </summary>
        internal void ResetData()
        {
            try
            {
                SmartCardUtils.Instance.EndTransaction();
                ChipDetails = new Chip();
                IsShowReadonlyData = false;
                IsShowUpdateableData = false;
            }
            catch (Exception ex)
            {
                Log.Error("Error reseting chiponlydata.", ex);
            }
            finally
            {
                WcfService.WcfDataCollector.Instance.ChipData = ChipDetails;
                Mediator.Instance.NotifyColleagues("NOTIFY_SERVICE_URI", false);
            }
        }

        #endregion

        #region Overrides

        public override void OnLoadView()
        {
        }

        public override void OnRemoveView()
        {
            // Device and card events are detached before Close so that this disposed view model
            // no longer handles them.
            var notifier = DeviceNotifiers.Instance[DevType.SmartCard];
            notifier.OnDeviceArrived -= notifier_OnDeviceArrived;
            notifier.OnDeviceRemoved -= notifier_OnDeviceRemoved;
            SmartCardUtils.Instance.OnCardInserted -= Instance_OnCardInserted;
            SmartCardUtils.Instance.OnCardRemoved -= Instance_OnCardRemoved;
            // The card utilities are closed before this view model disposes itself.
            SmartCardUtils.Close();
            Dispose();
        }
        #endregion
    }

}

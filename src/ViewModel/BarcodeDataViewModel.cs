/*
 * Drives the barcode-reading screen: reads the reader's VID and PID from the registry, hands them
 * to the shared scanner singleton and reacts to its connection and data events. Each scan is
 * parsed into a Barcode, stored in BarcodeData and mirrored to the WCF data collector, and
 * mediator messages tell other parts that barcode data and the service address changed. One popup
 * reports status, and _popupMessageKey records which translation key it shows so
 * ReLocalizePopupMessage can translate it again. PrepareViewModel must run before scans arrive,
 * and runs again when the setup wizard started by SetupReaderCommand finishes or closes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using TigerApp.ShellService.MVVM;
using NIDV.View;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.Mediators;
using TigerApp.Model;
using TigerApp.Localization.Language;
using TigerApp.Utility.WinRegistry;
using DeviceLib;
using NIDV.Infrastructure.Globals;
using NIDV.Manager;
using System;

namespace NIDV.ViewModel
{
    /// <summary>
    /// MEF creates a new instance for each import, yet every instance attaches its handlers to the
    /// same scanner singleton in PrepareViewModel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BarcodeDataViewModel : BaseViewModel
    {
        #region Params

        /// <summary>
        /// Trimmed registry value for the reader; PrepareViewModel only checks it for emptiness.
        /// </summary>
        private string _savedReader;
        /// <summary>
        /// Translation key of the popup text now shown, set after each status popup so
        /// ReLocalizePopupMessage can translate it again; empty means there is nothing to
        /// retranslate.
        /// </summary>
        private string _popupMessageKey;

        #region Properties

        private Barcode _barcodeData;

        /// <summary>
        /// Wizard Setup Command
        /// </summary>
        public CommandHandler<object, object> SetupReaderCommand { get; private set; }

        /// <summary>
        /// Barcode Data
        /// </summary>
        public Barcode BarcodeData
        {
            get
            {
                return _barcodeData;
            }

            set
            {
                _barcodeData = value;
                OnPropertyChanged(() => BarcodeData);
                // Each assignment, including ResetData's empty Barcode, is pushed to the shared
                // WCF collector after the view is notified.
                WcfService.WcfDataCollector.Instance.BarcodeData = BarcodeData;
            }
        }

        private bool _isShowBarcodeData = false;
        /// <summary>
        /// Decide whether or not to show barcode data
        /// </summary>
        public bool IsShowBarcodeData
        {
            get { return _isShowBarcodeData; }
            set
            {
                _isShowBarcodeData = value;
                OnPropertyChanged(() => IsShowBarcodeData);
            }
        }

        private bool _isDeviceConfigVisible = false;
        /// <summary>
        /// Decide whether or not to show the configure device message
        /// </summary>
        public bool IsDeviceConfigVisible
        {
            get { return _isDeviceConfigVisible; }
            set
            {
                _isDeviceConfigVisible = value;
                OnPropertyChanged(() => IsDeviceConfigVisible);
            }
        }
        #endregion

        #endregion
        #region Methods
        /// <summary>
        /// Shows popup message with message
        /// </summary>
        /// <param name="message"></param>
        public void ShowPopupMessage(string message)
        {
            // The text is set before the visibility flag is raised, so the popup appears with the
            // new message. This overload leaves IsDeviceConfigVisible as the last two-argument
            // call set it.
            PopupMessage = message;
            IsShowPopupMessage = true;
        }

        /// <summary>
        /// Show popup message with configured device message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <param name="showActionButton">Boolean to show, if device configuration is mentioned in the alert.</param>
        private void ShowPopupMessage(string message, bool showActionButton)
        {
            // True only for the two not-configured cases in PrepareViewModel, where the popup
            // offers the device setup action.
            IsDeviceConfigVisible = showActionButton;
            ShowPopupMessage(message);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor to intialize various objects
        /// </summary>
        /// <param name="view"></param>
        [ImportingConstructor]
        public BarcodeDataViewModel(IBarcodeDataView view)
        {
            View = view;
            View.ViewModel = this;
            _savedReader = string.Empty;
            _popupMessageKey = string.Empty;
            SetupReaderCommand = new CommandHandler<object, object>(SetupReaderCommandAction);
            
            // The read prompt is shown before any device check; PrepareViewModel replaces it once
            // the registry has been read.
            ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadBarcode"));
            _popupMessageKey = "PleaseReadBarcode";
        }
        #endregion

        #region Event Executers


        /// <summary>
        /// On Barcode Scanned, update barcode data
        /// PreCondition: device connected
        /// PostCondition: barcode data object updated
        /// </summary>
        /// <param name="barcode"></param>
        private void ScannerOnBarcodeDataReceived(string barcode)
        {
            try
            {                
                try
                {
                    // Clears the earlier prompt or error before parsing, so a failure leaves only
                    // the WrongBarcode popup from the finally block.
                    HidePopupMessage();
                    // Sent before parsing, so colleagues hear of the scan even when parsing then
                    // fails.
                    Mediator.Instance.NotifyColleagues<bool>("NOTIFY_BC", true);
                    // If ToBarcode throws, BarcodeData keeps the previous object and the catch
                    // below clears it.
                    this.BarcodeData = barcode.ToBarcode();
                    WcfService.WcfDataCollector.Instance.BarcodeData = BarcodeData;
                    // Sent only once BarcodeData and the collector hold the new object; ResetData
                    // sends false on the same channel.
                    Mediator.Instance.NotifyColleagues<bool>("NOTIFY_SERVICE_URI", true);
                }
                catch (Exception exp)
                {
                    System.Console.WriteLine(exp);
                    if (BarcodeData != null)
                    {
                        // Clears the earlier object so its data is not shown as if this scan had
                        // succeeded.
                        BarcodeData.Clear();
                    }
                }
            }
            finally
            {
                // Decides on whatever BarcodeData holds after the try: an object with a non-empty
                // NewNid shows the data and enables RefreshCommand, while a null object or an
                // empty NewNid, including one left empty by Clear, shows WrongBarcode with no
                // setup button.
                if ((BarcodeData != null) && !string.IsNullOrEmpty(BarcodeData.NewNid))
                {
                    IsShowBarcodeData = true;
                    CommandHelper.Instance.EnableCommand("RefreshCommand");
                }
                else
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("WrongBarcode"), false);
                    _popupMessageKey = "WrongBarcode";
                    IsShowBarcodeData = false;
                }
            }
        }

        /// <summary>
        /// Prepares the viewmodel:
        /// Loads the barcode reader configuration and connects the scanner.
        /// </summary>
        public void PrepareViewModel()
        {
            try
            {
                // Cleared first, so an exception or a setting without VID and PID leaves
                // ReLocalizePopupMessage with nothing to translate.
                _popupMessageKey = string.Empty;

                //Read barcode device if exist
                object deviceString = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.BARCODE_KEY);
                // A missing value and a blank one both lead to the not-configured popup with the
                // setup action button.
                if (deviceString == null)
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("BarcodeNotConfigured"), true);
                    _popupMessageKey = "BarcodeNotConfigured";
                    return;
                }

                _savedReader = deviceString.ToString().Trim();
                if (string.IsNullOrEmpty(_savedReader))
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("BarcodeNotConfigured"), true);
                    _popupMessageKey = "BarcodeNotConfigured";
                    return;
                }

                Dictionary<string, string> pairs = null;

                string configString = deviceString.ToString();
                // The value is split into semicolon-separated KEY:VALUE pairs, each trimmed;
                // "VID:1234; PID:5678" gives VID=1234 and PID=5678. A pair with no colon, an empty
                // pair such as one after a trailing semicolon, or a repeated key makes this line
                // throw, and the catch at the end only writes it to the console.
                string[] couple = configString.Split(';');
                pairs = couple.Select(p => p.Trim().Split(':')).ToDictionary(p => p[0], p => p[1]);

                // Without both keys no device is selected and the popup shown before this call
                // stays.
                if (pairs.ContainsKey("VID") && pairs.ContainsKey("PID"))
                {
                    // Only the PID value is trimmed again, so "VID: 1234" keeps the leading space
                    // in the VID.
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.SelectedDevice = new DeviceInfo()
                        {
                            Pid = pairs["PID"].Trim(),
                            Vid = pairs["VID"]
                        };

                    // Device and handlers are set before the reset, so any event the reset raises
                    // is handled here. Detaching first keeps one subscription when this runs again.
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.OnBarcodeDataReceived -= ScannerOnBarcodeDataReceived;
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.OnBarcodeConnected -= Instance_OnBarcodeConnected;
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.OnBarcodeDataReceived += ScannerOnBarcodeDataReceived;
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.OnBarcodeConnected += Instance_OnBarcodeConnected;
                    TigerApp.BarcodeScanner.BarcodeScanner.Instance.ResetBarcodeDevs();

                    // The state is read after the reset to choose between the read prompt and the
                    // connect prompt; the connection handler can replace this popup when the
                    // scanner reports a change.
                    if (TigerApp.BarcodeScanner.BarcodeScanner.Instance.IsDeviceConnected)
                    {
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadBarcode"), false);
                        _popupMessageKey = "PleaseReadBarcode";
                    }
                    else
                    {
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectBarcodeDevice"), false);
                        _popupMessageKey = "PleaseConnectBarcodeDevice";
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors only reach the console; the popup keeps whatever was last shown.
                System.Console.WriteLine(exp);                
            }
        }

        /// <summary>
        /// Barcode Scanner device connected.
        /// </summary>
        /// <param name="connected">If device connected or not.</param>
        void Instance_OnBarcodeConnected(bool connected)
        {
            // Hides any popup first, so a connection change also removes a not-configured or
            // WrongBarcode message.
            HidePopupMessage();
            if (!connected)
            {
                ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectBarcodeDevice"), false);
                _popupMessageKey = "PleaseConnectBarcodeDevice";
            }
            else
            {
                // On reconnect, data already scanned with a NewNid is shown again in place of a
                // read prompt.
                if ((BarcodeData != null) && !string.IsNullOrEmpty(BarcodeData.NewNid))
                {
                    IsShowBarcodeData = true;
                    CommandHelper.Instance.EnableCommand("RefreshCommand");
                }
                else
                {
                    // The one-argument overload leaves IsDeviceConfigVisible at its last value.
                    ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadBarcode"));
                    _popupMessageKey = "PleaseReadBarcode";
                    IsShowBarcodeData = false;
                }
            }
        }

        /// <summary>
        /// On setup Barcode Reader
        /// </summary>
        /// <param name="obj"></param>
        private void SetupReaderCommandAction(object obj)
        {
            // Both wizard events are subscribed each time the command runs; whichever handler runs
            // first detaches both, so a later raise of the other event does not refresh again.
            SetupManager.Instance.OnWizardClosed += Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone += Instance_OnSetupDone;
            SetupManager.Instance.ShowConfigWizard(ShellContainer, DevType.Barcode);
        }

        private void Instance_OnSetupDone(object sender, EventArgs e)
        {
            SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            // Closes the setup manager, then PrepareViewModel re-reads the registry and binds the
            // scanner to the stored setting.
            SetupManager.Close();
            PrepareViewModel(); //Refreshes barcode settings
        }

        void Instance_OnWizardClosed(object sender, EventArgs e)
        {
            SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            // Closing the wizard without finishing takes the same path, so the popup reflects the
            // stored setting either way.
            SetupManager.Close();
            PrepareViewModel(); //Refreshes barcode settings
        }
        #endregion

        #region Localize
        /// <summary>
        /// Re-localizes the popup message
        /// </summary>
        public void ReLocalizePopupMessage()
        {
            // With no key on record the current popup text is left as it is.
            if (string.IsNullOrEmpty(_popupMessageKey)){return;}
            this.PopupMessage = TranslationManager.Instance.Translate(this._popupMessageKey);
        }
        #endregion

        #region Events

        public override void OnLoadView()
        {
            // Each load resets the popup to the read prompt; the connection state is checked again
            // only by PrepareViewModel or the connection event.
            ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadBarcode"));
            _popupMessageKey = "PleaseReadBarcode";
        }

        public override void OnRemoveView()
        {
            // Detaches the scan handler before closing the scanner singleton; PrepareViewModel
            // attaches it again on its next run.
            TigerApp.BarcodeScanner.BarcodeScanner.Instance.OnBarcodeDataReceived -= ScannerOnBarcodeDataReceived;
            TigerApp.BarcodeScanner.BarcodeScanner.Close();
        }
        #endregion

        #region Command Management
        public void RegisterCommands()
        {
            // Next, Back and Export stay disabled on this screen; VerifyFinCommand is registered
            // with a null handler and false.
            CommandHelper.Instance.DisableCommand("NextCommand");
            CommandHelper.Instance.DisableCommand("BackCommand");
            CommandHelper.Instance.DisableCommand("ExportCommand");
            CommandHelper.Instance.RegisterCommand("VerifyFinCommand", null, false);
        }

        public void UnRegisterCommands()
        {
            // Removes the three disabled commands and VerifyFinCommand, undoing RegisterCommands.
            CommandHelper.Instance.UnRegisterCommand("NextCommand");
            CommandHelper.Instance.UnRegisterCommand("BackCommand");
            CommandHelper.Instance.UnRegisterCommand("ExportCommand");
            CommandHelper.Instance.UnRegisterCommand("VerifyFinCommand");
        }
        #endregion Command Management

        #region Interface
        internal void ResetData()
        {
            // The new empty Barcode goes through the setter, which notifies the view and updates
            // the collector.
            BarcodeData = new Barcode();
            IsShowBarcodeData = false;
            WcfService.WcfDataCollector.Instance.BarcodeData = this.BarcodeData;
            // False here is the counterpart of the true sent after a successful scan.
            Mediator.Instance.NotifyColleagues<bool>("NOTIFY_SERVICE_URI", false);            
        }
        #endregion
    }
}

/*
 * Runs the MRZ reading screen. The reader's configuration is read from the registry as
 * semicolon-separated KEY:VALUE pairs, and a device is chosen by its VID and PID. The code then
 * subscribes to the reader singleton's read and connection events. Each successful read is parsed
 * into an Mrz record that is bound to the view and mirrored into WcfDataCollector. Each popup text
 * is shown together with the translation key it came from, so the text can be re-translated later.
 * The setup wizard command reruns PrepareViewModel once the wizard finishes or closes, so a newly
 * saved configuration takes effect.
 */
using NIDV.View;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using TigerApp.Logging;
using TigerApp.Localization.Language;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;
using TigerApp.ShellService.Mediators;
using System.Windows;
using NIDV.Infrastructure.Globals;
using TigerApp.MrzDecoder.core;
using TigerApp.MrzDecoder.record;
using TigerApp.Model;
using WcfService;
using TigerApp.MRZReader;
using DeviceLib;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MRZDataViewModel : BaseViewModel
    {
        #region fields
        /// <summary>
        /// Trimmed registry value for the reader, kept only to test whether a configuration exists
        /// at all.
        /// </summary>
        private string _savedReader;
        /// <summary>
        /// Translation key of the popup currently shown, used by ReLocalizePopupMessage; an empty
        /// value means there is nothing to re-translate.
        /// </summary>
        private string _popupMessageKey;
        private Mrz _mrzData;
        private bool _isShowMrzData;
        private bool _isDeviceConfigVisible;
        #endregion fields
        #region Commands
        public CommandHandler<Object, Object> SetupReaderCommand
        {
            get;
            private set;
        }

        #endregion Commands

        #region properties

        public Mrz MrzData
        {
            get
            {
                return _mrzData;
            }
            set
            {
                // The setter also pushes the record into WcfDataCollector, so every assignment
                // here keeps the collector in step with the view.
                _mrzData = value;
                OnPropertyChanged(() => MrzData);
                WcfDataCollector.Instance.MrzData = MrzData;
            }
        }
        public bool IsShowMrzData
        {
            get
            {
                return _isShowMrzData;
            }
            set
            {
                _isShowMrzData = value;
                OnPropertyChanged(() => IsShowMrzData);
            }
        }
        public bool IsDeviceConfigVisible
        {
            get
            {
                return _isDeviceConfigVisible;
            }
            set
            {
                _isDeviceConfigVisible = value;
                OnPropertyChanged(()=>IsDeviceConfigVisible);
            }
        }
        #endregion properties

        [ImportingConstructor]
        public MRZDataViewModel(IMRZDataView view)
        {
            this.View = view;
            this.View.ViewModel = this;
            _savedReader = string.Empty;
            _popupMessageKey = string.Empty;
            this.SetupReaderCommand = new CommandHandler<object, object>((obj) => this.SetupReaderCommandAction(obj));

            // The constructor only shows the initial prompt; no device is selected and no reader
            // events are attached until PrepareViewModel runs.
            ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadMRZ"), false);
            _popupMessageKey = "PleaseReadMRZ";
        }

        #region public methods
        public void PrepareViewModel()
        {
            try
            {
                // Cleared first, so if the value lacks VID or PID below, the old popup text stays
                // but is no longer re-translated.
                _popupMessageKey = string.Empty;
                var mrzKey = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.MRZ_KEY);
                if (mrzKey == null)
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("MrzNotConfigured"), true);
                    _popupMessageKey = "MrzNotConfigured";
                    return;
                }
                // A missing value and a blank value get the same not-configured popup; only these
                // two branches show the setup button.
                _savedReader = mrzKey.ToString().Trim();
                if (string.IsNullOrEmpty(_savedReader))
                {
                    ShowPopupMessage(TranslationManager.Instance.Translate("MrzNotConfigured"), true);
                    _popupMessageKey = "MrzNotConfigured";
                    return;
                }
                var keyval = mrzKey.ToString();
                string[] vals = keyval.Split(';');
                // For example "VID:1234;PID:ABCD" gives the entries VID=1234 and PID=ABCD. A
                // segment without a colon (including one left by a trailing semicolon) or a
                // repeated key throws here, and the catch below only logs it, so no device is
                // selected in that call.
                var dic = vals.Select(p => p.Trim().Split(':')).ToDictionary(p => p[0], p => p[1]);

                if (dic.ContainsKey("VID") && dic.ContainsKey("PID"))
                {
                    MRZReader.Instance.SelectedDevice = new DeviceLib.DeviceInfo()
                    {
                        Vid = dic["VID"],
                        Pid = dic["PID"].Trim()
                    };
                    // The handlers are attached before ResetAllCom, so any event raised from it
                    // reaches them. Detaching first keeps one subscription when this runs again.
                    MRZReader.Instance.OnReadMRZEvent -= Instance_OnReadMRZEvent;
                    MRZReader.Instance.OnMrzDeviceConnected -= Instance_OnMrzDeviceConnected;
                    MRZReader.Instance.OnReadMRZEvent += Instance_OnReadMRZEvent;
                    MRZReader.Instance.OnMrzDeviceConnected += Instance_OnMrzDeviceConnected;
                    MRZReader.Instance.ResetAllCom();
                    // Connection state is read after the reset, so the prompt reflects the device
                    // as it stands now.
                    if (MRZReader.Instance.IsDeviceConnected)
                    {
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadMRZ"), false);
                        _popupMessageKey = "PleaseReadMRZ";
                    }
                    else
                    {
                        ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectMrzDevice"), false);
                        _popupMessageKey = "PleaseConnectMrzDevice";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString(), "PrepareViewModel");
            }
        }
        #endregion
        void Instance_OnMrzDeviceConnected(bool connected)
        {
            HidePopupMessage();
            if (!connected)
            {
                ShowPopupMessage(TranslationManager.Instance.Translate("PleaseConnectMrzDevice"), false);
                _popupMessageKey = "PleaseConnectMrzDevice";
                return;
            }

            if (MrzData != null && !string.IsNullOrEmpty(MrzData.Nid))
            {
                IsShowMrzData = true;
                CommandHelper.Instance.EnableCommand("RefreshCommand");
            }
            else
            {
                base.ShowPopupMessage(TranslationManager.Instance.Translate("PleaseReadMRZ"));
                _popupMessageKey = "PleaseReadMRZ";
                IsShowMrzData = false;
            }
        }


        #region events handlers
        /// <summary>
        /// Colleagues get NOTIFY_MRZ before the status is checked, so they hear of failed reads
        /// too. A parse or conversion exception shows MRZParseError, and a false Status shows
        /// ErrReading; both hide the data panel.
        /// </summary>
        void Instance_OnReadMRZEvent(MrzResponse mrzRes)
        {
            Mediator.Instance.NotifyColleagues<bool>("NOTIFY_MRZ", true);
            if (mrzRes.Status)
            {
                try
                {
                    MrzData = GetMrzData(MrzParser.parse(mrzRes.MRZData, true));
                    WcfDataCollector.Instance.MrzData = MrzData;
                    IsShowMrzData = true;
                    CommandHelper.Instance.EnableCommand("RefreshCommand");
                    
                    // The true sent here is paired with the false sent by ResetData.
                    Mediator.Instance.NotifyColleagues<bool>("NOTIFY_SERVICE_URI", true);

                    HidePopupMessage();
                }
                catch (Exception ex)
                {
                    IsShowMrzData = false;
                    ShowPopupMessage(TranslationManager.Instance.Translate("MRZParseError"), false);
                    _popupMessageKey = "MRZParseError";
                    Log.Error("There was an error when parse mrz data.", ex, "Instance_OnReadMRZEvent");
                }
            }
            else
            {
                IsShowMrzData = false;
                ShowPopupMessage(TranslationManager.Instance.Translate("ErrReading"), false);
                _popupMessageKey = "ErrReading";
            }
        }

        #endregion
        #region methods
        /// <summary>
        /// The handlers are attached on every run of the command. Both handlers detach both events,
        /// so whichever event fires first removes the pair. Both close the manager and reload the
        /// configuration via PrepareViewModel.
        /// </summary>
        private void SetupReaderCommandAction(object obj)
        {
            Manager.SetupManager.Instance.OnWizardClosed += Instance_OnWizardClosed;
            Manager.SetupManager.Instance.OnSetupDone += Instance_OnSetupDone;
            Manager.SetupManager.Instance.ShowConfigWizard(this.ShellContainer, DevType.Mrz);
        }

        private void Instance_OnSetupDone(object sender, EventArgs e)
        {
            Manager.SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            Manager.SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            Manager.SetupManager.Close();
            this.PrepareViewModel();
        }

        void Instance_OnWizardClosed(object sender, EventArgs e)
        {
            Manager.SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            Manager.SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            Manager.SetupManager.Close();
            this.PrepareViewModel();
        }
        #endregion methods

        /// <summary>
        /// Sets the setup button visibility together with the popup text, so the two cannot drift
        /// apart on calls made through this overload.
        /// </summary>
        private void ShowPopupMessage(string message, bool showActionButton)
        {
            this.IsDeviceConfigVisible = showActionButton;
            base.ShowPopupMessage(message);
        }

        /// <summary>
        /// Replaces the record with a new empty Mrz rather than null, hides the data panel and
        /// tells colleagues with NOTIFY_SERVICE_URI false.
        /// </summary>
        internal void ResetData()
        {
            this.MrzData = new Mrz();
            IsShowMrzData = false;
            WcfDataCollector.Instance.MrzData = MrzData;

            Mediator.Instance.NotifyColleagues<bool>("NOTIFY_SERVICE_URI", false);
        }
        #region Util method
        /// <summary>
        /// Builds the display record. Name is given names then surname with one space between them.
        /// Dates are day/month/year, with each part padded to two digits. For example, day 5, month
        /// 3, year 7 becomes "05/03/07"; PadLeft only widens, so a longer year stays whole.
        /// </summary>
        public static Mrz GetMrzData(MrzRecord record)
        {
            Mrz mrzdata = new Mrz()
            {
                Name = record.GivenNames + " " + record.Surname,
                Nid = record.DocumentNumber,
                Gender = record.Sex.ToString(),
                DateOfBirth = string.Empty +  record.DateOfBirth.day.ToString().PadLeft(2, '0')
                            + "/" + record.DateOfBirth.month.ToString().PadLeft(2, '0')
                            + "/" + record.DateOfBirth.year.ToString().PadLeft(2, '0'),
                DateOfExpiry = string.Empty + record.ExpirationDate.day.ToString().PadLeft(2, '0')
                            + "/" + record.ExpirationDate.month.ToString().PadLeft(2, '0')
                            + "/" + record.ExpirationDate.year.ToString().PadLeft(2, '0'),
                Nationality = record.Nationality
            };
            return mrzdata;
        }
        #endregion

        public void ReLocalizePopupMessage()
        {
            if (string.IsNullOrEmpty(_popupMessageKey))
                return;
            // Only the text is re-translated; IsDeviceConfigVisible is left as it is.
            this.PopupMessage = TranslationManager.Instance.Translate(_popupMessageKey);
        }


        public override void OnLoadView()
        {
        }

        public override void OnRemoveView()
        {
            // Only the read handler is detached here before the reader is closed.
            MRZReader.Instance.OnReadMRZEvent -= Instance_OnReadMRZEvent;
            MRZReader.Close();
        }

        public void RegisterCommands()
        {
            // Navigation and export commands are disabled while this screen is active;
            // UnRegisterCommands later removes these three and VerifyFinCommand.
            CommandHelper.Instance.DisableCommand("NextCommand");
            CommandHelper.Instance.DisableCommand("BackCommand");
            CommandHelper.Instance.DisableCommand("ExportCommand");
            CommandHelper.Instance.RegisterCommand("VerifyFinCommand", null, false);
        }

        public void UnRegisterCommands()
        {
            CommandHelper.Instance.UnRegisterCommand("NextCommand");
            CommandHelper.Instance.UnRegisterCommand("BackCommand");
            CommandHelper.Instance.UnRegisterCommand("ExportCommand");
            CommandHelper.Instance.UnRegisterCommand("VerifyFinCommand");
        }
    }
}

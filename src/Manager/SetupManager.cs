/*
 * Runs a first-run setup wizard, or a single device page, through one lazily created manager.
 * ShowSetupWizard or ShowConfigWizard fills _expectedViews with page keys and shows page 0. Next
 * and Back then move _currentIndex, and SwitchView maps the key at that index to a lazily built
 * view model after OnCalculateNavVisibility has chosen the buttons. Finishing writes a registry
 * flag that IsShowWizard reads to skip later welcome runs. Finishing or closing unhooks the wizard
 * and raises OnSetupDone or OnWizardClosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using DeviceLib;
using TigerApp.Localization;
using TigerApp.Localization.Fonts;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;
using TigerApp.Wizard;
using TigerApp.Wizard.ViewModel;
using NIDV.ViewModel;
using NIDV.Infrastructure.Globals;
using Control = System.Windows.Controls.Control;
using UserControl = System.Windows.Controls.UserControl;

namespace NIDV.Manager
{
    /// <summary>
    /// The constructor is private, so instances come only through Instance.
    /// </summary>
    public sealed class SetupManager
    {
        #region Constants, Members and Constructor

        private static readonly string logoPathSmall = "pack://application:,,,/Images/logo-s.png";

        private static readonly string logoPathMedium = "pack://application:,,,/Images/logo-m.png";

        private static readonly string logoPathElectionCommission = "pack://application:,,,/Images/logo_ec-m.png";

        private readonly WizardManager _wizardMgr;

        /// <summary>
        /// Supplies the reader page content; each Show method replaces it before any page is built.
        /// </summary>
        private DeviceViewModels _deviceViewModels;

        /// <summary>
        /// MEF container from the last Show call; the language selector, service and done-status
        /// view models are resolved from it.
        /// </summary>
        private CompositionContainer _shellContainer;

        /// <summary>
        /// Index into _expectedViews of the page on screen. SwitchView indexes the list with it
        /// directly, so it must stay between 0 and Count - 1.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Back stays hidden while _currentIndex is at or below this value. It is 1 in the full
        /// wizard, so Welcome shows no Back, and 0 in the reduced run.
        /// </summary>
        private int _backVisibleFrom;

        private LanguageViewModel _languageVM;

        private WelcomeViewModel _welcomeVM;

        private WelcomeViewModel _doneVM;

        private InstructionViewModel _instructionVM;

        private DeviceControlViewModel _scVM;

        private DeviceControlViewModel _bcVM;

        private DeviceControlViewModel _mrzVM;

        private DeviceControlViewModel _serviceVM;

        private WizardLanSelViewModel _wizardLanSelVM;

        private ServiceViewModel _serviceImplVM;

        public event EventHandler OnSetupDone;

        public event EventHandler OnWizardClosed;

        /// <summary>
        /// Ordered page keys for the current run, cleared and refilled by each Show method; its
        /// Count decides where Finish replaces Next.
        /// </summary>
        private readonly List<string> _expectedViews = new List<string>();

        /// <summary>
        /// Full page order; the run without welcome skips the first two keys and starts at INS.
        /// </summary>
        private readonly String[] _allViews = new[] { "Language", "Welcome", "INS", "SC", "BC", "MRZ", "Service", "DONE" };


        /// <summary>
        /// Captions and font come from the culture current at construction; ResetLocale reapplies
        /// them after the language page closes.
        /// </summary>
        private SetupManager()
        {
            _currentIndex = 0;
            _backVisibleFrom = 0;

            _wizardMgr = new WizardManager
            {
                AppTitle = TranslationManager.Instance.Translate("VeriNID"),
                AlwaysOnTop = false,
                BackgroundImage = "pack://application:,,,/Images/bg.png",
                IconPath = "pack://application:,,,/Images/icon.ico",
                FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture),
                LocaleNext = TranslationManager.Instance.Translate("Next"),
                LocaleClose = TranslationManager.Instance.Translate("Close")
            };

            // Attached once per instance; both finishing and closing detach all four, so
            // afterwards this instance ignores the wizard until Close and Instance build a new
            // one.
            _wizardMgr.WizardVM.OnNext += WizardVM_OnNextEvent;
            _wizardMgr.WizardVM.OnBack += WizardVM_OnBackEvent;
            _wizardMgr.WizardVM.OnFinished += WizardVM_OnFinishedEvent;
            _wizardMgr.WizardVM.OnClosed += WizardVM_OnClosed;


        }

        ~SetupManager()
        {
        }

        /// <summary>
        /// Unlike finishing, this does not write the registry flag, so a closed wizard is shown
        /// again on the next welcome run unless the flag was set earlier.
        /// </summary>
        private void WizardVM_OnClosed(object sender, WizardEventArgs e)
        {
            _wizardMgr.WizardVM.OnNext -= WizardVM_OnNextEvent;
            _wizardMgr.WizardVM.OnBack -= WizardVM_OnBackEvent;
            _wizardMgr.WizardVM.OnFinished -= WizardVM_OnFinishedEvent;
            _wizardMgr.WizardVM.OnClosed -= WizardVM_OnClosed;

            if (OnWizardClosed != null)
            {
                OnWizardClosed(this, new EventArgs());
            }
            
        }

        private void WizardVM_OnNextEvent(object sender, WizardEventArgs e)
        {
            // Not clamped here; the index stays in range because OnCalculateNavVisibility hides
            // Next on the last page.
            _currentIndex++;
            SwitchView(_currentIndex);
        }

        private void WizardVM_OnBackEvent(object sender, WizardEventArgs e)
        {
            // Back is hidden at or below _backVisibleFrom, which keeps this at or above that
            // value.
            _currentIndex--;
            SwitchView(_currentIndex);
        }

        private void WizardVM_OnFinishedEvent(object sender, WizardEventArgs e)
        {
            // Writes 1, which IsShowWizard parses as at least 1, so later welcome runs skip the
            // wizard.
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.FIRST_TIME_INITIALIZED, 1);

            _wizardMgr.WizardVM.OnNext -= WizardVM_OnNextEvent;
            _wizardMgr.WizardVM.OnBack -= WizardVM_OnBackEvent;
            _wizardMgr.WizardVM.OnFinished -= WizardVM_OnFinishedEvent;
            _wizardMgr.WizardVM.OnClosed -= WizardVM_OnClosed;

            if (OnSetupDone != null)
            {
                OnSetupDone(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reapplies font and captions from LocaleManager.CurrentCulture to the wizard and the
        /// welcome and instruction pages if already built; pages still null pick up the new culture
        /// when first created.
        /// </summary>
        private void ResetLocale()
        {
            if (_wizardMgr != null)
            {
                _wizardMgr.FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture);
                _wizardMgr.LocaleNext = TranslationManager.Instance.Translate("Next");
                _wizardMgr.LocaleClose = TranslationManager.Instance.Translate("Close");
            }

            if (_welcomeVM != null)
            {
                _welcomeVM.FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture);
            }

            if (_instructionVM != null)
            {
                _instructionVM.FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture);
            }
        }

        /// <summary>
        /// Returns true when the flag is missing, empty, not an integer or below 1: "0" or "abc"
        /// gives true, "1" or "5" gives false. A read error is logged and returns false, so the
        /// wizard is skipped when the flag cannot be read.
        /// </summary>
        private bool IsShowWizard()
        {
            try
            {
                var regVal = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.FIRST_TIME_INITIALIZED);
                if (regVal == null)
                {
                    return true;
                }
                var val = regVal.ToString();

                if (String.IsNullOrEmpty(val))
                {
                    return true;
                }

                int intValue;
                if (!Int32.TryParse(val, out intValue))
                {
                    return true;
                }

                if (intValue < 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unknown Exception occured while checkin last wizard version.", ex, "IsShowWizard");
                return false;
            }
            return false;
        }

        #endregion

        #region View Handling

        /// <summary>
        /// WizardLanSelVM_OnClosed resets the field to null, so the next access builds a fresh
        /// instance.
        /// </summary>
        public LanguageViewModel LanguageVM
        {
            get
            {
                if (_languageVM == null)
                {
                    _languageVM = new LanguageViewModel
                    {
                        AppTitle = TranslationManager.Instance.Translate("VeriNID"),
                        LogoPath = logoPathMedium
                    };
                }
                return _languageVM;
            }
        }

        public WelcomeViewModel WelcomeVM
        {
            get
            {
                if (_welcomeVM == null)
                {
                    _welcomeVM = new WelcomeViewModel
                    {
                        AppTitle = TranslationManager.Instance.Translate("VeriNID"),
                        LogoPath = logoPathMedium,
                        Header = TranslationManager.Instance.Translate("Welcome"),
                        Description = TranslationManager.Instance.Translate("WelcomeMessage"),
                        FooterLogoPath = logoPathElectionCommission,
                        Footer = TranslationManager.Instance.Translate("VelvoLio"),
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)

                    };
                }
                return _welcomeVM;
            }
        }

        /// <summary>
        /// Built on first visit to DONE; its status content is resolved from _shellContainer, so a
        /// Show method must have run first.
        /// </summary>
        public WelcomeViewModel DoneVM
        {
            get
            {
                if (_doneVM == null)
                {
                    _doneVM = new WelcomeViewModel
                    {
                        AppTitle = TranslationManager.Instance.Translate("VeriNID"),
                        LogoPath = logoPathMedium,
                        Header = TranslationManager.Instance.Translate("Done"),
                        Description = TranslationManager.Instance.Translate("DoneMessage"),
                        ControlContent = CompositeContainer.GetExportedInstance<DeviceConfigStatusViewModel>(_shellContainer).View as UserControl,
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)
                    };
                }
                return _doneVM;
            }
        }

        public InstructionViewModel InstructionVM
        {
            get
            {
                if (_instructionVM == null)
                {

                    _instructionVM = new InstructionViewModel
                    {
                        Logo = logoPathSmall,
                        Title = TranslationManager.Instance.Translate("BeforeStart"),
                        DeviceImage = "pack://application:,,,/Images/disconnect-device.png",
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture),
                        Instructions = new List<string>() {
                             TranslationManager.Instance.Translate("DeviceInstruction1"),
                             TranslationManager.Instance.Translate("DeviceInstruction2")
                        }
                    };
                }

                return _instructionVM;
            }
        }

        public DeviceControlViewModel ScVM
        {
            get
            {
                // DeviceContent comes from _deviceViewModels, which is only set by ShowSetupWizard
                // or ShowConfigWizard.
                if (_scVM == null)
                {
                    _scVM = new DeviceControlViewModel
                    {
                        Logo = logoPathSmall,
                        Title = TranslationManager.Instance.Translate("ConnectSmartcardReader"),
                        DeviceImage = "pack://application:,,,/Images/smartcard.png",
                        DeviceContent = _deviceViewModels[DevType.SmartCard].View,
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)
                    };
                    _scVM.OnClosed += ScVM_OnClosed;
                }
                return _scVM;
            }
        }

        /// <summary>
        /// Disposes the smartcard device view model and clears the page, so the next access builds
        /// a new page over _deviceViewModels[DevType.SmartCard]; any exception is ignored.
        /// </summary>
        private void ScVM_OnClosed(object sender, EventArgs e)
        {
            try
            {
                if (_scVM != null)
                {
                    _deviceViewModels.DisposeViewModel(DevType.SmartCard);

                    _scVM.OnClosed -= ScVM_OnClosed;
                    _scVM = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public DeviceControlViewModel BcVM
        {
            get
            {
                if (_bcVM == null)
                {
                    _bcVM = new DeviceControlViewModel
                    {
                        Logo = logoPathSmall,
                        Title = TranslationManager.Instance.Translate("ConnectBarcodeReader"),
                        DeviceImage = "pack://application:,,,/Images/barcode.png",
                        DeviceContent = _deviceViewModels[DevType.Barcode].View,
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)
                    };
                    _bcVM.OnClosed += BcVM_OnClosed;
                }
                return _bcVM;
            }
        }

        /// <summary>
        /// Same teardown as ScVM_OnClosed, for the barcode page.
        /// </summary>
        private void BcVM_OnClosed(object sender, EventArgs e)
        {
            try
            {
                if (_bcVM != null)
                {
                    _deviceViewModels.DisposeViewModel(DevType.Barcode);

                    _bcVM.OnClosed -= BcVM_OnClosed;
                    _bcVM = null;
                }
            }
            catch (Exception)
            {
            }

        }

        public DeviceControlViewModel MrzVM
        {
            get
            {
                if (_mrzVM == null)
                {
                    _mrzVM = new DeviceControlViewModel
                    {
                        Logo = logoPathSmall,
                        Title = TranslationManager.Instance.Translate("ConnectMrzReader"),
                        DeviceImage = "pack://application:,,,/Images/mrz.png",
                        DeviceContent = _deviceViewModels[DevType.Mrz].View,
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)
                    };
                    _mrzVM.OnClosed += MrzVM_OnClosed;
                }
                return _mrzVM;
            }
        }

        /// <summary>
        /// Same teardown as ScVM_OnClosed, for the MRZ page.
        /// </summary>
        private void MrzVM_OnClosed(object sender, EventArgs e)
        {
            try
            {
                if (_mrzVM != null)
                {
                    _deviceViewModels.DisposeViewModel(DevType.Mrz);

                    _mrzVM.OnClosed -= MrzVM_OnClosed;
                    _mrzVM = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wraps the service view in the shared device page layout; unlike the reader pages no
        /// close handler clears it, so it is built once per manager.
        /// </summary>
        public DeviceControlViewModel ServiceVM
        {
            get
            {
                if (_serviceVM == null)
                {
                    _serviceVM = new DeviceControlViewModel
                    {
                        Logo = logoPathSmall,
                        Title = TranslationManager.Instance.Translate("SpecifyPort"),
                        DeviceImage = "pack://application:,,,/Images/server-bg.png",
                        DeviceContent = ServiceImplVM.View,
                        FontFamily = FontFamilyManager.Instance.FontFamily(LocaleManager.CurrentCulture)
                    };
                }

                return _serviceVM;
            }
        }

        public WizardLanSelViewModel WizardLanSelVM
        {
            get
            {
                if (_wizardLanSelVM == null)
                {
                    // Resolved on first use; its OnClosed is the only way off the Language page,
                    // since SwitchView hides all buttons there.
                    _wizardLanSelVM = CompositeContainer.GetExportedInstance<WizardLanSelViewModel>(_shellContainer);
                    _wizardLanSelVM.OnClosed += WizardLanSelVM_OnClosed;
                }
                return _wizardLanSelVM;
            }
        }

        public ServiceViewModel ServiceImplVM
        {
            get
            {
                if (_serviceImplVM == null)
                {
                    _serviceImplVM = CompositeContainer.GetExportedInstance<ServiceViewModel>(_shellContainer);
                    _serviceImplVM.OnClosed += WizardLanSelVM_OnClosed;
                }
                return _serviceImplVM;
            }
        }

        /// <summary>
        /// Leaves the Language page: detaches the selector view, drops the language view model,
        /// steps the index forward by hand, and reapplies the locale. ResetLocale runs before
        /// SwitchView, so the next page is built or restyled in the newly current culture.
        /// </summary>
        void WizardLanSelVM_OnClosed(object sender, EventArgs e)
        {
            try
            {
                if (_wizardLanSelVM != null)
                {
                    LanguageVM.ControlContent = null;
                    _languageVM = null;
                    _currentIndex++;
                    ResetLocale();
                    SwitchView(_currentIndex);
                }
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when closing wizard.", ex, "WizardLanSelVM_OnClosed");
            }
        }

        /// <summary>
        /// Sets the buttons first, then shows the page for the key at index; a key not in the
        /// switch shows nothing new.
        /// </summary>
        private void SwitchView(int index)
        {
            OnCalculateNavVisibility();

            // An index outside _expectedViews throws ArgumentOutOfRangeException, for example with
            // an empty list when ShowConfigWizard gets an unmapped device type.
            switch (_expectedViews[index])
            {
                case "Language":
                    // Overrides the visibility just computed, so no wizard button shows on the
                    // Language page.
                    _wizardMgr.WizardVM.IsBackVisible = Visibility.Collapsed;
                    _wizardMgr.WizardVM.IsNextVisible = Visibility.Collapsed;
                    _wizardMgr.WizardVM.IsFinishVisible = Visibility.Collapsed;
                    LanguageVM.ControlContent = WizardLanSelVM.View;
                    _wizardMgr.SetControl("Language", LanguageVM.View);
                    break;
                case "Welcome":
                    _wizardMgr.SetControl("Welcome", WelcomeVM.View);
                    break;
                case "INS":
                    _wizardMgr.SetControl("INS", InstructionVM.View);
                    break;
                case "SC":
                    _wizardMgr.SetControl("SC", ScVM.View);
                    break;
                case "BC":
                    _wizardMgr.SetControl("BC", BcVM.View);
                    break;
                case "MRZ":
                    _wizardMgr.SetControl("MRZ", MrzVM.View);
                    break;
                case "DONE":
                    _wizardMgr.SetControl("DONE", DoneVM.View);
                    break;
                case "Service":
                    _wizardMgr.SetControl("Service", ServiceVM.View);
                    break;
            }
        }

        /// <summary>
        /// A single-page run shows only Finish. Otherwise Back shows above _backVisibleFrom, and
        /// Finish replaces Next on the last index. Example: the full run has 8 pages; at index 7
        /// (DONE), 7 + 1 == 8, so Finish shows; at index 1 (Welcome), 1 &lt;= 1 keeps Back hidden.
        /// </summary>
        private void OnCalculateNavVisibility()
        {
            if (_expectedViews.Count <= 1)
            {
                _wizardMgr.WizardVM.IsBackVisible = Visibility.Collapsed;
                _wizardMgr.WizardVM.IsNextVisible = Visibility.Collapsed;
                _wizardMgr.WizardVM.IsFinishVisible = Visibility.Visible;
                return;
            }


            if (_currentIndex <= _backVisibleFrom)
            {
                _wizardMgr.WizardVM.IsBackVisible = Visibility.Collapsed;
            }
            else
            {
                _wizardMgr.WizardVM.IsBackVisible = Visibility.Visible;
            }

            if (_currentIndex + 1 == _expectedViews.Count)
            {
                _wizardMgr.WizardVM.IsNextVisible = Visibility.Collapsed;
                _wizardMgr.WizardVM.IsFinishVisible = Visibility.Visible;
            }
            else
            {
                _wizardMgr.WizardVM.IsNextVisible = Visibility.Visible;
                _wizardMgr.WizardVM.IsFinishVisible = Visibility.Collapsed;
            }
        }

        #endregion

        #region Public Methods


        private static SetupManager _instance;
        /// <summary>
        /// Built on first access; Close clears the field so the next access constructs a new
        /// manager with freshly attached wizard handlers.
        /// </summary>
        public static SetupManager Instance
        {
            get
            {
                return _instance ?? (_instance = new SetupManager());
            }
        }

        /// <summary>
        /// With showWelcomeScreen true and the flag already set, this raises OnSetupDone at once
        /// without showing anything. Otherwise it loads all 8 keys, or 6 from INS when
        /// showWelcomeScreen is false, and runs the wizard from page 0.
        /// </summary>
        public void ShowSetupWizard(CompositionContainer shellContainer, bool showWelcomeScreen)
        {
            _expectedViews.Clear();
            _currentIndex = 0;

            if (showWelcomeScreen && !IsShowWizard())
            {
                if (OnSetupDone != null)
                {
                    OnSetupDone(this, new EventArgs());
                }
                return;
            }

            _shellContainer = shellContainer;
            // Set before SwitchView, because device and done pages read _deviceViewModels and
            // _shellContainer when they are first built.
            _deviceViewModels = new DeviceViewModels(shellContainer);

            if (showWelcomeScreen)
            {
                _expectedViews.AddRange(_allViews);
                _backVisibleFrom = 1;
            }
            else
            {
                _expectedViews.AddRange(_allViews.Skip(2));
                _backVisibleFrom = 0;
            }
            // The first page is placed before Run opens the wizard.
            SwitchView(0);
            _wizardMgr.Run();
        }

        /// <summary>
        /// Shows one device page. With a single expected view, only Finish is visible. devType must
        /// be SmartCard, Barcode or Mrz so that SwitchView(0) has a page to show.
        /// </summary>
        public void ShowConfigWizard(CompositionContainer shellContainer, DevType devType)
        {

            _expectedViews.Clear();
            _currentIndex = 0;

            _shellContainer = shellContainer;
            _deviceViewModels = new DeviceViewModels(shellContainer);

            switch (devType)
            {
                case DevType.SmartCard:
                    _expectedViews.Add("SC");
                    break;
                case DevType.Barcode:
                    _expectedViews.Add("BC");
                    break;
                case DevType.Mrz:
                    _expectedViews.Add("MRZ");
                    break;
            }
            // With one page only Finish shows, and finishing writes the first-run flag as the full
            // wizard does.
            SwitchView(0);
            _wizardMgr.Run();
        }

        /// <summary>
        /// Only drops the cached instance; nothing on the old manager is disposed or detached here.
        /// </summary>
        public static void Close()
        {
            _instance = null;
        }

        #endregion
    }
}

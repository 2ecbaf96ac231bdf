/*
 * The main window's view model. It hosts one of three data views (chip, barcode or MRZ) in
 * MainContent and opens the message, confirm, language and about popups. It also runs the setup
 * wizard, reads the service settings from the registry and handles shutdown. The child view models
 * come from ShellContainer on first access and are cached. The language, about and message ones
 * are released when their popup closes, so the next access builds a fresh one. Mediator
 * notifications drive the busy indicator, messages and card changes. IsEnabled works as a shared
 * gate: showing a message or confirm clears it, and every close handler sets it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NIDV.Infrastructure;
using NIDV.Infrastructure.Events;
using NIDV.Infrastructure.Globals;
using NIDV.Manager;
using NIDV.Splash;
using NIDV.View;
using Prism.Events;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.Mediators;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;
using TigerApp.WpfControls.Helper;
using WcfService;

namespace NIDV.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ShellViewModel : ViewModelBase
    {
        /// <summary>
        /// True from a close request that shows the confirm dialog until the user answers "No" or
        /// closes the dialog. It also tells OnClosing whether the shutdown event was already raised.
        /// </summary>
        private bool _isShutdownAttempt;
        /// <summary>
        /// Backing delegate for OnShutDownApp. It is raised by the ShutdownEventArgs overload of
        /// OnShutdownAction when the user confirms, or from OnClosing when no confirmed shutdown
        /// came first.
        /// </summary>
        private EventHandler<ShutdownEventArgs> shutDownApp;

        private CultureBean _currentCulture;
        /// <summary>
        /// Starts true. NotifyNewCardAction sets it back to true each time a new card resets the
        /// views.
        /// </summary>
        private bool _isDefaultChecked = true;

        private bool _isBarcodeChecked;
        private bool _isMrzChecked;

        public CommandHandler<object, object> ShutDownCommand { get; private set; }
        public CommandHandler<object, object> DataSourceViewChangedCommand { get; private set; }
        public CommandHandler<object, object> ChangeLocaleCommand { get; private set; }
        public CommandHandler<object, object> SetupCommand { get; private set; }
        public CommandHandler<object, object> AboutCommand { get; private set; }
        public CommandHandler<object, object> MouseDownCommand { get; private set; }
        public CommandHandler<object, object> PdfCommand { get; private set; }

        /// <summary>
        /// Adds and removes handlers without a lock. Delegates are immutable, so Combine or Remove
        /// builds a new one. CompareExchange stores it only if the field still holds the value
        /// read, and otherwise returns the newer value, and the loop tries again with that.
        /// </summary>
        public event EventHandler<ShutdownEventArgs> OnShutDownApp
        {
            add
            {
                EventHandler<ShutdownEventArgs> handler = this.shutDownApp;
                EventHandler<ShutdownEventArgs> comparand;
                do
                {
                    comparand = handler;
                    handler = Interlocked.CompareExchange(ref this.shutDownApp,
                        (EventHandler<ShutdownEventArgs>)Delegate.Combine(comparand, value), comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                EventHandler<ShutdownEventArgs> handler = this.shutDownApp;
                EventHandler<ShutdownEventArgs> comparand;
                do
                {
                    comparand = handler;
                    handler = Interlocked.CompareExchange(ref this.shutDownApp,
                        (EventHandler<ShutdownEventArgs>)Delegate.Remove(comparand, value), comparand);
                }
                while (handler != comparand);
            }
        }

        public CultureBean CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                _currentCulture = value;
                base.OnPropertyChanged(() => CurrentCulture);
            }
        }

        public bool IsDefaultChecked
        {
            get { return _isDefaultChecked; }
            set
            {
                _isDefaultChecked = value;
                base.OnPropertyChanged(() => IsDefaultChecked);
            }
        }

        public bool IsBarcodeChecked
        {
            get { return _isBarcodeChecked; }
            set
            {
                _isBarcodeChecked = value;
                base.OnPropertyChanged(() => IsBarcodeChecked);
            }
        }

        public bool IsMrzChecked
        {
            get { return _isMrzChecked; }
            set
            {
                _isMrzChecked = value;
                base.OnPropertyChanged(() => IsMrzChecked);
            }
        }

        /// <summary>
        /// Shared gate. ShowMessage and ShowConfirm clear it. MessageVM_OnClosed,
        /// LanguageSelectionVM_OnClosed and CloseAboutWindow set it again.
        /// </summary>
        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                base.OnPropertyChanged(() => IsEnabled);
            }
        }

        private object _popupConfig;

        public object PopupConfig
        {
            get { return _popupConfig; }
            set
            {
                _popupConfig = value;
                base.OnPropertyChanged(() => PopupConfig);
            }
        }

        private bool _isShowLanguage;

        public bool IsShowLanguage
        {
            get { return _isShowLanguage; }
            set
            {
                _isShowLanguage = value;
                base.OnPropertyChanged(() => IsShowLanguage);
            }
        }

        private object _popupAbout;

        public object PopupAbout
        {
            get { return _popupAbout; }
            set
            {
                _popupAbout = value;
                base.OnPropertyChanged(() => PopupAbout);
            }
        }

        private bool _isShowAbout;

        public bool IsShowAbout
        {
            get { return _isShowAbout; }
            set
            {
                _isShowAbout = value;
                base.OnPropertyChanged(() => IsShowAbout);
            }
        }

        private string _serviceUri;

        public string ServiceUri
        {
            get { return _serviceUri; }
            set
            {
                _serviceUri = value;
                base.OnPropertyChanged(() => ServiceUri);
            }
        }

        private bool _isServiceEnabled;

        public bool IsServiceEnabled
        {
            get { return _isServiceEnabled; }
            set
            {
                _isServiceEnabled = value;
                base.OnPropertyChanged(() => IsServiceEnabled);
            }
        }

        private bool _isShowServiceUri;

        public bool IsShowServiceUri
        {
            get { return _isShowServiceUri; }
            set
            {
                _isShowServiceUri = value;
                base.OnPropertyChanged(() => IsShowServiceUri);
            }
        }

        private UserControl _mainContent;

        public UserControl MainContent
        {
            get { return _mainContent; }
            set
            {
                _mainContent = value;
                base.OnPropertyChanged(() => MainContent);
            }
        }

        /// <summary>
        /// Does nothing while IsEnabled is false, so a message that arrives while another popup
        /// holds the gate is dropped, not queued.
        /// </summary>
        public void ShowMessage(MessageResponse response)
        {
            if (IsEnabled == false)
            {
                return;
            }

            MessageVM.PrepareMessage(response);
            PopupContent = MessageVM.View;
            IsShowPopup = true;

            IsEnabled = false;
        }

        /// <summary>
        /// Uses the same gate as ShowMessage. The three actions go to MessageVM, which decides
        /// which one runs for Yes, No or a plain close. A null label leaves the choice of button
        /// text to MessageVM.
        /// </summary>
        public void ShowConfirm(MessageResponse response, Action yesAction, Action noAction, Action closeAction,
            string yesLabel = null, string noLabel = null)
        {
            if (IsEnabled == false)
            {
                return;
            }

            MessageVM.PrepareConfirm(response, yesAction, noAction, closeAction, yesLabel, noLabel);
            PopupContent = MessageVM.View;
            IsShowPopup = true;

            IsEnabled = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view">IShellView</param>
        /// <param name="compositionContainer">CompositionContainer</param>
        /// <param name="eventAggregator">IEventAggregator</param>
        [ImportingConstructor]
        public ShellViewModel(IShellView view, CompositionContainer compositionContainer, IEventAggregator eventAggregator,
            Lazy<IShellService> shellService)
        {
            // Links the view back to this instance before anything else touches it.
            View = view;
            View.ViewModel = this;

            ShellContainer = compositionContainer;
            EventAggregator = eventAggregator;
            ShellService = shellService;

            ShutDownCommand = new CommandHandler<object, object>(OnShutdownAction);
            DataSourceViewChangedCommand = new CommandHandler<object, object>(DataSourceViewChangedAction);
            ChangeLocaleCommand = new CommandHandler<object, object>(ChangeLocaleAction);
            SetupCommand = new CommandHandler<object, object>(SetupCommandAction);
            AboutCommand = new CommandHandler<object, object>(AboutCommandAction);
            MouseDownCommand = new CommandHandler<object, object>(MouseDownCommandAction);
            PdfCommand = new CommandHandler<object, object>(PdfCommandAction);

            // Each key maps to one handler, and the payload type must match the one registered.
            // Several handlers ignore their bool payload and use the message only as a trigger.
            Mediator.Instance.RegisterHandler<string>("NOTIFY_SHOW_BUSY", NotifyShowBusyAction);
            Mediator.Instance.RegisterHandler<bool>("NOTIFY_HIDE_BUSY", NotifyHideBusyAction);
            Mediator.Instance.RegisterHandler<string>("NOTIFY_SHOW_MSG", NotifyShowMsgAction);
            Mediator.Instance.RegisterHandler<bool>("NOTIFY_NEW_CARD", NotifyNewCardAction);
            Mediator.Instance.RegisterHandler<bool>("NOTIFY_BC", NotifyBarcodeAction);
            Mediator.Instance.RegisterHandler<bool>("NOTIFY_MRZ", NotifyMrzAction);

            Mediator.Instance.RegisterHandler<bool>("NOTIFY_SERVICE_STATUS", NotifyServiceStatusAction);

            Mediator.Instance.RegisterHandler<bool>("NOTIFY_SERVICE_URI", NotifyServiceUriAction);

            // Matches the culture whose code equals the current UI culture name, for example
            // "en-US", using the default string Equals, which is case-sensitive. If nothing
            // matches, CurrentCulture stays null.
            CultureBean defaultCulture = LocaleManager.DefaultCultureCollection.FirstOrDefault(culture => culture.CultureCode.Equals(Thread.CurrentThread.CurrentUICulture.Name));
            if (defaultCulture != null)
            {
                CurrentCulture = defaultCulture;
            }
        }

        private void NotifyServiceUriAction(bool showUri)
        {
            IsShowServiceUri = showUri;
        }

        /// <summary>
        /// async void, because the Mediator needs a void handler. CheckServiceStatus catches its
        /// own errors, so nothing escapes here.
        /// </summary>
        private async void NotifyServiceStatusAction(bool obj)
        {
            await CheckServiceStatus();
        }

        /// <summary>
        /// Marks the chip view model as no longer the shown view and registers MRZ commands before
        /// swapping MainContent. NotifyBarcodeAction below follows the same steps for the barcode
        /// view.
        /// </summary>
        private void NotifyMrzAction(bool obj)
        {
            ChipDataVM.IsOtherControlLoaded = true;
            IsMrzChecked = true;

            MRZDataVM.RegisterCommands();

            MainContent = MRZDataVM.View as UserControl;
        }

        private void NotifyBarcodeAction(bool obj)
        {
            ChipDataVM.IsOtherControlLoaded = true;
            IsBarcodeChecked = true;

            BarcodeDataVM.RegisterCommands();

            MainContent = BarcodeDataVM.View as UserControl;
        }

        /// <summary>
        /// Clears the barcode and MRZ data and marks the chip view as shown again. Chip preparation
        /// is awaited, and MainContent is then set through the view's dispatcher, so the assignment
        /// runs on the UI thread whatever thread the await resumes on.
        /// </summary>
        private async void NotifyNewCardAction(bool newCardInserted)
        {
            //TO  Cleanup All View
            ChipDataVM.IsOtherControlLoaded = false;

            IsDefaultChecked = true;

            BarcodeDataVM.ResetData();
            BarcodeDataVM.PrepareViewModel();
            MRZDataVM.ResetData();
            MRZDataVM.PrepareViewModel();

            await ChipDataVM.PrepareViewModel();

            await ViewDispatcher.BeginInvoke(new Action(() =>
            {
                MainContent = ChipDataVM.View as UserControl;
            }));
        }

        /// <summary>
        /// Hides any open message first, so the busy indicator and a message never show together.
        /// NotifyShowMsgAction below does the reverse.
        /// </summary>
        private void NotifyShowBusyAction(string msg)
        {
            HidePopupMessage();
            ShowBusyIndicator(msg);
        }

        private void NotifyHideBusyAction(bool status)
        {
            HideBusyIndicator();
        }

        private void NotifyShowMsgAction(string msg)
        {
            HideBusyIndicator();
            ShowPopupMessage(msg);
        }

        /// <summary>
        /// The command parameter picks the view by exact, case-sensitive string: "CHIP", "BARCODE"
        /// or "MRZ". A null, empty, non-string or other value leaves the current view unchanged.
        /// </summary>
        private void DataSourceViewChangedAction(object obj)
        {
            string state = obj as string;

            if (!string.IsNullOrEmpty(state))
            {
                switch (state)
                {
                    case "CHIP":
                        ChipDataVM.RegisterCommands();
                        MainContent = ChipDataVM.View as UserControl;
                        break;

                    case "BARCODE":
                        BarcodeDataVM.RegisterCommands();
                        MainContent = BarcodeDataVM.View as UserControl;
                        break;

                    case "MRZ":
                        MRZDataVM.RegisterCommands();
                        MainContent = MRZDataVM.View as UserControl;
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the language popup. Closing goes through the same handler as the popup's own
        /// OnClosed event, which disposes the view model. The next open then builds a new one
        /// through the getter, which subscribes again. Exceptions are only written to the console.
        /// </summary>
        private void ChangeLocaleAction(object obj)
        {
            try
            {
                if (IsShowLanguage)
                {
                    LanguageSelectionVM_OnClosed(_languageSelectionVM, EventArgs.Empty);
                }
                else
                {
                    PopupConfig = LanguageSelectionVM.View as UserControl;
                    IsShowLanguage = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Subscribes to both wizard outcomes before showing it. Whichever handler runs detaches
        /// both, so opening the wizard again does not stack handlers.
        /// </summary>
        private void SetupCommandAction(object obj)
        {
            try
            {
                SetupManager.Instance.OnSetupDone += Instance_OnSetupDone;
                SetupManager.Instance.OnWizardClosed += Instance_OnWizardClosed;

                SetupManager.Instance.ShowSetupWizard(ShellContainer, false);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Wired to RefreshCommand in OnRegisterCommands. It disables the navigation and export
        /// commands by name, then clears all three data sets before the chip view starts reading,
        /// so stale data never mixes with the new read.
        /// </summary>
        private void RefreshDataView(object obj)
        {
            CommandHelper.Instance.DisableCommand("BackCommand");
            CommandHelper.Instance.DisableCommand("NextCommand");
            CommandHelper.Instance.DisableCommand("RefreshCommand");
            CommandHelper.Instance.DisableCommand("ExportCommand");

            ChipDataVM.ResetData();
            BarcodeDataVM.ResetData();
            MRZDataVM.ResetData();

            ChipDataVM.StartReading();

            BarcodeDataVM.PrepareViewModel();
            MRZDataVM.PrepareViewModel();
        }

        /// <summary>
        /// The wizard was closed without finishing setup. It only detaches both handlers and closes
        /// the wizard, and leaves the view models as they are.
        /// </summary>
        private void Instance_OnWizardClosed(object sender, EventArgs e)
        {
            try
            {
                SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
                SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;

                SetupManager.Close();
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when setup devices.", ex, "Instance_OnWizardClosed");
            }
        }

        /// <summary>
        /// Runs when setup finishes. It brings another window to the front, detaches both handlers,
        /// closes the wizard and then prepares all three data view models again. The chip
        /// preparation is awaited last, and any failure is logged, not rethrown, since this is
        /// async void.
        /// </summary>
        private async void Instance_OnSetupDone(object sender, EventArgs e)
        {
            #region Ignore this

            try
            {
                ViewManager.ActivateOtherWindow();

                SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
                SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;

                SetupManager.Close();

                BarcodeDataVM.PrepareViewModel();
                MRZDataVM.PrepareViewModel();

                await ChipDataVM.PrepareViewModel();
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when done setup devices completed.", ex, "Instance_OnSetupDone");
            }

            #endregion Ignore this
        }

        /// <summary>
        /// Toggles the about popup the same way ChangeLocaleAction toggles the language popup.
        /// CloseAboutWindow disposes the view model, so each open gets a new one.
        /// </summary>
        private void AboutCommandAction(object obj)
        {
            try
            {
                if (IsShowAbout)
                {
                    CloseAboutWindow();
                }
                else
                {
                    PopupAbout = AboutVM.View as UserControl;
                    IsShowAbout = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Clicking elsewhere closes any open language or about popup. It checks the backing
        /// fields, not the getters, because the getters would create and subscribe a new view model
        /// just to close it.
        /// </summary>
        private void MouseDownCommandAction(object obj)
        {
            if (IsShowLanguage && _languageSelectionVM != null)
            {
                LanguageSelectionVM_OnClosed(_languageSelectionVM, EventArgs.Empty);
            }

            if (IsShowAbout && _aboutVM != null)
            {
                CloseAboutWindow();
            }
        }

        /// <summary>
        /// The file is expected in the same folder as the executing assembly. A missing file or a
        /// failed start is logged, not shown to the user.
        /// </summary>
        private void PdfCommandAction(object obj)
        {
            try
            {
                //load pdf
                string exeFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(exeFolder, "api_documentation.pdf");

                Log.Info("PDF File: " + path, "PdfCommandAction");

                Process.Start(path);
            }
            catch (Exception ex)
            {
                Log.Error("Error: ", ex, "PdfCommandAction");
            }
        }

        #region ViewModel

        /// <summary>
        /// The three data view models are built on first access and kept for the shell's lifetime.
        /// Nothing here sets them back to null.
        /// </summary>
        private ChipDataViewModel _chipDataVM;

        public ChipDataViewModel ChipDataVM
        {
            get
            {
                if (_chipDataVM == null)
                {
                    _chipDataVM = CompositeContainer.GetExportedInstance<ChipDataViewModel>(ShellContainer);
                }

                return _chipDataVM;
            }
        }

        private MRZDataViewModel _mrzDataVM;

        public MRZDataViewModel MRZDataVM
        {
            get
            {
                if (_mrzDataVM == null)
                {
                    _mrzDataVM = CompositeContainer.GetExportedInstance<MRZDataViewModel>(ShellContainer);
                }

                return _mrzDataVM;
            }
        }

        private BarcodeDataViewModel _barcodeDataVM;

        public BarcodeDataViewModel BarcodeDataVM
        {
            get
            {
                if (_barcodeDataVM == null)
                {
                    _barcodeDataVM = CompositeContainer.GetExportedInstance<BarcodeDataViewModel>(ShellContainer);
                }

                return _barcodeDataVM;
            }
        }

        private LanguageSelectionViewModel _languageSelectionVM;
        
        /// <summary>
        /// Subscribes to the language events only when the instance is created.
        /// LanguageSelectionVM_OnClosed removes the same two handlers before releasing it.
        /// </summary>
        public LanguageSelectionViewModel LanguageSelectionVM
        {
            get
            {
                if (_languageSelectionVM == null)
                {
                    _languageSelectionVM = CompositeContainer.GetExportedInstance<LanguageSelectionViewModel>(ShellContainer);
                    _languageSelectionVM.OnLanguageChanged += LanguageSelectionVM_OnLanguageChanged;
                    _languageSelectionVM.OnClosed += LanguageSelectionVM_OnClosed;
                }

                return _languageSelectionVM;
            }
        }

        /// <summary>
        /// Stores the new culture, then re-formats the chip details and re-localizes each data
        /// view's popup text. Calling the getters here creates any data view model not yet built.
        /// Errors are logged so a failed refresh does not break the language switch.
        /// </summary>
        private void LanguageSelectionVM_OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            CurrentCulture = e.CurrentCulture;

            try
            {
                if (ChipDataVM != null && ChipDataVM.ChipDetails != null)
                {
                    ChipDataVM.ChipDetails.RefreshFormattedProperty();
                }

                if (ChipDataVM != null)
                {
                    ChipDataVM.ReLocalizePopupMessage();

                }

                if (BarcodeDataVM != null)
                {
                    BarcodeDataVM.ReLocalizePopupMessage();
                }

                if (MRZDataVM != null)
                {
                    MRZDataVM.ReLocalizePopupMessage();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error: ", ex, "LanguageSelectionVM_OnLanguageChanged");
            }
        }

        /// <summary>
        /// Also called directly from ChangeLocaleAction, MouseDownCommandAction and
        /// OnShutdownAction. The null check keeps a second call harmless. Handlers are detached
        /// before Dispose, and the field is cleared, so the getter creates a new instance next
        /// time.
        /// </summary>
        private void LanguageSelectionVM_OnClosed(object sender, EventArgs e)
        {
            PopupConfig = null;
            IsShowLanguage = false;

            if (_languageSelectionVM != null)
            {
                _languageSelectionVM.OnLanguageChanged -= LanguageSelectionVM_OnLanguageChanged;
                _languageSelectionVM.OnClosed -= LanguageSelectionVM_OnClosed;

                _languageSelectionVM.Dispose();
                _languageSelectionVM = null;
            }

            IsEnabled = true;
        }

        private AboutViewModel _aboutVM;

        public AboutViewModel AboutVM
        {
            get
            {
                if (_aboutVM == null)
                {
                    _aboutVM = CompositeContainer.GetExportedInstance<AboutViewModel>(ShellContainer);
                }

                return _aboutVM;
            }
        }

        private MessageViewModel _messageVM;

        /// <summary>
        /// Subscribes to OnClosed on creation. MessageVM_OnClosed detaches it and drops the
        /// instance.
        /// </summary>
        public MessageViewModel MessageVM
        {
            get
            {
                if (_messageVM == null)
                {
                    _messageVM = CompositeContainer.GetExportedInstance<MessageViewModel>(ShellContainer);
                    _messageVM.OnClosed += MessageVM_OnClosed;
                }

                return _messageVM;
            }
        }

        /// <summary>
        /// Clears the popup and drops the message view model, so the next ShowMessage or
        /// ShowConfirm gets a fresh one through the getter. Setting IsEnabled reopens the gate
        /// those methods check.
        /// </summary>
        private void MessageVM_OnClosed(object sender, EventArgs e)
        {
            PopupContent = null;
            IsShowPopup = false;

            if (_messageVM != null)
            {
                _messageVM.OnClosed -= MessageVM_OnClosed;
                _messageVM = null;
            }

            IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Reads the registry on a thread-pool thread. If the status value is missing,
        /// IsServiceEnabled is left unchanged. If the value converts to SERVICE_ENABLED, the port
        /// must be all digits: "8080" starts the service on port 8080, while "80a" or "-1" leaves
        /// it stopped. A status value too large for a byte, or a digit string too large for an int,
        /// throws OverflowException, which is logged. The finally block sets ServiceUri in every
        /// case, even after a failure.
        /// </summary>
        private async Task CheckServiceStatus()
        {
            await Task.Run(() =>
            {
                try
                {
                    //check service status
                    object result = RegistryUtility.ReadRegistryKey(
                        RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_STATUS);

                    if (result != null)
                    {
                        bool isServiceEnabled = Convert.ToByte(result) == RegistryConstants.SERVICE_ENABLED;
                        if (isServiceEnabled)
                        {
                            //get service port number
                            object portResult = RegistryUtility.ReadRegistryKey(
                            RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT);

                            if (portResult != null)
                            {
                                if (Regex.IsMatch(portResult.ToString(), @"^\d+$"))
                                {
                                    int port = int.Parse(portResult.ToString(), CultureInfo.InvariantCulture);
                                    ServiceHelper.Instance.Port = port;
                                    ServiceHelper.Instance.StartService();

                                    IsServiceEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            IsServiceEnabled = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("There was an error when initialize Wizard Language selection.", ex, "CheckServiceStatus");
                }
                finally
                {
                    ServiceUri = ServiceHelper.Instance.ServiceEndpoint + "/getdetails";
                }
            });
        }

        /// <summary>
        /// Same release pattern as the language popup: clear the content, dispose and drop the view
        /// model, then set IsEnabled again.
        /// </summary>
        private void CloseAboutWindow()
        {
            PopupAbout = null;
            IsShowAbout = false;

            if (_aboutVM != null)
            {
                _aboutVM.Dispose();
                _aboutVM = null;
            }
            IsEnabled = true;
        }

        #region command actions
        /// <summary>
        /// Handles the close request and asks for confirmation. The flag check stops a second
        /// confirm while one is pending. An open language popup is closed first, because its close
        /// handler sets IsEnabled and lets the confirm show. Yes calls the ShutdownEventArgs
        /// overload and leaves the flag true, so OnClosing will not raise shutdown a second time.
        /// No and a plain close clear the flag.
        /// </summary>
        private void OnShutdownAction(object obj)
        {
            if (_isShutdownAttempt)
            {
                return;
            }

            if (IsShowLanguage && _languageSelectionVM != null)
            {
                LanguageSelectionVM_OnClosed(_languageSelectionVM, EventArgs.Empty);
            }

            // Set only when the confirm can show. While another popup is open ShowConfirm shows
            // nothing, and the flag stays false so that a later request asks again.
            _isShutdownAttempt = IsEnabled;

            string msg = TranslationManager.Instance.Translate("ConfirmShutdownMsg", Mode.SentenceCase);

            MessageResponse response = new MessageResponse();
            response.Message = msg;

            ShowConfirm(response, () =>
            {
                OnShutdownAction(new ShutdownEventArgs()
                {
                    ExitCode = 0
                });
            }, () =>
            {
                _isShutdownAttempt = false;
            }, () =>
            {
                _isShutdownAttempt = false;
            },
                TranslationManager.Instance.Translate("Yes", Mode.SentenceCase),
                TranslationManager.Instance.Translate("No", Mode.SentenceCase)
                );
        }

        /// <summary>
        /// Raises the shutdown event with the given exit code. Without subscribers nothing happens.
        /// </summary>
        private void OnShutdownAction(ShutdownEventArgs e)
        {
            if (this.shutDownApp != null)
            {
                this.shutDownApp(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Order matters. Barcode and MRZ are prepared and the chip view is shown on the
        /// dispatcher. Then the service settings are applied in the background, and chip reading
        /// starts only after that has finished.
        /// </summary>
        public override async void OnLoad()
        {
            await ViewDispatcher.BeginInvoke(new Action(() =>
            {
                BarcodeDataVM.PrepareViewModel();
                MRZDataVM.PrepareViewModel();
                MainContent = ChipDataVM.View as UserControl;
            }));

            await CheckServiceStatus();

            ChipDataVM.StartReading();
        }

        /// <summary>
        /// Shows a splash while each data view removes itself. When no confirmed shutdown came
        /// first, the shutdown event is raised on a background task that is not awaited, so the
        /// finally block closes the splash without waiting for the subscribers.
        /// </summary>
        public override void OnClosing()
        {
            try
            {
                Splasher.SplashWindow = new SplashWindow();
                Splasher.ShowSplash();
                MessageListener.Instance.ReceiveMessage(TranslationManager.Instance.Translate("ClosingAppWait", Mode.SentenceCase));

                ChipDataVM.OnRemoveView();
                BarcodeDataVM.OnRemoveView();
                MRZDataVM.OnRemoveView();

                if (_isShutdownAttempt == false)
                {
                    Task.Run(() =>
                    {
                        if (shutDownApp != null)
                        {
                            this.shutDownApp(this, new ShutdownEventArgs()
                            {
                                ExitCode = 0
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to close appliaction properly.", ex, "OnClosing");
            }
            finally
            {
                Splasher.CloseSplash();
            }
        }

        #region Overrides

        /// <summary>
        /// Registers the bottom-bar commands by name. Only CloseCommand gets true as its third
        /// argument, and only RefreshCommand and CloseCommand get a handler here. Only the chip
        /// view's commands are registered, matching the chip view shown at load.
        /// </summary>
        public override void OnRegisterCommands()
        {
            base.OnRegisterCommands();

            #region Commands handler on Bottom curtain

            CommandHelper.Instance.RegisterCommand("NextCommand", null, false);
            CommandHelper.Instance.RegisterCommand("BackCommand", null, false);
            CommandHelper.Instance.RegisterCommand("RefreshCommand", RefreshDataView, false);
            CommandHelper.Instance.RegisterCommand("ExportCommand", null, false);
            CommandHelper.Instance.RegisterCommand("CloseCommand", OnShutdownAction, true);
            CommandHelper.Instance.RegisterCommand("VerifyFinCommand", null, false);

            #endregion Commands handler on Bottom curtain

            ChipDataVM.RegisterCommands();
        }

        /// <summary>
        /// Removes the same names registered in OnRegisterCommands. It also unregisters the barcode
        /// and MRZ commands, which may have been registered later when those views were shown.
        /// </summary>
        public override void OnUnRegisterCommands()
        {
            base.OnUnRegisterCommands();

            #region UnRegister Commands handler on Bottom curtain

            CommandHelper.Instance.UnRegisterCommand("NextCommand");
            CommandHelper.Instance.UnRegisterCommand("BackCommand");
            CommandHelper.Instance.UnRegisterCommand("RefreshCommand");
            CommandHelper.Instance.UnRegisterCommand("ExportCommand");
            CommandHelper.Instance.UnRegisterCommand("CloseCommand");
            CommandHelper.Instance.UnRegisterCommand("VerifyFinCommand");

            #endregion UnRegister Commands handler on Bottom curtain

            ChipDataVM.UnRegisterCommands();
            BarcodeDataVM.UnRegisterCommands();
            MRZDataVM.UnRegisterCommands();
        }

        #endregion Overrides
    }
}

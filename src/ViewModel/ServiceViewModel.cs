/*
 * Backs the service settings view. When the view loads it reads the saved port and service status
 * from the registry. A single command then turns the service on or off inside a background task.
 * Starting checks that the port is free through ServiceHelper, unless the port equals the one read
 * at load, then saves the port, starts the service, records the status and notifies colleagues
 * through the Mediator; stopping does the reverse. IsPortReadonly is set from IsServiceEnabled
 * after every load and every command, so the port field is locked while the service runs.
 */
using DeviceLib;
using NIDV.Infrastructure.Globals;
using NIDV.View;
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.ShellService.Mediators;
using TigerApp.Utility;
using TigerApp.Utility.Extensions;
using TigerApp.Utility.WinRegistry;
using WcfService;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ServiceViewModel : ViewModelBase
    {
        #region :: Variables ::      

        /// <summary>
        /// Default port, kept when the registry holds no all-digit port value.
        /// </summary>
        int _port = 8080;
        private OptimizedObservableCollection<CultureBean> _cultureCollection;
        private bool _isServiceEnabled;
        /// <summary>
        /// Port read from the registry in OnLoad; it stays null until a valid value is read, and it
        /// lets a start on that same port skip the availability check and the registry write.
        /// </summary>
        int? _cachedPort;
        bool _isPortReadonly;

        #endregion

        #region :: Properties ::

        /// <summary>
        /// Gets or sets Culture collection value.
        /// </summary>
        public OptimizedObservableCollection<CultureBean> CultureCollection
        {
            get { return _cultureCollection; }
            set
            {
                _cultureCollection = value;
                OnPropertyChanged(() => CultureCollection);
            }
        }

        /// <summary>
        /// Gets or sets Port value.
        /// </summary>
        public Int32 Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged(() => Port);
            }
        }

        /// <summary>
        /// Gets or sets IsServiceEnabled value.
        /// </summary>
        public Boolean IsServiceEnabled
        {
            get
            {
                return _isServiceEnabled;
            }
            set
            {
                _isServiceEnabled = value;
                OnPropertyChanged(() => IsServiceEnabled);
            }
        }

        public Boolean IsPortReadonly
        {
            get { return _isPortReadonly; }
            set { _isPortReadonly = value; OnPropertyChanged(() => IsPortReadonly); }
        }

        /// <summary>
        /// Gets as StartServiceCommand value.
        /// </summary>
        public CommandHandler<Object, Object> StartServiceCommand { get; private set; }
        #endregion

        #region :: Delegates/Events ::
        public event EventHandler OnClosed;

        public event EventHandler<LanguageChangedEventArgs> OnLanguageChanged;
        #endregion

        #region :: Constructors ::

        /// <summary>
        /// Intializes a new instance of the <see cref="ServiceViewModel"/>
        /// </summary>
        [ImportingConstructor]
        public ServiceViewModel(IServiceView view)
        {
            this.View = view;
            this.View.ViewModel = this;
            // The command parameter must be a boxed bool: true starts the service, false stops it.
            StartServiceCommand = new CommandHandler<object, object>(StartServiceCommandAction);
        }

        #endregion

        #region :: Methods ::

        /// <summary>
        /// Unchecks every culture, then checks the one whose code matches exactly; if none matches,
        /// First throws InvalidOperationException after all entries are already unchecked.
        /// </summary>
        private void SetCulture(string cultureCode)
        {
            foreach (CultureBean culture in CultureCollection)
            {
                culture.IsChecked = false;
            }
            CultureCollection.First(culture => culture.CultureCode.Equals(cultureCode)).IsChecked = true;
        }

        /// <summary>
        /// The whole start/stop sequence runs on a thread-pool thread through Task.Run, so the
        /// property notifications and Mediator messages below are raised from that thread. Any
        /// exception, including an InvalidCastException from a non-bool parameter, is logged and
        /// not rethrown.
        /// </summary>
        private async void StartServiceCommandAction(object e)
        {
            await Task.Run(() =>
            {
                try
                {
                    var isStart = (bool)e;
                    if (isStart)
                    {
                        // Same port as stored at load, e.g. 8080 read and 8080 entered: the
                        // service starts directly, without probing the port or rewriting the port
                        // key.
                        if (_cachedPort.HasValue && _cachedPort.Value == Port)
                        {
                            StartService();
                            return;
                        }

                        var serReturnPort = ServiceHelper.GetAvailablePorts(Port);
                        // On -1 the NoPortAvailable message is shown, and unless Port is itself -1
                        // the next check also runs, so the service is stopped and PortNotAvailable
                        // is shown as well.
                        if (serReturnPort == -1)
                        {
                            string errorMsg = TigerApp.Localization.Language.TranslationManager.Instance.Translate("NoPortAvailable", new System.Globalization.CultureInfo(LocaleManager.CurrentCulture), TigerApp.Localization.Language.Mode.Deploy);
                            Mediator.Instance.NotifyColleagues("NOTIFY_SHOW_MSG", errorMsg);
                        }
                        // Any result other than the requested port means that port cannot be used;
                        // e.g. Port 8080 and result 8081 stop the service, and the message is
                        // formatted with 8080.
                        if (serReturnPort != Port)
                        {
                            StopService();
                            string msg = String.Format(TigerApp.Localization.Language.TranslationManager.Instance.Translate("PortNotAvailable", new System.Globalization.CultureInfo(LocaleManager.CurrentCulture), TigerApp.Localization.Language.Mode.Deploy), Port);
                            Mediator.Instance.NotifyColleagues("NOTIFY_SHOW_MSG", msg);
                            return;
                        }

                        // The service starts only if the port was saved; a false result leaves the
                        // service state unchanged and shows no message.
                        bool serPortWriteResult = RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT, Port);
                        if (serPortWriteResult)
                        {
                            StartService();
                        }
                    }
                    else
                    {
                        StopService();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("There was an error when changing culture.", ex, "StartServiceCommandAction");
                }
                finally
                {
                    // Runs after success, failure and early return alike, so the port lock always
                    // matches the resulting service state.
                    IsPortReadonly = IsServiceEnabled;
                }
            });
        }

        /// <summary>
        /// The port is handed to ServiceHelper before it starts. The status key and
        /// NOTIFY_SERVICE_STATUS are updated only after StartService returns without throwing.
        /// </summary>
        private void StartService()
        {
            ServiceHelper.Instance.Port = Port;
            ServiceHelper.Instance.StartService();
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_STATUS, RegistryConstants.SERVICE_ENABLED);
            IsServiceEnabled = true;
            Mediator.Instance.NotifyColleagues("NOTIFY_SERVICE_STATUS", true);
        }
        private void StopService()
        {
            ServiceHelper.Instance.StopService();
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_STATUS, RegistryConstants.SERVICE_DISABLED);
            IsServiceEnabled = false;
            Mediator.Instance.NotifyColleagues("NOTIFY_SERVICE_STATUS", false);
        }
        #region IView Members
        public override void OnLoad()
        {
            try
            {
                // A port is accepted only when its text is all digits: "8080" gives 8080, while
                // "80a" or "-1" keeps the current Port.
                var data = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT);
                if (data != null)
                {
                    if (Regex.IsMatch(data.ToString(), @"^\d+$"))
                    {
                        // A digit string too large for Int32 passes the pattern but throws
                        // OverflowException here; that is logged, and the status read below is
                        // skipped.
                        Port = int.Parse(data.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        _cachedPort = Port;
                    }
                }

                var isServiceStarted = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_STATUS);
                if (isServiceStarted != null)
                {
                    // The stored status is converted to a byte and compared with SERVICE_ENABLED,
                    // and any other value means disabled. A missing key leaves IsServiceEnabled as
                    // it was.
                    IsServiceEnabled = (Convert.ToByte(isServiceStarted) == RegistryConstants.SERVICE_ENABLED);
                }
            }
            catch (Exception ex)
            {
                Log.Error("There was an error when initialize Wizard Language selection.", ex, "OnLoad");

            }
            finally
            {
                // Locks the port field while the service is reported as running, even when reading
                // the registry failed.
                IsPortReadonly = IsServiceEnabled;
            }
        }

        public override void OnClosing()
        {
            Dispose();
        }
        #endregion

        #endregion
    }
}

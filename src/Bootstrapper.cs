/*
 * Prism MEF bootstrapper that builds the composition container, checks for an application update,
 * runs the setup wizard and then shows the shell. Run calls the Prism base and then
 * InitializingApp, which shows the splash screen and either shuts down because an installer
 * started or waits for the wizard. The wizard raises one of two events. Setup done shows the shell
 * window, which is created lazily from the container. Wizard closed leads to
 * Application_OnShutdown. Application_OnShutdown is also wired to the shell view model, stops the
 * shared services and ends the application.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Net;
using System.Reflection;
using System.Windows;
using NIDV.Infrastructure.Events;
using TigerApp.AutoUpdate;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.ShellService;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.ShellService.Observers;
using TigerApp.Utility.Tasks;
using TigerApp.Utility.Threads;
using Prism.Mef;

namespace NIDV
{
    public class Bootstrapper : MefBootstrapper
    {
        private NIDV.ViewModel.DeviceViewModel _deviceVM;
        private NIDV.ViewModel.ShellViewModel _shellViewModel;

        /// <summary>
        /// No shell is returned to Prism; the shell window is created from ShellViewModel and shown
        /// only after the setup wizard reports success.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            return null;
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Registers the container as an export of itself so composed parts can import it.
            AttributedModelServices.ComposeExportedValue(Container, Container);
        }

        protected override void ConfigureAggregateCatalog()
        {
            base.ConfigureAggregateCatalog();
            // Parts are discovered in this assembly and in the assembly that defines
            // IShellService.
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));
            AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(IShellService).Assembly));
        }

        /// <summary>
        /// We override the run to set the shutdown mode of the application to be explicit.
        /// </summary>
        /// <param name="runWithDefaultConfiguration"></param>
        public override void Run(bool runWithDefaultConfiguration)
        {
            // With explicit shutdown, closing the splash or wizard windows does not end the
            // application; it ends only through the Shutdown calls in InitializingApp and
            // Application_OnShutdown.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            base.Run(runWithDefaultConfiguration);

            // Called after base.Run so the container is already configured when the wizard
            // receives it.
            InitializingApp();
        }

        private void InitializingApp()
        {
            TigerApp.WpfControls.Helper.Splasher.SplashWindow = new Splash.SplashWindow();
            TigerApp.WpfControls.Helper.Splasher.ShowSplash();

            TigerApp.WpfControls.Helper.MessageListener.Instance.ReceiveMessage(TranslationManager.Instance.Translate("CheckingAppUpdate"));
            // True means an update installer was started, so this instance shuts down instead of
            // continuing startup.
            if (StartupProcessing())
            {
                Log.Debug("Shutting down shell after install started.", "InitializingApp");
                Application.Current.Shutdown(0);
                return;
            }

            TigerApp.WpfControls.Helper.MessageListener.Instance.ReceiveMessage(TranslationManager.Instance.Translate("SplashInitDevices"));
            // Both handlers are attached before the wizard is shown so neither event can be
            // missed.
            NIDV.Manager.SetupManager.Instance.OnSetupDone += Instance_OnSetupDone;
            NIDV.Manager.SetupManager.Instance.OnWizardClosed += Instance_OnWizardClosed;
            NIDV.Manager.SetupManager.Instance.ShowSetupWizard(Container, true);
        }

        void Instance_OnWizardClosed(object sender, EventArgs e)
        {
            // Both handlers are removed in either path, so whichever event fires first detaches
            // the other and neither handler runs twice.
            NIDV.Manager.SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            NIDV.Manager.SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;

            NIDV.Manager.SetupManager.Close();

            // Closing the wizard without finishing setup goes through the full shutdown sequence
            // with exit code 0.
            Application_OnShutdown(this, new ShutdownEventArgs { ExitCode = 0 });
        }

        private async void Instance_OnSetupDone(object sender, EventArgs e)
        {
            NIDV.Manager.SetupManager.Instance.OnWizardClosed -= Instance_OnWizardClosed;
            NIDV.Manager.SetupManager.Instance.OnSetupDone -= Instance_OnSetupDone;
            NIDV.Manager.SetupManager.Close();

            // Reading ShellViewModel here creates the view model on first use and hooks its
            // shutdown event; the splash screen closes only after the shell window has been shown.
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ((System.Windows.Window)ShellViewModel.View).Show();
                }));

            // close Splash screen
            TigerApp.WpfControls.Helper.Splasher.CloseSplash();
        }


        /// <summary>
        /// Returns true only when an update is found and its install has started. A timeout or web
        /// error is logged as a warning, and any other error is logged as an error; each of these
        /// returns false so startup continues.
        /// </summary>
        public static bool RunAutoUpdate(string version, string updateUrl)
        {
            var autoUpdater = new AutoUpdate(version);
            var installFound = false;
            var success = false;

            try
            {
                Log.Debug("Update URL: " + updateUrl, "RunAutoUpdate");
                installFound = autoUpdater.UpdateAvailable(updateUrl);
            }
            catch (TimeoutException ex)
            {
                Log.Warn("Connection timed out.\n", ex, "RunAutoUpdate");
                return success;
            }
            catch (WebException ex)
            {
                Log.Warn("Known error, when server not found.\n", ex, "RunAutoUpdate");
                return success;
            }
            catch (Exception ex)
            {
                Log.Error("There was an error checking for application update.", ex, "RunAutoUpdate");
                return success;
            }

            if (installFound)
            {
                Log.Debug("Update found.", "RunAutoUpdate");
                autoUpdater.Update();
                if (autoUpdater.IsInstallStarted)
                {
                    Log.Debug("Update installed successfully.", "RunAutoUpdate");
                    success = true;
                }
            }
            return success;
        }

        public static bool StartupProcessing()
        {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            NIDV.Infrastructure.Globals.Assembly.EXE_VERSION = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Revision);

            return RunAutoUpdate(NIDV.Infrastructure.Globals.Assembly.EXE_VERSION, NIDV.Infrastructure.Globals.Assembly.UPDATE_URL);
        }

        public NIDV.ViewModel.DeviceViewModel DeviceVM
        {
            get
            {
                // Resolved from the container on first access and cached afterwards.
                if (_deviceVM == null)
                {
                    _deviceVM = CompositeContainer.GetExportedInstance<NIDV.ViewModel.DeviceViewModel>(Container);
                }
                return _deviceVM;
            }
        }

        public NIDV.ViewModel.ShellViewModel ShellViewModel
        {
            get
            {
                if (_shellViewModel == null)
                {
                    _shellViewModel = CompositeContainer.GetExportedInstance<NIDV.ViewModel.ShellViewModel>(Container);
                    // The shutdown subscription is made once, when the instance is created, and is
                    // removed again in OnCloseShellViewModel.
                    _shellViewModel.OnShutDownApp += Application_OnShutdown;
                }
                return _shellViewModel;
            }
        }

        private void OnCloseShellViewModel()
        {
            try
            {
                if (_shellViewModel != null)
                {
                    // Closes the shell window, detaches the shutdown handler and clears the cache,
                    // so a later read of ShellViewModel would resolve a new instance.
                    var window = _shellViewModel.View as Window;
                    if (window != null)
                    {
                        window.Close();
                    }
                    _shellViewModel.OnShutDownApp -= Application_OnShutdown;
                    _shellViewModel = null;
                }
            }
            catch (Exception exception)
            {
                Log.Error("There was an error when closing Shell view.",exception, "OnCloseShellViewModel");
            }
        }

        void Application_OnShutdown(object sender, ShutdownEventArgs e)
        {
            try
            {
                // Background services are stopped before the UI is torn down.
                ObserverFactory.Shutdown();
                TaskHandler.Shutdown();
                ThreadHandler.Shutdown();
                CommandHelper.Destroy();

                WcfService.ServiceHelper.ShutdownService();

                // Invoke runs the window closing and Shutdown on the UI thread and waits for them
                // to finish, whichever thread raised the shutdown event.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnCloseShellViewModel();
                    Application.Current.Shutdown(e.ExitCode);
                });
            }
            catch (Exception exception)
            {
                Log.Error("There was an error when shutdown application.",exception, "Application_OnShutdown");
            }
        }
    }
}

/*
 * Starts the WPF application: it sets up logging, fonts, localization and the UI language, refuses
 * to run a second copy of the same executable, and then hands control to the Bootstrapper.
 * InitializeApp runs inside OnStartup before the Bootstrapper exists, so a false result stops
 * startup. The language must be set before the duplicate-instance check, because that check shows
 * a translated message. On exit, and on a failed start, the process is killed outright rather than
 * left to wind down.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.Localization.Fonts;
using TigerApp.Localization.Language;
using TigerApp.Logging;
using TigerApp.Utility.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TigerApp.Utility.WinRegistry;
using NIDV.Infrastructure.Globals;

namespace NIDV
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Sets the default desired frame rate of every Timeline animation to 10 frames per
            // second; any animation that sets its own rate keeps that rate.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 10 });

            if (!InitializeApp())
            {
                // Killing the process here ends it at once, so the Bootstrapper below is never
                // created when initialization fails.
                Process.GetCurrentProcess().Kill();
            }

            var b = new Bootstrapper();
            b.Run();
        }

        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Every exception reaching the dispatcher is logged and marked handled, so the UI
            // thread keeps running instead of ending the application.
            Log.Error("Unhandled exception on the UI thread.", e.Exception, "Dispatcher_UnhandledException");
            e.Handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Kill after the normal exit handling ends the process even if threads that would keep
            // it alive are still running.
            Process.GetCurrentProcess().Kill();
        }

        private bool InitializeApp()
        {
            // Logging is configured first so every later step can write to the log.
            LogHandler.SetupLogging(NIDV.Infrastructure.Globals.App.LOG_FILE, LogLevel.LogDebug);

            // Maps each culture name to the font family embedded in the NIDV.Infrastructure
            // assembly that renders that language.
            FontFamilyManager.Instance.SetFontFamily(new System.Collections.Generic.Dictionary<string, FontFamily>()
                                            {
                                            {@"en-US", new FontFamily(new Uri(@"pack://application:,,,/NIDV.Infrastructure;Component/"), "./Fonts/#Segoe UI")},
                                            {@"bn-BD", new FontFamily(new Uri(@"pack://application:,,,/NIDV.Infrastructure;Component/"), "./Fonts/#SolaimanLipi")}
                                            });

            LocaleManager.SetLocaleAssembly("NIDV.Infrastructure.Properties.Resources", System.Reflection.Assembly.Load("NIDV.Infrastructure"));
            LocaleManager.SetApplicationCultures(CultureNames.en_US, CultureNames.bn_BD);

            // The saved language choice is read from the registry; when no value is found, en-US
            // is used.
            var localeValue = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.LOCALE_KEY_NAME);
            if (localeValue != null)
            {
                LocaleManager.SetCurrentLanguage(localeValue.ToString());
            }
            else
            {
                LocaleManager.SetCurrentLanguage(@"en-US");
            }

            Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            ApplicationUtils.RunAsAdmin(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);

            // This check runs after the language is set so the warning box appears in the chosen
            // language.
            if (PriorProcess() != null)
            {
                MessageBox.Show(TranslationManager.Instance.Translate("AnotherInstanceRunning"),TranslationManager.Instance.Translate("NIDVerification"));
                return false;
            }
            return true;
        }

        static Process PriorProcess()
        {
            Process[] processesByName;

            try
            {
                var current = Process.GetCurrentProcess();
                processesByName = Process.GetProcessesByName(current.ProcessName);

                // A match must have a different process Id and the same executable path, so the
                // current process and programs that only share its name are ignored.
                if (processesByName != null && processesByName.Any())
                {
                    return processesByName.Where(p => (p.Id != current.Id) && (p.MainModule.FileName == current.MainModule.FileName)).FirstOrDefault();
                }
            }
            catch (Exception)
            { }
            // Null means no other instance was found, and it is also returned when any exception
            // occurs during the search.
            return null;
        }
    }
}

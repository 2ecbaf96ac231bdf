/*
 * Tests the start-up path and the two language pickers against live shared state. The update check
 * is run against a one-shot local HTTP server, and the version string is checked against the
 * assembly version. Each language test picks cultures through a view model's command. AssertChosen
 * then reads the thread culture, the registry value and the events recorded in _raised. It clears
 * that list so the next pick is judged on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NIDV.Infrastructure.Globals;
using NIDV.View;
using NIDV.ViewModel;
using TigerApp.Localization;
using TigerApp.Localization.Contracts;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.Extensions;
using TigerApp.Utility.WinRegistry;
using Xunit;

namespace NIDV.Tests
{
    /// <summary>
    /// The update check and version at start, and the two language pickers.
    /// </summary>
    public class StartupLanguageTests : TestBase, IDisposable
    {
        /// <summary>
        /// Bare views that only hold the view model, since each view model's constructor needs one.
        /// </summary>
        private class AboutView : IAboutView
        {
            public IViewModel ViewModel { get; set; }
        }

        private class WizardLanSelView : IWizardLanSelView
        {
            public IViewModel ViewModel { get; set; }
        }

        private class LanguageView : ILanguageSelectionView
        {
            public IViewModel ViewModel { get; set; }
        }

        private class MrzView : IMRZDataView
        {
            public IViewModel ViewModel { get; set; }
        }

        /// <summary>
        /// Records the view model's events in the order they fire, as "changed &lt;code&gt;" and
        /// "closed".
        /// </summary>
        private readonly List<string> _raised = new List<string>();

        public void Dispose()
        {
            // Sets English back after each test, because a pick changes the thread culture, which
            // outlives this instance.
            LocaleManager.SetCurrentLanguage(CultureNames.en_US);
        }

        [Fact]
        public async Task UpdateCheckFindsNoUpdateAndStartupGoesOn()
        {
            // Binding to port 0 lets the OS choose a free port, and the listener is stopped so
            // HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = string.Format("http://localhost:{0}/nidv/update.xml", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();

            var server = new HttpListener();
            server.Prefixes.Add(url.Replace("update.xml", string.Empty));
            server.Start();
            Task served = null;
            try
            {
                // Serves exactly one request on a worker thread, because GetContext blocks until a
                // client connects.
                served = Task.Run(() =>
                {
                    var context = server.GetContext();
                    var body = Encoding.UTF8.GetBytes("<update><version>1.0.0</version><url>setup.msi</url></update>");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                // The manifest reports 1.0.0, the same as the running version, so no update is
                // expected.
                Assert.False(Bootstrapper.RunAutoUpdate("1.0.0", url));
            }
            finally
            {
                // Closing in finally frees the port even when the assert throws, and it ends a
                // GetContext that is still waiting.
                server.Close();
            }
            // Fails when the manifest was never asked for.
            await served;
            // Nothing answers on the port any more.
            Assert.False(Bootstrapper.RunAutoUpdate("1.0.0", url));

            Assert.False(Bootstrapper.StartupProcessing());
            var version = typeof(Bootstrapper).Assembly.GetName().Version;
            Assert.Equal(string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Revision), Assembly.EXE_VERSION);
            var about = new AboutViewModel(new AboutView());
            about.OnLoad();
            Assert.Equal(Assembly.EXE_VERSION, about.Version);
        }

        [Fact]
        public void WizardLanguagePageAppliesSavesAndClosesForListedCultures()
        {
            // The list is set by hand in place of OnLoad; see Cultures.
            var vm = new WizardLanSelViewModel(new WizardLanSelView()) { CultureCollection = Cultures() };
            vm.OnLanguageChanged += (s, e) => _raised.Add("changed " + e.CurrentCulture.CultureCode);
            vm.OnClosed += (s, e) => _raised.Add("closed");

            // bn-BD is one of the two application cultures set in TestBase, so it is the listed
            // case.
            vm.CheckedLanguageCommand.Execute(new EventToCommandArgs { CommandParameter = CultureNames.bn_BD });
            AssertChosen(CultureNames.bn_BD, vm.CultureCollection, true);
            // fr-FR is not an application culture. The test expects the culture and the registry
            // to change anyway, but no event to fire.
            vm.CheckedLanguageCommand.Execute(new EventToCommandArgs { CommandParameter = "fr-FR" });
            AssertChosen("fr-FR", vm.CultureCollection, false);
        }

        [Fact]
        public void ShellLanguagePopupChangesLanguageAndDataViewPopupFollows()
        {
            var mrz = new MRZDataViewModel(new MrzView());
            Assert.Equal("Please place the NID card on the MRZ reader.", mrz.PopupMessage);
            var vm = new LanguageSelectionViewModel(new LanguageView()) { CultureCollection = Cultures() };
            vm.OnLanguageChanged += (s, e) => _raised.Add("changed " + e.CurrentCulture.CultureCode);
            vm.OnClosed += (s, e) => _raised.Add("closed");

            vm.CheckedLanguageCommand.Execute(new EventToCommandArgs { CommandParameter = CultureNames.bn_BD });
            AssertChosen(CultureNames.bn_BD, vm.CultureCollection, true);
            // Re-reads the message after the switch, so the check below sees the Bengali resource.
            mrz.ReLocalizePopupMessage();
            Assert.Equal("অনুগ্রহ করে এনআইডি কার্ডটি এমআরজেড রিডারে রাখুন।", mrz.PopupMessage);

            vm.CheckedLanguageCommand.Execute(new EventToCommandArgs { CommandParameter = "fr-FR" });
            AssertChosen("fr-FR", vm.CultureCollection, false);
        }

        /// <summary>
        /// The list as the pages' OnLoad fills it (it awaits the view's dispatcher, which Mono lacks).
        /// </summary>
        private static OptimizedObservableCollection<CultureBean> Cultures()
        {
            var cultures = new OptimizedObservableCollection<CultureBean>();
            cultures.AddRange(LocaleManager.DefaultCultureCollection);
            // First throws if the current UI culture is not in the default list. TestBase sets
            // en-US, so it is found.
            cultures.First(c => c.CultureCode == Thread.CurrentThread.CurrentUICulture.Name).IsChecked = true;
            return cultures;
        }

        private void AssertChosen(string code, IEnumerable<CultureBean> cultures, bool listed)
        {
            Assert.Equal(code, Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal(code, RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.LOCALE_KEY_NAME));
            if (listed)
            {
                // Exactly one entry may be checked, and it must be the chosen code.
                Assert.Equal(new[] { code }, cultures.Where(c => c.IsChecked).Select(c => c.CultureCode));
                Assert.Equal(new[] { "changed " + code, "closed" }, _raised);
            }
            else
            {
                Assert.Empty(_raised);
            }
            // Clearing here keeps each later pick from seeing events from an earlier one.
            _raised.Clear();
        }
    }
}

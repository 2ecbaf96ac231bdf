/*
 * Tests the service page. Its StartServiceCommand starts or stops the HTTP service on Port, saves
 * the port and status in the registry, and locks the port while the service runs. Switch runs the
 * command and waits for the IsPortReadonly change raised at its end. Dispose shuts the service
 * down, so a failed test leaves no listener behind. The tests get free or busy ports from Listen,
 * read saved values with Saved, and fetch /getdetails with WebClient to see the collector's data
 * as JSON.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using NIDV.Infrastructure.Globals;
using NIDV.View;
using NIDV.ViewModel;
using TigerApp.Localization.Language;
using TigerApp.Model;
using TigerApp.ShellService.Mediators;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;
using WcfService;
using Xunit;

namespace NIDV.Tests
{
    public class ServiceTests : TestBase, IDisposable
    {
        private class FakeView : IServiceView
        {
            public IViewModel ViewModel { get; set; }
        }

        private readonly ServiceViewModel _vm;

        public ServiceTests()
        {
            // xUnit makes a new instance per test, so each test gets a fresh view model.
            _vm = new ServiceViewModel(new FakeView());
        }

        public void Dispose()
        {
            // Shutting down here runs even when a test fails midway, which frees the port for
            // later tests.
            ServiceHelper.ShutdownService();
        }

        /// <summary>
        /// Runs the service page's switch and waits for the command to finish (it sets
        /// IsPortReadonly last, on a pool thread).
        /// </summary>
        private void Switch(bool start)
        {
            var done = new ManualResetEventSlim();
            // Only the IsPortReadonly change signals completion; other property changes raised by
            // the command are ignored.
            PropertyChangedEventHandler handler = (s, e) => { if (e.PropertyName == "IsPortReadonly") done.Set(); };
            _vm.PropertyChanged += handler;
            _vm.StartServiceCommand.Execute(start);
            // Waits up to 30 s, so a command that never finishes fails the test instead of hanging
            // it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // Detaching the handler keeps a later Switch from being signalled through this call's
            // event.
            _vm.PropertyChanged -= handler;
        }

        private static object Saved(string name)
        {
            return RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, name);
        }

        /// <summary>
        /// Listens on a port the system hands out; stopped at once, it leaves that port free.
        /// </summary>
        private static TcpListener Listen(out int port)
        {
            // Port 0 asks the system for any free port, bound on loopback only.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return listener;
        }

        [Fact]
        public void StartedServiceServesCollectorDataUntilStopped()
        {
            int port;
            // Stopping the listener straight away leaves the port it was given unused for the
            // service.
            Listen(out port).Stop();
            _vm.Port = port;
            Switch(true);

            Assert.True(_vm.IsServiceEnabled && _vm.IsPortReadonly);
            // The registry gives back objects, so the port is converted to int and the status to
            // the byte the constants use.
            Assert.Equal(_vm.Port, Convert.ToInt32(Saved(RegistryConstants.SERVICE_PORT)));
            Assert.Equal(RegistryConstants.SERVICE_ENABLED, Convert.ToByte(Saved(RegistryConstants.SERVICE_STATUS)));

            WcfDataCollector.Instance.ChipData = new Chip { NewNid = "1990123456789" };
            WcfDataCollector.Instance.BarcodeData = null;
            WcfDataCollector.Instance.MrzData = new Mrz { Name = "KARIM RAHMAN" };
            // The endpoint comes from the running service helper, so it follows whatever port was
            // used to start it.
            string url = ServiceHelper.Instance.ServiceEndpoint + "/getdetails";
            using (var client = new WebClient())
            {
                var json = JObject.Parse(client.DownloadString(url));
                Assert.StartsWith("application/json", client.ResponseHeaders[HttpResponseHeader.ContentType]);
                Assert.Equal("1990123456789", (string)json["ChipData"]["NewNid"]);
                // A null collector field comes back as a JSON null, not as a missing property.
                Assert.Equal(JTokenType.Null, json["BarcodeData"].Type);
                Assert.Equal("KARIM RAHMAN", (string)json["MrzData"]["Name"]);
            }

            Switch(false);

            Assert.False(_vm.IsServiceEnabled || _vm.IsPortReadonly);
            Assert.Equal(RegistryConstants.SERVICE_DISABLED, Convert.ToByte(Saved(RegistryConstants.SERVICE_STATUS)));
            using (var client = new WebClient())
            {
                // Once the service is stopped, the same request fails with a WebException.
                Assert.Throws<WebException>(() => client.DownloadString(url));
            }
        }

        [Fact]
        public void StartingOnTakenPortStopsServiceAndTellsShell()
        {
            int freePort, takenPort;
            Listen(out freePort).Stop();
            _vm.Port = freePort;
            Switch(true);
            string message = null;
            // The handler is registered after the first start, so only messages from the failing
            // start are recorded.
            Mediator.Instance.RegisterHandler<string>("NOTIFY_SHOW_MSG", msg => message = msg);
            // The taken listener stays open during the second Switch, so the service cannot bind
            // that port.
            var taken = Listen(out takenPort);
            try
            {
                _vm.Port = takenPort;
                Switch(true);
            }
            finally
            {
                taken.Stop();
            }

            // After the failed start, the service is off, the status saved is disabled, and the
            // port saved from the earlier start is kept rather than overwritten with the taken
            // one.
            Assert.False(_vm.IsServiceEnabled);
            Assert.Equal(RegistryConstants.SERVICE_DISABLED, Convert.ToByte(Saved(RegistryConstants.SERVICE_STATUS)));
            Assert.Equal(freePort, Convert.ToInt32(Saved(RegistryConstants.SERVICE_PORT)));
            // The shell message is the PortNotAvailable translation with the port number filled
            // into its placeholder.
            Assert.Equal(String.Format(TranslationManager.Instance.Translate("PortNotAvailable"), takenPort), message);
            Assert.Contains(takenPort.ToString(), message);
        }

        [Fact]
        public void LoadRestoresPortAndStatus()
        {
            // The port is saved as an int and the status as the enabled byte, as the service page
            // itself saves them.
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT, 9191);
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_STATUS, RegistryConstants.SERVICE_ENABLED);

            // OnLoad restores both values, and because the saved status is enabled, the port is
            // shown as read-only.
            _vm.OnLoad();

            Assert.Equal(9191, _vm.Port);
            Assert.True(_vm.IsServiceEnabled && _vm.IsPortReadonly);
        }
    }
}

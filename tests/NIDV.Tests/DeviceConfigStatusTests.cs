/*
 * Checks that the device-status page marks the smartcard, barcode, MRZ and service entries as
 * configured purely from registry values. The page reads them in OnLoad, so new values show up
 * only at the next OnLoad call. The first test calls OnLoad before and after writing all four
 * values; the second writes first. A whitespace-only reader name and a port that is not a number
 * both count as unset.
 */
using NIDV.Infrastructure.Globals;
using NIDV.View;
using NIDV.ViewModel;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;
using Xunit;

namespace NIDV.Tests
{
    /// <summary>
    /// The first assertion in SummaryShowsWhatTheRegistryHolds needs all four registry values to be
    /// absent when the test starts.
    /// </summary>
    public class DeviceConfigStatusTests : TestBase
    {
        /// <summary>
        /// The view interface asks for nothing beyond the ViewModel property, so an empty holder is
        /// enough for the view model's constructor.
        /// </summary>
        private class FakeView : IDeviceConfigStatusView
        {
            public IViewModel ViewModel { get; set; }
        }

        [Fact]
        public void SummaryShowsWhatTheRegistryHolds()
        {
            var vm = new DeviceConfigStatusViewModel(new FakeView());
            vm.OnLoad();
            // With nothing written, all four flags come out false.
            Assert.False(vm.IsSmartcardConfigured || vm.IsBarcodeConfigured || vm.IsMrzConfigured || vm.IsServiceConfigured);

            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "ACS ACR38U 0");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.BARCODE_KEY, "VID:0C2E;PID:0B61");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.MRZ_KEY, "VID:0403;PID:6001");
            // The port is written as the integer 8080, while the three device entries are strings.
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT, 8080);
            // The same view model, loaded a second time, picks up the new values, so the flags are
            // not fixed when it is constructed.
            vm.OnLoad();
            Assert.True(vm.IsSmartcardConfigured && vm.IsBarcodeConfigured && vm.IsMrzConfigured && vm.IsServiceConfigured);
        }

        [Fact]
        public void BlankDeviceAndNonNumericPortCountAsNotConfigured()
        {
            // Three spaces are expected to count as unset, so a whitespace-only value is treated
            // like a missing one, not only an empty one.
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "   ");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.BARCODE_KEY, "VID:0C2E;PID:0B61");
            // The port is stored as the string "80a", which does not parse as a number, so the
            // service is expected to count as not configured.
            RegistryUtility.WriteRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT, "80a");
            var vm = new DeviceConfigStatusViewModel(new FakeView());
            vm.OnLoad();
            Assert.False(vm.IsSmartcardConfigured);
            Assert.True(vm.IsBarcodeConfigured);
            // No MRZ value is written in this test, so the MRZ flag keeps its unset state.
            Assert.False(vm.IsMrzConfigured);
            Assert.False(vm.IsServiceConfigured);
        }
    }
}

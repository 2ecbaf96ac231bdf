/*
 * Reports on load whether the smartcard, barcode and MRZ readers and the service port are
 * configured, by reading registry values and exposing one bindable flag for each. A device counts
 * as configured when its value under the devices path exists and is not blank after trimming; the
 * service counts when its port value under the main key path is made only of digits. Each setter
 * raises a change notification, so the view follows OnLoad as it assigns the flags.
 */
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Windows;
using NIDV.Infrastructure.Globals;
using NIDV.View;
using TigerApp.ShellService.MVVM;
using TigerApp.Utility.WinRegistry;

namespace NIDV.ViewModel
{
    /// <summary>
    /// Every import gets a fresh instance whose flags stay false until OnLoad runs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceConfigStatusViewModel : ViewModelBase
    {
        #region Params

        bool _isSmartcardConfigured;
        bool _isBarcodeConfigured;
        bool _isMrzConfigured;
        bool _isServiceConfigured;

        public bool IsSmartcardConfigured
        {
            get { return _isSmartcardConfigured; }
            set 
            {
                _isSmartcardConfigured = value;
                OnPropertyChanged(() => IsSmartcardConfigured);
            }
        }

        public bool IsBarcodeConfigured
        {
            get { return _isBarcodeConfigured; }
            set
            {
                _isBarcodeConfigured = value;
                OnPropertyChanged(() => IsBarcodeConfigured);
            }
        }

        public bool IsMrzConfigured
        {
            get { return _isMrzConfigured; }
            set
            {
                _isMrzConfigured = value;
                OnPropertyChanged(() => IsMrzConfigured);
            }
        }

        public bool IsServiceConfigured
        {
            get { return _isServiceConfigured; }
            set
            {
                _isServiceConfigured = value;
                OnPropertyChanged(() => IsServiceConfigured);
            }
        }

        #region Constructor
        [ImportingConstructor] 
        public DeviceConfigStatusViewModel(IDeviceConfigStatusView view)
        {
            View = view;
            View.ViewModel = this;
        }
        #endregion
        #endregion

        #region Methods

        #region On Load
        /// <summary>
        /// Reads the configuration status from the registry on Load
        /// </summary>
        public override void OnLoad()
        {
            // All flags are cleared first, so one that ends true notifies false and then true; the
            // false branches below repeat the cleared value.
            IsSmartcardConfigured = false;
            IsBarcodeConfigured = false;
            IsMrzConfigured = false;
            IsServiceConfigured = false;

            #region Smartcard
            // A missing value is null and a whitespace-only value trims to empty; both leave the
            // smartcard flag false.
            object smartcardConfigured = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY);
            if (smartcardConfigured == null) { IsSmartcardConfigured = false; }
            else if (string.IsNullOrEmpty(smartcardConfigured.ToString().Trim())) { IsSmartcardConfigured = false; }
            else
            {
                IsSmartcardConfigured = true;
            }
            #endregion Smartcard

            #region Barcode
            // Same rule for the barcode key that BarcodeDataViewModel parses for VID and PID; only
            // presence is checked here, not the format.
            object barcodeConfigured = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.BARCODE_KEY);
            if (barcodeConfigured == null) { IsBarcodeConfigured = false; }
            else if (string.IsNullOrEmpty(barcodeConfigured.ToString().Trim())) { IsBarcodeConfigured = false; }
            else
            {
                IsBarcodeConfigured = true;
            }
            #endregion Barcode

            #region MRZ
            // Same presence check for the MRZ reader.
            object mrzConfigured = RegistryUtility.ReadRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.MRZ_KEY);
            if (mrzConfigured == null) { IsMrzConfigured = false; }
            else if (string.IsNullOrEmpty(mrzConfigured.ToString().Trim())) { IsMrzConfigured = false; }
            else
            {
                IsMrzConfigured = true;
            }
            #endregion MRZ

            #region Service URI
            object servicePort = RegistryUtility.ReadRegistryKey(RegistryConstants.KEY_PATH, RegistryConstants.SERVICE_PORT);
            // The port must be one or more digits and nothing else: "8080" passes, while "80a", ""
            // and " 8080" fail; the size of the number is not checked.
            if( (servicePort != null) && Regex.IsMatch(servicePort.ToString(), @"^\d+$")){ IsServiceConfigured = true; }
            else { IsServiceConfigured = false; }            
            #endregion
        }
        #endregion

        #region On Closing
        /// <summary>
        /// Nothing to release on closing, since the flags hold no resources.
        /// </summary>
        public override void OnClosing()
        {
            
        }
        #endregion

        #endregion
    }
}

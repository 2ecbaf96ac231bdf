/*
 * Drives a barcode-scanner test screen. Initialize points the shared BarcodeScanner at the chosen
 * device, hooks its events and resets its devices; OnClosing unhooks the same handlers and closes
 * the scanner. BarcodeImageBytes is cleared whenever a new read starts, so the view drops the
 * previous image.
 */
using DeviceLib;
using NIDV.View;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using TigerApp.BarcodeScanner;
using TigerApp.Localization.Contracts;
using TigerApp.ShellService.MVVM;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TestBarcodeViewModel : ViewModelBase
    {
        #region :: Variables ::
        byte[] _barcodeImageBytes;
        #endregion

        #region :: Properties ::
        public byte[] BarcodeImageBytes
        {
            get
            {
                return _barcodeImageBytes;
            }
            set
            {
                _barcodeImageBytes = value;
                OnPropertyChanged(() => BarcodeImageBytes);

            }
        }
        #endregion

        #region Constructors

        [ImportingConstructor]
        public TestBarcodeViewModel(ITestBarcodeView view)
        {
            View = view;
            View.ViewModel = this;
        }

        #endregion

        #region :: Methods ::

        /// <summary>
        /// Each call adds the handlers again, so each call should be paired with one OnClosing,
        /// which removes one subscription of each handler.
        /// </summary>
        public void Initialize(DeviceLib.DeviceInfo deviceInfo)
        {
            BarcodeImageBytes = null;
            BarcodeScanner.Instance.SelectedDevice = deviceInfo;
            BarcodeScanner.Instance.OnBarcodeDataReceived += scanner_OnBarcodeDataReceived;
            BarcodeScanner.Instance.OnBarcodeReadStarted += scanner_OnBarcodeReadStarted;
            BarcodeScanner.Instance.ResetBarcodeDevs();
        }

        private void scanner_OnBarcodeReadStarted(bool obj)
        {
            BarcodeImageBytes = null;
        }

        private void scanner_OnBarcodeDataReceived(string obj)
        {
        }

        #region IView Members
        public override void OnLoad()
        {
            ((ITestBarcodeView)View).FocusUI();
        }

        /// <summary>
        /// Removing the handlers first stops the shared scanner instance from calling into this
        /// closing view model; Close then shuts the scanner down.
        /// </summary>
        public override void OnClosing()
        {
            BarcodeScanner.Instance.OnBarcodeDataReceived -= scanner_OnBarcodeDataReceived;
            BarcodeScanner.Instance.OnBarcodeReadStarted -= scanner_OnBarcodeReadStarted;
            BarcodeScanner.Close();
            Dispose();
        }
        #endregion

        #endregion
    }
}

/*
 * Shows MRZ text read from the selected device. Initialize only records the device. OnLoad
 * subscribes to the shared MRZReader, selects that device and resets its ports, so Initialize must
 * run before OnLoad. Each read result replaces Data, and OnClosing unsubscribes and closes the
 * reader.
 */
using DeviceLib;
using NIDV.View;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using TigerApp.MRZReader;
using TigerApp.Utility.Extensions;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TestMrzViewModel : TigerApp.ShellService.MVVM.ViewModelBase
    {
        #region :: Variables ::
        private string _data;
        #endregion

        #region :: Properties ::

        public DeviceInfo DevInfo { get; private set; }

        public string Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnPropertyChanged(() => Data);
            }
        }
        #endregion

        #region Constructors

        [ImportingConstructor]
        public TestMrzViewModel(ITestMrzView view)
        {
            View = view;
            View.ViewModel = this;
        }

        #endregion

        #region :: Methods ::
        public void Initialize(DeviceInfo deviceInfo)
        {
            DevInfo = deviceInfo;
        }

        #region IView Members

        /// <summary>
        /// A failed read sets Data to an empty string rather than keeping the previous MRZ text.
        /// </summary>
        private void _mrzReader_OnReadMRZEvent(MrzResponse response)
        {
            if (response.Status)
            {
                Data = response.MRZData;
            }
            else
            {
                Data = string.Empty;
            }
        }

        public override void OnLoad()
        {
            MRZReader.Instance.OnReadMRZEvent += _mrzReader_OnReadMRZEvent;
            MRZReader.Instance.SelectedDevice = DevInfo;
            MRZReader.Instance.ResetAllCom();
        }

        /// <summary>
        /// Unsubscribes before closing, so the shared reader no longer calls into this view model.
        /// </summary>
        public override void OnClosing()
        {
            MRZReader.Instance.OnReadMRZEvent -= _mrzReader_OnReadMRZEvent;
            MRZReader.Close();
            Dispose();
        }
        #endregion

        #endregion
    }
}

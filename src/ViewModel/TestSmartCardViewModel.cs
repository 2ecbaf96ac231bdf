/*
 * Shows the UID of a card in the chosen smart card reader. Initialize clears Data, stores the
 * device and hooks the card insert and removal events. OnLoad then starts monitoring that reader
 * by its description. A card already present at start and any card inserted later both set Data to
 * "UUID: " followed by the value read. OnClosing unhooks the events and closes the shared
 * SmartCardUtils.
 */
using DeviceLib;
using NIDV.View;
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using TigerApp.ShellService.MVVM;
using TigerApp.SmartCardHandler;

namespace NIDV.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TestSmartCardViewModel : ViewModelBase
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
        public TestSmartCardViewModel(ITestSmartCardView view)
        {
            View = view;
            View.ViewModel = this;
        }

        #endregion

        #region :: Methods ::

        public void Initialize(DeviceInfo deviceInfo)
        {
            Data = string.Empty;
            DevInfo = deviceInfo;
            SmartCardUtils.Instance.OnCardInserted += Instance_OnCardInserted;
            SmartCardUtils.Instance.OnCardRemoved += Instance_OnCardRemoved;
        }

        /// <summary>
        /// Requires Initialize first, since DevInfo is null until then. StartMonitoring reports
        /// through the ref flag whether a card is already present, and only in that case is the UID
        /// read at once.
        /// </summary>
        private void MonitorReader()
        {
            bool isCardInserted = false;
            SmartCardUtils.Instance.StartMonitoring(DevInfo.Description, ref isCardInserted);
            if (isCardInserted)
            {
                Data = "UUID: " + SmartCardUtils.Instance.ReadUUID();
            }
        }

        private void Instance_OnCardRemoved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads the UID from the shared instance on each insertion, replacing the previous text.
        /// </summary>
        private void Instance_OnCardInserted(object sender, EventArgs e)
        {
            Data = "UUID: " + SmartCardUtils.Instance.ReadUUID();
        }


        #region IView Members
        public override void OnLoad()
        {
            MonitorReader();
        }

        public override void OnClosing()
        {
            SmartCardUtils.Instance.OnCardInserted -= Instance_OnCardInserted;
            SmartCardUtils.Instance.OnCardRemoved -= Instance_OnCardRemoved;
            SmartCardUtils.Close();
        }

        #endregion

        #endregion

    }
}

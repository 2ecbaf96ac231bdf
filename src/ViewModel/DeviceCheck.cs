/*
 * Bindable state for one device check: an attempt id, a checked flag and a nullable status. Each
 * setter stores the value, then raises a change notification through ObservableObj, even when the
 * value is unchanged.
 */
using TigerApp.ShellService.MVVM;

namespace NIDV.ViewModel
{
    public class DeviceCheck : ObservableObj
    {
        private byte _attemptId;
        public byte AttemptId
        {
            get { return _attemptId; }
            set
            {
                _attemptId = value;
                OnPropertyChanged(() => AttemptId);
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Nullable, so a status can be true, false or not yet set.
        /// </summary>
        private bool? _status;
        public bool? Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(() => Status); }
        }
    }
}

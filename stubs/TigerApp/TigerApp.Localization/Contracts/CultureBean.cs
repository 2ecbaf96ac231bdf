// Stand-in for the maker's TigerApp.Localization library (not available): one language the program offers,
// checked when it is the chosen one.
using System.ComponentModel;

namespace TigerApp.Localization.Contracts
{
    public class CultureBean : INotifyPropertyChanged
    {
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CultureCode { get; set; }

        public string DisplayName { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
    }
}

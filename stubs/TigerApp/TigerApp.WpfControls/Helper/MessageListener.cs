// Stand-in for the maker's TigerApp.WpfControls library (not available): the text the splash window
// shows.
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace TigerApp.WpfControls.Helper
{
    public class MessageListener : INotifyPropertyChanged
    {
        private static readonly MessageListener _instance = new MessageListener();
        private string _message;

        public static MessageListener Instance
        {
            get { return _instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("Message"));
                }
            }
        }

        /// <summary>
        /// Shows the text. On the UI thread the pending rendering runs at once, so the splash shows
        /// it even while the caller goes on with blocking work.
        /// </summary>
        public void ReceiveMessage(string message)
        {
            Message = message;
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher != null)
            {
                dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
        }
    }
}

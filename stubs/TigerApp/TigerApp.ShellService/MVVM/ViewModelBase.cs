// Stand-in for the maker's TigerApp.ShellService library (not available): view model bases with the
// popup message, busy indicator and popup content that the program's views show.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Threading;
using Prism.Events;

namespace TigerApp.ShellService.MVVM
{
    public abstract class ViewModelBase : ObservableObj, IViewModel, IDisposable
    {
        private string _popupMessage;
        private bool _isShowPopupMessage;
        private string _busyMessage;
        private bool _isBusy;
        private object _popupContent;
        private bool _isShowPopup;

        public IView View { get; set; }

        /// <summary>
        /// The dispatcher of the view's thread; the current thread's when the view has none.
        /// </summary>
        public Dispatcher ViewDispatcher
        {
            get
            {
                var view = View as DispatcherObject;
                return view != null ? view.Dispatcher : Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Imported from the container, which the bootstrapper exports as itself.
        /// </summary>
        [Import(AllowDefault = true)]
        public CompositionContainer ShellContainer { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public Lazy<IShellService> ShellService { get; set; }

        public string PopupMessage
        {
            get { return _popupMessage; }
            set { _popupMessage = value; OnPropertyChanged(() => PopupMessage); }
        }

        public bool IsShowPopupMessage
        {
            get { return _isShowPopupMessage; }
            set { _isShowPopupMessage = value; OnPropertyChanged(() => IsShowPopupMessage); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { _busyMessage = value; OnPropertyChanged(() => BusyMessage); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged(() => IsBusy); }
        }

        public object PopupContent
        {
            get { return _popupContent; }
            set { _popupContent = value; OnPropertyChanged(() => PopupContent); }
        }

        public bool IsShowPopup
        {
            get { return _isShowPopup; }
            set { _isShowPopup = value; OnPropertyChanged(() => IsShowPopup); }
        }

        public void ShowPopupMessage(string message)
        {
            PopupMessage = message;
            IsShowPopupMessage = true;
        }

        public void HidePopupMessage()
        {
            IsShowPopupMessage = false;
        }

        public void ShowBusyIndicator(string message)
        {
            BusyMessage = message;
            IsBusy = true;
        }

        public void HideBusyIndicator()
        {
            IsBusy = false;
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnClosing()
        {
        }

        public virtual void OnRegisterCommands()
        {
        }

        public virtual void OnUnRegisterCommands()
        {
        }

        /// <summary>
        /// The base holds nothing to release; a view model may be shown again after it.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public abstract class BaseViewModel : ViewModelBase, IBaseViewModel
    {
        public abstract void OnLoadView();

        public abstract void OnRemoveView();
    }
}

/*
 * Backs a modal message box that works either as a close-only message (PrepareMessage) or as a
 * yes/no confirmation (PrepareConfirm). Both setup paths dispose all barcode devices before
 * filling the caption, message and error text. Each button command runs its stored callback first
 * and then raises OnClosed. The No and Close commands then reset the barcode devices; Yes does
 * not. Button labels and focus are set directly on the view's Button controls, taken from the view
 * in the constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using TigerApp.Logging;
using TigerApp.Localization.Language;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.MVVM;
using NIDV.View;
using NIDV.Infrastructure;
using TigerApp.BarcodeScanner;
using DeviceLib;

namespace NIDV.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback for the Close command, set by PrepareMessage, or by PrepareConfirm as its
        /// closeAction.
        /// </summary>
        private System.Action _messageAction;
        private System.Action _yesAction;
        private System.Action _noAction;
        private bool _isShowClose;
        private bool _isShowYes;
        private bool _isShowNo;
        private string _caption;
        private string _message;
        private string _errorMessage;
        private bool _isShowErrors;

        public event EventHandler OnClosed;

        public CommandHandler<Object, Object> CloseViewCommand
        {
            get;
            private set;
        }
        public CommandHandler<Object, Object> YesCommand
        {
            get;
            private set;
        }
        public CommandHandler<Object, Object> NoCommand
        {
            get;
            private set;
        }


        public bool IsShowClose
        {
            get
            {
                return _isShowClose;
            }
            set
            {
                _isShowClose = value;
                OnPropertyChanged(() => IsShowClose);
            }
        }
        public bool IsShowYes
        {
            get
            {
                return _isShowYes;
            }
            set
            {
                _isShowYes = value;
                OnPropertyChanged(() => IsShowYes);
            }
        }
        public bool IsShowNo
        {
            get
            {
                return _isShowNo;
            }
            set
            {
                _isShowNo = value;
                OnPropertyChanged(() => IsShowNo);
            }
        }

        public Button YesButton
        {
            get;
            private set;
        }
        public Button NoButton
        {
            get;
            private set;
        }
        public Button CloseButton
        {
            get;
            private set;
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
                OnPropertyChanged(() => Caption);
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged(() => Message);
            }
        }
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(() => ErrorMessage);
            }
        }

        public bool IsShowErrors
        {
            get
            {
                return _isShowErrors;
            }
            set
            {
                _isShowErrors = value;
                OnPropertyChanged(() => IsShowErrors);
            }
        }

        [ImportingConstructor]
        public MessageViewModel(IMessageView view)
        {
            this.View = view;
            this.View.ViewModel = this;

            // The view's real buttons are kept so that labels can be replaced and focus set from
            // here.
            this.YesButton = view.YesButton;
            this.NoButton = view.NoButton;
            this.CloseButton = view.CloseButton;

            CloseViewCommand = new CommandHandler<Object, Object>((e) => this.CloseViewCommandExecute(e));
            YesCommand = new CommandHandler<Object, Object>((e) => this.YesCommandAction(e));
            NoCommand = new CommandHandler<Object, Object>((e) => this.NoCommandAction(e));
        }

        public void PrepareMessage(MessageResponse response, System.Action messageAction = null, string caption = null, string closeLabel = null)
        {
            BarcodeScanner.Instance.DisposeAllBarcodeDevs();
            
            this.Message = response.Message;
            this.ErrorMessage = response.ErrorMessage;
            if(closeLabel != null)
                ViewDispatcher.Invoke(() => this.CloseButton.Content = closeLabel);
            if (caption != null)
                this.Caption = caption;
            else
                switch (response.Result)
                {
                    case MessageResponse.ReturnType.ERROR:
                        this.Caption = TranslationManager.Instance.Translate("AppTitle");
                        break;
                    case MessageResponse.ReturnType.WARNING:
                        this.Caption = TranslationManager.Instance.Translate("AppTitle");
                        break;
                    case MessageResponse.ReturnType.DONE:
                        this.Caption = TranslationManager.Instance.Translate("AppTitle");
                        break;
                    default:
                        this.Caption = TranslationManager.Instance.Translate("AppTitle");
                        break;
                }

            this._messageAction = messageAction;
            // The error area shows only when the response carries a non-empty error text.
            this.IsShowErrors = !string.IsNullOrEmpty(this.ErrorMessage);
            // Yes and No visibility is not touched here; a new instance (creation is NonShared)
            // starts with both false, so only Close shows.
            this.IsShowClose = true;
        }

        public void PrepareConfirm(MessageResponse response, System.Action yesAction, System.Action noAction, System.Action closeAction, string yesLabel = null, string noLabel = null)
        {
            BarcodeScanner.Instance.DisposeAllBarcodeDevs();
            
            this.Caption = TranslationManager.Instance.Translate("AppTitle");
            this.Message = response.Message;
            this.ErrorMessage = response.ErrorMessage;

            this._yesAction = yesAction;
            this._noAction = noAction;
            this._messageAction = closeAction;

            // IsShowClose is not set here, so a new instance shows only Yes and No.
            this.IsShowYes = true;
            this.IsShowNo = true;

            if (yesLabel != null)
                ViewDispatcher.Invoke(() => this.YesButton.Content = yesLabel);

            if (noLabel != null)
                ViewDispatcher.Invoke(() => this.NoButton.Content = noLabel);

            this.IsShowErrors = !string.IsNullOrEmpty(this.ErrorMessage);
        }

        /// <summary>
        /// Runs the yes callback and closes. Unlike No and Close, it does not reset the barcode
        /// devices.
        /// </summary>
        private void YesCommandAction(object obj)
        {
            if (_yesAction != null)
                _yesAction();

            if (OnClosed != null)
                OnClosed(this, new EventArgs());
        }
        private void NoCommandAction(object obj)
        {
            if (_noAction != null)
                _noAction();

            if (OnClosed != null)
                OnClosed(this, new EventArgs());

            // Barcode devices disposed when the box was prepared are restored only after the
            // callback and the close event have run.
            BarcodeScanner.Instance.ResetBarcodeDevs();
        }
        private void CloseViewCommandExecute(object e)
        {
            if (_messageAction != null)
                _messageAction();

            if (OnClosed != null)
                OnClosed(this, new EventArgs());

            BarcodeScanner.Instance.ResetBarcodeDevs();
        }

        public override void OnLoad()
        {
            // Yes gets focus only for a confirmation; otherwise Close does.
            if (IsShowYes)
            {
                this.YesButton.Focus();
            }
            else
                this.CloseButton.Focus();
        }

        public override void OnClosing()
        {
            // The view model is disposed when its window closes, so an instance is not reused
            // after closing.
            this.Dispose();
        }
    }
}

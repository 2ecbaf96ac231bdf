using System.ComponentModel.Composition;
using System.Windows;
using TigerApp.Localization.Language;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// The main window. It starts its view model when it loads and stops it when it closes, which
    /// shuts the program down in order.
    /// </summary>
    [Export(typeof(IShellView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ShellView : Window, IShellView
    {
        private IViewModel _viewModel;

        public ShellView()
        {
            InitializeComponent();
            // The translated title is also how a second copy of the program finds this window.
            Title = TranslationManager.Instance.Translate("VeriNID");
            Loaded += (s, e) =>
            {
                ViewModel.OnRegisterCommands();
                ViewModel.OnLoad();
            };
            Closing += (s, e) =>
            {
                ViewModel.OnClosing();
                ViewModel.OnUnRegisterCommands();
            };
        }

        public IViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }
    }
}

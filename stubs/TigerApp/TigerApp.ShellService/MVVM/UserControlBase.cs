// Stand-in for the maker's TigerApp.ShellService library (not available): view bases that start and
// stop their view model as they load and unload.
using System.Windows;
using System.Windows.Controls;

namespace TigerApp.ShellService.MVVM
{
    public class UserControlBase : UserControl, IView
    {
        private IViewModel _viewModel;

        public UserControlBase()
        {
            Loaded += OnViewLoaded;
            Unloaded += OnViewUnloaded;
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

        protected virtual void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.OnRegisterCommands();
                _viewModel.OnLoad();
            }
        }

        private void OnViewUnloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.OnClosing();
                _viewModel.OnUnRegisterCommands();
            }
        }
    }

    public class BaseView : UserControlBase, IBaseView
    {
        protected override void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            base.OnViewLoaded(sender, e);
            var viewModel = ViewModel as IBaseViewModel;
            if (viewModel != null)
            {
                viewModel.OnLoadView();
            }
        }
    }
}

/*
 * Shows the executable version in the About view, exported through MEF as a new instance per
 * import. The importing constructor links the view and view model both ways. OnLoad publishes the
 * version with change notification, and OnClosing disposes the view model.
 */
using System.ComponentModel.Composition;
using NIDV.Infrastructure.Globals;
using NIDV.View;
using TigerApp.ShellService.MVVM;

namespace NIDV.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class AboutViewModel : ViewModelBase
    {
        private string _version;

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(() => Version);
            }
        }

        [ImportingConstructor]
        public AboutViewModel(IAboutView view)
        {
            View = view;
            View.ViewModel = this;
        }

        public override void OnLoad()
        {
            Version = Assembly.EXE_VERSION;
        }
        public override void OnClosing()
        {
            Dispose();
        }
    }
}

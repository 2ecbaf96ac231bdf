/*
 * Code-behind for ServiceView, exported through MEF as IServiceView with non-shared creation, so
 * each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml
    /// </summary>
    [Export(typeof(IServiceView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ServiceView : UserControlBase, IServiceView
    {
        public ServiceView()
        {
            InitializeComponent();
        }
    }
}

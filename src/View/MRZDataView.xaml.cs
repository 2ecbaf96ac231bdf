/*
 * Code-behind for MRZDataView, exported through MEF as IMRZDataView with non-shared creation, so
 * each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for MRZDataView.xaml
    /// </summary>
    [Export(typeof(IMRZDataView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MRZDataView : BaseView, IMRZDataView
    {
        public MRZDataView()
        {
            InitializeComponent();
        }
    }
}

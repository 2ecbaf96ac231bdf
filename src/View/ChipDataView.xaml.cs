/*
 * Code-behind for ChipDataView, exported through MEF as IChipDataView with non-shared creation, so
 * each import gets a new instance; it only loads its XAML.
 */
using System.Windows.Markup;
using System.ComponentModel.Composition;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for ChipDataView.xaml
    /// </summary>
    [Export(typeof(IChipDataView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ChipDataView : BaseView, IChipDataView
    {
        public ChipDataView()
        {
            InitializeComponent();
        }
    }
}

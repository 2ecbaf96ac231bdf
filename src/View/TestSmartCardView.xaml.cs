/*
 * Code-behind for TestSmartCardView, exported through MEF as ITestSmartCardView with non-shared
 * creation, so each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for TestSmartCardView.xaml
    /// </summary>
    [Export(typeof(ITestSmartCardView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TestSmartCardView : UserControlBase, ITestSmartCardView
    {
        public TestSmartCardView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for TestMrzView, exported through MEF as ITestMrzView with non-shared creation, so
 * each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for TestMrzView.xaml
    /// </summary>
    [Export(typeof(ITestMrzView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TestMrzView : UserControlBase, ITestMrzView
    {
        public TestMrzView()
        {
            InitializeComponent();
        }
    }
}

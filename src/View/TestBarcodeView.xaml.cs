/*
 * Code-behind for TestBarcodeView, exported through MEF as ITestBarcodeView with non-shared
 * creation, so each import gets a new instance. FocusUI gives keyboard focus to the view itself.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for TestBarcodeView.xaml
    /// </summary>
    [Export(typeof(ITestBarcodeView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TestBarcodeView : UserControlBase, ITestBarcodeView
    {
        public TestBarcodeView()
        {
            InitializeComponent();
        }

        public void FocusUI()
        {
            this.Focus();
        }
    }
}

using System.ComponentModel.Composition;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for BarcodeDataView.xaml
    /// </summary>
    [Export(typeof(IBarcodeDataView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BarcodeDataView : BaseView, IBarcodeDataView
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="BarcodeDataView"/>
        /// </summary>
        public BarcodeDataView()
        {
            // Exported as IBarcodeDataView; each import gets a new instance.
            InitializeComponent();
        }
    }
}

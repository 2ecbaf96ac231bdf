/*
 * Code-behind for DeviceConfigStatusView, exported through MEF as IDeviceConfigStatusView with
 * non-shared creation, so each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for DeviceConfigStatusView.xaml
    /// </summary>
    [Export(typeof(IDeviceConfigStatusView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceConfigStatusView : UserControlBase, IDeviceConfigStatusView
    {
        public DeviceConfigStatusView()
        {
            InitializeComponent();
        }
    }
}

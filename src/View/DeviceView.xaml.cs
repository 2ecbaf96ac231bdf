using System.ComponentModel.Composition;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// A device page of the setup wizard: the devices of one type, the chosen one's details and its
    /// test screen.
    /// </summary>
    [Export(typeof(IDeviceView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceView : BaseView, IDeviceView
    {
        public DeviceView()
        {
            InitializeComponent();
        }
    }
}

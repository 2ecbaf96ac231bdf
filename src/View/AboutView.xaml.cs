using System.ComponentModel.Composition;
using System.Windows;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IAboutView))]
    public partial class AboutView : UserControlBase, IAboutView
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="AboutView"/>
        /// </summary>
        public AboutView()
        {
            // Exported as IAboutView; each import gets a new instance.
            InitializeComponent();
        }
       
    }
}

/*
 * Code-behind for WizardLanSelView, exported through MEF as IWizardLanSelView with non-shared
 * creation, so each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for WizardLanSelView.xaml
    /// </summary>
    [Export(typeof(IWizardLanSelView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WizardLanSelView : UserControlBase, IWizardLanSelView
    {
        public WizardLanSelView()
        {
            InitializeComponent();
        }
    }
}

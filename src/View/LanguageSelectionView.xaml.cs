/*
 * Code-behind for LanguageSelectionView, exported through MEF as ILanguageSelectionView with
 * non-shared creation, so each import gets a new instance; it only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for LanguageSelectionView.xaml
    /// </summary>
    [Export(typeof(ILanguageSelectionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LanguageSelectionView : UserControlBase, ILanguageSelectionView
    {
        public LanguageSelectionView()
        {
            InitializeComponent();
        }
    }
}

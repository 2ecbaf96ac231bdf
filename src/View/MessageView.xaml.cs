/*
 * Code-behind for MessageView, exported through MEF as IMessageView with non-shared creation, so
 * each import gets a new instance. It loads its XAML and exposes the yes, no and close buttons
 * named in that XAML, so callers can reach them.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Markup;
using TigerApp.ShellService.MVVM;

namespace NIDV.View
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    [Export(typeof(IMessageView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MessageView : UserControlBase, IMessageView
    {
        public MessageView()
        {
            InitializeComponent();
        }

        public Button YesButton { get { return _yesButton; } }

        public Button NoButton { get { return _noButton; } }

        public Button CloseButton { get { return _closeButton; } }
    }
}

/*
 * Code-behind for the splash window; it only loads its XAML layout.
 */
using System.Windows;

namespace NIDV.Splash
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}

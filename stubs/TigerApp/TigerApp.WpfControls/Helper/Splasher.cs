// Stand-in for the maker's TigerApp.WpfControls library (not available): shows and closes the splash
// window the program hands it.
using System.Windows;

namespace TigerApp.WpfControls.Helper
{
    public static class Splasher
    {
        /// <summary>
        /// The window to show; set before ShowSplash.
        /// </summary>
        public static Window SplashWindow { get; set; }

        public static void ShowSplash()
        {
            if (SplashWindow != null)
            {
                SplashWindow.Show();
            }
        }

        /// <summary>
        /// Closes the splash window and forgets it.
        /// </summary>
        public static void CloseSplash()
        {
            if (SplashWindow != null)
            {
                SplashWindow.Close();
                SplashWindow = null;
            }
        }
    }
}

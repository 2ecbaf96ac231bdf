/*
 * Brings an already running copy of the app to the front. ActivateOtherWindow looks up a top-level
 * window whose caption equals the app title translated in the current culture, activates it, and
 * restores it if minimized. When nothing matches it does nothing, and errors are logged rather
 * than thrown.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using TigerApp.Localization;
using TigerApp.Localization.Language;

namespace NIDV.Manager
{
    public class ViewManager
    {
        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string cls, string win);


        [DllImport("user32")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32")]
        private static extern bool OpenIcon(IntPtr hWnd);


        public static void ActivateOtherWindow()
        {
            try
            {
                // The match is on the exact translated caption, so a copy whose title is in
                // another culture is not found.
                var h = FindWindow(null, TranslationManager.Instance.Translate("VeriNID", new CultureInfo(LocaleManager.CurrentCulture))); 
                if (h != IntPtr.Zero)
                {
                    SetForegroundWindow(h);
                    if (IsIconic(h))
                    {
                        OpenIcon(h);
                    }
                }
            }
            catch (Exception ex)
            {
                TigerApp.Logging.Log.Error("There was an error when activate running window from single instane check.", ex, "ActivateOtherWindow");
            }
        }
    }
}

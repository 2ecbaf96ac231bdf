// Stand-in for the maker's TigerApp.Utility library (not available): restarts the program as administrator.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;

namespace TigerApp.Utility.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Restarts the program elevated when it doesn't run as administrator. When elevation is
        /// refused, or isn't known on this system, the program goes on as it is.
        /// </summary>
        public static void RunAsAdmin(string codeBase)
        {
            try
            {
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return;
                }
                Process.Start(new ProcessStartInfo(new Uri(codeBase).LocalPath) { UseShellExecute = true, Verb = "runas" });
            }
            catch (Win32Exception)
            {
                return;
            }
            catch (PlatformNotSupportedException)
            {
                return;
            }
            Environment.Exit(0);
        }
    }
}

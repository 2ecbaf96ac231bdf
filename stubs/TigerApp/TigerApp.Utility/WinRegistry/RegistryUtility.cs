// Stand-in for the maker's TigerApp.Utility library (not available): the program's settings in the
// current user's registry (under Mono, its file-backed registry).
using System;
using Microsoft.Win32;

namespace TigerApp.Utility.WinRegistry
{
    public static class RegistryUtility
    {
        /// <summary>
        /// The value, or null when the key or the value is missing or can't be read.
        /// </summary>
        public static object ReadRegistryKey(string path, string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(path))
                {
                    return key == null ? null : key.GetValue(name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the key when needed; false when the value can't be written.
        /// </summary>
        public static bool WriteRegistryKey(string path, string name, object value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue(name, value);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

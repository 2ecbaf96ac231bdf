// Stand-in for the maker's TigerApp.Localization library (not available): the program's cultures and
// the resources its texts come from.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using TigerApp.Localization.Contracts;

namespace TigerApp.Localization
{
    public static class CultureNames
    {
        public const string en_US = "en-US";
        public const string bn_BD = "bn-BD";
    }

    public static class LocaleManager
    {
        private static string[] _cultures = new string[0];
        private static string _currentCulture;

        internal static ResourceManager Resources { get; private set; }

        public static void SetLocaleAssembly(string baseName, Assembly assembly)
        {
            Resources = new ResourceManager(baseName, assembly);
        }

        public static void SetApplicationCultures(params string[] cultures)
        {
            _cultures = cultures;
        }

        /// <summary>
        /// Applies the culture to this thread and to threads that start later.
        /// </summary>
        public static void SetCurrentLanguage(string cultureCode)
        {
            var culture = CultureInfo.GetCultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            _currentCulture = culture.Name;
        }

        public static string CurrentCulture
        {
            get { return _currentCulture ?? CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// A new bean for each application culture, none checked.
        /// </summary>
        public static IEnumerable<CultureBean> DefaultCultureCollection
        {
            get
            {
                return _cultures.Select(c => new CultureBean
                {
                    CultureCode = c,
                    DisplayName = CultureInfo.GetCultureInfo(c).NativeName
                }).ToList();
            }
        }
    }
}

// Stand-in for the maker's TigerApp.Localization library (not available): texts by key from the
// resources that LocaleManager.SetLocaleAssembly names, in the current or a given culture.
using System.Globalization;

namespace TigerApp.Localization.Language
{
    /// <summary>
    /// Deploy: the text as stored. CR: "\n" in the text becomes a line break. SentenceCase: the
    /// first letter upper case.
    /// </summary>
    public enum Mode
    {
        Deploy,
        CR,
        SentenceCase
    }

    public class TranslationManager
    {
        private static readonly TranslationManager _instance = new TranslationManager();

        public static TranslationManager Instance
        {
            get { return _instance; }
        }

        public string Translate(string key)
        {
            return Translate(key, Mode.Deploy);
        }

        public string Translate(string key, Mode mode)
        {
            return Translate(key, CultureInfo.GetCultureInfo(LocaleManager.CurrentCulture), mode);
        }

        public string Translate(string key, CultureInfo culture)
        {
            return Translate(key, culture, Mode.Deploy);
        }

        /// <summary>
        /// A key with no text is returned as it is.
        /// </summary>
        public string Translate(string key, CultureInfo culture, Mode mode)
        {
            var text = LocaleManager.Resources == null ? null : LocaleManager.Resources.GetString(key, culture);
            if (string.IsNullOrEmpty(text))
            {
                return key;
            }
            switch (mode)
            {
                case Mode.CR:
                    return text.Replace("\\n", "\n");
                case Mode.SentenceCase:
                    return char.ToUpper(text[0], culture) + text.Substring(1);
                default:
                    return text;
            }
        }
    }
}

// Stand-in for the maker's TigerApp.Localization library (not available): the font for each culture.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TigerApp.Localization.Fonts
{
    public class FontFamilyManager
    {
        private static readonly FontFamilyManager _instance = new FontFamilyManager();

        private Dictionary<string, FontFamily> _fontFamilies = new Dictionary<string, FontFamily>();

        public static FontFamilyManager Instance
        {
            get { return _instance; }
        }

        public void SetFontFamily(Dictionary<string, FontFamily> fontFamilies)
        {
            _fontFamilies = fontFamilies;
        }

        /// <summary>
        /// The culture's font, else the system's message font.
        /// </summary>
        public FontFamily FontFamily(string culture)
        {
            FontFamily fontFamily;
            return _fontFamilies.TryGetValue(culture, out fontFamily) ? fontFamily : SystemFonts.MessageFontFamily;
        }
    }
}

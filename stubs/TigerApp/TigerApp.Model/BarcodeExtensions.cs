// Stand-in for the maker's TigerApp.Model library (not available): decodes the text a scanner reads from a card's barcode.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TigerApp.Model
{
    public static class BarcodeExtensions
    {
        private static readonly Regex Element = new Regex(@"<(\w+)>([^<]*)</\1>");
        private static readonly Regex Whole = new Regex(@"^\s*(<(\w+)>[^<]*</\2>\s*)+$");

        /// <summary>
        /// Parses a card barcode. The text is a run of tagged fields, e.g.
        /// <c>&lt;nid&gt;1234567890&lt;/nid&gt;&lt;pin&gt;19901234567890123&lt;/pin&gt;&lt;name&gt;ABDUL KARIM&lt;/name&gt;&lt;dob&gt;1990-01-31&lt;/dob&gt;</c>.
        /// Tags are case-insensitive, unknown tags are ignored; nid (digits) is required.
        /// </summary>
        /// <exception cref="FormatException">The text is not a card barcode.</exception>
        public static Barcode ToBarcode(this string text)
        {
            if (text == null || !Whole.IsMatch(text))
                throw new FormatException("Not a card barcode.");
            var barcode = new Barcode();
            foreach (Match m in Element.Matches(text))
            {
                var value = m.Groups[2].Value.Trim();
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "nid": barcode.NewNid = value; break;
                    case "pin": barcode.Pin = value; break;
                    case "name": barcode.Name = value; break;
                    case "dob": barcode.DateOfBirth = value; break;
                }
            }
            if (string.IsNullOrEmpty(barcode.NewNid) || !barcode.NewNid.All(char.IsDigit))
                throw new FormatException("The barcode carries no valid NID.");
            return barcode;
        }
    }
}

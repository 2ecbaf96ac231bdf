// Stand-in for the maker's TigerApp.MrzDecoder library (not available): parses ICAO 9303 machine readable zones.
using System;
using System.Linq;
using TigerApp.MrzDecoder.record;

namespace TigerApp.MrzDecoder.core
{
    /// <summary>Thrown on text that is not a valid MRZ.</summary>
    public class MrzParseException : Exception
    {
        public MrzParseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Parses the ICAO 9303 TD1 layout (ID card, 3 lines of 30).
    /// </summary>
    public static class MrzParser
    {
        public static MrzRecord parse(string mrz, bool validateCheckDigits)
        {
            if (mrz == null)
                throw new MrzParseException("No MRZ text.");
            var lines = mrz.Trim().Replace("\r\n", "\n").Split('\n');
            if (lines.Any(l => l.Any(c => !(c == '<' || (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z')))))
                throw new MrzParseException("The MRZ holds characters other than A-Z, 0-9 and '<'.");
            if (lines.Length == 3 && lines.All(l => l.Length == 30))
                return ParseTd1(lines, validateCheckDigits);
            throw new MrzParseException("The MRZ is not 3 lines of 30 characters.");
        }

        private static MrzRecord ParseTd1(string[] l, bool validate)
        {
            var number = l[0].Substring(5, 9);
            var numberCheck = l[0][14];
            if (numberCheck == '<')
            {
                // A number longer than 9 goes on in the optional data, ended by its check digit and '<'.
                var rest = l[0].Substring(15).Split('<')[0];
                if (rest.Length < 2)
                    throw new MrzParseException("The long document number has no check digit.");
                number += rest.Substring(0, rest.Length - 1);
                numberCheck = rest[rest.Length - 1];
            }
            if (validate)
            {
                Check(number, numberCheck, "document number");
                Check(l[1].Substring(0, 6), l[1][6], "date of birth");
                Check(l[1].Substring(8, 6), l[1][14], "date of expiry");
                Check(l[0].Substring(5) + l[1].Substring(0, 7) + l[1].Substring(8, 7) + l[1].Substring(18, 11), l[1][29], "composite");
            }
            var record = Record(number, l[1].Substring(15, 3), l[1].Substring(0, 6), l[1][7], l[1].Substring(8, 6));
            SetNames(record, l[2]);
            return record;
        }

        private static MrzRecord Record(string number, string nationality, string birth, char sex, string expiry)
        {
            if (sex != 'M' && sex != 'F' && sex != '<' && sex != 'X')
                throw new MrzParseException("Bad sex '" + sex + "'.");
            return new MrzRecord
            {
                DocumentNumber = number.TrimEnd('<'),
                Nationality = nationality.TrimEnd('<'),
                DateOfBirth = ParseDate(birth),
                ExpirationDate = ParseDate(expiry),
                Sex = sex == 'M' ? MrzSex.Male : sex == 'F' ? MrzSex.Female : MrzSex.Unspecified
            };
        }

        /// <summary>The name field is SURNAME&lt;&lt;GIVEN&lt;NAMES, filled with '&lt;'.</summary>
        private static void SetNames(MrzRecord record, string field)
        {
            var at = field.IndexOf("<<", StringComparison.Ordinal);
            var surname = at < 0 ? field : field.Substring(0, at);
            var given = at < 0 ? string.Empty : field.Substring(at + 2);
            record.Surname = surname.Trim('<').Replace('<', ' ');
            record.GivenNames = given.Trim('<').Replace('<', ' ');
        }

        /// <summary>YYMMDD; the year stays two digits.</summary>
        private static MrzDate ParseDate(string text)
        {
            int value;
            if (!int.TryParse(text, out value))
                throw new MrzParseException("Bad date '" + text + "'.");
            var date = new MrzDate { year = value / 10000, month = value / 100 % 100, day = value % 100 };
            if (date.month < 1 || date.month > 12 || date.day < 1 || date.day > DateTime.DaysInMonth(2000 + date.year, date.month))
                throw new MrzParseException("Bad date '" + text + "'.");
            return date;
        }

        /// <summary>ICAO check digit: weights 7, 3, 1 over 0-9, A-Z (10-35) and '&lt;' (0), modulo 10.</summary>
        private static void Check(string data, char digit, string what)
        {
            int[] weights = { 7, 3, 1 };
            var sum = 0;
            for (var i = 0; i < data.Length; i++)
            {
                var c = data[i];
                sum += (c == '<' ? 0 : char.IsDigit(c) ? c - '0' : c - 'A' + 10) * weights[i % 3];
            }
            if ((digit == '<' ? 0 : digit - '0') != sum % 10)
                throw new MrzParseException("The " + what + " check digit is wrong.");
        }
    }
}

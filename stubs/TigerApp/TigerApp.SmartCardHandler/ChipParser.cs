// Stand-in for the maker's TigerApp.SmartCardHandler library (not available): decodes the chip's record files read from the device bench.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TigerApp.Model;

namespace TigerApp.SmartCardHandler
{
    public sealed partial class SmartCardUtils
    {
        /// <summary>
        /// Fills <paramref name="chip"/> (created when null) from records of UTF-8 lines <c>Field=Value</c>,
        /// Field being a <see cref="Chip"/> property: dates as yyyy-MM-dd, Photo and fingerprints as base64,
        /// blank lines skipped. Returns false, leaving the chip as it was, when a line has no '=', names an
        /// unknown field or holds a bad value, or when neither the records nor the chip give a NewNid.
        /// </summary>
        public bool ParseChipDetails(Dictionary<string, byte[]> records, ref Chip chip)
        {
            var values = new List<KeyValuePair<PropertyInfo, object>>();
            var hasNid = chip != null && !string.IsNullOrEmpty(chip.NewNid);
            try
            {
                foreach (var record in records.Values)
                {
                    foreach (var line in Encoding.UTF8.GetString(record).Split('\n'))
                    {
                        if (line.Trim().Length == 0)
                            continue;
                        var at = line.IndexOf('=');
                        if (at < 0)
                            return false;
                        var property = typeof(Chip).GetProperty(line.Substring(0, at).Trim());
                        if (property == null || !property.CanWrite)
                            return false;
                        var value = ParseValue(property.PropertyType, line.Substring(at + 1).Trim());
                        values.Add(new KeyValuePair<PropertyInfo, object>(property, value));
                        hasNid |= property.Name == "NewNid" && !string.IsNullOrEmpty((string)value);
                    }
                }
            }
            catch (FormatException)
            {
                return false;
            }
            if (!hasNid)
                return false;
            if (chip == null)
                chip = new Chip();
            foreach (var pair in values)
                pair.Key.SetValue(chip, pair.Value);
            return true;
        }

        private static object ParseValue(Type type, string text)
        {
            if (type == typeof(string))
                return text;
            if (text.Length == 0)
                return null;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            return DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using TigerApp.Model;

namespace NIDV.Manager
{
    /// <summary>
    /// Writes the chip data to a file as text, JSON or XML.
    /// </summary>
    public static class DataExporter
    {
        /// <summary>
        /// One "Field: value" line per chip field. Dates are yyyy-MM-dd, the photo and the
        /// fingerprints base64.
        /// </summary>
        public static void ExportDataToText(Chip chip, string path)
        {
            var lines = chip.GetType().GetProperties().Where(p => p.CanWrite).Select(p =>
            {
                var value = p.GetValue(chip);
                if (value is DateTime)
                    value = ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                else if (value is byte[])
                    value = Convert.ToBase64String((byte[])value);
                return p.Name + ": " + value;
            });
            File.WriteAllLines(path, lines);
        }

        public static void ExportDataToJson(Chip chip, string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(chip, Formatting.Indented));
        }

        public static void ExportDataToXml(Chip chip, string path)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(Chip)).Serialize(writer, chip);
            }
        }
    }
}

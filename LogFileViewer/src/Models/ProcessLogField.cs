using System;
using System.Globalization;

namespace LogFileViewer.Models
{
    /// <summary>
    /// One field of a 'C' line layout. The text is the field's definition,
    /// "Name,Format,ReadModes,SetModes", from which the read and set run modes are taken as
    /// hexadecimal RunMode bits; missing or unparsable modes are None.
    /// </summary>
    public class ProcessLogField
    {
        public ProcessLogField(string name, string format, string text)
        {
            Name = name;
            Format = format;
            string[] parts = text.Split(',');
            ReadParType = ModeOf(parts, 2);
            SetParType = ModeOf(parts, 3);
        }

        public string Name { get; private set; }
        public string Format { get; private set; }
        public RunMode ReadParType { get; protected set; }
        public RunMode SetParType { get; private set; }

        /// <summary>
        /// Applies the display format to a logged value: "%.Nf" gives N decimal places and "%d" a
        /// whole number, e.g. "12.345" is "12.3" with "%.1f". Values that are not numbers, and
        /// other formats, are returned as given.
        /// </summary>
        public string FormatValue(string value)
        {
            double number;
            if (string.IsNullOrEmpty(Format) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return value;
            if (Format == "%d")
                return Math.Round(number).ToString(CultureInfo.InvariantCulture);
            if (Format.StartsWith("%.") && Format.EndsWith("f"))
                return number.ToString("F" + Format.Substring(2, Format.Length - 3), CultureInfo.InvariantCulture);
            return value;
        }

        private static RunMode ModeOf(string[] parts, int index)
        {
            int mode;
            if (parts.Length > index && int.TryParse(parts[index], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mode))
                return (RunMode)mode;
            return RunMode.None;
        }
    }
}

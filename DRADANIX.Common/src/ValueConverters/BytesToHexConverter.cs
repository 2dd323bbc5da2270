/*
 * One-way converter that shows a byte array as space-separated hex pairs; for example, {0x0A,
 * 0xFF} becomes "0A FF".
 */
namespace DRADANIX.Common.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BytesToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Binding.DoNothing;

            byte[] bytes = value as byte[];
            // Null or non-byte-array values return Binding.DoNothing, so the target keeps its
            // current value.
            if (bytes == null) return Binding.DoNothing;

            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Not implemented");
        }
    }
}

/*
 * WPF converter that shows any value as its ToString text, or an empty string for null. It parses
 * edited text back to a double, returning 0.0 for null or non-numeric text.
 */
using System;
using System.Windows.Data;

namespace DRADANIX.Common.ValueConverters
{
    public class SafeDoubleConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null) return value.ToString();
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d;
            // This TryParse overload uses the current thread culture, not the culture argument.
            if (value != null && double.TryParse(value.ToString(), out d)) return d;
            return 0.0;
        }
    }
}

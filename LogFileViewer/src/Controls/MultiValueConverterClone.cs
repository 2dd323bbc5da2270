/*
 * Hands a MultiBinding one shallow copy of its source values as a single array; converting back
 * returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LogFileViewer.Controls
{
    public class MultiValueConverterClone : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

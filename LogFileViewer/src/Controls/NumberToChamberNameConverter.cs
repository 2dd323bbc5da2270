using System.Collections;
using System.Globalization;
using System.Windows.Data;
using LogFileViewer.Models;
using System.Collections.Generic;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Turns a sequence of chamber numbers into display strings, using the configured chamber name
    /// where one exists and the number itself otherwise. A single number gives its one string.
    /// </summary>
    public class NumberToChamberNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
                return ((List<string>)Convert(new[] { value }, targetType, parameter, culture))[0];

            var values = value as IEnumerable;
            var list = new List<string>();

            if (values != null)
            {
                int chamberNumber;
                string chamberName;

                foreach (var v in values)
                {
                    // Each item is unboxed straight to int, so any element that is not a boxed int
                    // throws here.
                    chamberNumber = (int)v;
                    chamberName = string.Empty;

                    if (CommandLineOptions.Options.ChamberNames.TryGetValue(chamberNumber, out chamberName))
                        list.Add(chamberName);
                    else
                        list.Add(chamberNumber.ToString());
                }
            }

            // A null or non-enumerable value gives an empty list, not null.
            return list;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; the returned value is ignored by callers in this file.
            return -1;
        }
    }
}

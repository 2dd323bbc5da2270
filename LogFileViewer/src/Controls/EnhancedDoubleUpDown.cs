/*
 * A double up-down control whose typed text always converts to a number instead of to no value.
 */
using Xceed.Wpf.Toolkit;

namespace LogFileViewer.Controls
{
    public class EnhancedDoubleUpDown : DoubleUpDown
    {
        public EnhancedDoubleUpDown()
        {
        }

        protected override double? ConvertTextToValue(string text)
        {
            double converted;
            
            if (double.TryParse(text, out converted))
			{
				return converted;
			}

            // Text that double.TryParse rejects under the current culture, including empty text,
            // becomes 0 rather than null.
            return 0;
        }

    }
}

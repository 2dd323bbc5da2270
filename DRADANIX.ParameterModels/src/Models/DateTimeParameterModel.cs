/*
 * A date-and-time parameter that can also be set from invariant-culture text.
 */
using System;
using System.Globalization;

namespace DRADANIX.ParameterModels.Models
{
    public class DateTimeParameterModel : BaseParameterModel<DateTime>
    {
        public DateTimeParameterModel()
        {
        }

        public DateTimeParameterModel(DateTime value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        /// <summary>
        /// Parses invariant-culture date text, the form ToString writes.
        /// </summary>
        public override bool TryParse(string input)
        {
            DateTime value;
            // With DateTimeStyles.None, text without zone information gives a time of unspecified
            // kind; text that fails to parse leaves Value as it was.
            if (!DateTime.TryParse(input, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return false;
            // The setter raises its change events only when the parsed time differs from the
            // stored one.
            Value = value;
            return true;
        }
    }
}

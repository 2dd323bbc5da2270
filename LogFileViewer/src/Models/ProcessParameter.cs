using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using DRADANIX.ParameterModels.Models;

namespace LogFileViewer.Models
{
    /// <summary>
    /// One field of a loaded run: its set value for each step and its measured values, in the
    /// order of the data lines.
    /// </summary>
    public class ProcessParameter
    {
        private ToleranceBand _tolerance;

        /// <summary>
        /// The set value is the first entry of SetValues, for the given step.
        /// </summary>
        public ProcessParameter(Dispatcher dispatcher, ProcessLogField field, string setValue, int stepNo)
        {
            Field = field;
            Values = new List<string>();
            SetValues = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(stepNo, setValue) };
            IsVisible = new BooleanParameterModel(true);
            Selected = new IntParameterModel(0);
            VisibilityOption = new EnumParameterModel<VisibilityOptions>(VisibilityOptions.Auto);
            // Auto shows the parameter like Show; only Hide hides it.
            VisibilityOption.ValueChanged += (sender, e) => IsVisible.Value = VisibilityOption.Value != VisibilityOptions.Hide;
        }

        public ProcessLogField Field { get; private set; }

        /// <summary>
        /// The measured values, one per data line.
        /// </summary>
        public List<string> Values { get; private set; }

        /// <summary>
        /// The set values keyed by step number, in the order the steps were read.
        /// </summary>
        public List<KeyValuePair<int, string>> SetValues { get; private set; }

        /// <summary>
        /// The set value of the last step read, or "" before any.
        /// </summary>
        public string SetValue
        {
            get { return SetValues.Count > 0 ? SetValues[SetValues.Count - 1].Value : string.Empty; }
        }

        public BooleanParameterModel IsVisible { get; private set; }

        /// <summary>
        /// Two bits per graph, graph g at bits 2(g-1) and 2(g-1)+1: the low bit alone is the left
        /// axis and both bits the right axis.
        /// </summary>
        public IntParameterModel Selected { get; private set; }

        public EnumParameterModel<VisibilityOptions> VisibilityOption { get; private set; }

        /// <summary>
        /// Made on first use, so runs that are only exported or analysed never build one.
        /// </summary>
        public ToleranceBand Tolerance
        {
            get { return _tolerance ?? (_tolerance = new ToleranceBand()); }
        }

        /// <summary>
        /// The first value is tried, then the last one, because a column may start or end blank.
        /// Either one parsing with the invariant culture makes the parameter numeric.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                double number;
                Func<string, bool> isNumber = v => double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
                return Values.Count > 0 && (isNumber(Values[0]) || isNumber(Values[Values.Count - 1]));
            }
        }

        /// <summary>
        /// Text rather than a number: not numeric, and one of the first ten values is not blank.
        /// </summary>
        public bool TextField
        {
            get { return !IsNumeric && Values.Take(10).Any(v => !string.IsNullOrWhiteSpace(v)); }
        }
    }
}

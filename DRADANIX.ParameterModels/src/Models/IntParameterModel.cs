using System;
using System.Globalization;

namespace DRADANIX.ParameterModels.Models
{
    /// <summary>
    /// An integer that the setter clamps to the range Min to Max.
    /// </summary>
    public class IntParameterModel : BaseParameterModel<int>
    {
        private int _min = int.MinValue;
        private int _max = int.MaxValue;

        public IntParameterModel()
        {
        }

        public IntParameterModel(int value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        public override int Value
        {
            get { return base.Value; }
            set { base.Value = Math.Max(_min, Math.Min(_max, value)); }
        }

        public int Min { get => _min; set => _min = value; }
        public int Max { get => _max; set => _max = value; }

        /// <summary>
        /// Parses invariant-culture integer text; the parsed value is clamped like any other set.
        /// </summary>
        public override bool TryParse(string input)
        {
            int value;
            if (!int.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return false;
            Value = value;
            return true;
        }
    }
}

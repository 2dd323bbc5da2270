using System.Globalization;

namespace DRADANIX.ParameterModels.Models
{
    public class FloatParameterModel : BaseParameterModel<float>
    {
        public FloatParameterModel()
        {
        }

        public FloatParameterModel(float value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        /// <summary>
        /// Parses invariant-culture number text, so "1.5" reads the same on every machine.
        /// </summary>
        public override bool TryParse(string input)
        {
            float value;
            if (!float.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            Value = value;
            return true;
        }

        /// <summary>
        /// Writes invariant text that parses back to the same value ("R"; the default keeps only 7 digits).
        /// </summary>
        public override string ToString()
        {
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}

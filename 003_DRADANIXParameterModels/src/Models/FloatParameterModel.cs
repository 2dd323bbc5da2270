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
    }
}

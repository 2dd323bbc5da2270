/*
 * A boolean parameter that can also be set from text.
 */
namespace DRADANIX.ParameterModels.Models
{
    public class BooleanParameterModel : BaseParameterModel<bool>
    {
        public BooleanParameterModel()
        {
        }

        public BooleanParameterModel(bool value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        /// <summary>
        /// Accepts "true" or "false" in any case.
        /// </summary>
        public override bool TryParse(string input)
        {
            bool value;
            // Text that bool.TryParse rejects, such as null or "yes", leaves Value as it was.
            if (!bool.TryParse(input, out value))
                return false;
            // Goes through the Value setter, so listeners hear of it only if the value changed.
            Value = value;
            return true;
        }
    }
}

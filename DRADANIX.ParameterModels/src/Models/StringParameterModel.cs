namespace DRADANIX.ParameterModels.Models
{
    public class StringParameterModel : BaseParameterModel<string>
    {
        public StringParameterModel()
        {
        }

        public StringParameterModel(string value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        /// <summary>
        /// Any text is a valid string, so this always succeeds.
        /// </summary>
        public override bool TryParse(string input)
        {
            Value = input;
            return true;
        }
    }
}

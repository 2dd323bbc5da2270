namespace DRADANIX.ParameterModels.Models
{
    /// <summary>
    /// Holds any object; with no type to parse into, TryParse always fails.
    /// </summary>
    public class ObjectParameterModel : BaseParameterModel<object>
    {
        public ObjectParameterModel()
        {
        }

        public ObjectParameterModel(object value, bool readOnly = false)
            : base(value, readOnly)
        {
        }
    }
}

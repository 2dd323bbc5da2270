/*
 * An enum parameter that can also be set from a member's name.
 */
using System;

namespace DRADANIX.ParameterModels.Models
{
    public class EnumParameterModel<T> : BaseParameterModel<T>
        where T : struct
    {
        public EnumParameterModel()
        {
        }

        public EnumParameterModel(T value, bool readOnly = false)
            : base(value, readOnly)
        {
        }

        /// <summary>
        /// Parses a member name, ignoring case.
        /// </summary>
        public override bool TryParse(string input)
        {
            T value;
            // Enum.TryParse also accepts numeric text, so "1" parses to the value 1 even when no
            // member is defined with it.
            if (!Enum.TryParse(input, true, out value))
                return false;
            Value = value;
            return true;
        }
    }
}

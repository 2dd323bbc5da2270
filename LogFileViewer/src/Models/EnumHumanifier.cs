using System;
using DRADANIX.ParameterModels.ViewModels;

namespace LogFileViewer.Models
{
    public static class EnumHumanifier
    {
        /// <summary>
        /// Gives an enum value's [Description] text, else its name. Anything else gives its string
        /// form, and null gives an empty string.
        /// </summary>
        public static string GetEnumValueDescription(object value)
        {
            var e = value as Enum;
            return e != null ? EnumHelper.GetHint(e) : Convert.ToString(value);
        }
    }
}

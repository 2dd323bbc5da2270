using System;
using System.ComponentModel;
using System.Reflection;

namespace DRADANIX.ParameterModels.ViewModels
{
    public static class EnumHelper
    {
        /// <summary>
        /// Gives the readable label of an enum member: its [Description] text, else its name.
        /// </summary>
        public static string GetHint(Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                    return attribute.Description;
            }

            return name;
        }
    }
}

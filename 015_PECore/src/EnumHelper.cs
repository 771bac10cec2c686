/*
 * Reads enum metadata: the number of members of an enum type and the [Description] label of a
 * value, or the value's name where it has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace PECore
{
    public static class EnumHelper
    {
        /// <summary>Броят на стойностите в изброимия тип.</summary>
        public static int GetCount(this Type enumType)
        {
            return Enum.GetNames(enumType).Length;
        }

        /// <summary>Текстът от атрибута Description на стойността.</summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return string.Empty;
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}

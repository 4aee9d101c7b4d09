/*
 * Returns the text of an enum value's DescriptionAttribute, or the value's name when it has none.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            // The value must be one named member: for anything else GetField returns null and this
            // line throws.
            return value.GetType()
                        .GetField(value.ToString())
                        .GetCustomAttributes(typeof(DescriptionAttribute), false)
                        .OfType<DescriptionAttribute>()
                        .FirstOrDefault()
                        ?.Description ?? value.ToString();
        }
    }
}

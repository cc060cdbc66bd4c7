/*
 * Turns an enum value into display text, preferring its Description attribute and falling back to
 * the member name.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace SOLRELIO.Util
{
    public class EnumUtility
    {
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            // No field is found when the value has no single named member, such as an undefined
            // number cast to the enum.
            if (fi == null)
            {
                return value.ToString();
            }
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }
    }
}

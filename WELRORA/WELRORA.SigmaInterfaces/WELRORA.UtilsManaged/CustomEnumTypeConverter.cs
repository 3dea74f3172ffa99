using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Converts the members of an enumeration to and from the text of their [Description] attribute
    /// (the member name when there is none), so lists and property grids show readable texts.
    /// </summary>
    public class CustomEnumTypeConverter<T> : EnumConverter where T : struct
    {
        public CustomEnumTypeConverter() : base(typeof(T))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                return DescriptionOf(value.ToString());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (string name in Enum.GetNames(typeof(T)))
                {
                    if (DescriptionOf(name) == text)
                    {
                        return Enum.Parse(typeof(T), name);
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private static string DescriptionOf(string memberName)
        {
            FieldInfo field = typeof(T).GetField(memberName);
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? memberName;
        }
    }
}

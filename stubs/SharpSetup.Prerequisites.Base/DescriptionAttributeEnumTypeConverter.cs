// Stand-in for the SharpSetup framework's SharpSetup.Prerequisites.Base library, written from the
// plug-in's calls: only the members that it uses.
using System;
using System.ComponentModel;
using System.Globalization;

namespace SharpSetup.Prerequisites.Base
{
    /// <summary>
    /// Shows each member of enum T as its [Description] text, reads that text back, and offers the
    /// members as standard values.
    /// </summary>
    public class DescriptionAttributeEnumTypeConverter<T> : EnumConverter where T : struct
    {
        public DescriptionAttributeEnumTypeConverter() : base(typeof(T)) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                var field = typeof(T).GetField(value.ToString());
                var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                    return description.Description;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                if (Equals(ConvertTo(context, culture, member, typeof(string)), value))
                    return member;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

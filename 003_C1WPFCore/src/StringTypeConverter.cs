using System;
using System.ComponentModel;
using System.Globalization;

namespace C1.WPF.Core
{
    /// <summary>
    /// Base for converters that convert only between a value and a string. Subclasses supply the
    /// two string methods.
    /// </summary>
    internal abstract class StringTypeConverter : TypeConverter
    {
        /// <summary>
        /// Converts the given object to the converter's native type.
        /// </summary>
        public abstract object ConvertFromString(ITypeDescriptorContext context, CultureInfo culture, string text);
        /// <summary>
        /// Converts the given target to the converter's native type.
        /// </summary>
        public abstract string ConvertToString(ITypeDescriptorContext context, CultureInfo culture, object value);
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // A null source type is rejected here rather than answered with false.
            if (sourceType == null)
            {
                throw new ArgumentNullException("sourceType");
            }

            return sourceType == typeof(string) || sourceType == typeof(string);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(string);
        }

        /// <summary>
        /// Converts the given object to the converter's native type.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null input is passed on as an empty string, so subclasses never receive null text.
            return ConvertFromString(context, culture, value == null ? string.Empty : value.ToString());
        }

        /// <summary>
        /// Converts the given object to a string by calling ConvertToString.
        /// Only string is supported as the destination type.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
            {
                throw new ArgumentNullException("Only supports string ");
            }

            // Reached only when the destination is string.
            return ConvertToString(context, culture, value);
        }
    }
}

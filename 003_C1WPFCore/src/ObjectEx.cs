using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace C1.WPF.Core
{
    internal static class ObjectEx
    {
        /// <summary>
        /// Reads a dotted property path from source, as a binding would, and returns the value when
        /// it is a T, else default. A null link on the way, or a name the object lacks, gives
        /// default. Properties are looked up through TypeDescriptor, so a DataRowView's columns
        /// count as properties. An empty path or "." reads source itself.
        /// </summary>
        public static T GetPropertyValue<T>(this object source, string path)
        {
            return GetPropertyValue<T>(source, path, null, null, null);
        }

        /// <summary>
        /// As above, then passes the value through converter, with typeof(T) as the target type.
        /// </summary>
        public static T GetPropertyValue<T>(object source, string path, IValueConverter converter, object parameter, CultureInfo culture)
        {
            object value = source;
            if (!string.IsNullOrEmpty(path) && path != ".")
            {
                foreach (var name in path.Split('.'))
                {
                    if (value == null)
                        break;
                    var property = TypeDescriptor.GetProperties(value).Find(name.Trim(), false);
                    value = property?.GetValue(value);
                }
            }
            if (converter != null)
                value = converter.Convert(value, typeof(T), parameter, culture ?? CultureInfo.CurrentCulture);
            return value is T result ? result : default(T);
        }

        /// <summary>
        /// Converts value to targetType with the current culture. Null gives null, or the default
        /// of a non-nullable value type; a value of the type is returned as it is; strings and
        /// numbers become enum members; IConvertible values go through Convert.ChangeType and
        /// anything else through the type's TypeConverter, which throws when it cannot convert.
        /// </summary>
        public static object Convert(object value, Type targetType)
        {
            if (value == null)
                return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? Activator.CreateInstance(targetType) : null;
            if (targetType.IsInstanceOfType(value))
                return value;
            var type = TypeEx.GetNonNullableType(targetType);
            if (type == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (type.IsEnum)
                return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            return TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.CurrentCulture, value);
        }
    }
}

using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace C1.WPF.Core
{
    /// <summary>
    /// A value converter that changes value from a visibility to a boolean and backwards.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityConverter"/> class.
        /// </summary>
        public VisibilityConverter()
        {
            Opposite = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this converter parameter must be inverted.
        /// </summary>
        public bool Opposite { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Either "not" as the parameter or Opposite inverts the result. Both together still
            // invert only once.
            var isOpposite = object.Equals(parameter, "not") || Opposite;

            if (value is bool && targetType == typeof(Visibility))
            {
                // true gives Visible and false gives Collapsed, swapped when inverted. Hidden is
                // never produced.
                return (bool)value != isOpposite ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is Visibility && TypeEx.GetNonNullableType(targetType) == typeof(bool))
            {
                // Only Visible counts as true, so Hidden and Collapsed both give false before
                // inversion. A bool? target is accepted.
                return ((Visibility)value == Visibility.Visible) == isOpposite ? false : true;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reusing Convert works in both directions because it chooses a branch from the
            // value's type and the target type.
            return Convert(value, targetType, parameter, culture);
        }
    }
}

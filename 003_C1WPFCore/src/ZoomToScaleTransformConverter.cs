/*
 * Binding converter that turns a zoom factor into a uniform ScaleTransform and back, returning
 * null whenever the value or target type does not fit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Converts a <see cref="double"/> value to a <see cref="ScaleTransform"/> with the same value
    /// for ScaleX and ScaleY.
    /// </summary>
    public class ZoomToScaleTransformConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // targetType must accept a ScaleTransform, for example Transform or object; a boxed
            // int or any other non-double value returns null. A value of 1.5 gives ScaleX = ScaleY
            // = 1.5.
            if (value is double d && targetType.IsAssignableFrom(typeof(ScaleTransform)))
            {
                return new ScaleTransform
                {
                    ScaleX = d,
                    ScaleY = d
                };
            }

            return null;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ScaleTransform st && targetType.IsAssignableFrom(typeof(double)))
            {
                // Only ScaleX is read back; ScaleY is ignored even if it differs.
                return st.ScaleX;
            }

            return null;
        }
    }
}

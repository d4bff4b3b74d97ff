/*
 * Converts a brush, color or hue number to a Color, then returns it as a Color or a
 * SolidColorBrush according to the target type. ConvertBack runs the same logic, so both
 * directions behave alike. C1BrushBuilder calls the static Convert directly.
 */
namespace C1.WPF.Core
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ColorConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType);
        }

        internal static object Convert(object value, Type targetType)
        {
            // White is the result for unrecognized values and for gradients with no stops.
            Color color = Colors.White;

            if (value is SolidColorBrush)
            {
                color = ((SolidColorBrush)value).Color;
            }
            else if (value is GradientBrush)
            {
                var gradientBrush = (GradientBrush)value;

                if (gradientBrush.GradientStops.Count > 0)
                {
                    color = gradientBrush.GradientStops[0].Color;
                }
            }
            else if (value is Color)
            {
                color = (Color)value;
            }
            else if (value is double)
            {
                var hue = (double)value;
                // A double is taken as a hue in 0..1 at full saturation and half luminance, e.g.
                // 0.5 gives about (0,255,255).
                var c = new C1HslColor((float)hue, 1, 0.5f);
                color = c.ToColor();
            }

            // Only the type's simple name is compared, so a target such as SolidColorBrush matches
            // neither branch and gets the input value back unchanged.
            if (targetType.Name == "Color")
            {
                return color;
            }
            else if (targetType.Name == "Brush")
            {
                return new SolidColorBrush(color);
            }
            return value;
        }
    }


}

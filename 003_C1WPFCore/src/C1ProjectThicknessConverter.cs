/*
 * Binding converter that projects one side of a Thickness to a double, scaled by a ratio. The
 * parameter is a case-insensitive list of tokens separated by hyphens. The last "ratio:x" token
 * sets the scale, "negate" flips it, and the first of left, top, right, bottom present picks the
 * side. For example, "Left-Ratio:0.5-Negate" applied to a left of 10 returns -5.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.Core
{
    public class C1ProjectThicknessConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a Thickness and the parameter a string, or the casts throw.
            var val = (Thickness)value;
            var paramToken = new List<string>(((string)parameter).ToLower().Split(new char[] { '-' }));
            double ratio = 1;

            // 비율이 있는 경우..
            foreach (var tokenp in paramToken)
            {
                if (tokenp.StartsWith("ratio:"))
                {
                    // Parsed with the invariant culture, so the decimal separator is '.'; a later
                    // ratio token overrides an earlier one.
                    ratio = double.Parse(tokenp.Substring(6), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (paramToken.Contains("negate"))
            {
                ratio = -ratio;
            }

            if (paramToken.Contains("left"))
            {
                return (val.Left) * ratio;
            }

            if (paramToken.Contains("top"))
            {
                return (val.Top) * ratio;
            }

            if (paramToken.Contains("right"))
            {
                return (val.Right) * ratio;
            }

            if (paramToken.Contains("bottom"))
            {
                return (val.Bottom) * ratio;
            }

            // Thrown when the parameter names no side.
            throw new ArgumentException();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

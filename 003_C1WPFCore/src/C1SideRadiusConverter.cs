/*
 * Binding converter that keeps only the named corners of a CornerRadius, scaled by a ratio, and
 * zeroes the others. A double value is treated as a uniform radius, and any other value as all
 * zeros. For example, value 8 with parameter "TopLeft BottomLeft" gives (8,0,0,8).
 */
namespace C1.WPF.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class C1SideRadiusConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CornerRadius val = default(CornerRadius);

            if (value is CornerRadius)
            {
                val = (CornerRadius)value;
            }
            else if (value is double)
            {
                val = new CornerRadius((double)value);
            }

            // Tokens are split on hyphens and spaces, so corner names must be written as single
            // words; "top-left" becomes "top" and "left", which select nothing.
            var paramToken = new List<string>(((string)parameter).ToLower().Split(new char[] { '-', ' ' }));
            double ratio = 1;

            // 비율이 있는 경우..
            foreach (var tokenp in paramToken)
            {
                if (tokenp.StartsWith("ratio:"))
                {
                    // There is no negate token here, but a negative ratio such as "ratio:-1" has
                    // the same effect.
                    ratio = double.Parse(tokenp.Substring(6), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return new CornerRadius(paramToken.Contains("topleft") ? (val.TopLeft) * ratio : 0,
                paramToken.Contains("topright") ? (val.TopRight) * ratio : 0,
                paramToken.Contains("bottomright") ? (val.BottomRight) * ratio : 0,
                paramToken.Contains("bottomleft") ? (val.BottomLeft) * ratio : 0);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

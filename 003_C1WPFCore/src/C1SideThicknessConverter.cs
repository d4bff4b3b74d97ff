/*
 * Binding converter that keeps only the named sides of a Thickness, scaled by a ratio, and zeroes
 * the others. Parameter tokens are hyphen-separated and case-insensitive. "all" selects every
 * side, "ratio:x" scales and "negate" flips the sign. For example, Thickness(4,6,4,6) with
 * "top-bottom-ratio:2" gives (0,12,0,12).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Data;

namespace C1.WPF.Core
{
    public class C1SideThicknessConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (Thickness)value;
            var paramToken = new List<string>(((string)parameter).ToLower().Split(new char[] { '-' }));
            double ratio = 1;

            // 비율이 있는 경우..
            foreach (var tokenp in paramToken)
            {
                if (tokenp.StartsWith("ratio:"))
                {
                    ratio = double.Parse(tokenp.Substring(6), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (paramToken.Contains("negate"))
            {
                ratio = -ratio;
            }

            // Each side checks both its own name and "all".
            return new Thickness(paramToken.ContainsAny(new string[] { "left", "all" }) ? (val.Left) * ratio : 0,
                paramToken.ContainsAny(new string[] { "top", "all" }) ? (val.Top) * ratio : 0,
                paramToken.ContainsAny(new string[] { "right", "all" }) ? (val.Right) * ratio : 0,
                paramToken.ContainsAny(new string[] { "bottom", "all" }) ? (val.Bottom) * ratio : 0);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Converts text made of space-separated "x,y" pairs into a Point array through the TypeConverter
 * pattern. ConvertFrom passes the value to TryConvert, which turns null into an empty array and a
 * string into the result of the public Parse. Any other source type goes to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using Media = System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Converts an array of <see cref="Point"/> values and string to and from equivalent types.
    /// </summary>
    public class PointArrayTypeConverter : TypeConverter
    {
        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // TryConvert accepts only null and strings; anything else reaches the base
            // implementation, which reports the conversion as unsupported.
            if (TryConvert(value, out var points))
            {
                return points;
            }

            return base.ConvertFrom(context, culture, value);
        }

        private bool TryConvert(object value, out Point[] points)
        {
            if (value == null)
            {
                points = Array.Empty<Point>();
                return true;
            }

            if (value is string)
            {
                var str = value as string;
                points = Parse(str);
                return true;
            }

            points = null;
            return false;
        }

        /// <summary>
        /// Parses <see cref="PointCollection"/> string.
        /// </summary>
        public static Point[] Parse(string str)
        {
            // Tokens are split on single spaces only. A token is kept only if it splits into
            // exactly two invariant-culture numbers, and anything else is dropped silently. For
            // example, "1,2 3 4.5,6" yields (1,2) and (4.5,6), while "1, 2" yields nothing because
            // "1," and "2" are each rejected.
            var segments = str.Split(' ').ToList();
            var points = new List<Point>();

            // Both branches remove the head token, so the loop runs once per token and an empty
            // string gives an empty array.
            while (segments.Count > 0)
            {
                var segment = segments[0].Split(',');
                if (segment.Length == 2 && double.TryParse(segment[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var x) && double.TryParse(segment[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var y))
                {
                    points.Add(new Point(x, y));
                    segments.RemoveAt(0);
                }
                else
                {
                    segments.RemoveAt(0);
                }
            }

            return points.ToArray();
        }
    }
}

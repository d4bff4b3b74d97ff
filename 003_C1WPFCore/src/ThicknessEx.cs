/*
 * Builds, combines and parses WPF Thickness values. The Create overloads follow the one-, two- and
 * four-value shorthand, and TryParse maps the count of parsed numbers onto those same overloads.
 * The extension methods work on the four edges side by side.
 */
using System.Collections.Generic;
using System.Windows;

namespace C1.WPF.Core
{
    static class ThicknessEx
    {
        #region Creating methods
        public static Thickness Create(double uniformLength)
        {
            return Create(uniformLength, uniformLength, uniformLength, uniformLength);
        }

        /// <summary>
        /// Horizontal goes to Left and Right, vertical to Top and Bottom: (4, 2) gives 4,2,4,2.
        /// </summary>
        public static Thickness Create(double horizontal, double vertical)
        {
            return Create(horizontal, vertical, horizontal, vertical);
        }

        public static Thickness Create(double left, double top, double right, double bottom)
        {
            return new Thickness(left, top, right, bottom);
        }
        #endregion

        #region Extension methods
        public static Thickness Opposite(this Thickness thickness)
        {
            return Create(
                -thickness.Left,
                -thickness.Top,
                -thickness.Right,
                -thickness.Bottom);
        }

        /// <summary>
        /// Edge-by-edge product, so (2,2,2,2) times (1,0,1,0) gives (2,0,2,0), which can mask out
        /// edges.
        /// </summary>
        public static Thickness Multiply(this Thickness thickness1, Thickness thickness2)
        {
            return Create(
               thickness1.Left * thickness2.Left,
               thickness1.Top * thickness2.Top,
               thickness1.Right * thickness2.Right,
               thickness1.Bottom * thickness2.Bottom
               );
        }

        public static Thickness Sum(this Thickness thickness1, Thickness thickness2)
        {
            return Create(
                thickness1.Left + thickness2.Left,
                thickness1.Top + thickness2.Top,
                thickness1.Right + thickness2.Right,
                thickness1.Bottom + thickness2.Bottom
                );
        }

        /// <summary>
        /// Thickness == compares all four sides exactly.
        /// </summary>
        public static bool Equals(Thickness thickness1, Thickness thickness2) => thickness1 == thickness2;
        #endregion

        internal static bool TryParse(string text, out Thickness cellPadding)
        {
            // Null text leaves values null and drops through to the failure result.
            var values = text?.Split(new[] { ',', ' ' });

            if (values is not null)
            {
                var parsed = new List<double>();
                foreach (var value in values)
                {
                    // Tokens that fail to parse, including empty ones from ", " or doubled
                    // separators, are dropped silently, and parsing uses the current culture; "5,
                    // 10" splits to "5", "", "10" and yields horizontal 5 and vertical 10.
                    if (double.TryParse(value, out var db))
                        parsed.Add(db);
                }

                if (parsed.Count == 1)
                {
                    cellPadding = Create(parsed[0]);
                    return true;
                }
                if (parsed.Count == 2)
                {
                    cellPadding = Create(parsed[0], parsed[1]);
                    return true;
                }
                if (parsed.Count == 4)
                {
                    cellPadding = Create(parsed[0], parsed[1], parsed[2], parsed[3]);
                    return true;
                }
            }

            // Zero, three or more than four numbers end here, with a zero thickness in the out
            // value and false returned.
            cellPadding = Create(0);
            return false;
        }

        public static bool IsUniform(this Thickness thickness)
        {
            // Exact floating comparison, so 1 and 1.0000001 on different sides count as not
            // uniform.
            return (thickness.Top == thickness.Right && thickness.Top == thickness.Bottom && thickness.Top == thickness.Left);
        }
    }
}

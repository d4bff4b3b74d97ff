/*
 * Builds CornerRadius values and tests whether all four corners are equal.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class CornerRadiusEx
    {
        public static CornerRadius Create(double uniformRadius)
        {
            return Create(uniformRadius, uniformRadius, uniformRadius, uniformRadius);
        }

        /// <summary>
        /// Arguments go clockwise from top-left, the same order as the CornerRadius constructor.
        /// </summary>
        public static CornerRadius Create(double topLeft, double topRight, double bottomRight, double bottomLeft)
        {
            return new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
        }

        /// <summary>
        /// Compares exactly, so values such as 4 and 4.0000001 count as not uniform.
        /// </summary>
        public static bool IsUniform(this CornerRadius cornerRadius)
        {
            return cornerRadius.TopLeft == cornerRadius.TopRight
                && cornerRadius.TopLeft == cornerRadius.BottomRight
                && cornerRadius.TopLeft == cornerRadius.BottomLeft;
        }
    }
}

/*
 * Converts a WPF Vector to a Point with the same X and Y, for manipulation translation and
 * velocity values.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class VectorEx
    {
        public static Point ToPoint(this Vector vector)
        {
            return new Point(vector.X, vector.Y);
        }
    }
}

/*
 * Holds four WPF VerticalAlignment values in static fields of an internal class, each set to the
 * enum member of the same name.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class VerticalAlignmentEx
    {
        public static VerticalAlignment Center = VerticalAlignment.Center;

        public static VerticalAlignment Stretch = VerticalAlignment.Stretch;

        public static VerticalAlignment Bottom = VerticalAlignment.Bottom;

        public static VerticalAlignment Top = VerticalAlignment.Top;
    }
}

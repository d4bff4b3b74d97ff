/*
 * Holds static copies of the four WPF horizontal alignments and converts a horizontal alignment to
 * the matching text alignment.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class HorizontalAlignmentEx
    {
        public static HorizontalAlignment Center = HorizontalAlignment.Center;
        public static HorizontalAlignment Right = HorizontalAlignment.Right;
        public static HorizontalAlignment Left = HorizontalAlignment.Left;
        public static HorizontalAlignment Stretch = HorizontalAlignment.Stretch;

        internal static TextAlignment ToTextAlignment(this HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                // Left and any value not named below fall to Left; Stretch becomes Justify, the
                // text alignment that spans the full width.
                default: return TextAlignment.Left;
                case HorizontalAlignment.Center: return TextAlignment.Center;
                case HorizontalAlignment.Right: return TextAlignment.Right;
                case HorizontalAlignment.Stretch: return TextAlignment.Justify;
            }
        }
    }
}

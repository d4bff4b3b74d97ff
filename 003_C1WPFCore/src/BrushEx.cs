/*
 * Brush helpers that mirror ColorEx, with null as the not-set brush: IsDefaultColor tests for
 * null, and Cascade returns the first non-null brush from its lazy sources, or null when none
 * gives one. Solid brushes are handled through their Color and the ColorEx helpers.
 */
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class BrushEx
    {
        /// <summary>
        /// Solid brushes get a new brush with alpha replaced by a; other brushes are cloned and
        /// their Opacity is scaled by a / 255, so 128 on opacity 1 gives about 0.5.
        /// </summary>
        public static Brush WithAlpha(this Brush brush, byte a)
        {
            if (brush is SolidColorBrush)
            {
                return (brush as SolidColorBrush).Color.WithAlpha(a).ToSolidBrush();
            }
            var clone = brush.Clone();
            clone.Opacity *= (a / 255d);
            return clone;
        }

        internal static Brush Transparent = ColorEx.Transparent.ToSolidBrush();
        internal static Brush Default = null;
        internal static Brush LightGray = ColorEx.LightGray.ToSolidBrush();
        internal static Brush DarkGray = ColorEx.DarkGray.ToSolidBrush();
        internal static Brush White = ColorEx.White.ToSolidBrush();
        internal static Brush Black = ColorEx.Black.ToSolidBrush();

        internal static bool IsDefaultColor(Brush brush)
        {
            return brush == null;
        }

        public static string ToHexString(this Brush brush, bool includeAlpha = true) {
            if (brush is SolidColorBrush) {
                return (brush as SolidColorBrush).Color.ToHexString(includeAlpha);
            }

            else {
                throw new System.NotImplementedException();
            }
        }

        internal static Brush Cascade(params System.Func<Brush>[] colors)
        {
            foreach (var c in colors)
            {
                var value = c();
                if (!IsDefaultColor(value)) return value;
            }

            return Default;
        }

        /// <summary>
        /// Both brushes are read as solid colors, and the result is a new opaque brush.
        /// </summary>
        public static Brush Blend(this Brush color, Brush backgroundColor, double amount)
        {
            var src = (color as SolidColorBrush).Color;
            var dest = (backgroundColor as SolidColorBrush).Color;
            return src.Blend(dest, amount).ToSolidBrush();
        }
    }
}

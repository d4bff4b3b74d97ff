/*
 * Extension helpers that set an icon's foreground or a vector icon's stroke brush, and on null
 * clear the local value instead, so a style, inherited or default value applies again.
 */
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class C1IconEx
    {
        public static Brush GetForeground(this C1Icon icon)
        {
            return icon.Foreground;
        }

        public static void SetForeground(this C1Icon icon, Brush color)
        {
            if (color != null)
            {
                icon.Foreground = color;
            }
            else
            {
                icon.ClearValue(C1Icon.ForegroundProperty);
            }
        }

        public static void SetStrokeColor(this C1VectorIcon icon, Brush color)
        {
            if (color != null)
            {
                icon.StrokeBrush = color;
            }
            else
            {
                icon.ClearValue(C1VectorIcon.StrokeBrushProperty);
            }
        }
    }
}

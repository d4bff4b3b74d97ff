/*
 * Grows a WPF Rect in place through ref, checks that its position and size are finite, and wraps
 * Rect's own Union and Parse as value-returning calls.
 */
using System.Windows;

namespace C1.WPF.Core
{
    static class RectEx
    {
        public static Rect Empty => Rect.Empty;

        internal static void Inflate(ref Rect rect, double width, double height)
        {
            Inflate(ref rect, width, height, width, height);
        }

        internal static void Inflate(ref Rect rect, Thickness thickness)
        {
            // Moves the origin out by left and top and widens by both sides, so (10,10,100,50)
            // with a uniform 5 becomes (5,5,110,60); negative values shrink the rectangle.
            rect.X -= thickness.Left;
            rect.Y -= thickness.Top;
            rect.Width += thickness.Left + thickness.Right;
            rect.Height += thickness.Top + thickness.Bottom;
        }

        internal static void Inflate(ref Rect rect, double left, double top, double right, double bottom)
        {
            rect.X -= left;
            rect.Y -= top;
            rect.Width += left + right;
            rect.Height += top + bottom;
        }

        internal static bool IsFinite(this Rect rect)
        {
            return rect.Top.IsFinite() && rect.Left.IsFinite() && rect.Width.IsFinite() && rect.Height.IsFinite();
        }

        /// <summary>
        /// rect1 is a by-value copy of the struct, so Union changes only this local and the
        /// caller's rectangles are left unchanged.
        /// </summary>
        internal static Rect Union(Rect rect1, Rect rect2)
        {
            rect1.Union(rect2);
            return rect1;
        }

        #region Parse

        public static Rect Parse(string text) => Rect.Parse(text);
        #endregion
    }
}

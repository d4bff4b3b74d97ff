/*
 * Scrolls a ScrollViewer just far enough to bring an element or rectangle into view, and tests
 * whether a rectangle lies fully in the viewport; rectangles are in scrolled content coordinates.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class ScrollViewerEx
    {
        internal static void ScrollIntoView(this System.Windows.Controls.ScrollViewer sv, FrameworkElement elem)
        {
            // Transforming the current offsets rather than (0,0) turns the element's on-screen
            // position into a position in the scrolled content.
            Point p = elem.C1TransformToVisual(sv).Transform(new Point(sv.HorizontalOffset, sv.VerticalOffset));
            // The rectangle covers the element's full ActualWidth and ActualHeight from that
            // point.
            System.Windows.Rect rect = new Rect(p, new Point(p.X + elem.ActualWidth, p.Y + elem.ActualHeight));
            sv.ScrollIntoView(rect);
        }

        internal static void ScrollIntoView(this System.Windows.Controls.ScrollViewer sv, Rect r)
        {
            // If the rect starts before the viewport, its left edge is aligned to the viewport; if
            // it ends past the viewport, its right edge is. Example: offset 0, viewport 100, rect
            // 150..180 scrolls to 80.
            if (sv.HorizontalOffset > r.Left)
            {
                sv.ScrollToHorizontalOffset(r.Left);
            }
            else if (sv.HorizontalOffset < r.Right - sv.ViewportWidth)
            {
                sv.ScrollToHorizontalOffset(r.Right - sv.ViewportWidth);
            }

            // Same rule vertically; a rect taller than the viewport that starts above it is
            // aligned by its top edge.
            if (sv.VerticalOffset > r.Top)
            {
                sv.ScrollToVerticalOffset(r.Top);
            }
            else if (sv.VerticalOffset < r.Bottom - sv.ViewportHeight)
            {
                sv.ScrollToVerticalOffset(r.Bottom - sv.ViewportHeight);
            }
        }

        internal static bool IsVisible(this System.Windows.Controls.ScrollViewer sv, Rect r)
        {
            // Visible only when the viewport, shifted by padding, spans both edges of the rect on
            // both axes.
            return sv.HorizontalOffset <= r.Left + sv.Padding.Left &&
                sv.HorizontalOffset >= r.Right - sv.ViewportWidth + sv.Padding.Left &&
                sv.VerticalOffset <= r.Top + sv.Padding.Top &&
                sv.VerticalOffset >= r.Bottom - sv.ViewportHeight + sv.Padding.Top;
        }
    }
}

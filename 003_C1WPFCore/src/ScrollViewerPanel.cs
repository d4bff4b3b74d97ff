/*
 * Lays out the parts of a scroll viewer: a frozen top-left corner, a frozen top row and left
 * column, the scrolling content, two scroll bars and a corner filler. MeasureOverride sizes each
 * part. ArrangeOverride places the parts and writes the frozen and scrolling extents back to the
 * owning ScrollViewer. The scroll-bar visibility settings decide whether the content may grow past
 * the viewport on each axis.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Core
{
    /// <summary>
    /// Defines panel that is used to hold <see cref="ContentControl"/> and two <see cref="ScrollBar"/>s within a <see cref="C1ScrollViewer"/>.
    /// </summary>
    public class ScrollViewerPanel : Panel
    {
        /// <summary>
        /// Both layout passes dereference all eight references without null checks, so each must be
        /// assigned before the panel is first measured.
        /// </summary>
        internal C1ScrollViewer ScrollViewer;
        internal ContentPresenter ContentPresenter;
        internal ContentPresenter TopLeftPresenter;
        internal ContentPresenter TopPresenter;
        internal ContentPresenter LeftPresenter;
        internal ScrollViewerScrollBar HorizontalScrollbar;
        internal ScrollViewerScrollBar VerticalScrollBar;
        internal Border BottomRightPresenter;

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size constraint)
        {
            // Every part except the content is measured with unbounded space, so its DesiredSize
            // is its natural size; the frozen and scrolling extents below are built from these
            // sizes.
            TopLeftPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            TopPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            LeftPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            HorizontalScrollbar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            VerticalScrollBar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            BottomRightPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var frozenWidth = Math.Max(TopLeftPresenter.DesiredSize.Width, LeftPresenter.DesiredSize.Width);
            var frozenHeight = Math.Max(TopLeftPresenter.DesiredSize.Height, TopPresenter.DesiredSize.Height);
            // When a scroll bar is Visible or Auto, the content gets unlimited room on that axis.
            // Otherwise it gets the constraint minus the frozen size, floored at zero; for
            // example, a 500-wide constraint with a 100-wide frozen column leaves 400.
            var availableWidth = Math.Max(0.0, ScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible || ScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto ? double.PositiveInfinity : constraint.Width - frozenWidth);
            var availableHeight = Math.Max(0.0, ScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Visible || ScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Auto ? double.PositiveInfinity : constraint.Height - frozenHeight);

            ContentPresenter.Measure(new Size(availableWidth, availableHeight));

            var scrollingWidth = Math.Max(TopPresenter.DesiredSize.Width, ContentPresenter.DesiredSize.Width);
            var scrollingHeight = Math.Max(LeftPresenter.DesiredSize.Height, ContentPresenter.DesiredSize.Height);
            // The panel asks for its natural size capped by the constraint: a frozen width of 100
            // plus content of 800 against a 500 constraint desires 500.
            var desiredWidth = Math.Min(frozenWidth + scrollingWidth, constraint.Width);
            var desiredHeight = Math.Min(frozenHeight + scrollingHeight, constraint.Height);

            return new Size(desiredWidth, desiredHeight);
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var frozenWidth = Math.Max(TopLeftPresenter.DesiredSize.Width, LeftPresenter.DesiredSize.Width);
            var frozenHeight = Math.Max(TopLeftPresenter.DesiredSize.Height, TopPresenter.DesiredSize.Height);
            var availableWidth = Math.Max(0.0, arrangeBounds.Width - frozenWidth);
            var availableHeight = Math.Max(0.0, arrangeBounds.Height - frozenHeight);
            var scrollingWidth = Math.Max(TopPresenter.DesiredSize.Width, ContentPresenter.DesiredSize.Width);
            var scrollingHeight = Math.Max(LeftPresenter.DesiredSize.Height, ContentPresenter.DesiredSize.Height);
            // With scrolling enabled, the content is arranged at its natural size but never
            // smaller than the viewport. For example, bounds of 500 with a frozen width of 100
            // give 800 for content of 800 and 400 for content of 300; without scrolling, the
            // content is sized to the viewport.
            var arrangeWidth = Math.Max(availableWidth, ScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible || ScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto ? scrollingWidth : 0.0);
            var arrangeHeight = Math.Max(availableHeight, ScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Visible || ScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Auto ? scrollingHeight : 0.0);

            // All four presenters are arranged from the same origin. The top row spans the
            // scrolling width at the frozen height, and the left column spans the frozen width at
            // the scrolling height.
            TopLeftPresenter.Arrange(new Rect(0.0, 0.0, frozenWidth, frozenHeight));
            TopPresenter.Arrange(new Rect(0.0, 0.0, arrangeWidth, frozenHeight));
            LeftPresenter.Arrange(new Rect(0.0, 0.0, frozenWidth, arrangeHeight));
            ContentPresenter.Arrange(new Rect(0.0, 0.0, arrangeWidth, arrangeHeight));

            // RenderSize is read after Arrange, so the extents pushed to ScrollViewer are the
            // arranged sizes.
            var scrollableWidth = Math.Max(TopPresenter.RenderSize.Width, ContentPresenter.RenderSize.Width);
            var scrollableHeight = Math.Max(LeftPresenter.RenderSize.Height, ContentPresenter.RenderSize.Height);

            ScrollViewer.FrozenWidth = frozenWidth;
            ScrollViewer.FrozenHeight = frozenHeight;
            ScrollViewer.ScrollingWidth = scrollableWidth;
            ScrollViewer.ScrollingHeight = scrollableHeight;

            // The bars dock to the bottom and right edges, each shortened by the other's
            // thickness. With 500x300 bounds and 10-unit bars, the horizontal bar spans 490 at y
            // 290, and the corner filler is a 10x10 square at (490, 290).
            HorizontalScrollbar.Arrange(new Rect(
                0.0,
                arrangeBounds.Height - HorizontalScrollbar.DesiredSize.Height,
                Math.Max(0.0, arrangeBounds.Width - VerticalScrollBar.DesiredSize.Width),
                HorizontalScrollbar.DesiredSize.Height));

            VerticalScrollBar.Arrange(new Rect(
                arrangeBounds.Width - VerticalScrollBar.DesiredSize.Width,
                0.0,
                VerticalScrollBar.DesiredSize.Width,
                Math.Max(0.0, arrangeBounds.Height - HorizontalScrollbar.DesiredSize.Height)));

            BottomRightPresenter.Arrange(new Rect(
                arrangeBounds.Width - VerticalScrollBar.DesiredSize.Width,
                arrangeBounds.Height - HorizontalScrollbar.DesiredSize.Height,
                VerticalScrollBar.DesiredSize.Width,
                HorizontalScrollbar.DesiredSize.Height));

            return arrangeBounds;
        }
    }
}

/*
 * Builds a clip geometry for a scroll viewer's content presenter: a rounded rectangle covering the
 * presenter plus its margins. Corners next to a visible scroll bar are left square. The geometry
 * is rebuilt when the presenter is replaced, when it resizes, or when the base class's corner
 * radius or scroll bar visibility changes. Each completed rebuild stores the result and raises
 * PropertyChanged for Output.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#nullable enable

namespace C1.WPF.Core
{
    public class ScrollViewerContentPresenterClip : ScrollViewerCornerRadiusBase
    {
        public ScrollContentPresenter? ScrollContentPresenter
        {
            get { return GetValue(ScrollContentPresenterProperty) as ScrollContentPresenter; }
            set { SetValue(ScrollContentPresenterProperty, value); }
        }
        /// <summary>
        /// The change callback passes both the old and the new presenter, so the SizeChanged
        /// subscription moves along with the value.
        /// </summary>
        public static readonly DependencyProperty ScrollContentPresenterProperty =
            DependencyProperty.Register("ScrollContentPresenter", typeof(ScrollContentPresenter), typeof(ScrollViewerContentPresenterClip),
            new PropertyMetadata(null, (d, a) => (d as ScrollViewerContentPresenterClip)!.UpdateContentPresenter(a.OldValue as ScrollContentPresenter, a.NewValue as ScrollContentPresenter)));

        /// <summary>
        /// Rebuilds whenever the presenter resizes, and once right away for the new value. The
        /// previous presenter is no longer listened to.
        /// </summary>
        private void UpdateContentPresenter(ScrollContentPresenter? oldScrollContentPresenter, ScrollContentPresenter? scrollContentPresenter)
        {
            if (oldScrollContentPresenter != null)
                oldScrollContentPresenter.SizeChanged -= OnScrollContentPresenterSizeChanged;
            if (scrollContentPresenter != null)
                scrollContentPresenter.SizeChanged += OnScrollContentPresenterSizeChanged;
            UpdateOutput();
        }

        private void OnScrollContentPresenterSizeChanged(object s, SizeChangedEventArgs e) => UpdateOutput();

        /// <summary>
        /// Holds the last geometry that was built; it stays as it is whenever a rebuild is skipped.
        /// </summary>
        private Geometry? _output;
        public Geometry? Output
        {
            get { return _output; }
        }

        protected override void UpdateOutput()
        {
            // Skips the rebuild while there is no presenter or while it has no nonzero laid-out
            // size, so the previous Output remains.
            if (ScrollContentPresenter != null && ScrollContentPresenter.ActualWidth > 0 && ScrollContentPresenter.ActualHeight > 0)
            {
                // With an all-default radius no geometry is built, and Output keeps its earlier
                // value.
                if (CornerRadius != default(CornerRadius))
                {
                    var pathGeometry = new PathGeometry();
                    var figure = new PathFigure()
                    {
                        StartPoint = new Point(CornerRadius.TopLeft, 0),
                    };

                    // The bounds include the presenter's margins, so the outline covers the margin
                    // box, measured from the origin (0,0).
                    var boundX = ScrollContentPresenter.ActualWidth + ScrollContentPresenter.Margin.Left + ScrollContentPresenter.Margin.Right;
                    var boundY = ScrollContentPresenter.ActualHeight + ScrollContentPresenter.Margin.Top + ScrollContentPresenter.Margin.Bottom;
                    // Corners touching a visible scroll bar get radius 0. Top-right is squared
                    // when the vertical bar shows, bottom-left when the horizontal bar shows, and
                    // bottom-right when either shows. Example: radius 4 all round with only the
                    // vertical bar visible gives (4,0,0,4).
                    var radius = new CornerRadius(
                        CornerRadius.TopLeft,
                        VerticalScrollBarVisibility != Visibility.Visible ? CornerRadius.TopRight : 0,
                        VerticalScrollBarVisibility != Visibility.Visible && HorizontalScrollBarVisibility != Visibility.Visible ? CornerRadius.BottomRight : 0,
                        HorizontalScrollBarVisibility != Visibility.Visible ? CornerRadius.BottomLeft : 0);

                    // The outline runs clockwise from (TopLeft,0). Each edge stops short by the
                    // next corner's radius, and an arc rounds that corner only when its radius is
                    // positive; a zero radius leaves a square corner reached by the line alone.
                    figure.Segments.Add(new LineSegment() { Point = new Point(boundX - radius.TopRight, 0) });
                    if (radius.TopRight > 0)
                        figure.Segments.Add(new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(radius.TopRight, radius.TopRight),
                            Point = new Point(boundX, radius.TopRight)
                        });

                    figure.Segments.Add(new LineSegment() { Point = new Point(boundX, boundY - radius.BottomRight) });
                    if (radius.BottomRight > 0)
                        figure.Segments.Add(new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(radius.BottomRight, radius.BottomRight),
                            Point = new Point(boundX - radius.BottomRight, boundY)
                        });

                    figure.Segments.Add(new LineSegment() { Point = new Point(radius.BottomLeft, boundY) });
                    if (radius.BottomLeft > 0)
                        figure.Segments.Add(new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(radius.BottomLeft, radius.BottomLeft),
                            Point = new Point(0, boundY - radius.BottomLeft)
                        });

                    // The left edge climbs to (0,TopLeft), and the final arc returns to the start
                    // point, closing the shape.
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, radius.TopLeft) });
                    if (radius.TopLeft > 0)
                        figure.Segments.Add(new ArcSegment()
                        {
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size(radius.TopLeft, radius.TopLeft),
                            Point = new Point(radius.TopLeft, 0)
                        });

                    pathGeometry.Figures.Add(figure);
                    _output = pathGeometry;
                    RaisePropertyChanged("Output");
                }
            }
        }
    }
}

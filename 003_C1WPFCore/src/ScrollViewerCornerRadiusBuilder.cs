/*
 * Keeps the inputs that shape a scroll viewer's rounded corners, a CornerRadius and the visibility
 * of each scroll bar, in an abstract base. The base calls UpdateOutput whenever one of these
 * inputs changes. The derived builder turns the inputs into the radius for one scroll bar, chosen
 * by Orientation. It caches that radius until the next change and then raises PropertyChanged so
 * bindings read Output again.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

#nullable enable

namespace C1.WPF.Core
{
    public abstract class ScrollViewerCornerRadiusBase : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// Zero width and height keep this helper element from taking any layout space.
        /// </summary>
        public ScrollViewerCornerRadiusBase()
        {
            Width = Height = 0;
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ScrollViewerCornerRadiusBase),
            new PropertyMetadata(default(CornerRadius), (d, a) => (d as ScrollViewerCornerRadiusBase)!.UpdateOutput()));

        public Visibility VerticalScrollBarVisibility
        {
            get { return (Visibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(Visibility), typeof(ScrollViewerCornerRadiusBase),
            new PropertyMetadata(Visibility.Collapsed, (d, a) => (d as ScrollViewerCornerRadiusBase)!.UpdateOutput()));

        public Visibility HorizontalScrollBarVisibility
        {
            get { return (Visibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(Visibility), typeof(ScrollViewerCornerRadiusBase),
            new PropertyMetadata(Visibility.Collapsed, (d, a) => (d as ScrollViewerCornerRadiusBase)!.UpdateOutput()));

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called from the change callback of every input; subclasses rebuild or invalidate their
        /// output here.
        /// </summary>
        protected abstract void UpdateOutput();
    }

    public class ScrollViewerCornerRadiusBuilder : ScrollViewerCornerRadiusBase
    {
        /// <summary>
        /// Null means the cached value is stale, so the next read of Output recomputes it.
        /// </summary>
        private CornerRadius? _output;

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollViewerCornerRadiusBuilder),
            new PropertyMetadata(Orientation.Vertical, (d, a) => (d as ScrollViewerCornerRadiusBuilder)!.UpdateOutput()));

        public CornerRadius Output
        {
            get
            {
                // A vertical bar keeps only the right-side corners: top-right comes from
                // CornerRadius, and bottom-right does too unless the horizontal bar is visible,
                // where the bars meet and the corner stays square. A horizontal bar mirrors this
                // on the bottom edge, zeroing bottom-right when the vertical bar shows. Example:
                // CornerRadius 6 all round, vertical, horizontal bar visible gives (0,6,0,0).
                if (!_output.HasValue)
                {
                    if (Orientation == Orientation.Vertical)
                        _output = new CornerRadius(
                            0,
                            CornerRadius.TopRight,
                            HorizontalScrollBarVisibility == Visibility.Visible ? 0 : CornerRadius.BottomRight,
                            0);
                    else
                        _output = new CornerRadius(
                            0,
                            0,
                            VerticalScrollBarVisibility == Visibility.Visible ? 0 : CornerRadius.BottomRight,
                            CornerRadius.BottomLeft);
                }
                return _output!.Value;
            }
        }

        protected override void UpdateOutput()
        {
            // Clearing the cache before notifying ensures that readers reacting to the event get a
            // freshly computed value.
            _output = null;
            RaisePropertyChanged("Output");
        }
    }
}

/*
 * Adds touch-drag scrolling to a ScrollViewer through an attached property whose value is an
 * instance of this class. Setting the property detaches any previous behavior and attaches the new
 * one, which finds the element to drag: the viewer's content, or the first child of an
 * ItemsPresenter, waiting for Loaded or LayoutUpdated while neither exists yet. After each layout
 * pass of that element, a drag helper is created once the viewer can scroll and finalized when it
 * no longer can. Touch drag deltas then set the viewer's offsets from the offsets recorded when
 * the drag started.
 */
namespace C1.WPF.Core
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A behavior for a scroll viewer in order to enable
    /// it to react on touch dragging gestures.
    /// </summary>
    public class ScrollViewerTouchBehavior : FrameworkElement
    {
        /// <summary>
        /// The changed callback does all the wiring: it detaches the old behavior before clearing
        /// its viewer, then gives the new behavior its viewer before attaching it, so each behavior
        /// only hooks events on the viewer it currently holds.
        /// </summary>
        public static readonly DependencyProperty TouchBehaviorProperty = DependencyProperty.RegisterAttached(
            "TouchBehavior", typeof(ScrollViewerTouchBehavior), typeof(ScrollViewerTouchBehavior),
            new PropertyMetadata(null, (d, a) =>
            {
                if (a.OldValue != null)
                {
                    var oldBehavior = (ScrollViewerTouchBehavior)a.OldValue;
                    oldBehavior.OnDetaching();
                    // Cleared only after OnDetaching, which still needs the viewer to unhook its
                    // Loaded and ItemsPresenter handlers.
                    oldBehavior.ScrollViewer = null;
                }

                if (a.NewValue != null)
                {
                    var newBehavior = (ScrollViewerTouchBehavior)a.NewValue;
                    newBehavior.ScrollViewer = d as ScrollViewer;
                    newBehavior.OnAttached();
                }
            }));

        /// <summary>
        /// Identifies the HasInertia dependency property.
        /// </summary>
        public static readonly DependencyProperty HasInertiaProperty = DependencyProperty.Register(
            nameof(HasInertia), typeof(bool), typeof(ScrollViewerTouchBehavior), new PropertyMetadata(true, (d, a) =>
            {
                // Re-attaching only matters once a viewer is set; detaching finalizes the helper
                // and resets _listenDragGesture, so the next layout pass builds a new helper with
                // or without Inertia mode.
                var behavior = d as ScrollViewerTouchBehavior;
                if (behavior.ScrollViewer != null)
                {
                    behavior.OnDetaching();
                    behavior.OnAttached();
                }
            }));

        /// <summary>
        /// Identifies the PanningDirection dependency property.
        /// </summary>
        public static readonly DependencyProperty PanningDirectionProperty = DependencyProperty.Register(
            nameof(PanningDirection), typeof(System.Windows.Controls.Orientation),
            typeof(ScrollViewerTouchBehavior), new PropertyMetadata(System.Windows.Controls.Orientation.Vertical));

        /// <summary>
        /// Identifies the IgnoreSwipe dependency property.
        /// </summary>
        public static readonly DependencyProperty IgnoreSwipeProperty = DependencyProperty.Register(
            nameof(IgnoreSwipe), typeof(bool), typeof(ScrollViewerTouchBehavior), new PropertyMetadata(false));

        /// <summary>
        /// Gets the touch behavior of the specified scroll viewer.
        /// </summary>
        /// <param name="scrollViewer">The scroll viewer.</param>
        /// <returns> The specified scroll viewer behavior.</returns>
        public static ScrollViewerTouchBehavior GetTouchBehavior(ScrollViewer scrollViewer)
        {
            return (ScrollViewerTouchBehavior)scrollViewer.GetValue(TouchBehaviorProperty);
        }

        /// <summary>
        /// Sets the value of a specified scroll viewer behavior.
        /// </summary>
        /// <param name="scrollViewer">The scroll viewer that corresponds to the value to set.</param>
        /// <param name="value">The value to set.</param>
        public static void SetTouchBehavior(ScrollViewer scrollViewer, ScrollViewerTouchBehavior value)
        {
            scrollViewer.SetValue(TouchBehaviorProperty, value);
        }

        /// <summary>
        /// Passed as the threshold argument to every C1DragHelper this class creates.
        /// </summary>
        internal const double GESTURE_THRESHOLD = 20;
        private C1DragHelper _dragHelper;
        private double _initialHorizontalOffset;
        private double _initialVerticalOffset;
        /// <summary>
        /// True when the dragged element implements IScrollInfo; OnDragDelta then scales vertical
        /// movement by the viewer's ActualHeight per ViewportHeight unit instead of using pixels
        /// directly.
        /// </summary>
        private bool _discreteScrolling;
        /// <summary>
        /// Tracks whether a drag helper is currently live, so the layout handler acts only when
        /// scrollability flips.
        /// </summary>
        private bool _listenDragGesture;
        private FrameworkElement _scrollViewerContent;
        private C1DragDirection _direction;

        /// <summary>
        /// Gets or sets a value indicating whether the ScrollViewer has inertia.
        /// </summary>
        public bool HasInertia
        {
            get { return (bool)GetValue(HasInertiaProperty); }
            set { SetValue(HasInertiaProperty, value); }
        }

        /// <summary>
        /// Get or sets the panning direction of the ScrollViewer.
        /// </summary>
        public System.Windows.Controls.Orientation PanningDirection
        {
            get { return (System.Windows.Controls.Orientation)GetValue(PanningDirectionProperty); }
            set { SetValue(PanningDirectionProperty, value); }
        }

        /// <summary>
        /// Get or sets a boolean value indicating whether to ignore
        /// swipes and not scroll the ScrollViewer.
        /// </summary>
        public bool IgnoreSwipe
        {
            get { return (bool)GetValue(IgnoreSwipeProperty); }
            set { SetValue(IgnoreSwipeProperty, value); }
        }

        /// <summary>
        /// Gets a ScrollViewer.
        /// </summary>
        private ScrollViewer ScrollViewer { get; set; }

        private void OnAttached()
        {
            // If there is no content yet, attaching is retried once the viewer has loaded, unless
            // the behavior has been detached from that viewer by then.
            if (ScrollViewer.Content == null)
            {
                ScrollViewer.Loaded += OnScrollViewerLoaded;
                return;
            }
            // For an ItemsPresenter the dragged element is its first child from
            // ViewEx.GetChildren; if it has none yet, its LayoutUpdated is watched until one
            // appears.
            var scrollViewerContent = ScrollViewer.Content as FrameworkElement;
            if (ScrollViewer.Content is ItemsPresenter itemsPresenter)
            {
                scrollViewerContent = ViewEx.GetChildren(itemsPresenter, true, true).FirstOrDefault();
                if (scrollViewerContent == null)
                {
                    itemsPresenter.LayoutUpdated += OnItemsPresenterLayoutUpdated;
                }
            }
            if (scrollViewerContent != null)
            {
                SetScrollViewerContent(scrollViewerContent);
            }
        }

        private void OnScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            // Retried once, so a later load of the viewer does not attach again.
            ScrollViewer.Loaded -= OnScrollViewerLoaded;
            OnAttached();
        }

        /// <summary>
        /// Runs on every presenter layout pass until a child shows up, then unhooks itself so
        /// SetScrollViewerContent runs once.
        /// </summary>
        private void OnItemsPresenterLayoutUpdated(object sender, System.EventArgs e)
        {
            if (ScrollViewer.Content is ItemsPresenter itemsPresenter)
            {
                var scrollViewerContent = ViewEx.GetChildren(itemsPresenter, true, true).FirstOrDefault();
                if (scrollViewerContent != null)
                {
                    itemsPresenter.LayoutUpdated -= OnItemsPresenterLayoutUpdated;
                    SetScrollViewerContent(scrollViewerContent);
                }
            }
        }

        private void SetScrollViewerContent(FrameworkElement scrollViewerContent)
        {
            _discreteScrolling = scrollViewerContent is System.Windows.Controls.Primitives.IScrollInfo;
            _scrollViewerContent = scrollViewerContent;
            // Scrollability is re-checked after each layout pass of the content, because its size
            // decides whether dragging is enabled.
            _scrollViewerContent.LayoutUpdated += OnScrollViewerContentLayoutUpdated;
        }

        private void OnScrollViewerContentLayoutUpdated(object sender, System.EventArgs e)
        {
            // For example, content 500 high in a 300 high viewport gives ScrollableHeight 200,
            // which enables dragging; if the content shrinks to fit, both values reach 0 and the
            // helper is finalized.
            bool enable = ScrollViewer.ScrollableWidth > 0 || ScrollViewer.ScrollableHeight > 0;
            if (_listenDragGesture != enable)
            {
                _listenDragGesture = enable;
                if (enable)
                {
                    // Both axes are allowed by default; with IgnoreSwipe only the PanningDirection
                    // axis is kept, and Inertia is added on top when HasInertia is set.
                    C1DragHelperMode modes = C1DragHelperMode.TranslateX | C1DragHelperMode.TranslateY | C1DragHelperMode.TranslateRailX | C1DragHelperMode.TranslateRailY;
                    if (IgnoreSwipe)
                        modes = PanningDirection == System.Windows.Controls.Orientation.Vertical ? C1DragHelperMode.TranslateY | C1DragHelperMode.TranslateRailY : C1DragHelperMode.TranslateX | C1DragHelperMode.TranslateRailX;
                    if (HasInertia)
                        modes |= C1DragHelperMode.Inertia;
                    _dragHelper = new C1DragHelper(_scrollViewerContent, modes,
                        GESTURE_THRESHOLD, false, true, false, false, false);
                    _dragHelper.DragPreview += OnDragPreview;
                    _dragHelper.DragStarted += OnDragStarted;
                    _dragHelper.DragDelta += OnDragDelta;
                }
                else
                {
                    // _dragHelper is set here, because _listenDragGesture starts false and can
                    // only become false again after the enable branch has created a helper.
                    _dragHelper.FinalizeHelper();
                }
            }
        }

        /// <summary>
        /// Unhooks Loaded as well, since attaching may still be waiting for the viewer to load.
        /// </summary>
        private void OnDetaching()
        {
            if (_dragHelper != null)
            {
                _dragHelper.FinalizeHelper();
            }
            _listenDragGesture = false;
            if (ScrollViewer != null)
            {
                ScrollViewer.Loaded -= OnScrollViewerLoaded;
                if (ScrollViewer.Content is ItemsPresenter itemsPresenter)
                {
                    itemsPresenter.LayoutUpdated -= OnItemsPresenterLayoutUpdated;
                }
            }
            if (_scrollViewerContent != null)
            {
                _scrollViewerContent.LayoutUpdated -= OnScrollViewerContentLayoutUpdated;
            }
        }

        /// <summary>
        /// Cancelling the preview rejects drags from any pointer device other than touch.
        /// </summary>
        private void OnDragPreview(object sender, C1DragPreviewEventArgs e)
        {
            if (e.PointerDeviceType != C1PointerDeviceType.Touch)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The direction and starting offsets recorded here let OnDragDelta compute absolute
        /// offsets from the cumulative translation instead of adding up per-event increments.
        /// </summary>
        private void OnDragStarted(object sender, C1DragStartedEventArgs e)
        {
            _direction = e.Direction;
            _initialHorizontalOffset = ScrollViewer.HorizontalOffset;
            _initialVerticalOffset = ScrollViewer.VerticalOffset;
        }

        private void OnDragDelta(object sender, C1DragDeltaEventArgs e)
        {
            if (e.PointerDeviceType == C1PointerDeviceType.Touch)
            {
                if (ScrollViewer != null)
                {
                    // With IgnoreSwipe, a drag whose direction recorded at start runs across
                    // PanningDirection moves nothing.
                    if (IgnoreSwipe == false || !IsCrossSlide)
                    {
                        if (_discreteScrolling)
                        {
                            // Skipped while the viewer has no size, before any unit height can be
                            // computed from it.
                            if (ScrollViewer.ActualWidth > 0 && ScrollViewer.ActualHeight > 0)
                            {
                                // For example, ActualHeight 300 with ViewportHeight 10 gives a
                                // unit height of 30, so a 60 pixel drag moves the vertical offset
                                // by 2.
                                double unitHeight = ScrollViewer.ActualHeight / ScrollViewer.ViewportHeight;
                                // The translation is subtracted so the content follows the finger:
                                // starting at offset 100, dragging 40 down gives offset 60.
                                ScrollViewer.ScrollToHorizontalOffset(_initialHorizontalOffset - e.CumulativeTranslation.X);
                                ScrollViewer.ScrollToVerticalOffset(_initialVerticalOffset - e.CumulativeTranslation.Y / unitHeight);
                            }
                        }
                        else
                        {
                            ScrollViewer.ScrollToHorizontalOffset(_initialHorizontalOffset - e.CumulativeTranslation.X);
                            ScrollViewer.ScrollToVerticalOffset(_initialVerticalOffset - e.CumulativeTranslation.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the drag direction is perpendicular to PanningDirection, for example a
        /// horizontal drag while panning vertically.
        /// </summary>
        private bool IsCrossSlide
        {
            get
            {
                return (PanningDirection == System.Windows.Controls.Orientation.Vertical &&
                        _direction == C1DragDirection.Horizontal) ||
                       (PanningDirection == System.Windows.Controls.Orientation.Horizontal &&
                        _direction == C1DragDirection.Vertical);
            }
        }
    }
}

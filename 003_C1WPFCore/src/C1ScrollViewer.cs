/*
 * Hosts content in a scrollable, zoomable viewport with frozen top, left and top-left header
 * regions, whose sizes feed all the scroll math. The shared state is one current view: horizontal
 * offset, vertical offset and zoom factor. Touch drag, scroll gestures, pinch zoom, scrollbar
 * drags, ChangeView and size changes each build a candidate view and clamp it with
 * GetViewInsideBorders. They then pass it to the private OnViewChanged, which raises ViewChanging,
 * stores the view, applies clips, scale and translation to the presenters and scrollbars in
 * UpdateView, and raises ViewChanged. Scrollbars stay transparent until input touches them and
 * fade again after three seconds without further touches. OnApplyTemplate has to run before any
 * view update, because every update writes to the template parts it looks up.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents the container for a scrollable area in C1 application. This class provides 
    /// gesture-based infinite zooming and scrolling.
    /// </summary>
    public class C1ScrollViewer : ContentControl, IDependencyObject
    {
        /// <summary>
        /// Offset change, in pixels, that a non-forced update must exceed against the last notified
        /// view before the view events fire; at zero, any movement at all qualifies.
        /// </summary>
        private const double Threshold = 0;
        /// <summary>
        /// Limit on the absolute log of the zoom ratio between a new view and the last notified
        /// one, used alongside the offset threshold.
        /// </summary>
        private readonly double ZoomThreshold;
        /// <summary>
        /// Set once a template has been applied, so that a later OnApplyTemplate runs FinalizeUI
        /// first.
        /// </summary>
        private bool _isTemplateApplied;
        /// <summary>
        /// Template parts found by name in InitializeUI; UpdateView moves, scales and clips the
        /// content and header presenters, and the layout panel receives references to all of them.
        /// </summary>
        private ContentPresenter _contentPresenter;
        private ContentPresenter _topLeftPresenter;
        private ContentPresenter _topPresenter;
        private ContentPresenter _leftPresenter;
        private ScrollViewerScrollBar _horizontalScrollbar;
        private ScrollViewerScrollBar _verticalScrollBar;
        private Border _bottomRightPresenter;
        private ScrollViewerPanel _panel;

        /// <summary>
        /// Chosen at scroll start and kept for the whole gesture: true scrolls vertically, false
        /// (Shift held) scrolls horizontally.
        /// </summary>
        private bool _verticalScroll;

        /// <summary>
        /// Offsets captured when a scroll or drag starts; each delta applies the gesture's
        /// cumulative amount to these rather than to the current view, so clamping at an edge
        /// doesn't pile up error.
        /// </summary>
        private double _startingX;
        private double _startingY;
        /// <summary>
        /// Content point under the pointer when a zoom starts, in unzoomed units measured from the
        /// end of the frozen header region; the zoom handlers keep this point under the pointer as
        /// the scale changes.
        /// </summary>
        private double _anchorX;
        private double _anchorY;
        /// <summary>
        /// Unzoomed sizes of the frozen header region and of the scrolling area, set from outside
        /// this class; the extent, clamping and clip math all add each frozen size to its scrolling
        /// size.
        /// </summary>
        internal double FrozenWidth { get; set; }
        internal double FrozenHeight { get; set; }
        internal double ScrollingWidth { get; set; }
        internal double ScrollingHeight { get; set; }

        /// <summary>
        /// Zoom factor captured at gesture start; drags and scrolls keep it unchanged, and pinch
        /// zoom multiplies it by the cumulative scale.
        /// </summary>
        private double _startingScale;
        /// <summary>
        /// Pointer position relative to this control when the zoom started.
        /// </summary>
        private Point _startingPosition;
        /// <summary>
        /// The view currently rendered; HorizontalOffset, VerticalOffset and ZoomFactor read
        /// straight from it.
        /// </summary>
        private C1ScrollViewerView _currentView = new C1ScrollViewerView(0, 0, 1);
        /// <summary>
        /// The view last reported through the view events; non-forced updates are compared against
        /// it rather than against the current view, so many small steps still add up to a
        /// notification.
        /// </summary>
        private C1ScrollViewerView _lastNotifiedView = new C1ScrollViewerView(0, 0, 1);

        /// <summary>
        /// Whether each scrollbar is currently faded in; lets Show and Hide return early and lets
        /// the bottom-right corner check whether the other bar still needs it.
        /// </summary>
        private bool _horizontalScrollbarVisible;
        private bool _verticalScrollbarVisible;

        /// <summary>
        /// Gets or sets the content of the top-left corner.
        /// </summary>
        public static readonly DependencyProperty TopLeftHeaderProperty = DependencyPropertyEx.Register<C1ScrollViewer, UIElement>(p => p.TopLeftHeader, null, null, (sv, o, n) =>
        {
            // A header change only requests a new measure pass; any resulting presenter size
            // change then re-clamps the view through OnPresenterSizeChanged.
            sv.UpdateContentAndHeaders();
        });

        /// <summary>
        /// Gets or sets the content of the top header.
        /// </summary>
        public static readonly DependencyProperty TopHeaderProperty = DependencyPropertyEx.Register<C1ScrollViewer, UIElement>(p => p.TopHeader, null, null, (sv, o, n) =>
        {
            sv.UpdateContentAndHeaders();
        });

        /// <summary>
        /// Gets or sets the content of the left header.
        /// </summary>
        public static readonly DependencyProperty LeftHeaderProperty = DependencyPropertyEx.Register<C1ScrollViewer, UIElement>(p => p.LeftHeader, null, null, (sv, o, n) =>
        {
            sv.UpdateContentAndHeaders();
        });

        /// <summary>
        /// Gets or sets a value indicating whether a vertical scroll bar is displayed.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyPropertyEx.Register<C1ScrollViewer, ScrollBarVisibility>(
                p => p.VerticalScrollBarVisibility, ScrollBarVisibility.Auto, null,
                (sv, o, n) => sv.UpdateVerticalScrollBarVisibility());

        /// <summary>
        /// Gets or sets a value indicating whether a horizontal scroll bar is displayed.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyPropertyEx.Register<C1ScrollViewer, ScrollBarVisibility>(
                p => p.HorizontalScrollBarVisibility, ScrollBarVisibility.Auto, null,
                (sv, o, n) => sv.UpdateHorizontalScrollBarVisibility());

        /// <summary>
        /// Gets or sets the minimum zoom factor which can be applied to content.
        /// </summary>
        public static readonly DependencyProperty MinZoomFactorProperty = DependencyPropertyEx.Register<C1ScrollViewer, double>(
           p => p.MinZoomFactor, 1, null, (sv, o, n) => sv.UpdateZoomFactor());

        /// <summary>
        /// Gets or sets the maximum zoom factor which can be applied to content.
        /// </summary>
        public static readonly DependencyProperty MaxZoomFactorProperty = DependencyPropertyEx.Register<C1ScrollViewer, double>(
            p => p.MaxZoomFactor, 4, null, (sv, o, n) => sv.UpdateZoomFactor());

        /// <summary>
        /// Gets or sets a value indicating whether zooming is enabled.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyPropertyEx.Register<C1ScrollViewer, ZoomMode>(
          p => p.ZoomMode, ZoomMode.Enabled, null, (sv, o, n) => sv.UpdateZoomMode());

        /// <summary>
        /// Gets or sets the content of the top-left corner.
        /// </summary>
        public UIElement TopLeftHeader
        {
            get { return (UIElement)GetValue(TopLeftHeaderProperty); }
            set { SetValue(TopLeftHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the top header.
        /// </summary>
        public UIElement TopHeader
        {
            get { return (UIElement)GetValue(TopHeaderProperty); }
            set { SetValue(TopHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the left header.
        /// </summary>
        public UIElement LeftHeader
        {
            get { return (UIElement)GetValue(LeftHeaderProperty); }
            set { SetValue(LeftHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a horizontal scroll
        /// bar visibility.
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a vertical scroll
        /// bar visibility.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether zooming is enabled.
        /// </summary>
        public ZoomMode ZoomMode
        {
            get { return (ZoomMode)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum zoom factor which can be applied to content.
        /// </summary>
        public double MinZoomFactor
        {
            get { return (double)GetValue(MinZoomFactorProperty); }
            set { SetValue(MinZoomFactorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum zoom factor which can be applied to content.
        /// </summary>
        public double MaxZoomFactor
        {
            get { return (double)GetValue(MaxZoomFactorProperty); }
            set { SetValue(MaxZoomFactorProperty, value); }
        }

        /// <summary>
        /// Gets the current horizontal offset of the content of the control.
        /// </summary>
        public double HorizontalOffset
        {
            // Offsets are in zoomed pixels, since GetViewInsideBorders bounds them against sizes
            // multiplied by the zoom factor.
            get { return _currentView.HorizontalOffset; }
        }

        /// <summary>
        /// Gets the current vertical offset of the content of the control.
        /// </summary>
        public double VerticalOffset
        {
            get { return _currentView.VerticalOffset; }
        }

        /// <summary>
        /// Gets the current zoom factor that has been applied to the content of the control.
        /// </summary>
        public double ZoomFactor
        {
            get { return _currentView.ZoomFactor; }
        }

        /// <summary>
        /// Gets the height of the scroll viewer port.
        /// </summary>
        public double ViewportHeight { get; private set; }

        /// <summary>
        /// Gets the width of the scroll viewer port.
        /// </summary>
        public double ViewportWidth { get; private set; }

        /// <summary>
        /// Gets the zoomed width of the scroll surface.
        /// </summary>
        public double ExtentWidth { get { return (FrozenWidth + ScrollingWidth) * ZoomFactor; } }

        /// <summary>
        /// Gets the zoomed height of the scroll surface.
        /// </summary>
        public double ExtentHeight { get { return (FrozenHeight + ScrollingHeight) * ZoomFactor; } }

        /// <summary>
        /// Gets the horizontal size that the content can be scrolled.
        /// </summary>
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }

        /// <summary>
        /// Gets the vertical size that the content can be scrolled.
        /// </summary>
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }

        /// <summary>
        /// Names of the template parts looked up in InitializeUI; a template must use these names,
        /// plus "Panel" for the layout panel.
        /// </summary>
        private readonly string ContentElementName = "Content";
        private readonly string TopLeftHeaderElementName = "TopLeftHeader";
        private readonly string TopHeaderElementName = "TopHeader";
        private readonly string LeftHeaderElementName = "LeftHeader";
        private readonly string HorizontalScrollBarElementName = "HorizontalScrollBar";
        private readonly string VerticalScrollBarElementName = "VerticalScrollBar";
        private readonly string BottomRightHeaderElementName = "BottomRightHeader";

        /// <summary>
        /// This event occurs anytime any of the values of HorizontalOffset, VerticalOffset, 
        /// or ZoomFactor properties is about to change. 
        /// </summary>
        public event EventHandler<C1ScrollViewerViewChangingEventArgs> ViewChanging;

        /// <summary>
        /// This event occurs anytime any of the values of HorizontalOffset, VerticalOffset, 
        /// or ZoomFactor properties has changed.
        /// </summary>
        public event EventHandler<C1ScrollViewerViewChangedEventArgs> ViewChanged;

        /// <summary>
        /// Raises the ViewChanging event.
        /// </summary>
        /// <param name="e">The <see cref="ViewChanging"/> event data.</param>
        protected void OnViewChanging(C1ScrollViewerViewChangingEventArgs e)
        {
            ViewChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the ViewChanged event.
        /// </summary>
        /// <param name="e">The <see cref="C1ScrollViewerViewChangedEventArgs"/> event data.</param>
        protected void OnViewChanged(C1ScrollViewerViewChangedEventArgs e)
        {
            ViewChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ScrollViewer"/> class.
        /// </summary>
        public C1ScrollViewer()
        {
            // Selects the default style, which supplies the template containing the named parts.
            DefaultStyleKey = typeof(C1ScrollViewer);
        }

        /// <summary>
        /// Attempts to change current view of the <see cref="C1ScrollViewer"/> control.
        /// </summary>
        /// <param name="horizontalOffset">The distance to scroll to the right.</param>
        /// <param name="verticalOffset">The distance to scroll to the bottom.</param>
        /// <param name="zoomFactor">The zoom scale to apply to the content.</param>
        /// <param name="disableAnimation">True to disable animation, false otherwise</param>
        public void ChangeView(double? horizontalOffset, double? verticalOffset, double? zoomFactor, bool disableAnimation)
        {
            // A null argument keeps the current value, so ChangeView(null, 200, null, true) only
            // moves vertically.
            var nextView = new C1ScrollViewerView(
                horizontalOffset ?? HorizontalOffset,
                verticalOffset ?? VerticalOffset,
                zoomFactor ?? ZoomFactor);
            // Clamping happens before the equality check, so a request past the edges that clamps
            // back to the current view does nothing.
            nextView = GetViewInsideBorders(nextView);

            if (nextView == _currentView) return;

            if (disableAnimation)
            {
                // Jumps straight to the target and forces notifications.
                OnViewChanged(nextView, true);
            }
            else
            {
                // Animates over 300 ms with circle-out easing, calling back with a progress p for
                // each frame.
                C1Animation.AnimateAsync(TimeSpan.FromMilliseconds(300), TimeSpan.Zero, C1Easing.CircleOut, p =>
                {
                    // HorizontalOffset and the other properties read _currentView, which the
                    // previous frame has already overwritten. Each frame therefore moves by the
                    // fraction p of the distance left from the last frame's view, not from the
                    // view at the call; when p equals 1 the result equals the target exactly.
                    var horizontalOffset = HorizontalOffset + (nextView.HorizontalOffset - HorizontalOffset) * p;
                    var verticalOffset = VerticalOffset + (nextView.VerticalOffset - VerticalOffset) * p;
                    var zoomFactor = ZoomFactor + (nextView.ZoomFactor - ZoomFactor) * p;
                    // Only the frame with p equal to 1 forces notifications; earlier frames notify
                    // only when they pass the thresholds.
                    OnViewChanged(new C1ScrollViewerView(horizontalOffset, verticalOffset, zoomFactor), p == 1);
                });
            }
        }

        void OnScrollStarted(object sender, C1ScrollStartedEventArgs e)
        {
            // Holding Shift turns the gesture horizontal.
            _verticalScroll = !KeyboardEx.IsShiftPressed();

            _startingX = HorizontalOffset;
            _startingY = VerticalOffset;
            _startingScale = ZoomFactor;
        }

        void OnScrollDelta(object sender, C1ScrollDeltaEventArgs e)
        {
            // A positive cumulative scroll moves toward the start: from a vertical offset of 100,
            // a cumulative scroll of 30 gives 70.
            C1ScrollViewerView nextView = new C1ScrollViewerView(
                _startingX - (_verticalScroll ? 0 : e.CumulativeScroll),
                _startingY - (_verticalScroll ? e.CumulativeScroll : 0), _startingScale);
            nextView = GetViewInsideBorders(nextView);

            // When clamping leaves the view unchanged, for instance at the top edge, the handler
            // calls e.Complete and skips the update.
            if (nextView == _currentView)
            {
                e.Complete();
                return;
            }

            OnViewChanged(nextView, false);

            // Only the bar for the scrolled direction is shown and given a fresh three-second fade
            // timer.
            if (_verticalScroll)
            {
                TouchVerticalScrollbar();
            }
            else
            {
                TouchHorizontalScrollbar();
            }
        }

        void OnScrollCompleted(object sender, C1ScrollCompletedEventArgs e)
        {
            // Same computation as the deltas, but with forced notifications, so the final position
            // is reported even if the last delta stayed under the thresholds.
            C1ScrollViewerView nextView = new C1ScrollViewerView(
                _startingX - (_verticalScroll ? 0 : e.CumulativeScroll),
                _startingY - (_verticalScroll ? e.CumulativeScroll : 0), _startingScale);
            nextView = GetViewInsideBorders(nextView);

            OnViewChanged(nextView, true);
        }

        void OnZoomStarted(object sender, C1ZoomStartedEventArgs e)
        {
            // With zooming disabled no anchor is captured, and the delta and completed handlers
            // return as well, so a pinch changes nothing.
            if (ZoomMode == ZoomMode.Disabled) return;

            _startingPosition = e.GetPosition(this);
            // Converts the pointer to an unzoomed content coordinate: pointer x 100, offset 50,
            // zoom 2 and FrozenWidth 20 give (100 + 50) / 2 − 20 = 55.
            _anchorX = (_startingPosition.X + HorizontalOffset) / ZoomFactor - FrozenWidth;
            _anchorY = (_startingPosition.Y + VerticalOffset) / ZoomFactor - FrozenHeight;
            _startingScale = ZoomFactor;
        }

        void OnZoomDelta(object sender, C1ZoomDeltaEventArgs e)
        {
            if (ZoomMode == ZoomMode.Disabled) return;

            // The starting scale times the cumulative pinch scale is bounded to the min and max
            // zoom; for example 1.5 × 4 with a maximum of 4 gives 4.
            var zoom = MathEx.Between(MinZoomFactor, MaxZoomFactor, _startingScale * e.UniformCumulativeScale);

            // Solves for the offset that keeps the anchor under the starting pointer, then
            // subtracts the finger pan. With anchor 55, pointer 100, FrozenWidth 20, zoom 4 and no
            // pan: 55 × 4 − (100 − 80) = 200, and (100 + 200) / 4 − 20 gives 55 again.
            var horizontal = _anchorX * zoom - (_startingPosition.X - FrozenWidth * zoom) - e.CumulativeTranslation.X;
            var vertical = _anchorY * zoom - (_startingPosition.Y - FrozenHeight * zoom) - e.CumulativeTranslation.Y;

            var nextView = new C1ScrollViewerView(horizontal, vertical, zoom);
            nextView = GetViewInsideBorders(nextView);

            // An unchanged clamped view, such as one already at the zoom limit and an edge, calls
            // e.Complete instead of updating.
            if (nextView == _currentView)
            {
                e.Complete();
                return;
            }

            OnViewChanged(nextView, false);
            // Zoom changes the extent, so Auto scrollbar visibility is recomputed before both bars
            // are touched.
            UpdateScrollbarsVisibility();
            TouchScrollbars();
        }

        void OnZoomCompleted(object sender, C1ZoomCompletedEventArgs e)
        {
            if (ZoomMode == ZoomMode.Disabled) return;

            // Recomputes the final view the same way as the deltas and applies it with forced
            // notifications.
            var zoom = MathEx.Between(MinZoomFactor, MaxZoomFactor, _startingScale * e.UniformCumulativeScale);

            var horizontal = _anchorX * zoom - (_startingPosition.X - FrozenWidth * zoom) - e.CumulativeTranslation.X;
            var vertical = _anchorY * zoom - (_startingPosition.Y - FrozenHeight * zoom) - e.CumulativeTranslation.Y;

            var nextView = new C1ScrollViewerView(horizontal, vertical, zoom);
            nextView = GetViewInsideBorders(nextView);

            OnViewChanged(nextView, true);
        }

        private void OnDragPreview(object sender, C1DragPreviewEventArgs e)
        {
            // Only touch pointers may drive the drag; any other device type is cancelled here.
            if (e.PointerDeviceType != C1PointerDeviceType.Touch) e.Cancel = true;
        }

        void OnDragStarted(object sender, C1DragStartedEventArgs e)
        {
            // Drag shares the starting fields with the scroll gesture.
            _startingX = HorizontalOffset;
            _startingY = VerticalOffset;
            _startingScale = ZoomFactor;
        }

        void OnDragDelta(object sender, C1DragDeltaEventArgs e)
        {
            // Content follows the finger: dragging 50 px to the right lowers the horizontal offset
            // by 50.
            C1ScrollViewerView nextView = new C1ScrollViewerView(
                _startingX - e.CumulativeTranslation.X,
                _startingY - e.CumulativeTranslation.Y, _startingScale);
            nextView = GetViewInsideBorders(nextView);

            // Intermediate drag frames don't force notifications; the completed handler below
            // does.
            OnViewChanged(nextView, false);
        }

        void OnDragCompleted(object sender, C1DragCompletedEventArgs e)
        {
            C1ScrollViewerView nextView = new C1ScrollViewerView(
                _startingX - e.CumulativeTranslation.X,
                _startingY - e.CumulativeTranslation.Y, _startingScale);
            nextView = GetViewInsideBorders(nextView);

            OnViewChanged(nextView, true);
        }

        void OnHorizontalScroll(object sender, ScrollEventArgs e)
        {
            // The scrollbar value becomes the new offset, still clamped, and only the EndScroll
            // event forces notifications.
            C1ScrollViewerView nextView = new C1ScrollViewerView(e.NewValue, VerticalOffset, ZoomFactor);
            nextView = GetViewInsideBorders(nextView);

            OnViewChanged(nextView, e.ScrollEventType == ScrollEventType.EndScroll);
        }

        void OnVerticalScroll(object sender, ScrollEventArgs e)
        {
            C1ScrollViewerView nextView = new C1ScrollViewerView(HorizontalOffset, e.NewValue, ZoomFactor);
            nextView = GetViewInsideBorders(nextView);

            OnViewChanged(nextView, e.ScrollEventType == ScrollEventType.EndScroll);
        }

        /// <summary>
        /// Handles <see cref="UIElement.MouseMove"/> event.
        /// </summary>
        /// <param name="e"><see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Any mouse movement over the control reveals the bars that may be shown and restarts
            // their fade timers.
            TouchScrollbars();
        }

        private bool VerticalScrollbarVisible
        {
            get
            {                
                // Visible always shows the bar, Auto shows it only while the content is taller
                // than the viewport, and any other setting hides it.
                return VerticalScrollBarVisibility == ScrollBarVisibility.Visible || (ScrollableHeight > 0 && VerticalScrollBarVisibility == ScrollBarVisibility.Auto);
            }
        }

        private bool HorizontalScrollbarVisible
        {
            get
            {                
                // Same rule as the vertical bar, using ScrollableWidth.
                return HorizontalScrollBarVisibility == ScrollBarVisibility.Visible ||
                          (ScrollableWidth > 0 && HorizontalScrollBarVisibility == ScrollBarVisibility.Auto);
            }
        }

        private void UpdateScrollbarsVisibility()
        {
            // Collapses bars that can't be shown; this is separate from the alpha fade that Show
            // and Hide apply to bars that can.
            _verticalScrollBar.Visibility = VerticalScrollbarVisible ? Visibility.Visible : Visibility.Collapsed;
            _horizontalScrollbar.Visibility = HorizontalScrollbarVisible ? Visibility.Visible : Visibility.Collapsed;            
        }

        private void TouchScrollbars()
        {
            TouchVerticalScrollbar();
            TouchHorizontalScrollbar();
        }

        private void ShowVerticalScrollbar()
        {
            // The guard keeps repeated touches from redoing the alpha change.
            if (_verticalScrollbarVisible) return;
            _verticalScrollbarVisible = true;
          
            _verticalScrollBar.SetAlpha(1);
            // The bottom-right corner appears only while at least one bar is maximized.
            if (_verticalScrollBar.IsMaximized || _horizontalScrollbar.IsMaximized)
            {
                _bottomRightPresenter.SetAlpha(1);
            }
        }

        private void HideVerticalScrollbar()
        {
            if (!_verticalScrollbarVisible) return;
            _verticalScrollbarVisible = false;

            _verticalScrollBar.SetAlpha(0);
            // The corner hides only when the horizontal bar is faded out too;
            // HideHorizontalScrollbar mirrors this.
            if (!_horizontalScrollbarVisible)
            {
                _bottomRightPresenter.SetAlpha(0);
            }
        }

        private void ShowHorizontalScrollbar()
        {
            if (_horizontalScrollbarVisible) return;
            _horizontalScrollbarVisible = true;

            _horizontalScrollbar.SetAlpha(1);
            if (_verticalScrollBar.IsMaximized || _horizontalScrollbar.IsMaximized)
            {
                _bottomRightPresenter.SetAlpha(1);
            }
        }

        private void HideHorizontalScrollbar()
        {
            if (!_horizontalScrollbarVisible) return;
            _horizontalScrollbarVisible = false;

            _horizontalScrollbar.SetAlpha(0);            
            if (!_verticalScrollbarVisible)
            {
                _bottomRightPresenter.SetAlpha(0);
            }
        }

        /// <summary>
        /// Stamp of the latest touch for each bar; a pending hide compares against it.
        /// </summary>
        private DateTime _verticalScrollbarTimeStamp;
        private DateTime _horizontalScrollbarTimeStamp;

        private async void TouchVerticalScrollbar()
        {
            // Each call records its own stamp and, after three seconds, hides the bar only if no
            // later call has replaced that stamp, so steady input keeps the bar visible. A bar
            // that can't be shown still gets the timer, and the hide then returns early because
            // the bar was never faded in.
            var stamp = DateTime.Now;
            _verticalScrollbarTimeStamp = stamp;
            if (VerticalScrollbarVisible)
            {
                ShowVerticalScrollbar();
            }
            // The caller doesn't wait for this async void method; the continuation resumes on the
            // captured UI context, so the hide runs on the UI thread.
            await Task.Delay(3000);
            if (stamp != _verticalScrollbarTimeStamp) return;
            HideVerticalScrollbar();
        }

        private async void TouchHorizontalScrollbar()
        {
            var stamp = DateTime.Now;
            _horizontalScrollbarTimeStamp = stamp;
            if (HorizontalScrollbarVisible)
            {
                ShowHorizontalScrollbar();
            }
            await Task.Delay(3000);
            if (stamp != _horizontalScrollbarTimeStamp) return;
            HideHorizontalScrollbar();
        }

        void OnScrollbarMinimizedOrMaximized(object sender, EventArgs e)
        {
            // Corner alpha follows the maximized state of either bar, whatever the fade state is.
            _bottomRightPresenter.SetAlpha(_verticalScrollBar.IsMaximized || _horizontalScrollbar.IsMaximized ? 1 : 0);
        }

        void DisconnectContentAndHeaders()
        {
        }

        void UpdateContentAndHeaders()
        {
            InvalidateMeasure();
        }

        void UpdateVerticalScrollBarVisibility()
        {
        }

        void UpdateHorizontalScrollBarVisibility()
        {
        }

        void UpdateZoomFactor()
        {
        }

        void UpdateZoomMode()
        {
        }

        void OnViewChanged(C1ScrollViewerView view, bool forceNotifications)
        {
            // Notifications fire when forced or when the view has moved past the thresholds since
            // the last notification. The zoom term uses the absolute log of the ratio, so going
            // from 2 to 4 and from 4 to 2 count the same (about 0.69).
            var threshold = forceNotifications ||
                   Math.Abs(view.VerticalOffset - _lastNotifiedView.VerticalOffset) > Threshold ||
                   Math.Abs(view.HorizontalOffset - _lastNotifiedView.HorizontalOffset) > Threshold ||
                   Math.Abs(Math.Log(view.ZoomFactor / _lastNotifiedView.ZoomFactor)) > ZoomThreshold;

            if (threshold)
            {
                // ViewChanging fires before _currentView changes, so handlers still read the old
                // offsets from the properties while the arguments carry the new view.
                C1ScrollViewerViewChangingEventArgs e = new C1ScrollViewerViewChangingEventArgs(view);
                OnViewChanging(e);
            }

            // The view is stored and rendered even when no event fires.
            _currentView = view;
            UpdateView(view);

            if (threshold)
            {
                // The baseline for the threshold checks advances only when a notification is sent.
                _lastNotifiedView = view;

                C1ScrollViewerViewChangedEventArgs e = new C1ScrollViewerViewChangedEventArgs();
                OnViewChanged(e);
            }
        }

        /// <summary>
        /// Called when the object implementation of <seealso cref="ContentControl.Content"/> property has changed.
        /// </summary>
        /// <param name="oldContent">Old content.</param>
        /// <param name="newContent">New content.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // New content may have a different size; measuring again lets the presenter's size
            // change re-clamp the view.
            InvalidateMeasure();
        }

        /// <summary>
        /// Called whenever the layout system renders a layout cycle. Updates the
        /// <seealso cref="ViewportWidth"/> and <seealso cref="ViewportHeight"/> properties.
        /// </summary>
        /// <param name="sizeInfo">Provides old and new size values.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The viewport is the whole control size, frozen headers included. Re-clamping then
            // runs with forced notifications, so a shrink that leaves the offsets beyond the new
            // maximum snaps them back.
            ViewportWidth = sizeInfo.NewSize.Width;
            ViewportHeight = sizeInfo.NewSize.Height;
            OnDimensionsChanged();
        }

        /// <summary>
        /// Updates layout method with a new view.
        /// </summary>
        /// <param name="view">The new view.</param>
        void UpdateView(C1ScrollViewerView view)
        {
            // Frozen header size in zoomed pixels; content and headers are shifted by this so that
            // they start right after the frozen region.
            var horizontalFrozenOffset = FrozenWidth * view.ZoomFactor;
            var verticalFrozenOffset = FrozenHeight * view.ZoomFactor;

            // Visible scrolling area in unzoomed units: viewport 400, zoom 2 and FrozenWidth 20
            // give 400 / 2 − 20 = 180, floored at 0 when the headers fill the viewport.
            var updatedFrozenWidth = Math.Max(0, ViewportWidth / view.ZoomFactor - FrozenWidth);
            var updatedFrozenHeight = Math.Max(0, ViewportHeight / view.ZoomFactor - FrozenHeight);

            // The clip rect is in the presenter's own unscaled coordinates and starts at the
            // offset divided by the zoom, so at offset 100 and zoom 2 the visible content begins
            // at content x 50.
            _contentPresenter.SetClipToRect(new Rect(
                view.HorizontalOffset / view.ZoomFactor,
                view.VerticalOffset / view.ZoomFactor,
                updatedFrozenWidth, updatedFrozenHeight));
            // The transform groups built in InitializeUI put the scale before the translate, so
            // this shift is in zoomed pixels: offset 100, FrozenWidth 20 and zoom 2 give −100 + 40
            // = −60.
            _contentPresenter.SetRenderTranslate(-view.HorizontalOffset + horizontalFrozenOffset,
                                                 -view.VerticalOffset + verticalFrozenOffset);
            _contentPresenter.SetRenderScale(view.ZoomFactor);

            // The left header scrolls only vertically and keeps its full frozen width; the top
            // header below is the mirror case, scrolling only horizontally.
            _leftPresenter.SetClipToRect(new Rect(
                0, view.VerticalOffset / view.ZoomFactor,
                FrozenWidth, updatedFrozenHeight));
            _leftPresenter.SetRenderTranslateY(-view.VerticalOffset + verticalFrozenOffset);
            _leftPresenter.SetRenderScale(view.ZoomFactor);

            _topPresenter.SetClipToRect(new Rect(
                view.HorizontalOffset / view.ZoomFactor, 0,
                updatedFrozenWidth, FrozenHeight));
            _topPresenter.SetRenderTranslateX(-view.HorizontalOffset + horizontalFrozenOffset);
            _topPresenter.SetRenderScale(view.ZoomFactor);

            // The top-left corner is only scaled; it is neither translated nor clipped.
            _topLeftPresenter.SetRenderScale(view.ZoomFactor);


            // Scrollbar ranges and values use zoomed pixels, the same units as the view offsets.
            _horizontalScrollbar.Maximum = ScrollableWidth;
            _horizontalScrollbar.ViewportSize = ViewportWidth;
            _horizontalScrollbar.Value = view.HorizontalOffset;

            _verticalScrollBar.Maximum = ScrollableHeight;
            _verticalScrollBar.ViewportSize = ViewportHeight;
            _verticalScrollBar.Value = view.VerticalOffset;
        }

        C1ScrollViewerView GetViewInsideBorders(C1ScrollViewerView view)
        {
            // Zoom is bounded first, because the maximum offsets depend on it.
            var zoom = MathEx.Between(MinZoomFactor, MaxZoomFactor, view.ZoomFactor);
            // FrozenWidth 20 plus ScrollingWidth 380 at zoom 2 gives 800; with a 500 px viewport
            // the largest offset is 300, and it is 0 when the viewport is wider than the content.
            var maxHorizontal = Math.Max(0, (FrozenWidth + ScrollingWidth) * zoom - ViewportWidth);
            var maxVertical = Math.Max(0, (FrozenHeight + ScrollingHeight) * zoom - ViewportHeight);

            // Offsets are then bounded between 0 and the maximum: with a maximum of 300, 350
            // becomes 300 and −10 becomes 0.
            var horizontal = MathEx.Between(0, maxHorizontal, view.HorizontalOffset);
            var vertical = MathEx.Between(0, maxVertical, view.VerticalOffset);

            return new C1ScrollViewerView(horizontal, vertical, zoom);
        }

        private void OnPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnDimensionsChanged();
        }

        private void OnDimensionsChanged()
        {
            // Re-clamps the current view against the new sizes and renders it with forced
            // notifications, even when nothing moved.
            var currentView = new C1ScrollViewerView(HorizontalOffset, VerticalOffset, ZoomFactor);
            var updatedView = GetViewInsideBorders(currentView);

            OnViewChanged(updatedView, true);
            // Visibility is refreshed afterwards, because ScrollableWidth and ScrollableHeight may
            // have changed.
            UpdateScrollbarsVisibility();
        }

        /// <summary>
        /// Invoked whenever application code or internal processes call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // On a repeated template application, FinalizeUI runs first for the old parts.
            if (_isTemplateApplied)
            {
                FinalizeUI();
            }

            base.OnApplyTemplate();
            _isTemplateApplied = true;

            InitializeUI();
        }

        void InitializeUI()
        {
            // Parts are located by name and cast; the code after this uses each of them directly,
            // so the template must provide them with these types.
            _contentPresenter = GetTemplateChild(ContentElementName) as ContentPresenter;
            _topLeftPresenter = GetTemplateChild(TopLeftHeaderElementName) as ContentPresenter;
            _topPresenter = GetTemplateChild(TopHeaderElementName) as ContentPresenter;
            _leftPresenter = GetTemplateChild(LeftHeaderElementName) as ContentPresenter;
            _horizontalScrollbar = GetTemplateChild(HorizontalScrollBarElementName) as ScrollViewerScrollBar;
            _verticalScrollBar = GetTemplateChild(VerticalScrollBarElementName) as ScrollViewerScrollBar;
            _bottomRightPresenter = GetTemplateChild(BottomRightHeaderElementName) as Border;
            _panel = GetTemplateChild("Panel") as ScrollViewerPanel;

            // The layout panel receives this control and every part.
            _panel.ScrollViewer = this;
            _panel.ContentPresenter = _contentPresenter;
            _panel.TopLeftPresenter = _topLeftPresenter;
            _panel.TopPresenter = _topPresenter;
            _panel.LeftPresenter = _leftPresenter;
            _panel.HorizontalScrollbar = _horizontalScrollbar;
            _panel.VerticalScrollBar = _verticalScrollBar;
            _panel.BottomRightPresenter = _bottomRightPresenter;

            // Each group holds a scale followed by a translate, which is the order UpdateView's
            // math expects: scale about the origin, then shift in zoomed pixels.
            _contentPresenter.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new ScaleTransform(),
                    new TranslateTransform()
                }
            };
            _topLeftPresenter.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new ScaleTransform(),
                    new TranslateTransform()
                }
            };
            _topPresenter.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new ScaleTransform(),
                    new TranslateTransform()
                }
            };
            _leftPresenter.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new ScaleTransform(),
                    new TranslateTransform()
                }
            };

            // The three scrolled presenters get clip geometries for UpdateView to size; the
            // top-left presenter isn't clipped.
            _contentPresenter.Clip = new RectangleGeometry();
            _topPresenter.Clip = new RectangleGeometry();
            _leftPresenter.Clip = new RectangleGeometry();
            

            // Maximizing or minimizing either bar updates the corner.
            _horizontalScrollbar.Minimized += OnScrollbarMinimizedOrMaximized;
            _horizontalScrollbar.Maximized += OnScrollbarMinimizedOrMaximized;
            _verticalScrollBar.Minimized += OnScrollbarMinimizedOrMaximized;
            _verticalScrollBar.Maximized += OnScrollbarMinimizedOrMaximized;

            // Any presenter resize re-clamps the view through OnDimensionsChanged.
            _contentPresenter.SizeChanged += OnPresenterSizeChanged;
            _topLeftPresenter.SizeChanged += OnPresenterSizeChanged;
            _topPresenter.SizeChanged += OnPresenterSizeChanged;
            _leftPresenter.SizeChanged += OnPresenterSizeChanged;

            // Attaches drag, scroll and zoom helpers to this control and routes their events to
            // the gesture handlers above.
            var drag = new C1DragHelper(this,
                C1DragHelperMode.TouchOnly| C1DragHelperMode.RawSource | C1DragHelperMode.DirectEvents, async: false);
            drag.DragPreview += OnDragPreview;
            drag.DragStarted += OnDragStarted;
            drag.DragDelta += OnDragDelta;
            drag.DragCompleted += OnDragCompleted;

            var scroll = new C1ScrollHelper(this, true, true);
            scroll.ScrollStarted += OnScrollStarted;
            scroll.ScrollDelta += OnScrollDelta;
            scroll.ScrollCompleted += OnScrollCompleted;

            var zoom = new C1ZoomHelper(this);
            zoom.ZoomStarted += OnZoomStarted;
            zoom.ZoomDelta += OnZoomDelta;
            zoom.ZoomCompleted += OnZoomCompleted;

            // Bars and corner start transparent and appear only when input touches them.
            _horizontalScrollbar.SetAlpha(0);
            _verticalScrollBar.SetAlpha(0);
            _bottomRightPresenter.SetAlpha(0);
            
            // Dragging a scrollbar feeds its value back into the view.
            _horizontalScrollbar.Scroll += OnHorizontalScroll;
            _verticalScrollBar.Scroll += OnVerticalScroll;

            // Turns on WPF manipulation events for this element.
            IsManipulationEnabled = true;
        }

        void FinalizeUI()
        {
        }
    }
}

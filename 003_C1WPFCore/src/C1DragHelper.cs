using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Turns the presses, moves and releases of a pointer on one element into a drag: DragPreview
    /// at the press, DragStarted once the pointer has moved past the threshold, DragDelta for each
    /// move and DragCompleted at the release. With Inertia the drag glides on after the release,
    /// slowing down, after DragInertiaStarted. Translations are measured in the coordinates of the
    /// element's root, so an element that moves with the drag does not disturb them.
    /// </summary>
    public class C1DragHelper
    {
        /// <summary>
        /// The deceleration of the glide, in device-independent units per square millisecond
        /// (ten inches per second squared).
        /// </summary>
        private const double DefaultDeceleration = 0.00096;

        /// <summary>
        /// A release slower than this, in units per millisecond, does not glide.
        /// </summary>
        private const double MinInertiaSpeed = 0.05;

        /// <summary>
        /// With StartByHolding, the pointer must stay within the threshold this long before a move
        /// starts the drag.
        /// </summary>
        private static readonly TimeSpan HoldTime = TimeSpan.FromMilliseconds(500);

        internal FrameworkElement _element;
        private readonly C1DragHelperMode _mode;
        private readonly double? _threshold;
        private readonly bool _captureElementOnPointerPressed;
        private readonly bool _handledEventsToo;
        private readonly bool _stop;
        private readonly bool _startByHolding;
        private readonly bool _async;

        private bool _pressed, _started, _holdBroken, _inertial, _pendingDelta, _rendering;
        private TouchDevice _touchDevice;
        private bool _captured;
        private C1PointerDeviceType _pointerType;
        private RoutedEventArgs _lastArgs;
        private C1DragHelperMode _gestureMode;
        private double _gestureThreshold;
        private bool _gestureHold;
        private C1DragDirection _direction;
        private Point _origin, _cumulative, _raisedCumulative, _velocity;
        private DateTime _pressTime, _lastMoveTime, _lastFrameTime;
        private double _deceleration;

        /// <summary>
        /// Starts listening to the element's mouse and touch input.
        /// </summary>
        /// <param name="element">The element dragged on.</param>
        /// <param name="mode">The gestures recognised.</param>
        /// <param name="threshold">The distance along X or Y the pointer must move before the drag starts; null takes the pointer's default.</param>
        /// <param name="captureElementOnPointerPressed">Whether the element captures the pointer at the press, so that moves outside it still count.</param>
        /// <param name="handledEventsToo">Whether input that another handler has handled still counts.</param>
        /// <param name="stop">Whether the moves and the release of a started drag are marked handled.</param>
        /// <param name="startByHolding">Whether the pointer must be held still before the drag can start.</param>
        /// <param name="async">Whether the moves are raised once per rendered frame, summed, rather than at each input event.</param>
        public C1DragHelper(FrameworkElement element, C1DragHelperMode mode = C1DragHelperMode.DoAny, double? threshold = null,
            bool captureElementOnPointerPressed = true, bool handledEventsToo = false, bool stop = true, bool startByHolding = false, bool async = true)
        {
            _element = element;
            _mode = mode;
            _threshold = threshold;
            _captureElementOnPointerPressed = captureElementOnPointerPressed;
            _handledEventsToo = handledEventsToo;
            _stop = stop;
            _startByHolding = startByHolding;
            _async = async;
            Listen(true);
        }

        public event EventHandler<C1DragPreviewEventArgs> DragPreview;
        public event EventHandler<C1DragStartedEventArgs> DragStarted;
        public event EventHandler<C1DragDeltaEventArgs> DragDelta;
        public event EventHandler<C1DragInertiaStartedEventArgs> DragInertiaStarted;
        public event EventHandler<C1DragCompletedEventArgs> DragCompleted;

        /// <summary>
        /// Cancels a running drag and stops listening to the element.
        /// </summary>
        public void FinalizeHelper()
        {
            Complete(null, true);
            Listen(false);
        }

        /// <summary>
        /// Ends the running drag or glide at once and raises DragCompleted.
        /// </summary>
        internal void Complete()
        {
            Complete(null, false);
        }

        private void Listen(bool listen)
        {
            bool preview = (_mode & C1DragHelperMode.RawSource) != 0;
            Listen(listen, preview ? UIElement.PreviewMouseLeftButtonDownEvent : UIElement.MouseLeftButtonDownEvent, OnPressed);
            Listen(listen, preview ? UIElement.PreviewTouchDownEvent : UIElement.TouchDownEvent, OnPressed);
            Listen(listen, preview ? UIElement.PreviewMouseMoveEvent : UIElement.MouseMoveEvent, OnMoved);
            Listen(listen, preview ? UIElement.PreviewTouchMoveEvent : UIElement.TouchMoveEvent, OnMoved);
            Listen(listen, preview ? UIElement.PreviewMouseLeftButtonUpEvent : UIElement.MouseLeftButtonUpEvent, OnReleased);
            Listen(listen, preview ? UIElement.PreviewTouchUpEvent : UIElement.TouchUpEvent, OnReleased);
            Listen(listen, UIElement.LostMouseCaptureEvent, OnLostCapture);
            Listen(listen, UIElement.LostTouchCaptureEvent, OnLostCapture);
        }

        private void Listen(bool listen, RoutedEvent routedEvent, RoutedEventHandler handler)
        {
            if (listen)
                _element.AddHandler(routedEvent, handler, _handledEventsToo);
            else
                _element.RemoveHandler(routedEvent, handler);
        }

        private void OnPressed(object sender, RoutedEventArgs e)
        {
            // Mouse events that WPF promotes from touch are left to the touch events.
            if (e is MouseEventArgs && C1InputEventArgs.GetPointerType(e) == C1PointerDeviceType.Touch)
                return;
            if (_pressed)
            {
                // A second finger makes a pinch, which is not a drag.
                if (e is TouchEventArgs && _touchDevice != null)
                    Complete(e, false);
                return;
            }
            var pointerType = C1InputEventArgs.GetPointerType(e);
            if ((_mode & C1DragHelperMode.TouchOnly) != 0 && pointerType != C1PointerDeviceType.Touch)
                return;
            // A press during a glide stops it.
            Complete(e, false);

            var origin = C1InputEventArgs.GetPosition(e, null);
            double threshold = _threshold ?? ((_mode & C1DragHelperMode.DirectEvents) != 0 ? 0 : C1InputEventArgs.GetDefaultThreshold(pointerType));
            var preview = new C1DragPreviewEventArgs(this, e, pointerType, _mode, _captureElementOnPointerPressed, threshold, _startByHolding, origin);
            DragPreview?.Invoke(_element, preview);
            if (preview.Cancel)
                return;

            _gestureMode = preview.Mode;
            _gestureThreshold = preview.InitialThreshold;
            _gestureHold = preview.StartByHolding;
            _pointerType = pointerType;
            _touchDevice = (e as TouchEventArgs)?.TouchDevice;
            _pressed = true;
            _started = _holdBroken = false;
            _lastArgs = e;
            _origin = origin;
            _cumulative = _raisedCumulative = _velocity = new Point();
            _pressTime = _lastMoveTime = DateTime.Now;
            _captured = preview.CaptureElementOnPointerPressed && (_touchDevice != null ? _element.CaptureTouch(_touchDevice) : _element.CaptureMouse());
        }

        private void OnMoved(object sender, RoutedEventArgs e)
        {
            if (!_pressed || _holdBroken || !IsGesturePointer(e))
                return;
            var position = C1InputEventArgs.GetPosition(e, null);
            var now = DateTime.Now;
            if (!_started)
            {
                double dx = position.X - _origin.X, dy = position.Y - _origin.Y;
                bool beyond = Math.Abs(dx) > _gestureThreshold || Math.Abs(dy) > _gestureThreshold;
                bool held = now - _pressTime >= HoldTime;
                if (_gestureHold && !held)
                {
                    // Moving away before the hold time ends the gesture until the pointer is up.
                    _holdBroken = beyond;
                    return;
                }
                if (!beyond && !_gestureHold)
                    return;
                _started = true;
                _direction = Math.Abs(dx) >= Math.Abs(dy) ? C1DragDirection.Horizontal : C1DragDirection.Vertical;
                DragStarted?.Invoke(_element, new C1DragStartedEventArgs(this, e, _pointerType, _origin, _direction));
                if (!_started)
                    return;
            }

            var translation = Constrain(new Point(position.X - _origin.X, position.Y - _origin.Y));
            double ms = (now - _lastMoveTime).TotalMilliseconds;
            if (ms > 0)
                _velocity = new Point((translation.X - _cumulative.X) / ms, (translation.Y - _cumulative.Y) / ms);
            _lastMoveTime = now;
            _cumulative = translation;
            _lastArgs = e;
            if (_stop)
                C1InputEventArgs.SetIsHandled(e, true);
            if (_async)
            {
                _pendingDelta = true;
                StartRendering();
            }
            else
            {
                RaiseDelta(e, false);
            }
        }

        private void OnReleased(object sender, RoutedEventArgs e)
        {
            if (!_pressed || !IsGesturePointer(e))
                return;
            if (!_started)
            {
                Complete(e, false);
                return;
            }
            if (_stop)
                C1InputEventArgs.SetIsHandled(e, true);
            // A pointer that stopped before the release has no speed left.
            if ((DateTime.Now - _lastMoveTime).TotalMilliseconds > 100)
                _velocity = new Point();
            double speed = Length(_velocity);
            if (!_gestureMode.IsInertial() || speed < MinInertiaSpeed)
            {
                Complete(e, false);
                return;
            }

            var args = new C1DragInertiaStartedEventArgs(this, e, _pointerType, _velocity, DefaultDeceleration);
            DragInertiaStarted?.Invoke(_element, args);
            if (!_started)
                return;
            _pressed = false;
            ReleaseCapture();
            _deceleration = args.DesiredDeceleration;
            _inertial = true;
            _lastArgs = e;
            _lastFrameTime = DateTime.Now;
            StartRendering();
        }

        private void OnLostCapture(object sender, RoutedEventArgs e)
        {
            if (_pressed && _captured)
                Complete(e, true);
        }

        private void OnRendering(object sender, EventArgs e)
        {
            if (_pendingDelta)
            {
                _pendingDelta = false;
                RaiseDelta(_lastArgs, false);
            }
            if (!_inertial)
            {
                StopRendering();
                return;
            }

            var now = DateTime.Now;
            double ms = (now - _lastFrameTime).TotalMilliseconds;
            _lastFrameTime = now;
            double speed = Length(_velocity);
            double newSpeed = Math.Max(0, speed - _deceleration * ms);
            if (newSpeed <= 0 || speed <= 0)
            {
                Complete(_lastArgs, false);
                return;
            }
            _velocity = new Point(_velocity.X * newSpeed / speed, _velocity.Y * newSpeed / speed);
            _cumulative = new Point(_cumulative.X + _velocity.X * ms, _cumulative.Y + _velocity.Y * ms);
            RaiseDelta(_lastArgs, true);
        }

        private void RaiseDelta(RoutedEventArgs e, bool isInertial)
        {
            var delta = new Point(_cumulative.X - _raisedCumulative.X, _cumulative.Y - _raisedCumulative.Y);
            _raisedCumulative = _cumulative;
            DragDelta?.Invoke(_element, new C1DragDeltaEventArgs(this, e, _pointerType, delta, _cumulative, isInertial, _velocity));
        }

        /// <summary>
        /// Ends the gesture: a move still waiting for its frame is raised first, then
        /// DragCompleted if the drag had started. Calling it again does nothing.
        /// </summary>
        private void Complete(RoutedEventArgs e, bool cancelled)
        {
            if (!_pressed && !_inertial)
                return;
            bool started = _started, flush = _pendingDelta;
            _pressed = _started = _inertial = _pendingDelta = false;
            StopRendering();
            ReleaseCapture();
            if (flush)
                RaiseDelta(_lastArgs, false);
            if (started)
                DragCompleted?.Invoke(_element, new C1DragCompletedEventArgs(this, e ?? _lastArgs, _pointerType, _cumulative, cancelled));
        }

        /// <summary>
        /// Keeps the axes the mode allows: both when it names neither, and only the starting
        /// direction's axis when that direction is on a rail.
        /// </summary>
        private Point Constrain(Point translation)
        {
            bool x = _gestureMode.TranslateX(), y = _gestureMode.TranslateY();
            if (!x && !y)
                x = y = true;
            if (_direction == C1DragDirection.Horizontal && _gestureMode.TranslateRailX())
                y = false;
            if (_direction == C1DragDirection.Vertical && _gestureMode.TranslateRailY())
                x = false;
            return new Point(x ? translation.X : 0, y ? translation.Y : 0);
        }

        private bool IsGesturePointer(RoutedEventArgs e)
        {
            if (e is TouchEventArgs touch)
                return touch.TouchDevice == _touchDevice;
            return _touchDevice == null && C1InputEventArgs.GetPointerType(e) != C1PointerDeviceType.Touch;
        }

        private void ReleaseCapture()
        {
            if (!_captured)
                return;
            _captured = false;
            if (_touchDevice != null)
                _element.ReleaseTouchCapture(_touchDevice);
            else
                _element.ReleaseMouseCapture();
        }

        private void StartRendering()
        {
            if (!_rendering)
            {
                _rendering = true;
                CompositionTarget.Rendering += OnRendering;
            }
        }

        private void StopRendering()
        {
            if (_rendering)
            {
                _rendering = false;
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        private static double Length(Point vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }
    }
}

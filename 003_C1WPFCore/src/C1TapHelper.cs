/*
 * Recognises taps, double taps, press-and-hold, and the start or end of contact on one element,
 * raising them as events with C1TappedEventArgs or C1InputEventArgs. Mouse events that WPF
 * promotes from touch are recognised by their pointer type and skipped where touch events already
 * cover them, so a touch is not counted twice. Tap counting shares _lastPos, _lastTime and
 * _tapCount between the press and release handlers, while holding uses a time stamp that a later
 * press, release or large move overwrites. All handlers attach in the constructor, and
 * FinalizeHelper detaches them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace C1.WPF.Core
{
    public class C1TapHelper
    {
        FrameworkElement _element;
        bool _handledEventsToo;
        bool _raiseTapOnPointerPressed;

        /// <summary>
        /// Window, measured from the first press of a sequence, within which later presses and
        /// releases still belong to that sequence.
        /// </summary>
        const int DOUBLE_TAP_TIME = 400; //ms

        Point _lastPos;
        DateTime _lastTime;
        int _tapCount;
        /// <summary>
        /// Set on each press and reused by the following Tapped and Holding events.
        /// </summary>
        bool _isRightTapped;

        /// <summary>
        /// Ids of touch devices currently over the element; the first entry raises
        /// ManipulationStarted, and emptying the list raises ManipulationCompleted.
        /// </summary>
        readonly List<int> _pointers = new List<int>();

        public C1TapHelper(FrameworkElement element, bool handledEventsToo = false, 
            bool raiseTapOnPointerPressed = false, bool useManipulationEvents = true)
        {
            _element = element;
            _handledEventsToo = handledEventsToo;
            _raiseTapOnPointerPressed = raiseTapOnPointerPressed;
            InitializeTap();
        }

        public void FinalizeHelper()
        {
            FinalizeTap();
        }

        private void InitializeTap()
        {
            _element.MouseDown += OnManipulationMouseDown;
            _element.MouseUp += OnManipulationMouseUp;
            _element.TouchEnter += OnTouchEnter;
            _element.TouchLeave += OnTouchLeave;

            // Catching all events, so we can do the proper code inside, checking for possible suppression.
            _element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnTapDown), true);
            _element.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnTapUp), _handledEventsToo);
            _element.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnTapDown), true);
            _element.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(OnTapUp), _handledEventsToo);
            _element.AddHandler(UIElement.TouchDownEvent, new RoutedEventHandler(OnTapDown), _handledEventsToo);
            _element.AddHandler(UIElement.TouchUpEvent, new RoutedEventHandler(OnTapUp), _handledEventsToo);

            _element.MouseDown += OnLongPressDown;
            _element.MouseMove += OnLongPressMove;
            _element.MouseUp += OnLongPressUp;
            _element.TouchDown += OnLongPressDown;
            _element.TouchMove += OnLongPressMove;
            _element.TouchUp += OnLongPressUp;
        }

        private void FinalizeTap()
        {
            _element.MouseDown -= OnManipulationMouseDown;
            _element.MouseUp -= OnManipulationMouseUp;
            _element.TouchEnter -= OnTouchEnter;
            _element.TouchLeave -= OnTouchLeave;
            // RemoveHandler takes no handledEventsToo flag, so these calls undo the AddHandler
            // calls above whatever flag those used.
            _element.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnTapDown));
            _element.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnTapUp));
            _element.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnTapDown));
            _element.RemoveHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(OnTapUp));
            _element.RemoveHandler(UIElement.TouchDownEvent, new RoutedEventHandler(OnTapDown));
            _element.RemoveHandler(UIElement.TouchUpEvent, new RoutedEventHandler(OnTapUp));
            _element.MouseDown -= OnLongPressDown;
            _element.MouseMove -= OnLongPressMove;
            _element.MouseUp -= OnLongPressUp;
            _element.TouchDown -= OnLongPressDown;
            _element.TouchMove -= OnLongPressMove;
            _element.TouchUp -= OnLongPressUp;
        }

        public event EventHandler<C1InputEventArgs> ManipulationStarted;

        public event EventHandler<C1InputEventArgs> ManipulationCompleted;

        public event EventHandler<C1TappedEventArgs> Tapped;

        public event EventHandler<C1TappedEventArgs> DoubleTapped;

        public event EventHandler<C1TappedEventArgs> Holding;

        private void OnManipulationMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from touch are skipped because touch contacts are reported
            // through TouchEnter and TouchLeave.
            if (C1InputEventArgs.GetPointerType(e) != C1PointerDeviceType.Touch)
                ManipulationStarted?.Invoke(_element, new C1InputEventArgs(_element, e));
        }

        private void OnManipulationMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (C1InputEventArgs.GetPointerType(e) != C1PointerDeviceType.Touch)
                ManipulationCompleted?.Invoke(_element, new C1InputEventArgs(_element, e));
        }

        private void OnTouchEnter(object sender, TouchEventArgs e)
        {
            if (_pointers.Count == 0)
            {
                ManipulationStarted?.Invoke(_element, new C1InputEventArgs(_element, e));
            }
            _pointers.Add(e.TouchDevice.Id);
        }

        private void OnTouchLeave(object sender, TouchEventArgs e)
        {
            // A leave for an id that was never recorded is ignored, so no unmatched
            // ManipulationCompleted is raised.
            int index = _pointers.IndexOf(e.TouchDevice.Id);
            if (index >= 0)
            {
                _pointers.RemoveAt(index);
                if (_pointers.Count == 0)
                {
                    ManipulationCompleted?.Invoke(_element, new C1InputEventArgs(_element, e));
                }
            }
        }

        private void OnTapDown(object sender, RoutedEventArgs e)
        {
            // Promoted mouse events are dropped here because the touch down and up handlers
            // already count the same contact.
            if (e is MouseButtonEventArgs && C1InputEventArgs.GetPointerType(e) == C1PointerDeviceType.Touch)
                return;

            _isRightTapped = C1InputEventArgs.IsRightButtonDown(e);
            bool handled = C1InputEventArgs.GetIsHandled(e);
            // A press-time Tapped, with IsDown true, is raised only when requested, and only when
            // the event is unhandled or handled events are accepted.
            if (_raiseTapOnPointerPressed)
            {
                if (!handled || _handledEventsToo)
                {
                    Tapped?.Invoke(_element, new C1TappedEventArgs(_element, e, _isRightTapped, true));
                }
            }

            DateTime now = DateTime.Now;
            Point pos = C1InputEventArgs.GetPosition(e, _element);
            // A press more than 400 ms after the sequence began, or beyond the device threshold
            // from its first position, starts a new sequence. For a mouse press at 0 ms, release
            // at 100 and press at 300 ms, 2 units away on each axis: 300 ≤ 400 and 8 ≤ 9, so the
            // count reaches 2. _lastTime starts as DateTime.MinValue, so the very first press
            // always resets.
            if (now.Subtract(_lastTime).TotalMilliseconds > DOUBLE_TAP_TIME ||
                !InsideTouchThreshold(C1InputEventArgs.GetPointerType(e), _lastPos, pos))
            {
                Reset();
            }
            // Time and position are recorded only for the first press, so later presses are
            // measured against the start of the sequence, not against the previous press.
            if (_tapCount == 0)
            {
                _lastPos = C1InputEventArgs.GetPosition(e, _element);
                _lastTime = DateTime.Now;
            }
            _tapCount++;
        }

        private void OnTapUp(object sender, RoutedEventArgs e)
        {
            if (e is MouseButtonEventArgs && C1InputEventArgs.GetPointerType(e) == C1PointerDeviceType.Touch)
                return;

            DateTime now = DateTime.Now;
            Point pos = C1InputEventArgs.GetPosition(e, _element);
            // A release that comes too late or too far away cancels the sequence without any
            // event, so a press held past 400 ms raises neither Tapped nor DoubleTapped.
            if (now.Subtract(_lastTime).TotalMilliseconds > DOUBLE_TAP_TIME ||
                !InsideTouchThreshold(C1InputEventArgs.GetPointerType(e), _lastPos, pos))
            {
                Reset();
                return;
            }

            // A count of 1 gives Tapped and a count of 2 gives DoubleTapped with IsRightTapped
            // false; a third quick press reaches 3 and raises nothing until a reset.
            if (_tapCount == 1)
            {
                Tapped?.Invoke(_element, new C1TappedEventArgs(_element, e, _isRightTapped, false));
            }
            else if (_tapCount == 2)
            {
                DoubleTapped?.Invoke(_element, new C1TappedEventArgs(_element, e, false, false));
            }
        }

        void Reset()
        {
            _tapCount = 0;
            _lastPos = new Point();
            _lastTime = DateTime.MinValue;
        }

        /// <summary>
        /// Time a press must stay down, without moving beyond the threshold, before Holding is
        /// raised.
        /// </summary>
        private static TimeSpan HOLD_TIME = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The press time doubles as a token: after the one-second wait, Holding is raised only if
        /// no release, large move or newer press has replaced it in the meantime. Both this handler
        /// and the move handler pass a null relativeTo, so their positions share one reference.
        /// </summary>
        private async void OnLongPressDown(object sender, RoutedEventArgs e)
        {
            var now = DateTime.Now;
            _longPressTimeStamp = now;
            _longPressPos = C1InputEventArgs.GetPosition(e, null);

            await Task.Delay(HOLD_TIME);
            if (_longPressTimeStamp == now)
            {
                // Raised with sender rather than _element as the event source, and reuses the
                // right-button state from the latest press.
                Holding?.Invoke(sender, new C1TappedEventArgs(_element, e, _isRightTapped, true));
                // Finished, stop worrying
                CancelLongPress();
            }
        }

        private void OnLongPressMove(object sender, RoutedEventArgs e)
        {
            // DateTime.MinValue means no press is pending, so moves without a press do nothing.
            if (_longPressTimeStamp != DateTime.MinValue)
            {
                var pos = C1InputEventArgs.GetPosition(e, null);
                if (!InsideTouchThreshold(C1InputEventArgs.GetPointerType(e), _longPressPos, pos))
                {
                    CancelLongPress();
                }
            }
        }

        private void OnLongPressUp(object sender, RoutedEventArgs e)
        {
            CancelLongPress();
        }

        private void OnLongPressCanceled(object sender, RoutedEventArgs e)
        {
            CancelLongPress();
        }

        private void OnLongPressExited(object sender, RoutedEventArgs e)
        {
            CancelLongPress();
        }

        private void CancelLongPress()
        {
            _longPressTimeStamp = DateTime.MinValue;
            _longPressPos = new Point();
        }

        /// <summary>
        /// Compares squared distances, which avoids a square root. For a mouse (threshold 3),
        /// points 2 units apart on each axis give 8 ≤ 9 and count as inside; offsets of 3 and 1
        /// give 10 &gt; 9 and count as outside.
        /// </summary>
        private bool InsideTouchThreshold(C1PointerDeviceType deviceType, Point p1, Point p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;

            double defaultThreshold = C1InputEventArgs.GetDefaultThreshold(deviceType);
            return (dx * dx + dy * dy <= defaultThreshold * defaultThreshold);
        }

        #region [Long press]
        DateTime _longPressTimeStamp;
        Point _longPressPos;
        #endregion
    }

    /// <summary>
    /// IsDown is true when the event is raised on press or hold, and false when it is raised on
    /// release.
    /// </summary>
    public class C1TappedEventArgs : C1InputEventArgs
    {
        public C1TappedEventArgs(FrameworkElement element, RoutedEventArgs originalArgs, bool isRightTapped = false, bool isDown = true)
            : base(element, originalArgs)
        {
            IsRightTapped = isRightTapped;
            IsDown = isDown;
            IsBarrelButtonDown = GetIsBarrelButtonDown(originalArgs);
        }

        public bool IsRightTapped { get; private set; }

        public bool IsDown { get; private set; }

        public bool IsBarrelButtonDown
        {
            get;
            private set;
        }
    }
}

/*
 * Wraps a WPF routed input event (mouse, touch or manipulation) in one device-neutral argument
 * object, and offers static helpers that read position, handled state, pointer kind, velocity and
 * scale from whichever concrete event type arrives. Each helper tests the runtime type of the
 * RoutedEventArgs and falls back to a neutral value such as the origin point, false, unit scale or
 * mouse for types it does not list. The tap and scroll helpers build instances of this class and
 * call the static helpers directly, so the per-type branches here decide what those helpers see.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Instance members forward to the static helpers using OriginalEventArgs; the element passed
    /// in is exposed as OriginalSource and serves as the root for HitTest.
    /// </summary>
    public class C1InputEventArgs : EventArgs
    {
        private FrameworkElement _element;

        /// <summary>
        /// Drag tolerance in device-independent units; pen allows twice and touch four times this
        /// amount, giving 3, 6 and 12.
        /// </summary>
        private const double MOUSE_THRESHOLD = 3;
        private const double PEN_THRESHOLD = MOUSE_THRESHOLD * 2;
        private const double TOUCH_THRESHOLD = MOUSE_THRESHOLD * 4;

        public C1InputEventArgs(FrameworkElement element, RoutedEventArgs originalArgs)
        {
            _element = element;
            OriginalEventArgs = originalArgs;
            // The device kind is inferred from the event here, while the other constructors take
            // it from the caller.
            PointerDeviceType = GetPointerType(originalArgs);
        }

        public C1InputEventArgs(FrameworkElement element, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType)
        {
            _element = element;
            OriginalEventArgs = originalArgs;
            PointerDeviceType = pointerType;
        }

        /// <summary>
        /// Leaves _element null, so OriginalSource is null and HitTest returns null for arguments
        /// built this way, as the scroll event arguments are.
        /// </summary>
        public C1InputEventArgs(RoutedEventArgs originalArgs, C1PointerDeviceType pointerType)
        {
            OriginalEventArgs = originalArgs;
            PointerDeviceType = pointerType;
        }

        public RoutedEventArgs OriginalEventArgs { get; private set; }

        /// <summary>
        /// Reads and writes the Handled flag of the wrapped event; for event types the helpers do
        /// not list, reading gives false and setting has no effect.
        /// </summary>
        public bool Handled { get { return GetIsHandled(OriginalEventArgs); } set { SetIsHandled(OriginalEventArgs, value); } }
        
        public object OriginalSource { get { return _element; } }

        public C1PointerDeviceType PointerDeviceType { get; private set; }

        public Point GetPosition(FrameworkElement relativeTo)
        {
            return GetPosition(OriginalEventArgs, relativeTo);
        }

        public bool IsShiftPressed
        {
            get { return KeyboardEx.IsMouseShiftPressed(OriginalEventArgs); }
        }

        public bool IsCtrlPressed
        {
            get { return KeyboardEx.IsMouseCtrlPressed(OriginalEventArgs); }
        }

        /// <summary>
        /// Returns the pointer position relative to relativeTo. Manipulation events carry their
        /// origin in container coordinates, so it is transformed from the ManipulationContainer
        /// into relativeTo, or into the application's main window when relativeTo is null.
        /// Starting, inertia and other unlisted event types yield the point (0,0).
        /// </summary>
        public static Point GetPosition(RoutedEventArgs args, FrameworkElement relativeTo)
        {
            if (args is MouseEventArgs)
            {
                return (args as MouseEventArgs).GetPosition(relativeTo);
            }
            else if (args is ManipulationStartedEventArgs)
            {
                var manipulationArgs = args as ManipulationStartedEventArgs;
                var container = manipulationArgs.ManipulationContainer as FrameworkElement;
                var originInContainer = manipulationArgs.ManipulationOrigin;
                var targetScreenPoint = container.TransformToVisual(relativeTo ?? GetMainWindow()).Transform(originInContainer);
                return targetScreenPoint;
            }
            else if (args is ManipulationDeltaEventArgs)
            {
                var manipulationArgs = args as ManipulationDeltaEventArgs;
                var container = manipulationArgs.ManipulationContainer as FrameworkElement;
                var originInContainer = manipulationArgs.ManipulationOrigin;
                var targetScreenPoint = container.TransformToVisual(relativeTo ?? GetMainWindow()).Transform(originInContainer);
                return targetScreenPoint;
            }
            else if (args is ManipulationCompletedEventArgs)
            {
                var manipulationArgs = args as ManipulationCompletedEventArgs;
                var container = manipulationArgs.ManipulationContainer as FrameworkElement;
                var originInContainer = manipulationArgs.ManipulationOrigin;
                var targetScreenPoint = container.TransformToVisual(relativeTo ?? GetMainWindow()).Transform(originInContainer);
                return targetScreenPoint;
            }
            else if (args is TouchEventArgs)
            {
                return (args as TouchEventArgs).GetTouchPoint(relativeTo).Position;
            }
            return new Point();
        }

        /// <summary>
        /// Gives null when there is no current Application, and otherwise its MainWindow, which may
        /// itself be null.
        /// </summary>
        internal static UIElement GetMainWindow()
        {
            if (Application.Current == null)
                return null;
            return Application.Current.MainWindow;
        }

        /// <summary>
        /// Mouse events with no stylus device count as mouse; a stylus device reporting exactly one
        /// button counts as touch, and any other button count as pen. Touch events and the listed
        /// manipulation events count as touch, and anything else defaults to mouse.
        /// </summary>
        public static C1PointerDeviceType GetPointerType(RoutedEventArgs originalArgs)
        {
            if (originalArgs is MouseEventArgs)
            {
                var mouseArgs = originalArgs as MouseEventArgs;
                if (mouseArgs.StylusDevice == null)
                    return C1PointerDeviceType.Mouse;

                if (mouseArgs.StylusDevice.StylusButtons.Count == 1)
                    return C1PointerDeviceType.Touch;

                return C1PointerDeviceType.Pen;
            }

            if (originalArgs is TouchEventArgs)
                return C1PointerDeviceType.Touch;

            if (originalArgs is ManipulationDeltaEventArgs || originalArgs is ManipulationStartedEventArgs ||
                originalArgs is ManipulationCompletedEventArgs || originalArgs is ManipulationStartingEventArgs ||
                originalArgs is ManipulationBoundaryFeedbackEventArgs || originalArgs is ManipulationInertiaStartingEventArgs)
                return C1PointerDeviceType.Touch;

            return C1PointerDeviceType.Mouse;
        }

        /// <summary>
        /// Reports the Handled flag only for the listed mouse, touch and manipulation types; any
        /// other event returns false, as does a null argument, since no type test matches it.
        /// </summary>
        public static bool GetIsHandled(RoutedEventArgs e)
        {
            if (e is MouseEventArgs)
                return (e as MouseEventArgs).Handled;
            if (e is ManipulationStartingEventArgs)
                return (e as ManipulationStartingEventArgs).Handled;
            if (e is ManipulationStartedEventArgs)
                return (e as ManipulationStartedEventArgs).Handled;
            if (e is ManipulationDeltaEventArgs)
                return (e as ManipulationDeltaEventArgs).Handled;
            if (e is ManipulationInertiaStartingEventArgs)
                return (e as ManipulationInertiaStartingEventArgs).Handled;
            if (e is ManipulationCompletedEventArgs)
                return (e as ManipulationCompletedEventArgs).Handled;
            if (e is TouchEventArgs)
                return (e as TouchEventArgs).Handled;
            return false;
        }

        /// <summary>
        /// Only a delta event carries a per-step translation; every other event gives (0,0),
        /// meaning no movement.
        /// </summary>
        internal static Point GetDeltaTranslation(RoutedEventArgs e)
        {
            if (e is ManipulationDeltaEventArgs)
            {
                return (e as ManipulationDeltaEventArgs).DeltaManipulation.Translation.ToPoint();
            }
            else
                return new Point();
        }

        /// <summary>
        /// Non-delta events return (1,1), the identity scale, so multiplying a size by the result
        /// leaves it unchanged.
        /// </summary>
        internal static Point GetDeltaScale(RoutedEventArgs e)
        {
            if (e is ManipulationDeltaEventArgs)
            {
                return new Point((e as ManipulationDeltaEventArgs).DeltaManipulation.Scale.X,
                                (e as ManipulationDeltaEventArgs).DeltaManipulation.Scale.Y);
            }
            return new Point(1, 1);
        }

        internal static Point GetCumulativeScale(RoutedEventArgs e)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Mirror of GetIsHandled: writes the flag for the same listed types and ignores any other
        /// event.
        /// </summary>
        public static void SetIsHandled(RoutedEventArgs e, bool handled)
        {
            if (e is MouseEventArgs)
                (e as MouseEventArgs).Handled = handled;
            else if (e is ManipulationStartingEventArgs)
                (e as ManipulationStartingEventArgs).Handled = handled;
            else if (e is ManipulationStartedEventArgs)
                (e as ManipulationStartedEventArgs).Handled = handled;
            else if (e is ManipulationDeltaEventArgs)
                (e as ManipulationDeltaEventArgs).Handled = handled;
            else if (e is ManipulationInertiaStartingEventArgs)
                (e as ManipulationInertiaStartingEventArgs).Handled = handled;
            else if (e is ManipulationCompletedEventArgs)
                (e as ManipulationCompletedEventArgs).Handled = handled;
            if (e is TouchEventArgs)
                (e as TouchEventArgs).Handled = handled;
        }

        /// <summary>
        /// Delta events report the current linear velocity, completed events the final one and
        /// inertia-starting events the initial one; any other event gives (0,0).
        /// </summary>
        internal static Point GetVelocity(RoutedEventArgs e)
        {
            if (e is ManipulationDeltaEventArgs)
            {
                return (e as ManipulationDeltaEventArgs).Velocities.LinearVelocity.ToPoint();
            }
            else if (e is ManipulationCompletedEventArgs)
            {
                return (e as ManipulationCompletedEventArgs).FinalVelocities.LinearVelocity.ToPoint();
            }
            else if (e is ManipulationInertiaStartingEventArgs)
            {
                return (e as ManipulationInertiaStartingEventArgs).InitialVelocities.LinearVelocity.ToPoint();
            }
            else
                return new Point();
        }

        /// <summary>
        /// Only delta and completed events can report inertia; all others return false.
        /// </summary>
        internal static bool GetIsInertial(RoutedEventArgs e)
        {
            if (e is ManipulationDeltaEventArgs)
            {
                return (e as ManipulationDeltaEventArgs).IsInertial;
            }
            else if (e is ManipulationCompletedEventArgs)
            {
                return (e as ManipulationCompletedEventArgs).IsInertial;
            }
            return false;
        }

        /// <summary>
        /// Maps a device kind to the distance a pointer may drift and still count as stationary; an
        /// unlisted enum value falls back to the mouse value of 3.
        /// </summary>
        internal static double GetDefaultThreshold(C1PointerDeviceType deviceType)
        {
            switch (deviceType)
            {
                case C1PointerDeviceType.Mouse:
                    return MOUSE_THRESHOLD;
                case C1PointerDeviceType.Touch:
                    return TOUCH_THRESHOLD;
                case C1PointerDeviceType.Pen:
                    return PEN_THRESHOLD;
            }

            return MOUSE_THRESHOLD;
        }

        /// <summary>
        /// True only for a mouse button event whose right button is pressed at the time of the
        /// event; touch and other events return false.
        /// </summary>
        internal static bool IsRightButtonDown(RoutedEventArgs e)
        {
            return (e is MouseButtonEventArgs && (e as MouseButtonEventArgs).RightButton == MouseButtonState.Pressed);
        }

        internal static bool GetIsBarrelButtonDown(RoutedEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Hit tests the Hover(Box)'s OriginalSource for parent of type T.
        /// </summary>
        /// <typeparam name="T">Type of UIElement being hit tested.</typeparam>
        /// <returns>Hit Tested element of type T.</returns>
        public T HitTest<T>(double ZoomScale=1) where T : FrameworkElement
        {
            // OriginalSource is null when this instance was built without an element, and the
            // null-conditional below then makes the method return null.
            var originalSourceFE = OriginalSource as FrameworkElement;
            // The position is taken relative to the source element because InputHitTest expects
            // coordinates in that element's own space.
            var positionRelativeTo = GetPosition(originalSourceFE);
            var inputHitTest = originalSourceFE?.InputHitTest(positionRelativeTo) as FrameworkElement;
            if (inputHitTest == null)
                return null;
            // The result is the first element of type T in the sequence ViewEx.GetParents returns
            // for the hit element, or null when none matches.
            var elements = ViewEx.GetParents(inputHitTest, true);
            if (elements == null)
                return null;
            var typedElements = elements.OfType<T>();
            if (typedElements == null)
                return null;
            return (typedElements.FirstOrDefault());
        }
    }
}

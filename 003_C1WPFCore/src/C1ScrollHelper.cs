/*
 * Turns mouse-wheel events on one element into a started, delta, completed sequence of scroll
 * events. In continuous mode, wheel deltas only raise a target, and a per-frame
 * CompositionTarget.Rendering handler eases the accumulated scroll toward it, ending the sequence
 * once the step becomes tiny; otherwise each wheel event is its own complete sequence. State
 * between frames lives in the _scrollStarted flag and the cumulative and target totals, and
 * FinalizeHelper detaches the wheel handler from the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal class C1ScrollHelper
    {
        private UIElement _element;
        private bool _scrollStarted;
        private C1PointerDeviceType _pointerType;
        private double _cumulativeScroll, _targetScroll;
        private bool _handleMouseWheel = true;
        private bool _continuousScroll = true;
        /// <summary>
        /// The wheel event that began the sequence; every per-frame delta is raised with it, since
        /// rendering frames have no input event of their own.
        /// </summary>
        private RoutedEventArgs _firstEventArgs;
        private bool _avoidIfCtrlPressed = true;

        public C1ScrollHelper(UIElement element, bool avoidIfCtrlPressed = true, bool continuousScroll = true, bool handleMouseWheel = true)
        {
            _element = element;
            _handleMouseWheel = handleMouseWheel;
            _continuousScroll = continuousScroll;
            _avoidIfCtrlPressed = avoidIfCtrlPressed;
            InitializeScroll();
        }

        private void InitializeScroll()
        {
            _scrollStarted = false;
            _element.MouseWheel += OnMouseWheel;
        }

        [Obsolete("Use FinalizeHelper method instead")]
        public void FinalizeScroll()
        {
            FinalizeHelper();
        }

        public void FinalizeHelper()
        {
            _element.MouseWheel -= OnMouseWheel;
        }

        /// <summary>
        /// Closes any sequence still open, zeroes both totals and records the device and first
        /// event before raising ScrollStarted, so handlers see a fresh state.
        /// </summary>
        private void Start(RoutedEventArgs originalArgs)
        {
            if (_scrollStarted)
                Complete(originalArgs);
            _cumulativeScroll = 0;
            _targetScroll = 0;
            _scrollStarted = true;
            _pointerType = C1InputEventArgs.GetPointerType(originalArgs);
            _firstEventArgs = originalArgs;
            RaiseScrollStarted(originalArgs);
            if (_continuousScroll)
            {
                // Subscribed once per sequence; Complete removes it, so each started sequence
                // pairs one subscribe with one unsubscribe.
                CompositionTarget.Rendering += OnRendering;
            }
        }

        /// <summary>
        /// Each frame moves a quarter of the remaining distance. With a target of 120 from 0 the
        /// steps are 30, 22.5, 16.875 and so on, each three quarters of the last; a step first
        /// falls below 0.1 on the 21st frame, which ends the sequence. Wheel events arriving
        /// meanwhile raise the target and lengthen the glide.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            // keep it simple for now: no storyboard to get smooth scrolling...
            var increment = (_targetScroll - _cumulativeScroll) / 4;

            _cumulativeScroll += increment;
            RaiseScrollDelta(_firstEventArgs, _cumulativeScroll, increment);

            // stop scrolling when increment is marginal
            if (Math.Abs(increment) < 0.1)
            {
                // Called without an input event, so a ScrollCompleted raised from the rendering
                // loop carries null OriginalEventArgs.
                Complete();
            }
        }

        /// <summary>
        /// Does nothing when no sequence is active, so a repeated call raises ScrollCompleted only
        /// once.
        /// </summary>
        internal void Complete(RoutedEventArgs originalArgs = null)
        {
            if (_scrollStarted)
            {
                _scrollStarted = false;
                if (_continuousScroll)
                {
                    CompositionTarget.Rendering -= OnRendering;
                }
                RaiseScrollCompleted(originalArgs, _cumulativeScroll);
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // With the default settings, a wheel turn while Ctrl is held is left untouched for
            // other handlers.
            if (_avoidIfCtrlPressed && (KeyboardEx.IsCtrlPressed()))
                return;

            if (!_scrollStarted)
            {
                Start(e);
            }
            // e.Delta is signed, so opposite wheel directions cancel out in the totals.
            double increment = e.Delta;
            if (_continuousScroll)
            {
                _targetScroll += increment;
            }
            else
            {
                // In non-continuous mode Start has just zeroed the total, so the reported
                // cumulative value equals this single delta, for example 120, and the sequence
                // completes at once.
                _cumulativeScroll += increment;
                RaiseScrollDelta(e, _cumulativeScroll, increment);
                Complete(e);
            }
            // Marking the event handled keeps ordinary handlers further along the route from also
            // acting on this wheel turn.
            if(_handleMouseWheel)
                e.Handled = true;
        }

        private void RaiseScrollStarted(RoutedEventArgs originalArgs)
        {
            if (ScrollStarted != null)
            {
                ScrollStarted(_element, new C1ScrollStartedEventArgs(this, originalArgs, _pointerType));
            }
        }

        private void RaiseScrollDelta(RoutedEventArgs originalArgs, double cumulativeScroll, double deltaScroll)
        {
            if (ScrollDelta != null)
            {
                ScrollDelta(_element, new C1ScrollDeltaEventArgs(this, originalArgs, _pointerType, deltaScroll, cumulativeScroll));
            }
        }

        private void RaiseScrollCompleted(RoutedEventArgs originalArgs, double cumulativeScroll)
        {
            if (ScrollCompleted != null)
            {
                ScrollCompleted(_element, new C1ScrollCompletedEventArgs(this, originalArgs, _pointerType, cumulativeScroll));
            }
        }

        public event EventHandler<C1ScrollStartedEventArgs> ScrollStarted;
        public event EventHandler<C1ScrollDeltaEventArgs> ScrollDelta;
        public event EventHandler<C1ScrollCompletedEventArgs> ScrollCompleted;
    }

    /// <summary>
    /// Scroll arguments carry no element, so OriginalSource is null; ScrollHelper links back to the
    /// helper that raised them.
    /// </summary>
    abstract class C1ScrollEventArgs : C1InputEventArgs
    {
        internal C1ScrollEventArgs(C1ScrollHelper scrollHelper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType)
            : base(originalArgs, pointerType)
        {
            ScrollHelper = scrollHelper;
        }

        internal C1ScrollHelper ScrollHelper { get; private set; }
    }

    class C1ScrollStartedEventArgs : C1ScrollEventArgs
    {
        internal C1ScrollStartedEventArgs(C1ScrollHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType)
            : base(helper, originalArgs, pointerType)
        {
        }
    };

    class C1ScrollDeltaEventArgs : C1ScrollEventArgs
    {
        internal C1ScrollDeltaEventArgs(C1ScrollHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, double deltaScroll, double cumulativeScroll)
            : base(helper, originalArgs, pointerType)
        {
            DeltaScroll = deltaScroll;
            CumulativeScroll = cumulativeScroll;
        }

        public double DeltaScroll { get; private set; }

        public double CumulativeScroll { get; private set; }

        /// <summary>
        /// Lets a ScrollDelta handler end the current sequence early; the helper then raises
        /// ScrollCompleted with a null original event.
        /// </summary>
        public void Complete()
        {
            ScrollHelper.Complete();
        }
    };

    class C1ScrollCompletedEventArgs : C1ScrollEventArgs
    {

        internal C1ScrollCompletedEventArgs(C1ScrollHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, double cumulativeScroll)
            : base(helper, originalArgs, pointerType)
        {
            CumulativeScroll = cumulativeScroll;
        }

        public double CumulativeScroll { get; private set; }
    };
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace C1.WPF.Core
{
    /// <summary>
    /// Turns a pinch on one element, or Ctrl with the mouse wheel, into a zoom: ZoomStarted, then
    /// ZoomDelta with the scale and translation since the start, then ZoomCompleted. A pinch comes
    /// from the element's manipulation events, so the element needs IsManipulationEnabled; a
    /// manipulation with one finger is left alone, as a drag.
    /// </summary>
    internal class C1ZoomHelper
    {
        /// <summary>
        /// One wheel notch (a delta of 120) zooms by this factor.
        /// </summary>
        private const double WheelZoomFactor = 1.1;

        private readonly FrameworkElement _element;
        private bool _zooming;
        private double _startScale;
        private Point _startTranslation;
        private double _scale;
        private Point _translation;
        private C1PointerDeviceType _pointerType;

        public C1ZoomHelper(FrameworkElement element)
        {
            _element = element;
            _element.ManipulationDelta += OnManipulationDelta;
            _element.ManipulationCompleted += OnManipulationCompleted;
            _element.MouseWheel += OnMouseWheel;
        }

        public event EventHandler<C1ZoomStartedEventArgs> ZoomStarted;
        public event EventHandler<C1ZoomDeltaEventArgs> ZoomDelta;
        public event EventHandler<C1ZoomCompletedEventArgs> ZoomCompleted;

        public void FinalizeHelper()
        {
            _element.ManipulationDelta -= OnManipulationDelta;
            _element.ManipulationCompleted -= OnManipulationCompleted;
            _element.MouseWheel -= OnMouseWheel;
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var scale = e.CumulativeManipulation.Scale;
            double uniformScale = (scale.X + scale.Y) / 2;
            var translation = e.CumulativeManipulation.Translation.ToPoint();
            if (!_zooming)
            {
                if (e.Manipulators.Count() < 2)
                    return;
                // The zoom is measured from the moment the second finger joined; that event only
                // starts it, with no delta.
                _startScale = uniformScale;
                _startTranslation = translation;
                Start(e, C1PointerDeviceType.Touch);
            }
            else
                Delta(e, uniformScale / _startScale, new Point(translation.X - _startTranslation.X, translation.Y - _startTranslation.Y));
            e.Handled = true;
        }

        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Complete(e);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!KeyboardEx.IsCtrlPressed() || _zooming)
                return;
            Start(e, C1PointerDeviceType.Mouse);
            Delta(e, Math.Pow(WheelZoomFactor, e.Delta / 120.0), new Point());
            Complete(e);
            e.Handled = true;
        }

        private void Start(RoutedEventArgs e, C1PointerDeviceType pointerType)
        {
            _zooming = true;
            _pointerType = pointerType;
            _scale = 1;
            _translation = new Point();
            ZoomStarted?.Invoke(_element, new C1ZoomStartedEventArgs(_element, e, pointerType));
        }

        private void Delta(RoutedEventArgs e, double scale, Point translation)
        {
            if (!_zooming)
                return;
            _scale = scale;
            _translation = translation;
            ZoomDelta?.Invoke(_element, new C1ZoomDeltaEventArgs(this, _element, e, _pointerType, scale, translation));
        }

        /// <summary>
        /// Ends the zoom with the last scale and translation; the rest of a pinch is then ignored.
        /// Calling it again does nothing.
        /// </summary>
        internal void Complete(RoutedEventArgs e = null)
        {
            if (!_zooming)
                return;
            _zooming = false;
            ZoomCompleted?.Invoke(_element, new C1ZoomCompletedEventArgs(_element, e, _pointerType, _scale, _translation));
            (e as ManipulationDeltaEventArgs)?.Complete();
        }
    }

    internal class C1ZoomStartedEventArgs : C1InputEventArgs
    {
        internal C1ZoomStartedEventArgs(FrameworkElement element, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType)
            : base(element, originalArgs, pointerType)
        {
        }
    }

    internal class C1ZoomDeltaEventArgs : C1InputEventArgs
    {
        private readonly C1ZoomHelper _helper;

        internal C1ZoomDeltaEventArgs(C1ZoomHelper helper, FrameworkElement element, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, double uniformCumulativeScale, Point cumulativeTranslation)
            : base(element, originalArgs, pointerType)
        {
            _helper = helper;
            UniformCumulativeScale = uniformCumulativeScale;
            CumulativeTranslation = cumulativeTranslation;
        }

        /// <summary>
        /// The scale since the zoom started, the same along both axes.
        /// </summary>
        public double UniformCumulativeScale { get; private set; }

        /// <summary>
        /// The movement of the pinch's centre since the zoom started.
        /// </summary>
        public Point CumulativeTranslation { get; private set; }

        /// <summary>
        /// Ends the zoom, for example when the view has reached its limit.
        /// </summary>
        public void Complete()
        {
            _helper.Complete(OriginalEventArgs);
        }
    }

    internal class C1ZoomCompletedEventArgs : C1InputEventArgs
    {
        internal C1ZoomCompletedEventArgs(FrameworkElement element, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, double uniformCumulativeScale, Point cumulativeTranslation)
            : base(element, originalArgs, pointerType)
        {
            UniformCumulativeScale = uniformCumulativeScale;
            CumulativeTranslation = cumulativeTranslation;
        }

        public double UniformCumulativeScale { get; private set; }

        public Point CumulativeTranslation { get; private set; }
    }
}

namespace C1.WPF.Core
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Describes - how the value of animation should be changed from the
    /// previous value to the next.
    /// </summary>
    public class C1Easing
    {
        /// <summary>
        /// Easing function based on <see cref="CircleEase"/> in <see cref="EasingMode.EaseOut"/>.
        /// </summary>
        public static C1Easing CircleOut => new C1Easing(new CircleEase()
        {
            EasingMode = EasingMode.EaseOut
        });

        /// <summary>
        /// Easing function based on <see cref="CircleEase"/> in <see cref="EasingMode.EaseIn"/>.
        /// </summary>
        public static C1Easing CircleIn => new C1Easing(new CircleEase()
        {
            EasingMode = EasingMode.EaseIn
        });

        /// <summary>
        /// A linear easing function.
        /// </summary>
        public static C1Easing Linear => new C1Easing();

        /// <summary>
        /// A strategy - how to calculate easing - by some arbitrary function.
        /// </summary>
        private Func<double, double>? _function;
        /// <summary>
        /// A strategy - how to calculate easing - by a Microsoft's easing function.
        /// </summary>
        private EasingFunctionBase? _easeFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Easing"/> class.
        /// </summary>
        public C1Easing() : this(i => i)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Easing"/> class.
        /// </summary>
        /// <param name="function">An easing function.</param>
        public C1Easing(Func<double, double> function)
        {
            // Each constructor sets exactly one strategy. The static presets return a new instance
            // on every access.
            _function = function;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Easing"/> class.
        /// </summary>
        /// <param name="easeFunction">An easing function.</param>
        public C1Easing(EasingFunctionBase easeFunction)
        {
            _easeFunction = easeFunction;
        }

        /// <summary>
        /// Eases an input.
        /// </summary>
        /// <param name="input">An input argument.</param>
        /// <returns>An eased input.</returns>
        public double Ease(double input)
        {
            // The EasingFunctionBase strategy takes precedence when present.
            if (_easeFunction != null)
            {
                return _easeFunction.Ease(input);
            }
            return _function!(input);
        }

        /// <summary>
        /// Returns the underlying function.
        /// </summary>
        /// <returns>An easing function.</returns>
        public EasingFunctionBase GetEasingFunction()
        {
            if (_easeFunction != null)
            {
                return _easeFunction;
            }
            // Wraps the delegate so it can be used where WPF expects an EasingFunctionBase.
            return new EasingFunc(i => _function!(i));
        }

        /// <summary>
        /// Represents a strategy - how to calculate easing - by some arbitrary function.
        /// </summary>
        internal class EasingFunc : EasingFunctionBase
        {
            /// <summary>
            /// Easing strategy.
            /// </summary>
            private Func<double, double> _easing;

            /// <summary>
            /// Initializes a new instance of the <see cref="EasingFunc"/> class.
            /// </summary>
            /// <param name="easing">An easing strategy.</param>
            public EasingFunc(Func<double, double> easing)
            {
                _easing = easing;
            }

            /// <summary>
            /// Creates an instance.
            /// </summary>
            protected override Freezable CreateInstanceCore()
            {
                // Freezable cloning needs this. The clone shares the same delegate.
                return new EasingFunc(_easing);
            }

            /// <summary>
            /// Calculates easing.
            /// </summary>
            /// <param name="normalizedTime">An input - from 0 to 1.</param>
            protected override double EaseInCore(double normalizedTime)
            {
                // EasingFunctionBase defaults to EaseOut, which WPF computes as 1 - EaseInCore(1 -
                // t). Reflecting the function here makes it come out unchanged. Example: f(t)=t²
                // at 0.5 gives EaseInCore 0.75 and an eased value of 0.25 = f(0.5).
                return 1 - _easing(1 - normalizedTime);
            }
        }
    }
}

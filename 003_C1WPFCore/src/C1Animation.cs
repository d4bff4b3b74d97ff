namespace C1.WPF.Core
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Describes - how animate should be animated.
    /// </summary>
    public class C1Animation : DependencyObject
    {
        /// <summary>
        /// Gets StartDelayProperty.
        /// </summary>
        public const string StartDelayPropertyName = "StartDelay";
        /// <summary>
        /// Gets DurationProperty.
        /// </summary>
        public const string DurationPropertyName = "Duration";
        /// <summary>
        /// Gets EasingProperty.
        /// </summary>
        public const string EasingPropertyName = "Easing";

        /// <summary>
        /// Identifies the <see cref="StartDelay"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartDelayProperty = DependencyPropertyEx.Register<C1Animation, TimeSpan>(
            "StartDelay", DefaultTimeSpan, null, null);

        /// <summary>
        /// Identifies the <see cref="Duration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyPropertyEx.Register<C1Animation, TimeSpan>(
            "Duration", DefaultTimeSpan, null, null);

        /// <summary>
        /// Identifies the <see cref="Easing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EasingProperty = DependencyPropertyEx.Register<C1Animation, C1Easing>("Easing", DefaultEasing,
            null, null);

        /// <summary>
        /// A default timespan value.
        /// </summary>
        private static TimeSpan DefaultTimeSpan = TimeSpan.Zero;
        /// <summary>
        /// A default easing value.
        /// </summary>
        private static C1Easing DefaultEasing = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Animation" /> class.
        /// </summary>
        public C1Animation()
        {
        }

        /// <summary>
        /// Gets or sets a time peiod for the animation to be started with delay.
        /// </summary>
        public TimeSpan StartDelay
        {
            get { return (TimeSpan)GetValue(StartDelayProperty); }
            set { SetValue(StartDelayProperty, value); }
        }

        /// <summary>
        /// Gets or sets a time period to apply the animation.
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets an easing function between a previous and new value.
        /// </summary>
        public C1Easing Easing
        {
            get { return (C1Easing)GetValue(EasingProperty); }
            set { SetValue(EasingProperty, value); }
        }

        /// <summary>
        /// Animates a value as defined by this animation.
        /// </summary>
        /// <param name="action">The callback to change animation value.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>An async task.</returns>
        internal Task AnimateAsync(Action<double> action, CancellationToken cancellationToken = default)
        {
            return AnimateAsync(Duration, StartDelay, Easing, action, null, cancellationToken);
        }

        /// <summary>
        /// Animates a value as defined by this animation.
        /// </summary>
        /// <param name="duration">The animation duration.</param>
        /// <param name="startDelay">The animation start delay.</param>
        /// <param name="easing">The easing to apply.</param>
        /// <param name="action">The animation callback.</param>
        /// <param name="end">The callback when the animation end.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Async task.</returns>
        internal static async Task AnimateAsync(TimeSpan duration, TimeSpan startDelay, C1Easing? easing, Action<double> action, Action? end = null, CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<bool>? tcs = null;
            // Progress is wall-clock time since start plus delay, divided by the duration and
            // clamped to [0,1]. During the delay the action receives the eased value of 0.
            // Example: 50 ms into a 200 ms duration gives 0.25.
            DateTime firstTimeStamp = DateTime.Now.Add(startDelay);
            EventHandler? rendering = null;
            rendering = async (s, e) =>
            {
                double normalized = 0;
                try
                {
                    // When cancelled, normalized stays 0, so end is not invoked below.
                    if (cancellationToken.IsCancellationRequested == false)
                    {
                        var actual = DateTime.Now;
                        normalized = Math.Max(0d, Math.Min(1d, (double)(actual.Ticks - firstTimeStamp.Ticks) / duration.Ticks));
                        action(easing != null ? easing.Ease(normalized) : normalized);
                    }
                }
                finally
                {
                    // The clamp makes normalized exactly 1 once the duration has elapsed. The
                    // handler is removed before the await so later frames stop calling it. end
                    // runs only on natural completion, while the task completes without error on
                    // cancellation too.
                    if (normalized == 1 || cancellationToken.IsCancellationRequested)
                    {
                        C1RenderThread.Rendering -= rendering!;
                        // some strange app behavior - make a pause after animation - erase display content sometimes
                        await Task.Delay(1);
                        if (normalized == 1)
                        {
                            end?.Invoke();
                        }
                        tcs?.TrySetResult(true);
                    }
                }
            };
            // If cancellation was already requested, the method returns without calling action or
            // end.
            if (!cancellationToken.IsCancellationRequested)
            {
                tcs = new TaskCompletionSource<bool>();
                C1RenderThread.Rendering += rendering;
                // The first frame is run at once, so the starting value is applied without waiting
                // for a render tick.
                rendering(null, null!);
                await tcs.Task;
            }
        }
    }
}

/*
 * A scroll bar that rests in a thin, transparent state and expands when the pointer lingers over
 * it. OnApplyTemplate finds the line buttons, installs a scale-and-translate transform on the
 * Track and applies the minimized look. Mouse enter and mouse leave then start MaximizeAsync and
 * MinimizeAsync, which share a semaphore and a timestamp. As a result, transitions run one at a
 * time, and a request superseded while waiting is dropped. Both transitions check IsMinimized, so
 * a request matching the current state does nothing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Defines scroll bar that is used inside <see cref="ScrollViewerPanel"/>.
    /// </summary>
    public class ScrollViewerScrollBar : ScrollBar
    {
        /// <summary>
        /// Scale applied to the Track thickness when minimized, plus a 2-unit shift on the same
        /// axis whose sign flips for reversed horizontal bars.
        /// </summary>
        private const double MinimizedScale = 1.0 / 8.5;
        private const double MinimizedTranslate = -2;

        /// <summary>
        /// Gets a value indicates whether scrollbar is minimized.
        /// </summary>
        public bool IsMinimized { get; private set; } = true;

        /// <summary>
        /// Gets a value indicates whether scrollbar is maximized.
        /// </summary>
        public bool IsMaximized
        {
            get { return !IsMinimized; }
        }

        /// <summary>
        /// Occurs when scrollbar has minimized.
        /// </summary>
        public event EventHandler Minimized;

        /// <summary>
        /// Occurs when scrollbar has maximized.
        /// </summary>
        public event EventHandler Maximized;

        RepeatButton _lineUpButton;
        RepeatButton _lineDownButton;
        /// <summary>
        /// Each MaximizeAsync or MinimizeAsync call sets this before it waits, so after the wait
        /// the call can tell whether a newer request has replaced it.
        /// </summary>
        DateTime _timeStamp;
        /// <summary>
        /// A count of one means only one expand or collapse, including its animation and delays,
        /// runs at a time.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollViewerScrollBar"/>.
        /// </summary>
        public ScrollViewerScrollBar()
        {
            // Uses the implicit style keyed by ScrollBar, which WPF would not apply to this
            // derived type on its own, and follows it if that resource changes.
            SetResourceReference(StyleProperty, typeof(ScrollBar));
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Orientation == Orientation.Vertical)
            {
                // Template part names differ between templates, so the PART_ names are tried first
                // and the DecreaseRepeat/IncreaseRepeat names second. Either button may stay null,
                // which Minimize and Maximize allow for.
                _lineUpButton = GetTemplateChild("PART_LineUpButton") as RepeatButton ?? GetTemplateChild("DecreaseRepeat") as RepeatButton;
                _lineDownButton = GetTemplateChild("PART_LineDownButton") as RepeatButton ?? GetTemplateChild("IncreaseRepeat") as RepeatButton;
            }
            else
            {
                _lineUpButton = GetTemplateChild("PART_LineLeftButton") as RepeatButton ?? GetTemplateChild("DecreaseRepeat") as RepeatButton;
                _lineDownButton = GetTemplateChild("PART_LineRightButton") as RepeatButton ?? GetTemplateChild("IncreaseRepeat") as RepeatButton;
            }

            // A fresh group holding a scale followed by a translate replaces any existing Track
            // transform before the minimized scale and shift are set below.
            var transformGroup = new Media.TransformGroup();

            transformGroup.Children.Add(new Media.ScaleTransform());
            transformGroup.Children.Add(new Media.TranslateTransform());

            Track.RenderTransform = transformGroup;

            // Vertical bars shrink in width about their right edge. Reversed horizontal bars
            // shrink in width about their left edge with the shift sign flipped. Other horizontal
            // bars shrink in height about their bottom edge.
            if (Orientation == Orientation.Vertical)
            {
                Track.RenderTransformOrigin = new Point(1, 0.5);
                ViewEx.SetRenderScaleX(Track, MinimizedScale);
                ViewEx.SetRenderTranslateX(Track, MinimizedTranslate);
            }
            else
            {
                if (Track.IsDirectionReversed)
                {
                    Track.RenderTransformOrigin = new Point(0, 0.5);
                    ViewEx.SetRenderScaleX(Track, MinimizedScale);
                    ViewEx.SetRenderTranslateX(Track, -MinimizedTranslate);
                }
                else
                {
                    Track.RenderTransformOrigin = new Point(0.5, 1);
                    ViewEx.SetRenderScaleY(Track, MinimizedScale);
                    ViewEx.SetRenderTranslateY(Track, MinimizedTranslate);
                }
            }

            // Makes the look match the initial IsMinimized value of true.
            Minimize();
        }

        /// <inheritdoc/>
        protected override async void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The 200 ms delay and the IsMouseOver check mean a pointer that only passes over the
            // bar does not expand it.
            await Task.Delay(200);
            if (IsMouseOver)
            {
                await MaximizeAsync();
            }
        }

        /// <inheritdoc/>
        protected override async void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            await MinimizeAsync();
        }

        private void Minimize()
        {
            // Local transparent brushes on the first Grid that ViewEx.GetChildren returns, and on
            // the bar itself, hide the background; Maximize clears these values again.
            ViewEx.GetChildren(this, false, true)
                .OfType<Grid>()
                .FirstOrDefault()
                .Background = new SolidColorBrush(Colors.Transparent);
            Background = new SolidColorBrush(Colors.Transparent);
            BorderBrush = new SolidColorBrush(Colors.Transparent);

            if (_lineUpButton != null)
            {
                _lineUpButton.Opacity = 0;
            }
            if (_lineDownButton != null)
            {
                _lineDownButton.Opacity = 0;
            }
        }

        /// <summary>
        /// ClearValue drops the local values that Minimize set, so the style and template brushes
        /// show again.
        /// </summary>
        private void Maximize()
        {
            ViewEx.GetChildren(this, false, true)
                .OfType<Grid>()
                .FirstOrDefault()
                .ClearValue(Control.BackgroundProperty);
            ClearValue(Control.BackgroundProperty);
            ClearValue(Control.BorderBrushProperty);

            if (_lineUpButton != null)
            {
                _lineUpButton.Opacity = 1;
            }
            if (_lineDownButton != null)
            {
                _lineDownButton.Opacity = 1;
            }
        }

        private async Task MaximizeAsync()
        {
            try
            {
                // Whichever call wrote _timeStamp last wins. If a newer request arrived while this
                // call waited for the semaphore, this call returns without acting. For example,
                // leaving and re-entering during an expansion queues a collapse and a new expand;
                // the collapse finds a newer stamp and quits.
                var now = DateTime.Now;
                _timeStamp = now;
                await _semaphore.WaitAsync();
                if (_timeStamp != now)
                {
                    return;
                }
                if (IsMinimized)
                {
                    IsMinimized = false;

                    // Expand with animation
                    await C1Animation.AnimateAsync(
                        duration: TimeSpan.FromMilliseconds(200),
                        startDelay: TimeSpan.Zero,
                        easing: C1Easing.CircleOut,
                        action: (p) =>
                        {
                            // Scale moves geometrically toward 1: about 0.118 at p = 0, about
                            // 0.343 at p = 0.5 and 1 at p = 1, while the shift goes from -2 to 0.
                            if (Orientation == Orientation.Vertical)
                            {
                                ViewEx.SetRenderScaleX(Track, Math.Pow(MinimizedScale, 1 - p));
                                ViewEx.SetRenderTranslateX(Track, MinimizedTranslate * (1 - p));
                            }
                            else if (Track.IsDirectionReversed)
                            {
                                ViewEx.SetRenderScaleX(Track, Math.Pow(MinimizedScale, 1 - p));
                                ViewEx.SetRenderTranslateX(Track, -MinimizedTranslate * (1 - p));
                            }
                            else
                            {
                                ViewEx.SetRenderScaleY(Track, Math.Pow(MinimizedScale, 1 - p));
                                ViewEx.SetRenderTranslateY(Track, MinimizedTranslate * (1 - p));
                            }
                        });

                    // The brushes and line buttons come back only after the expansion animation
                    // ends.
                    Maximize();
                    Maximized?.Invoke(this, new EventArgs());

                    // Wait 1.5 seconds
                    await Task.Delay(1500);
                }
            }
            finally
            {
                // Released on every path, including the early return of a superseded call. Because
                // the 1.5 s delay finishes before this point, a collapse queued behind an
                // expansion waits at least that long.
                _semaphore.Release();
            }
        }

        private async Task MinimizeAsync()
        {
            try
            {
                var now = DateTime.Now;
                _timeStamp = now;
                await _semaphore.WaitAsync();
                if (_timeStamp != now)
                {
                    return;
                }
                if (!IsMinimized)
                {
                    IsMinimized = true;

                    // Change color
                    Minimize();
                    // Unlike expansion, the collapse turns the brushes transparent and raises
                    // Minimized before its animation starts.
                    Minimized?.Invoke(this, new EventArgs());

                    // Collapse with animation
                    await C1Animation.AnimateAsync(
                        duration: TimeSpan.FromMilliseconds(200),
                        startDelay: TimeSpan.Zero,
                        easing: C1Easing.CircleOut,
                        action: (p) =>
                        {
                            // This reverses the expansion: at p = 0 the scale is 1 and the shift
                            // 0, and at p = 1 they return to the minimized values set in
                            // OnApplyTemplate.
                            if (Orientation == Orientation.Vertical)
                            {
                                ViewEx.SetRenderScaleX(Track, Math.Pow(MinimizedScale, p));
                                ViewEx.SetRenderTranslateX(Track, MinimizedTranslate * p);
                            }
                            else if (Track.IsDirectionReversed)
                            {
                                ViewEx.SetRenderScaleX(Track, Math.Pow(MinimizedScale, p));
                                ViewEx.SetRenderTranslateX(Track, -MinimizedTranslate * p);
                            }
                            else
                            {
                                ViewEx.SetRenderScaleY(Track, Math.Pow(MinimizedScale, p));
                                ViewEx.SetRenderTranslateY(Track, MinimizedTranslate * p);
                            }
                        });
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}

/*
 * Implements a progress bar whose indeterminate mode is a storyboard built in code: five Border
 * parts and five Ellipse parts from the control template slide across in staggered waves while a
 * Grid part moves linearly. The constructor creates a template-settings object, and each of its
 * change notifications rebuilds the storyboard and restarts it when needed. OnApplyTemplate sets
 * the visual state, looks up the named parts, builds the storyboard against them and starts it
 * when IsIndeterminate is true. Changing IsIndeterminate starts or stops that storyboard and then
 * switches between the Indeterminate and Determinate visual states. Those states are also
 * reapplied on Loaded and when IsEnabled changes. Ellipse and grid positions come from
 * TemplateSettings, while the Border offsets are fixed numbers.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using C1.Util.Licensing;

namespace C1.WPF.Core
{
	/// <summary>
	/// Represents a control that indicates the progress of an operation in a stepwise fashion.
	/// </summary>
	[TemplateVisualState(Name = "Indeterminate", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Determinate", GroupName = "CommonStates")]
	public class C1ProgressBar : RangeBase
	{
		/// <summary>
		/// Created once in the constructor and kept for the control's lifetime. Its values are read
		/// into the storyboard, and its PropertyChanged event triggers a full rebuild.
		/// </summary>
		private C1ProgressBarTemplateSettings _templateSettings;
		/// <summary>
		/// Border template parts moved by the fixed-offset keyframes. They stay null until a
		/// template is applied, or when the template has no part of that name and type.
		/// </summary>
		private Border _elementB1;
		private Border _elementB2;
		private Border _elementB3;
		private Border _elementB4;
		private Border _elementB5;
		
		/// <summary>
		/// Ellipse template parts moved by keyframes built from TemplateSettings positions. They
		/// stay null until a template is applied, or when the part is missing.
		/// </summary>
		private Ellipse _elementE1;
		private Ellipse _elementE2;
		private Ellipse _elementE3;
		private Ellipse _elementE4;
		private Ellipse _elementE5;
		
		/// <summary>
		/// Built by CreateIndeterminateStoryboard and replaced by a new instance on every rebuild.
		/// </summary>
		private Storyboard _indeterminateStoryboard;
		/// <summary>
		/// Grid part that the 3.917 s linear animation translates from
		/// ContainerAnimationStartPosition to ContainerAnimationEndPosition.
		/// </summary>
		private Grid _elementEllipseGrid;


		/// <summary>
		/// Gets the object of C1ProgressBarTemplateSettings type.
		/// </summary>
		public C1ProgressBarTemplateSettings TemplateSettings
		{
			// Not null after construction, since InitializeModel sets the field and only the
			// constructor calls it.
			get
			{
				return _templateSettings;
			}
		}

		private void UpdateIndeterminateStoryboard()
		{
			// The storyboard is null until the template has been applied. Before that, setting
			// IsIndeterminate starts nothing. Leaving indeterminate mode stops the animation.
			if ((_indeterminateStoryboard != null) && IsIndeterminate)
			{
				// Begins the storyboard with this control as the containing object, which resolves
				// the explicit Storyboard.SetTarget elements. It is controllable, so it can be
				// stopped.
				_indeterminateStoryboard.Begin(this, true);
			}
			else if (_indeterminateStoryboard != null)
			{
				// Stop must be given the same containing object that Begin used, or it would not
				// reach the running clocks.
				_indeterminateStoryboard.Stop(this);
			}
		}

		/// <summary>
		/// Rebuilds the whole storyboard from the current TemplateSettings values and the
		/// template-part fields, but does not start it, so each caller follows it with
		/// UpdateIndeterminateStoryboard. Settings values are read once here and stored as numbers
		/// in the animations, which is why any settings change needs a full rebuild.
		/// </summary>
		private void CreateIndeterminateStoryboard()
		{
			// A storyboard being replaced is stopped first, or its clocks would run on unseen.
			_indeterminateStoryboard?.Stop(this);
			// RepeatBehavior.Forever loops the storyboard. One pass lasts as long as its longest
			// child, the 3.917 s grid animation. The last keyframe of any other child is at 3.667
			// s, so every wave ends with a 0.25 s tail before the next pass.
			_indeterminateStoryboard = new Storyboard
			{
				RepeatBehavior = RepeatBehavior.Forever
			};

			// Constant-speed motion of the grid part across the whole pass, between the two
			// container positions given by TemplateSettings.
			DoubleAnimation linearDoubleAnimation1 = new DoubleAnimation
			{				
				Duration = TimeSpan.FromSeconds(3.917),
				From = TemplateSettings.ContainerAnimationStartPosition,
				To = TemplateSettings.ContainerAnimationEndPosition
			};
			// The path resolves only when the target's RenderTransform is a TranslateTransform.
			// All eleven animations use this same path.
			Storyboard.SetTargetProperty(linearDoubleAnimation1, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			// Targets are bound by object reference rather than by name, so the storyboard has to
			// be rebuilt whenever InitializeUI fetches new parts.
			Storyboard.SetTarget(linearDoubleAnimation1, _elementEllipseGrid);

			// Each Ellipse wave has the same shape. It holds at 0 until its start delay, eases to
			// the well position over 1 s, holds there for 1 s, then eases to the end position over
			// 1 s. This first Ellipse has a delay of 0, so it needs no separate hold frame, and
			// its frames fall at 0, 1, 2 and 3 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames2.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames2.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			// KeySpline(0.4, 0, 0.6, 1) starts and ends slowly, so each move eases in and out
			// instead of running at a constant speed.
			doubleAnimationUsingKeyFrames2.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			doubleAnimationUsingKeyFrames2.KeyFrames.Add(new EasingDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.0))));
			doubleAnimationUsingKeyFrames2.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationEndPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.0)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, _elementE1);

			// The second Ellipse follows the same shape shifted by 0.167 s, with frames at 0,
			// 0.167, 1.167, 2.167 and 3.167 s. Its extra frame at 0.167 s keeps it at 0 until the
			// delay has passed.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames3 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames3.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames3.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames3.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.167))));
			doubleAnimationUsingKeyFrames3.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.167)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			doubleAnimationUsingKeyFrames3.KeyFrames.Add(new EasingDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.167))));
			doubleAnimationUsingKeyFrames3.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationEndPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.167)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames3, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames3, _elementE2);

			// Third Ellipse: delay 0.333 s, with the end position reached at 3.333 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames4 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames4.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames4.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames4.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.333))));
			doubleAnimationUsingKeyFrames4.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.333)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			doubleAnimationUsingKeyFrames4.KeyFrames.Add(new EasingDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.333))));
			doubleAnimationUsingKeyFrames4.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationEndPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.333)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames4, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames4, _elementE3);

			// Fourth Ellipse: delay 0.5 s, with the end position reached at 3.5 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames5 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames5.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames5.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames5.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
			doubleAnimationUsingKeyFrames5.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.5)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			doubleAnimationUsingKeyFrames5.KeyFrames.Add(new EasingDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.5))));
			doubleAnimationUsingKeyFrames5.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationEndPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.5)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames5, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames5, _elementE4);

			// Fifth Ellipse: delay 0.667 s. Its final frame at 3.667 s shares the latest time of
			// any keyframe in the storyboard.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames6 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames6.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames6.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames6.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.667))));
			doubleAnimationUsingKeyFrames6.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.667)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			doubleAnimationUsingKeyFrames6.KeyFrames.Add(new EasingDoubleKeyFrame(TemplateSettings.EllipseAnimationWellPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.667))));
			doubleAnimationUsingKeyFrames6.KeyFrames.Add(new SplineDoubleKeyFrame(TemplateSettings.EllipseAnimationEndPosition, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.667)), new KeySpline(0.4, 0.0, 0.6, 1.0)));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames6, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames6, _elementE5);

			// Border waves use fixed offsets instead of TemplateSettings values. Each starts at
			// -50, moves to 0, holds for 1.5 s, then moves to 100 over 1 s. For this first Border
			// the move-in takes 0.5 s, so its frames fall at 0, 0.5, 2.0 and 3.0 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames7 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames7.KeyFrames = new DoubleKeyFrameCollection();
			// EasingDoubleKeyFrame with no easing function interpolates linearly. These segments
			// therefore run at a constant speed, unlike the spline-eased Ellipse frames.
			doubleAnimationUsingKeyFrames7.KeyFrames.Add(new EasingDoubleKeyFrame(-50.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames7.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
			doubleAnimationUsingKeyFrames7.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.0))));
			doubleAnimationUsingKeyFrames7.KeyFrames.Add(new EasingDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.0))));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames7, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames7, _elementB1);

			// For the second Border the move-in stretches to 0.667 s and the later frames shift by
			// 0.167 s, to 2.167 and 3.167 s. Each following Border adds about 0.167 s in the same
			// way.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames8 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames8.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames8.KeyFrames.Add(new EasingDoubleKeyFrame(-50.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames8.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.667))));
			doubleAnimationUsingKeyFrames8.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.167))));
			doubleAnimationUsingKeyFrames8.KeyFrames.Add(new EasingDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.167))));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames8, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames8, _elementB2);

			// Third Border: frames at 0, 0.833, 2.333 and 3.333 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames9 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames9.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames9.KeyFrames.Add(new EasingDoubleKeyFrame(-50.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames9.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.833))));
			doubleAnimationUsingKeyFrames9.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.333))));
			doubleAnimationUsingKeyFrames9.KeyFrames.Add(new EasingDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.333))));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames9, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames9, _elementB3);

			// Fourth Border: frames at 0, 1.0, 2.5 and 3.5 s.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames10 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames10.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames10.KeyFrames.Add(new EasingDoubleKeyFrame(-50.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames10.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0))));
			doubleAnimationUsingKeyFrames10.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.5))));
			doubleAnimationUsingKeyFrames10.KeyFrames.Add(new EasingDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.5))));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames10, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames10, _elementB4);

			// Fifth Border: frames at 0, 1.167, 2.667 and 3.667 s, so it finishes together with
			// the fifth Ellipse.
			DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames11 = new DoubleAnimationUsingKeyFrames();
			doubleAnimationUsingKeyFrames11.KeyFrames = new DoubleKeyFrameCollection();
			doubleAnimationUsingKeyFrames11.KeyFrames.Add(new EasingDoubleKeyFrame(-50.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
			doubleAnimationUsingKeyFrames11.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.167))));
			doubleAnimationUsingKeyFrames11.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.667))));
			doubleAnimationUsingKeyFrames11.KeyFrames.Add(new EasingDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.667))));
			Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames11, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			Storyboard.SetTarget(doubleAnimationUsingKeyFrames11, _elementB5);

			// Each child targets a different element and starts at storyboard time 0, with its
			// stagger held in its own keyframes. Their order in this collection therefore does not
			// change what is shown.
			_indeterminateStoryboard.Children.Add(linearDoubleAnimation1);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames2);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames3);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames4);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames5);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames6);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames7);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames8);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames9);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames10);
			_indeterminateStoryboard.Children.Add(doubleAnimationUsingKeyFrames11);
		}

		/// <summary>
		/// Reset to false at the start of each template application. It is set to true once
		/// base.OnApplyTemplate returns, and set false again if a template error is reported.
		/// </summary>
		internal bool _isLoaded;

		/// <summary>
		/// Changes the visual state of the control.
		/// </summary>
		/// <param name="useTransitions">
		/// "True" if state transitions should be used, otherwise "false".
		/// </param>
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// The chosen state depends only on IsIndeterminate. The IsEnabledChanged handler
			// therefore reapplies the current state, this time with transitions.
			if (IsIndeterminate)
			{
				VisualStateManagerEx.GoToState(this, "Indeterminate", useTransitions);
			}
			else if (!IsIndeterminate)
			{
				VisualStateManagerEx.GoToState(this, "Determinate", useTransitions);
			}
		}

		/// <summary>
		/// Identifies the IsIndeterminate dependency property.
		/// </summary>
		/// <value>A <see cref="DependencyProperty"/> object.</value>
		public static readonly DependencyProperty IsIndeterminateProperty =
			DependencyPropertyEx.Register<C1ProgressBar, bool>("IsIndeterminate", false,
				null, (c, o, n) => { c.OnIsIndeterminatePropertyChanged(o, n); });

		/// <summary>
		/// Gets or sets a value indicating whether the System.Windows.Controls.ProgressBar displays progress by
		/// using default animations, or if the System.Windows.Controls.ProgressBar
		/// displays progress according to the current value of the C1ProgressBar.Value
		/// property
		/// </summary>
		/// <value>
		/// A value indicating whether the System.Windows.Controls.ProgressBar displays progress by
		/// using default animations, or if the System.Windows.Controls.ProgressBar
		/// displays progress according to the current value of the System.Windows.Controls.Primitives.RangeBase.Value
		/// property. The default value is false.
		/// </value>
		public bool IsIndeterminate
		{
			get { return (bool) GetValue(IsIndeterminateProperty); }
			set { SetValue(IsIndeterminateProperty, value); }
		}

		/// <summary>
		/// Starts or stops the storyboard first, then requests the matching visual state with
		/// transitions. When no storyboard exists yet, only the state request has any effect.
		/// </summary>
		private void OnIsIndeterminatePropertyChanged(bool oldValue, bool newValue)
		{
			OnIsIndeterminateChanged(oldValue);
			ChangeVisualStateCommon(useTransitions: true);
		}

		private void OnIsIndeterminateChanged(bool oldValue)
		{
			// UpdateIndeterminateStoryboard reads IsIndeterminate itself, so the current value
			// decides whether the animation runs.
			UpdateIndeterminateStoryboard();
		}

		/// <summary>
		/// Identifies the CornerRadius dependency property.
		/// </summary>
		/// <value>A <see cref="DependencyProperty"/> object.</value>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyPropertyEx.Register<C1ProgressBar, CornerRadius>("CornerRadius", new CornerRadius(),
				null, (c, o, n) => { c.OnCornerRadiusPropertyChanged(o, n); });

		/// <summary>
		/// Gets or sets the radius for the corners of the border.
		/// </summary>
		/// <value>
		///     <see cref="CornerRadius"/> that represents the radius of the border corners.
		///     Possible properties values are as follows:
		///     * BottomLeft
		///     * BottomRight
		///     * TopLeft
		///     * TopRight
		/// </value>
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius) GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
		}

		/// <summary>
		/// Identifies the IndeterminateForeground dependency property.
		/// </summary>
		/// <value>A <see cref="DependencyProperty"/> object.</value>
		public static readonly DependencyProperty IndeterminateForegroundProperty =
			DependencyPropertyEx.Register<C1ProgressBar, Brush>("IndeterminateForeground", null,
				null, (c, o, n) => { c.OnIndeterminateForegroundPropertyChanged(o, n); });

		/// <summary>
		/// Gets or sets the Brush to apply for the control foreground when IsIndeterminate is true.
		/// </summary>
		/// <remarks>
		/// IndeterminateForeground is used instead of regular Foreground property only when
		/// IndeterminateForeground is not NULL.
		/// </remarks>
		/// <value>The Brush object that describes the foreground in the indeterminate state.</value>
		public Brush IndeterminateForeground
		{
			get { return (Brush) GetValue(IndeterminateForegroundProperty); }
			set { SetValue(IndeterminateForegroundProperty, value); }
		}

		private void OnIndeterminateForegroundPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		static C1ProgressBar()
		{
			// Makes WPF look up the default style keyed by this type rather than the one for the
			// base class.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1ProgressBar), new FrameworkPropertyMetadata(typeof(C1ProgressBar)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ProgressBar"/> class.
		/// </summary>
		public C1ProgressBar()
		{
			// Validation runs before any event handlers are attached and before the template
			// settings are created.
			LicenseHelper.Validate(typeof(C1ProgressBar), this);

			// On load the state is set without transitions, so the control appears in its state at
			// once. Enabling or disabling the control reapplies the state with transitions.
			Loaded += (a, b) => ChangeVisualStateCommon(useTransitions: false);
			IsEnabledChanged += (s, a) => ChangeVisualStateCommon(useTransitions: true);

			// Settings are created before any template is applied, so TemplateSettings already
			// returns an object right after construction.
			InitializeModel();
		}

		private void InitializeModel()
		{
			// The settings object receives a reference to this control.
			_templateSettings = new C1ProgressBarTemplateSettings(this);
			// Any settings change rebuilds the storyboard, because the animations hold copies of
			// the old values. The new storyboard is then restarted if the bar is indeterminate.
			_templateSettings.PropertyChanged += (s, e) =>
			{
				CreateIndeterminateStoryboard();
				UpdateIndeterminateStoryboard();
			};
		}

		/// <summary>
		/// Runs after each template application. Parts are looked up with 'as', so a missing or
		/// differently typed part leaves its field null instead of throwing. The storyboard is then
		/// built against these instances and started if needed.
		/// </summary>
		private void InitializeUI()
		{
			_elementEllipseGrid = GetTemplateChild("EllipseGrid") as Grid;
			_elementB1 = GetTemplateChild("B1") as Border;
			_elementB2 = GetTemplateChild("B2") as Border;
			_elementB3 = GetTemplateChild("B3") as Border;
			_elementB4 = GetTemplateChild("B4") as Border;
			_elementB5 = GetTemplateChild("B5") as Border;

			_elementE1 = GetTemplateChild("E1") as Ellipse;
			_elementE2 = GetTemplateChild("E2") as Ellipse;
			_elementE3 = GetTemplateChild("E3") as Ellipse;
			_elementE4 = GetTemplateChild("E4") as Ellipse;
			_elementE5 = GetTemplateChild("E5") as Ellipse;
			
			// The rebuild must come after the lookups, because the animations capture the element
			// references at the moment they are created.
			CreateIndeterminateStoryboard();
			UpdateIndeterminateStoryboard();
		}

		public override void OnApplyTemplate()
		{
			// Clears the flag so it reads false while the new template is being applied.
			if (_isLoaded)
			{
				_isLoaded = false;
			}

			// Holds a description of template problems; an empty value means the template is
			// usable.
			var templateError = string.Empty;

			base.OnApplyTemplate();

			_isLoaded = true;
			// On a template error the control is marked as not loaded. With no template at all it
			// returns quietly, and at design time it returns without throwing as well.
			if (!string.IsNullOrEmpty(templateError))
			{
				_isLoaded = false;

				if (Template == null)
					return;

				if (!ViewEx.IsDesignTime(this))
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1ProgressBar.\nDetails: {0}", templateError));
				}
			}
			else
			{
				// The state is applied without transitions, so a freshly applied template shows
				// the current mode at once. InitializeUI then finds this template's parts and
				// builds a storyboard for them, stopping the one tied to earlier parts.
				ChangeVisualStateCommon(useTransitions: false);
				InitializeUI();
			}
		}
	}
}

using System.Windows;
using System.Windows.Controls;
using C1.WPF.Core;
using C1.Util.Licensing;
using System;

namespace C1.WPF.Input
{
    /// <summary>
    /// Shows one of three validation visual states. It has no template parts.
    /// </summary>
    [TemplateVisualState(Name = VisualStateMetadata.StateValid,GroupName = VisualStateMetadata.GroupValidationStatesStates)]
    [TemplateVisualState(Name = VisualStateMetadata.StateInvalidFocused,GroupName = VisualStateMetadata.GroupValidationStatesStates)]
    [TemplateVisualState(Name = VisualStateMetadata.StateInvalidUnfocused, GroupName = VisualStateMetadata.GroupValidationStatesStates)]
    public class C1ValidationDecorator : Control
    {
        internal bool _isLoaded;

        /// <summary>
        /// A value outside these three cases leaves the visual state unchanged.
        /// </summary>
        protected void ChangeVisualStateValidationStates(bool useTransitions)
        {
            switch (ValidationState)
            {
                case ValidationState.Valid:
                    VisualStateManagerEx.GoToState(this, VisualStateMetadata.StateValid, useTransitions);
                    break;

                case ValidationState.InvalidFocused:
                    VisualStateManagerEx.GoToState(this, VisualStateMetadata.StateInvalidFocused, useTransitions);
                    break;

                case ValidationState.InvalidUnfocused:
                    VisualStateManagerEx.GoToState(this, VisualStateMetadata.StateInvalidUnfocused, useTransitions);
                    break;
            }
        }

        static C1ValidationDecorator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1ValidationDecorator), new FrameworkPropertyMetadata(typeof(C1ValidationDecorator)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ValidationDecorator"/> class.
        /// </summary>
        public C1ValidationDecorator()
        {
            LicenseHelper.Validate(typeof(C1ValidationDecorator), this);

            // The state is re-applied without transitions on load, so a state set before the
            // control was loaded appears immediately.
            this.Loaded += delegate
                {
                    ChangeVisualStateValidationStates(false);
                };
            InitializeModel();
        }

        /// <summary>
        /// Handles any setup necessary when the control is newly instantiated.
        /// </summary>
        void InitializeModel()
        {
            // The decorator is visual only, so keyboard focus skips it.
            IsTabStop = false;

            // This runs on every layout pass, re-applying the current state without animation.
            // Layout changes to the template can therefore never leave a stale state showing.
            LayoutUpdated += delegate
            {
                ChangeVisualStateValidationStates(false);
            };
        }

        /// <summary>
        /// Build the control's visualTree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
            }

            var errors = string.Empty;

            // Call base.OnApplyTemplate first to ensure that VisualTree is available.
            base.OnApplyTemplate();

            _isLoaded = true;

            // errors is never filled in this method, so the else branch always runs.
            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;
                if (this.Template == null)
                {
                    return;
                }

                if (!ViewEx.IsDesignTime(this))
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to C1ValidationDecorator.\nDetails: {0}", errors));
                }
            }
            else
            {
                ChangeVisualStateValidationStates(false);
            }
        }

        /// <summary>
        /// Identifies the <see cref="ValidationStateProperty" /> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the ValidationStateProperty dependency property.
        /// </returns>
        public static readonly DependencyProperty ValidationStateProperty = DependencyPropertyEx.Register<C1ValidationDecorator, ValidationState>(
            nameof(ValidationState),
            ValidationState.Valid,
            null,
            (c, o, n) => c.OnValidationStatePropertyChanged(o, n));
        /// <summary>
        /// Gets or sets the validation state of the related TextBoxBase.
        /// </summary>
        public ValidationState ValidationState
        {
            get { return (ValidationState)GetValue(ValidationStateProperty); }
            set { SetValue(ValidationStateProperty, value); }
        }

        /// <summary>Callback to call when the ValidationState property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnValidationStatePropertyChanged(ValidationState oldValue, ValidationState newValue)
        {
            // Only a real change of ValidationState animates; the load and layout paths use no
            // transitions.
            ChangeVisualStateValidationStates(true);
        }

        /// <summary>
        /// Identifies the <see cref="TargetProperty" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetProperty = DependencyPropertyEx.Register<C1ValidationDecorator, FrameworkElement>(
            nameof(Target),
            null,
            null,
            (c, o, n) => c.OnTargetPropertyChanged(o, n));
        /// <summary>
        /// Gets or sets target element that will be validated.
        /// </summary>
        public FrameworkElement Target
        {
            get { return (FrameworkElement)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>Callback to call when the Target property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnTargetPropertyChanged(FrameworkElement oldValue, FrameworkElement newValue)
        {
        }

        /// <summary>
        /// Identifies the <see cref="CornerRadiusProperty" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyPropertyEx.Register<C1ValidationDecorator, CornerRadius>(
            nameof(CornerRadius),
            new CornerRadius(),
            null,
            (c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>Callback to call when the CornerRadius property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
        {
        }
	}
}

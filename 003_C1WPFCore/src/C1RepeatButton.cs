using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents a button control that raises the Click event repeatedly from the time it is pressed until it is released. 
    /// This control is a C1 customized <see cref="RepeatButton"/> control.
    /// </summary>
    public class C1RepeatButton : RepeatButton
    {
        /// <summary>
        /// Set after the template has been applied with no error. OnApplyTemplate clears it first,
        /// so it stays false while a new template is being applied.
        /// </summary>
        internal bool _isLoaded;

        /// <summary>
        /// Identifies the BorderAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty BorderAlignmentProperty = DependencyPropertyEx.Register<C1RepeatButton, BorderAlignment>(
            nameof(BorderAlignment),
            C1.WPF.Core.BorderAlignment.Inner,
            null,
            (c, o, n) => c.OnBorderAlignmentPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the alignment of the button's border.
        /// </summary>
        public BorderAlignment BorderAlignment
        {
            get { return (BorderAlignment)GetValue(BorderAlignmentProperty); }
            set { SetValue(BorderAlignmentProperty, value); }
        }

        private void OnBorderAlignmentPropertyChanged(BorderAlignment oldValue, BorderAlignment newValue)
        {
        }

        /// <summary>
        /// Identifies the MouseOverBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseOverBrushProperty = DependencyPropertyEx.Register<C1RepeatButton, Brush>(
             nameof(MouseOverBrush),
             null,
            null,
            (c, o, n) => c.OnMouseOverBrushPropertyChanged(o, n));

        /// <summary>
        /// Get or sets a brush applied to the button's background when the pointer hovers over it.
        /// </summary>
        public Brush MouseOverBrush
        {
            get { return (Brush)GetValue(MouseOverBrushProperty); }
            set { SetValue(MouseOverBrushProperty, value); }
        }

        private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Identifies the PressedBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty = DependencyPropertyEx.Register<C1RepeatButton, Brush>(
            nameof(PressedBrush),
            null,
            null,
            (c, o, n) => c.OnPressedBrushPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a brush applied to the button's background when the button is pressed (mouse down)..
        /// </summary>
        public Brush PressedBrush
        {
            get { return (Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }

        private void OnPressedBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Identifies the CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyPropertyEx.Register<C1RepeatButton, CornerRadius>(
            nameof(CornerRadius),
            default(CornerRadius),
            null,
            (c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the radius of the each corner of the border rectangle.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
        {
        }

        /// <summary>
        /// Identifies the FocusBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusBrushProperty = DependencyPropertyEx.Register<C1RepeatButton, Brush>(
            nameof(FocusBrush),
            null,
            null,
            (c, o, n) => c.OnFocusBrushPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a brush applied to the button's background when the button is focused (pressed Tab key).
        /// </summary>
        public Brush FocusBrush
        {
            get { return (Brush)GetValue(FocusBrushProperty); }
            set { SetValue(FocusBrushProperty, value); }
        }

        private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        private void InitializeUI()
        {
        }

        static C1RepeatButton()
        {
            // Points WPF to the default style keyed by this type and not the RepeatButton style.
            // Without it, the theme's template for this control is never picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1RepeatButton), new FrameworkPropertyMetadata(typeof(C1RepeatButton)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1RepeatButton"/> class.
        /// </summary>
        public C1RepeatButton()
        {
            // Runs on every construction, including in the designer.
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1RepeatButton), this);
        }

        public override void OnApplyTemplate()
        {
            // OnApplyTemplate can run more than once when the template changes, so the flag is
            // reset before the new template is applied.
            if (_isLoaded)
            {
                // reinitialization, reset isLoaded flag
                _isLoaded = false;
            }

            // Stays empty unless a check sets it. While empty, the else branch always runs.
            string templateErrorMsg = string.Empty;

            base.OnApplyTemplate();

            _isLoaded = true;

            if (!string.IsNullOrEmpty(templateErrorMsg))
            {
                _isLoaded = false;

                // With no template there is nothing to report, so the method returns without
                // throwing.
                if (Template == null)
                    return;

                // In the designer a template error leaves the control unloaded but does not throw,
                // so the design surface still renders.
                if (!ViewEx.IsDesignTime(this))
                {
                    throw new System.InvalidOperationException($"Template cannot be applied to {nameof(C1RepeatButton)}.\nDetails: {templateErrorMsg}");
                }
            }
            else
            {
                // initialize the UI content
                InitializeUI();
            }
        }
    }
}

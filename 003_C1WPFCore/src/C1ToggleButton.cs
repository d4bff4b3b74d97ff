using System.Windows;
using System.Windows.Controls;
using Media = System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents a <see cref="System.Windows.Controls.Primitives.ToggleButton"/> control.
    /// </summary>
    public class C1ToggleButton : System.Windows.Controls.Primitives.ToggleButton, IDependencyObject
    {
        /// <summary>
        /// Identifies the <see cref="BorderAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BorderAlignmentProperty = DependencyPropertyEx.Register<C1ToggleButton, BorderAlignment>(
            nameof(BorderAlignment), BorderAlignment.Inner);

        /// <summary>
        /// Identifies the <see cref="MouseOverBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseOverBrushProperty = DependencyPropertyEx.Register<C1ToggleButton, Media.Brush>(
            nameof(MouseOverBrush), default(Media.Brush));

        /// <summary>
        /// Identifies the <see cref="PressedBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty = DependencyPropertyEx.Register<C1ToggleButton, Media.Brush>(
            nameof(PressedBrush), default(Media.Brush));

        /// <summary>
        /// Identifies the <see cref="CheckedBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckedBrushProperty = DependencyPropertyEx.Register<C1ToggleButton, Media.Brush>(
            nameof(CheckedBrush), default(Media.Brush));

        /// <summary>
        /// Identifies the <see cref="FocusBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusBrushProperty = DependencyPropertyEx.Register<C1ToggleButton, Media.Brush>(
            nameof(FocusBrush), default(Media.Brush));

        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyPropertyEx.Register<C1ToggleButton, CornerRadius>(
            nameof(CornerRadius), default(CornerRadius));

        /// <summary>
        /// Identifies the <see cref="CheckedContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckedContentProperty = DependencyPropertyEx.Register<C1ToggleButton, object>(
            nameof(CheckedContent),
            default(object),
            null,
            (s, o, n) => s.UpdateContent()
            );

        /// <summary>
        /// Identifies the <see cref="UncheckedContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UncheckedContentProperty = DependencyPropertyEx.Register<C1ToggleButton, object>(
            nameof(UncheckedContent),
            default(object),
            null,
            (s, o, n) => s.UpdateContent()
            );

        /// <summary>
        /// Identifies the <see cref="IndeterminateContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IndeterminateContentProperty = DependencyPropertyEx.Register<C1ToggleButton, object>(
            nameof(IndeterminateContent),
            default(object),
            null,
            (s, o, n) => s.UpdateContent()
            );

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ToggleButton"/> class.
        /// </summary>
        public C1ToggleButton()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            var helper = new C1TapHelper(this);

            // Makes the theme style keyed by C1ToggleButton apply instead of the base ToggleButton
            // style.
            DefaultStyleKey = typeof(C1ToggleButton);

            helper.Tapped += OnTapped;
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Brings Content in line with the current state. Calling it again is harmless because
            // UpdateContent only assigns values.
            UpdateContent();
        }

        /// <summary>
        /// Gets or sets the value indicates how the border brush should be rendered relative to the bounds of the border.
        /// </summary>
        public BorderAlignment BorderAlignment
        {
            get { return (BorderAlignment)GetValue(BorderAlignmentProperty); }
            set { SetValue(BorderAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to be used when user's mouse is over this <see cref="C1ToggleButton"/>.
        /// </summary>
        public Media.Brush MouseOverBrush
        {
            get { return (Media.Brush)GetValue(MouseOverBrushProperty); }
            set { SetValue(MouseOverBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to be used when user presses mouse button on this <see cref="C1ToggleButton"/>.
        /// </summary>
        public Media.Brush PressedBrush
        {
            get { return (Media.Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to be used when the <see cref="C1ToggleButton"/> is checked.
        /// </summary>
        public Media.Brush CheckedBrush
        {
            get { return (Media.Brush)GetValue(CheckedBrushProperty); }
            set { SetValue(CheckedBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to be used for <see cref="Control.IsFocused"/> visual state.
        /// </summary>
        public Media.Brush FocusBrush
        {
            get { return (Media.Brush)GetValue(FocusBrushProperty); }
            set { SetValue(FocusBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the corner radius of the <see cref="C1ToggleButton"/>.
        /// </summary>
        /// <remarks>
        /// If <see cref="C1ToggleButton"/> is applied with template, this property has no affect.
        /// </remarks>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the <see cref="C1ToggleButton"/> control in the checked state.
        /// </summary>
        public object CheckedContent
        {
            get { return GetValue(CheckedContentProperty); }
            set { SetValue(CheckedContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the <see cref="C1ToggleButton"/> control in the unchecked state.
        /// </summary>
        public object UncheckedContent
        {
            get { return GetValue(UncheckedContentProperty); }
            set { SetValue(UncheckedContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the <see cref="C1ToggleButton"/> control in the indeterminate state.
        /// </summary>
        public object IndeterminateContent
        {
            get { return GetValue(IndeterminateContentProperty); }
            set { SetValue(IndeterminateContentProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnChecked(RoutedEventArgs e)
        {
            // Base first, so Checked handlers still see the old Content. The same holds for
            // Unchecked and Indeterminate below.
            base.OnChecked(e);
            UpdateContent();
        }

        /// <inheritdoc/>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateContent();
        }

        /// <inheritdoc/>
        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);
            UpdateContent();
        }

        private void OnTapped(object sender, C1TappedEventArgs e)
        {
            // Only marks the tap as handled; the check state is not changed here.
            e.Handled = true;
        }

        /// <summary>
        /// Picks the content for IsChecked: null gives IndeterminateContent, true gives
        /// CheckedContent, false gives UncheckedContent. If that state's content is null, Content
        /// keeps its previous value, including one set directly. A non-null state content replaces
        /// any Content set directly.
        /// </summary>
        private void UpdateContent()
        {
            // Tested first because IsChecked == true is false both for null and for false.
            if (IsChecked == null)
            {
                if (IndeterminateContent != null)
                {
                    Content = IndeterminateContent;
                }
                return;
            }

            if (IsChecked == true)
            {
                if (CheckedContent != null)
                {
                    Content = CheckedContent;
                }
                return;
            }

            // Only reached when IsChecked is false.
            if (UncheckedContent != null)
            {
                Content = UncheckedContent;
            }
        }
    }
}

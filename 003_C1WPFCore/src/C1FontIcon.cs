using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents an icon that displays a string of text.
    /// </summary>
    public class C1FontIcon : C1Icon
    {
        #region ** Fields

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = 
            DependencyPropertyEx.Register<C1FontIcon, string>(
                "Text",
                "",
                null,
                (s, o, n) => s.UpdateText());

        /// <summary>
        /// Identifies the <see cref="TextDecorations"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyPropertyEx.Register<C1FontIcon, TextDecorationCollection>(
                "TextDecorations");

        #endregion ** Fields

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1FontIcon"/> class.
        /// </summary>
        public C1FontIcon()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            // Selects the C1FontIcon theme style, which supplies the Label part.
            DefaultStyleKey = typeof(C1FontIcon);
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1FontIcon), this);
        }

        #endregion

        #region ** Overrides

        /// <summary>
        /// Override to InitializeUI method.
        /// </summary>
        protected override void InitializeUI()
        {
            // The template must supply a TextBlock named Label. A missing or differently typed
            // part leaves label null.
            var label = GetTemplateChild("Label") as TextBlock;
            // Binds the label to the icon's text and font settings, so later changes to the icon
            // reach the label without further calls.
            label.SetBinding(TextBlock.TextProperty, this, "Text", bindsTwoWayByDefault: true);
            label.SetBinding(TextBlock.FontSizeProperty, this, "FontSize", bindsTwoWayByDefault: true);
            label.SetBinding(TextBlock.FontStyleProperty, this, "FontStyle", bindsTwoWayByDefault: true);
            label.SetBinding(TextBlock.FontWeightProperty, this, "FontWeight", bindsTwoWayByDefault: true);
            label.SetBinding(TextBlock.FontStretchProperty, this, "FontStretch", bindsTwoWayByDefault: true);
            UpdateText();
        }

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text decoration.
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public new C1FontIcon Clone()
        {
            // TextDecorations is cloned, so the copy gets its own collection. FontFamily and the
            // brushes are shared references.
            return new C1FontIcon()
            {
                Text = Text,
                TextDecorations = TextDecorations?.Clone(),
                FontFamily = FontFamily,
                FontSize = FontSize,
                FontStretch = FontStretch,
                FontStyle = FontStyle,
                FontWeight = FontWeight,
                Foreground = Foreground,
                Background = Background
            };
        }

        private void UpdateText()
        {
        }

        /// <summary>
        /// Override to CloneOverride method.
        /// </summary>
        protected override C1Icon CloneOverride()
        {
            return Clone();
        }
        #endregion
    }
}

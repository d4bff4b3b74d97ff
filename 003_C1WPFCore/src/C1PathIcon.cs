using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents a symbol icon using path markup.
    /// </summary>
    public class C1PathIcon : C1VectorIcon
    {
        #region ** Fields

        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyPropertyEx.Register<C1PathIcon, string>(
                "Data",
                "",
                null,
                (s, o, n) => s.UpdateGeometry());

        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1PathIcon"/> class.
        /// </summary>
        public C1PathIcon()
        {
            // Selects the C1PathIcon theme style, which supplies the PathIcon part.
            DefaultStyleKey = typeof(C1PathIcon);
        }

        #endregion

        #region ** Properties

        /// <summary>
        /// Gets or sets a path data string.
        /// </summary>
        public string Data
        {
            get { return (string)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        #endregion

        #region ** Public Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public new C1PathIcon Clone()
        {
            // The string and the ViewBox struct are copied by value. The brushes are shared.
            return new C1PathIcon()
            {
                Data = Data,
                ViewBox = ViewBox,
                Foreground = Foreground,
                Background = Background
            };
        }
        #endregion 

        #region ** Overrides

        /// <summary>
        /// Override to CreateGeometry method.
        /// </summary>
        protected override Geometry CreateGeometry()
        {
            // Parses path markup syntax. Malformed data throws, both when Data is changed and when
            // the template is applied.
            return Geometry.Parse(Data);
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

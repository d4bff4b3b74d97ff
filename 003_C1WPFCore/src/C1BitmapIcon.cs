using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents an icon using image data.
    /// </summary>
    public class C1BitmapIcon : C1Icon
    {
        #region ** Fields

        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyPropertyEx.Register<C1BitmapIcon, ImageSource>(
                "Source",
                null,
                null,
                (s, o, n) => s.UpdateBitmap());

        /// <summary>
        /// Identifies the <see cref="ShowAsMonochrome"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAsMonochromeProperty =
            DependencyPropertyEx.Register<C1BitmapIcon, bool>(
                "ShowAsMonochrome",
                false,
                null,
                (s, o, n) => s.UpdateBitmap());

        private Rectangle _frame;
        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1BitmapIcon"/> class.
        /// </summary>
        public C1BitmapIcon()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            // Selects the C1BitmapIcon theme style, which supplies the Frame part.
            DefaultStyleKey = typeof(C1BitmapIcon);
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1BitmapIcon), this);
        }

        #endregion

        #region ** Overrides

        /// <summary>
        /// Override to InitializeUI method.
        /// </summary>
        protected override void InitializeUI()
        {
            // Frame must be a Rectangle. Otherwise _frame stays null and UpdateBitmap does
            // nothing.
            _frame = GetTemplateChild("Frame") as Rectangle;
            // Applies Source and ShowAsMonochrome values that were set before the template
            // existed.
            UpdateBitmap();
        }
        #endregion

        #region ** Properties

        /// <summary>
        /// Gets or sets the source ImageSource.
        /// </summary>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether converts an image to a monochrome bitmap image.
        /// </summary>
        public bool ShowAsMonochrome
        {
            get { return (bool)GetValue(ShowAsMonochromeProperty); }
            set { SetValue(ShowAsMonochromeProperty, value); }
        }
        #endregion 

        #region ** Public Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public new C1BitmapIcon Clone()
        {
            // Source is cloned, so the copy has its own image instance. Foreground and Background
            // are shared.
            return new C1BitmapIcon()
            {
                Source = Source?.Clone(),
                ShowAsMonochrome = ShowAsMonochrome,
                Foreground = Foreground,
                Background = Background
            };
        }
        #endregion 

        #region ** Privates

        private void UpdateBitmap()
        {
            // check if the control has already applied template
            if (_frame != null)
            {
                // The image becomes an opacity mask over a Foreground fill, so only its alpha
                // shapes the icon. Opaque pixels show the foreground color and transparent pixels
                // show nothing.
                if (ShowAsMonochrome)
                {
                    _frame.OpacityMask = new ImageBrush(Source) { Stretch = Stretch.Uniform };
                    // A binding, so later Foreground changes recolor the icon without another
                    // UpdateBitmap call. It is one-way, so the image fill set when switching back
                    // is not written into Foreground.
                    _frame.SetBinding(Shape.FillProperty, this, "Foreground", System.Windows.Data.BindingMode.OneWay);
                }
                else
                {
                    // The mask must be cleared when switching back, or the old image would keep
                    // clipping the new fill.
                    _frame.OpacityMask = null;
                    // Uniform stretch keeps the image's aspect ratio inside the frame.
                    _frame.Fill = new ImageBrush(Source) { Stretch = Stretch.Uniform };
                }
            }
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

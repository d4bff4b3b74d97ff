using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents a symbol icon using vector graphics.
    /// </summary>
    public abstract class C1VectorIcon : C1Icon
    {
        #region ** Fields

        /// <summary>
        /// Identifies the <see cref="ViewBox"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewBoxProperty =
            DependencyPropertyEx.Register<C1VectorIcon, Rect>(
                "ViewBox",
                RectEx.Empty,
                null,
                (s, o, n) => s.OnViewBoxChanged());

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyPropertyEx.Register<C1VectorIcon, double>(
                "StrokeThickness",
                0.0,
                null,
                (s, o, n) => s.OnStrokeThicknessChanged());

        /// <summary>
        /// Identifies the <see cref="StrokeBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyPropertyEx.Register<C1VectorIcon, Brush>(
                "StrokeBrush",
                BrushEx.Default,
                null,
                (s, o, n) => s.OnStrokeColorChanged());
        
        /// <summary>
        /// Both stay null until the template and geometry exist. Every update step checks for null
        /// before use.
        /// </summary>
        private System.Windows.Shapes.Path _path;
        private Geometry _geometry;
        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1VectorIcon"/> class.
        /// </summary>
        public C1VectorIcon()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1VectorIcon), this);
        }
        #endregion

        #region ** Overrides

        /// <summary>
        /// Override to InitializeUI method.
        /// </summary>
        protected override void InitializeUI()
        {
            // PathIcon must be a Path. Otherwise _path stays null and UpdatePath does nothing.
            _path = GetTemplateChild("PathIcon") as System.Windows.Shapes.Path;
            // Builds the geometry now, so Data, Points or ViewBox values set before the template
            // are drawn.
            UpdateGeometry();
        }

        /// <summary>
        /// Override to FinalizeUI method.
        /// </summary>
        protected override void FinalizeUI()
        {
        }
        #endregion

        #region ** Properties

        /// <summary>
        /// Gets or sets the sketch area to display a geometry.
        /// </summary>
        /// <remarks>
        /// The default size of the view space is 40x40.
        /// </remarks>
        public Rect ViewBox
        {
            get { return (Rect)GetValue(ViewBoxProperty); }
            set { SetValue(ViewBoxProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the dash style.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets a brush to draw the stroke.
        /// </summary>
        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }
        #endregion

        #region ** Privates

        private void OnViewBoxChanged()
        {
            // ActualViewBox must be refreshed first, because the stroke thickness applied in
            // UpdatePath is derived from it.
            UpdateActualViewBox();
            UpdatePath();
        }

        private void OnStrokeThicknessChanged()
        {
            UpdatePath();
        }

        private void OnStrokeColorChanged()
        {
            UpdatePath();
        }

        private Rect RenderBox
        {
            get
            {
                var box = ActualViewBox;
                // Rect.Empty has infinite coordinates, so an empty box is not finite and yields a
                // zero rect at the origin.
                if (!box.IsFinite())
                {
                    return new Rect(0, 0, 0, 0);
                }
                // The path renders a stroke half in and half out of the path's geometry. Inflate geometry so stroke
                // is drawn onscreen
                RectEx.Inflate(ref box, ActualStrokeThickness, ActualStrokeThickness);
                // The box grows by the thickness on each side. Example: (0,0,40,40) with a
                // thickness of 2 becomes (-2,-2,44,44).
                return box;
            }
        }

        private double ActualStrokeThickness
        {
            get
            {
                // The stroke scales with the larger ratio of the box to the 40x40 default.
                // Example: an 80x20 box gives max(2, 0.5) = 2, so a StrokeThickness of 1 draws 2
                // wide.
                float scale = (float)Math.Max(ActualViewBox.Width / DEFAULT_WIDTH, ActualViewBox.Height / DEFAULT_HEIGHT);
                // A negative thickness is treated as zero.
                return Math.Max(0.0, StrokeThickness) * scale;
            }
        }

        internal virtual bool IsFilled
        {
            // Vector icons are filled unless a subclass overrides this, as the polygon icon does.
            get { return true; }
        }

        /// <summary>
        /// Holds ViewBox, or the geometry bounds when ViewBox is empty.
        /// </summary>
        Rect ActualViewBox { get; set; } = Rect.Empty;

        private void UpdateActualViewBox()
        {
            // update actual view box to internal field.
            ActualViewBox = ViewBox;
            var box = ActualViewBox;
            if (box.IsEmpty)
            {
                // Before any geometry exists, this falls back to a zero rect at the origin.
                ActualViewBox = _geometry?.Bounds ?? default;
            }
        }

        private void UpdatePath()
        {
            if (_path != null)
            {
                _path.Data = _geometry;
                // Both bindings are replaced on every update. A null Foreground or StrokeBrush
                // falls back to the theme foreground color.
                _path.SetBinding(Shape.FillProperty, this, "Foreground", BindingMode.Default, DelegateConverter.Create((object color) => color ?? ThemeEx.ForegroundColor), bindsTwoWayByDefault: true);
                _path.SetBinding(Shape.StrokeProperty, this, "StrokeBrush", BindingMode.Default, DelegateConverter.Create((object color) => color ?? ThemeEx.ForegroundColor), bindsTwoWayByDefault: true);
                _path.StrokeThickness = ActualStrokeThickness;
                // This checks ViewBox rather than ActualViewBox, so only an explicit ViewBox turns
                // off stretching.
                if (!ViewBox.IsEmpty)
                {
                    _path.Stretch = Stretch.None;
                    // The path is sized to the box's right and bottom edges and shifted up-left by
                    // its origin, so the box's top-left lands at the element origin. Example:
                    // ViewBox (10,5,20,20) gives Width 30, Height 25 and Margin (-10,-5,0,0).
                    _path.Width = ViewBox.Width + ViewBox.Left;
                    _path.Height = ViewBox.Height + ViewBox.Top;
                    _path.Margin = new Thickness(-ViewBox.Left, -ViewBox.Top, 0, 0);
                }
                else
                {
                    // Without a ViewBox, the geometry is stretched uniformly to fit. The size and
                    // margin left over from an earlier ViewBox are cleared.
                    _path.Stretch = Stretch.Uniform;
                    _path.ClearValue(FrameworkElement.WidthProperty);
                    _path.ClearValue(FrameworkElement.HeightProperty);
                    _path.ClearValue(FrameworkElement.MarginProperty);
                }
            }
        }

        /// <summary>
        /// Update the geometry to draw a symbol as a vector icon.
        /// </summary>
        protected void UpdateGeometry()
        {
            // The order matters: the view box falls back to the new geometry's bounds, and the
            // path reads both.
            _geometry = CreateGeometry();
            UpdateActualViewBox();
            UpdatePath();
        }

        /// <summary>
        /// Creates the geometry to draw as a vector icon.
        /// </summary>
        protected abstract Geometry CreateGeometry();
        #endregion
    }
}

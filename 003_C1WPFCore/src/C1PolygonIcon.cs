using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents an icon using a set of the connected lines that make up its shape.
    /// </summary>
    public class C1PolygonIcon : C1VectorIcon
    {
        #region ** Fields

        /// <summary>
        /// Identifies the <see cref="IsClosed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty = 
            DependencyPropertyEx.Register<C1PolygonIcon, bool>(
                "IsClosed", 
                true, 
                null,
                (s, o, n) => s.UpdateGeometry());

        /// <summary>
        /// Identifies the <see cref="Points"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyPropertyEx.Register<C1PolygonIcon, Point[]>(
                "Points",
                null,
                null,
                (s, o, n) => s.UpdateGeometry());

        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1PolygonIcon"/> class.
        /// </summary>
        public C1PolygonIcon()
        {
            // Selects the C1PolygonIcon theme style, which supplies the PathIcon part.
            DefaultStyleKey = typeof(C1PolygonIcon);
        }

        #endregion

        #region ** Properties

        /// <summary>
        /// Gets or sets the set of points that describes a polygon.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(PointArrayTypeConverter))]
        public Point[] Points
        {
            get { return (Point[])GetValue(PointsProperty); }
            // Changing elements of the current array does not raise the change callback. Assign a
            // new array to redraw.
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the shape is closed.
        /// </summary>
        public bool IsClosed
        {
            get { return (bool)GetValue(IsClosedProperty); }
            set { SetValue(IsClosedProperty, value); }
        }
        #endregion 

        #region ** Public Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public new C1PolygonIcon Clone()
        {
            // Point is a struct, so cloning the array gives the copy independent points.
            return new C1PolygonIcon()
            {
                Points = Points?.Clone() as Point[],
                IsClosed = IsClosed,
                ViewBox = ViewBox,
                Foreground = Foreground,
                Background = Background
            };
        }
        #endregion 

        #region ** Overrides

        internal override bool IsFilled
        {
            // Open polylines report as not filled.
            get { return IsClosed; }
        }

        /// <summary>
        /// Override to CreateGeometry method.
        /// </summary>
        protected override Geometry CreateGeometry()
        {
            var path = new PathGeometry();
            // With the Nonzero rule, areas where a self-intersecting outline overlaps itself are
            // filled instead of left as holes.
            path.FillRule = FillRule.Nonzero;
            var figure = new PathFigure();
            // Null or empty Points still produce a geometry with one empty figure, never null.
            if (Points != null && Points.Length > 0)
            {
                figure.StartPoint = Points[0];
                var segment = new PolyLineSegment();
                foreach (var point in Points)
                {
                    segment.Points.Add(point);
                }
                // Closing adds a line from the last point back to the first. Example: (0,0),
                // (10,0), (0,10) makes a triangle when closed and two lines when open.
                figure.IsClosed = IsClosed;
                figure.Segments.Add(segment);
            }
            path.Figures.Add(figure);
            return path;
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

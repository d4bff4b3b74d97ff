/*
 * Loads an SVG document from an application resource and turns its path and polygon elements into
 * WPF shapes. Those shapes become this icon's visual children, scaled uniformly into the arranged
 * space. A change of Source, and each call of InitializeUI, reloads: the previous shapes, style
 * classes and gradients are cleared first, then the root's children are parsed recursively through
 * g and defs. Class styles are looked up as each shape is parsed, so a style element must come
 * before the shapes that use it. Any exception during a load is written to debug output and leaves
 * the icon with no shapes.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Xml.Linq;
#endregion

namespace C1.WPF.Core
{
    /// <summary>
    /// An icon that draws the shapes of an SVG resource.
    /// </summary>
    public class C1SVGIcon : C1Icon
    {
        #region ** static fields

        /// <summary>
        /// The whole style text must be back-to-back .name{...} blocks; any whitespace before or
        /// between blocks, other than one final newline, makes the match fail and no class is read.
        /// Whitespace inside the name stays part of it: ".a {fill:red}" yields the class name "a ",
        /// which class="a" will not find.
        /// </summary>
        static Regex STYLE_REGEX = new Regex("^(?<class>\\.[^{\\}]+\\{[^{\\}]+\\})*$", RegexOptions.Compiled);
        /// <summary>
        /// Splits one block into its name and its semicolon-separated declarations:
        /// ".st0{fill:#FF0000;opacity:0.5}" gives className "st0" and the setters "fill:#FF0000"
        /// and "opacity:0.5".
        /// </summary>
        static Regex CLASS_REGEX = new Regex(@"^\.(?<className>[^{\}]+)\{((?<setter>[^{\};]+);?)*\}$", RegexOptions.Compiled);
        /// <summary>
        /// One style instance shared by every shape that names no known class.
        /// </summary>
        static Style DEFAULT_SHAPE_STYLE;

        public static readonly DependencyProperty SourceProperty;

        private const string SVG_NAMESPACE = "http://www.w3.org/2000/svg";
        #endregion

        #region ** fields
        /// <summary>
        /// Per-icon parse results; UpdateSVG(null) empties all three, and _elements doubles as the
        /// visual child list.
        /// </summary>
        private List<Shape> _elements = new List<Shape>();
        private Dictionary<string, Style> _styles = new Dictionary<string, Style>();
        private Dictionary<string, Brush> _brushes = new Dictionary<string, Brush>();
        #endregion

        #region ** constructor and initializer
        static C1SVGIcon()
        {
            // Every Source change reloads; setting it to null just removes the current shapes.
            SourceProperty = DependencyPropertyEx.Register<C1SVGIcon, Uri>(nameof(Source), null, null, 
                (s, o, n) => 
                {
                    s.UpdateSVG();
                });

            DEFAULT_SHAPE_STYLE = new Style(typeof(Shape));
            DEFAULT_SHAPE_STYLE.AddSetter(Shape.FillProperty, ThemeEx.ForegroundColor);
        }

        public C1SVGIcon() : base()
        {
            this.InitializeModel();
        }

        private void InitializeModel()
        {
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1SVGIcon), this);
        }
        #endregion

        #region ** initialize ui
        protected override void InitializeUI()
        {
            UpdateSVG();
        }
        #endregion

        #region Public Properties

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Taken from the viewBox attribute or else from width and height, and used by
        /// ArrangeOverride to map SVG units into the slot.
        /// </summary>
        public Rect ViewBox { get; private set; }
        #endregion

        #region ** methods

        /// <summary>
        /// Copies only Source, Foreground and Background; assigning Source in the initializer makes
        /// the copy load its own shapes rather than share these.
        /// </summary>
        public C1SVGIcon Clone()
        {
            return new C1SVGIcon()
            {
                Source = this.Source,
                Foreground = Foreground,
                Background = Background
            };
        }

        #endregion

        #region ** implementation
        private void UpdateSVG()
        {
            UpdateSVG(Source);
        }

        private void UpdateSVG(Uri source)
        {
            try
            {
                if(source != null)
                {
                    // The shapes, classes and gradients of an earlier load go first.
                    UpdateSVG(null);
                    // Parsing finishes inside the using block, so nothing reads the stream after
                    // it is disposed.
                    using (var stream = GetResourceStream(source))
                    {
                        // Element returns null when the root is not an svg element in the SVG
                        // namespace; the next line then throws, and the catch leaves the icon
                        // empty.
                        var svg = XDocument.Load(stream).Element(XName.Get("svg", SVG_NAMESPACE));
                        var svgViewBox = svg.Attribute("viewBox");
                        if(svgViewBox != null)
                        {
                            ViewBox = RectEx.Parse(svgViewBox.Value);
                        }
                        else
                        {
                            var svgWidth = svg.Attribute("width");
                            var svgHeight = svg.Attribute("height");
                            // Both attributes must exist and hold plain numbers: width="24px"
                            // makes double.Parse throw, and the load ends with no shapes.
                            ViewBox = new Rect(0, 0, double.Parse(svgWidth.Value), double.Parse(svgHeight.Value));
                        }
                        _elements = new List<Shape>();
                        foreach (XElement element in svg.Elements())
                        {
                            ParseElement(element);
                        }
                        foreach(Shape shape in _elements)
                        {
                            // Shapes join the visual tree only after the whole document has
                            // parsed, so a failure mid-parse adds none of them.
                            AddVisualChild(shape);
                        }
                    }
                }
                else
                {
                    foreach(Shape shape in _elements)
                    {
                        RemoveVisualChild(shape);
                    }
                    _elements.Clear();
                    _styles.Clear();
                    _brushes.Clear();
                }
                // Runs after both branches, so clearing also repaints.
                InvalidateVisual();
            }
            catch (Exception ex)
            {
                // A failed load leaves no icon rather than shapes that are not visual children.
                System.Diagnostics.Debug.WriteLine(ex);
                UpdateSVG(null);
            }
        }

        private System.IO.Stream GetResourceStream(Uri resourceUri)
        {
            // Reads the Source property; the only caller passes that same value as resourceUri.
            var stream = Application.GetResourceStream(Source);
            return stream.Stream;
        }

        private void ParseElement(XElement element)
        {
            // Each element is tested against all six handled names in turn; any other element,
            // such as rect or circle, is skipped along with its children.
            if(element.Name == XName.Get("path", SVG_NAMESPACE))
            {
                var dStr = element.Attribute("d")?.Value;
                var fillStr = element.Attribute("fill")?.Value;
                var classStr = element.Attribute("class")?.Value;
                var opacity = 1.0d;
                // A missing or unparsable opacity falls back to 1; "0.5" gives 0.5 under a culture
                // whose decimal separator is a dot.
                if(!double.TryParse(element.Attribute("opacity")?.Value, out opacity))
                {
                    opacity = 1.0d;
                }
                // The transform group applies its children in order, scale first and translate
                // second, which the offsets computed in ArrangeOverride depend on.
                var path = new Path
                {
                    Data = ParsePathGeometry(dStr),
                    Stretch = Stretch.None,
                    RenderTransform = new TransformGroup
                    {
                        Children = { new ScaleTransform(), new TranslateTransform() }
                    },
                    Opacity = opacity,
                    SnapsToDevicePixels = false
                };
                // An explicit fill attribute becomes a fixed solid brush; without one, the fill
                // follows this icon's Foreground through a binding.
                if (fillStr != null)
                {
                    path.Fill = ColorEx.Parse(fillStr).ToSolidBrush();
                }
                else
                {
                    path.SetBinding(Shape.FillProperty,  this, nameof(Foreground), BindingMode.Default);
                }

                Style style;
                // The class attribute is used whole as the key, so class="a b" looks up one class
                // named "a b".
                if(classStr != null && _styles.TryGetValue(classStr, out style))
                {
                    path.Style = style;
                }
                else
                {
                    path.Style = DEFAULT_SHAPE_STYLE;
                }

                _elements.Add(path);
            }

            if(element.Name == XName.Get("polygon", SVG_NAMESPACE))
            {
                var points = element.Attribute("points")?.Value;
                var fillStr = element.Attribute("fill")?.Value;
                var classStr = element.Attribute("class")?.Value;
                // Polygons read points, fill and class as paths do, but no opacity attribute.
                var polygon = new Polygon
                {
                    Points = ParsePointCollection(points),
                    Stretch = Stretch.None,
                    RenderTransform = new TransformGroup
                    {
                        Children = { new ScaleTransform(), new TranslateTransform() }
                    }
                };
                if (fillStr != null)
                {
                    polygon.Fill = ColorEx.Parse(fillStr).ToSolidBrush();
                }
                else
                {
                    polygon.SetBinding(Shape.FillProperty,  this, nameof(Foreground), BindingMode.Default);
                }

                Style style;
                if (classStr != null && _styles.TryGetValue(classStr, out style))
                {
                    polygon.Style = style;
                }
                else
                {
                    polygon.Style = DEFAULT_SHAPE_STYLE;
                }

                _elements.Add(polygon);
            }

            if(element.Name == XName.Get("style", SVG_NAMESPACE))
            {
                var match = STYLE_REGEX.Match(element.Value);
                if (match.Success)
                {
                    foreach(Capture cls in match.Groups["class"].Captures)
                    {
                        var clsMatch = CLASS_REGEX.Match(cls.Value);
                        if (clsMatch.Success)
                        {
                            string className = clsMatch.Groups["className"].Value;
                            Style style = new Style(typeof(Shape));
                            foreach (Capture capture in clsMatch.Groups["setter"].Captures)
                            {
                                // Only fill declarations are applied; the name is compared in
                                // lower case, and the value is passed on as written.
                                var setter = capture.Value.Split(":", StringSplitOptions.RemoveEmptyEntries);
                                if(setter.Length == 2 && setter[0].ToLower() == "fill")
                                {
                                    style.AddSetter(Shape.FillProperty, ColorEx.Parse(setter[1]));
                                }
                            }
                            // Dictionary.Add throws on a class name already defined in this
                            // document, which ends the load through the catch in UpdateSVG.
                            _styles.Add(className, style);
                        }
                    }
                }
            }

            if (element.Name == XName.Get("linearGradient", SVG_NAMESPACE))
            {
                var brush = new LinearGradientBrush();
                // An id is required: without one Value is read from null, and a repeated id makes
                // the Add below throw; either way the load ends with no shapes.
                var id = element.Attribute("id").Value;
                // Missing coordinates take the SVG defaults, from the left edge to the right one.
                var stX = element.Attribute("x1")?.Value ?? "0%";
                var stY = element.Attribute("y1")?.Value ?? "0%";
                var etX = element.Attribute("x2")?.Value ?? "100%";
                var etY = element.Attribute("y2")?.Value ?? "0%";
                brush.StartPoint = new Point(ParseGradientValue(stX), ParseGradientValue(stY));
                brush.EndPoint = new Point(ParseGradientValue(etX), ParseGradientValue(etY));

                foreach (var stop in element.Elements(XName.Get("stop", SVG_NAMESPACE)))
                {
                    // A missing offset means the first position, 0.
                    var offset = ParseGradientValue(stop.Attribute("offset")?.Value ?? "0");
                    var styleVal = stop.Attribute("style")?.Value ?? string.Empty;
                    foreach(var style in styleVal.Split(";", StringSplitOptions.RemoveEmptyEntries))
                    {
                        var val = style.Split(":", StringSplitOptions.RemoveEmptyEntries);
                        if(val.Length == 2)
                        {
                            if(val[0].ToLower() == "stop-color")
                            {
                                var color = val[1];
                            }
                            if(val[0].ToLower() == "stop-opacity")
                            {
                                var opacity = double.Parse(val[1]);
                            }
                        }
                    }
                    brush.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = offset });
                }
                _brushes.Add(id, brush);
            }

            if(element.Name == XName.Get("g", SVG_NAMESPACE))
            {
                foreach(XElement subelement in element.Elements())
                {
                    // Only the children of g are parsed; attributes on the g element itself, such
                    // as fill or transform, are not read.
                    ParseElement(subelement);
                }
            }

            if(element.Name == XName.Get("defs", SVG_NAMESPACE))
            {
                foreach (XElement subelement in element.Elements())
                {
                    // Children of defs are parsed like any others, so a path inside defs is drawn
                    // too.
                    ParseElement(subelement);
                }
            }
        }

        PointCollection ParsePointCollection(string text)
        {
            return PointCollection.Parse(text);
        }

        Geometry ParsePathGeometry(string data)
        {
            return Geometry.Parse(data);
        }

        /// <summary>
        /// A percentage is a fraction of the shape's bounds, as the brush's default mapping takes
        /// it: "50%" gives 0.5.
        /// </summary>
        double ParseGradientValue(string text)
        {
            return text.EndsWith("%") ? double.Parse(text.TrimEnd('%')) / 100 : double.Parse(text);
        }
        #endregion

        #region Visual

        protected override int VisualChildrenCount
        {
            // The parsed shapes are this icon's only visual children, and their list order is
            // drawing order, with later shapes on top.
            get { return _elements.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _elements[index];
        }
        
        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Uniform fit, centred: a 48x24 slot and a 0,0,24,24 viewBox give scale 1, offsetX 12
            // and offsetY 0, then the viewBox origin is subtracted in scaled units, since the
            // shapes scale first and translate after.
            var scale = Math.Min(arrangeBounds.Width / ViewBox.Width, arrangeBounds.Height / ViewBox.Height);
            var offsetX = (arrangeBounds.Width - ViewBox.Width * scale) / 2;
            var offsetY = (arrangeBounds.Height - ViewBox.Height * scale) / 2;
            offsetX -= ViewBox.Left * scale;
            offsetY -= ViewBox.Top * scale;
            foreach (Shape child in _elements)
            {
                // Each shape is laid out at the origin in viewBox units, 24 by 24 for a 0,0,24,24
                // viewBox, and Stretch.None keeps layout from resizing its geometry, so only the
                // render transform sizes it.
                child.Arrange(new Rect(0, 0, ViewBox.Right, ViewBox.Bottom));
                child.SetRenderScale(scale);
                child.SetRenderTranslate(offsetX, offsetY);
            }
            // Claims the whole slot, whatever part of it the scaled shapes cover.
            return arrangeBounds;
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // No layout clip, so shapes reaching past the slot are drawn rather than cut off.
            return null;
        }
        #endregion

        #region Overrides
        protected override C1Icon CloneOverride()
        {
            // Lets the base class's cloning produce a C1SVGIcon with its copied properties.
            return Clone();
        }

        #endregion
    }
}

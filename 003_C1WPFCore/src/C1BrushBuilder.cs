/*
 * Builds an Output brush that restyles a design brush using the color of an Input brush. When
 * Input is a SolidColorBrush and DesignBrush is solid or gradient, each design color is turned
 * into Input's color shifted by that color's saturation, luminance and alpha difference from
 * DesignColor, and Input's opacity is applied. Otherwise Output is Input itself, or DesignBrush
 * when Input is null. Changes to any of the three dependency properties recompute Output and raise
 * PropertyChanged for it, but only once the element is initialized; OnInitialized performs the
 * first computation.
 */
namespace C1.WPF.Core
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    using MyClass = C1BrushBuilder;

    public class C1BrushBuilder : FrameworkElement, INotifyPropertyChanged
    {
        #region DesignBrush property
        public Brush DesignBrush
        {
            get { return (Brush)GetValue(DesignBrushProperty); }
            set { SetValue(DesignBrushProperty, value); }
        }
        /// <summary>
        /// Changing DesignBrush, DesignColor or Input all lead to the same OnOutputChanged
        /// recomputation, so Output always reflects all three together.
        /// </summary>
        public static readonly DependencyProperty DesignBrushProperty =
            DependencyProperty.Register("DesignBrush", typeof(Brush), typeof(MyClass), new PropertyMetadata(null, OnDesignBrushPropertyChanged));
        private static void OnDesignBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MyClass).OnOutputChanged();
        }
        #endregion

        #region DesignColor property
        public Color DesignColor
        {
            // Falls back to Transparent if the stored value is null.
            get { return (Color?)GetValue(DesignColorProperty) ?? Colors.Transparent ; }
            set { SetValue(DesignColorProperty, value); }
        }
        public static readonly DependencyProperty DesignColorProperty =
            DependencyProperty.Register("DesignColor", typeof(Color), typeof(MyClass), new PropertyMetadata(default(Color), OnDesignColorPropertyChanged));
        private static void OnDesignColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MyClass).OnOutputChanged();
        }
        #endregion

        #region Input property
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register("Input", typeof(Brush), typeof(MyClass), new PropertyMetadata(null, OnInputPropertyChanged));
        private static void OnInputPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MyClass).OnOutputChanged();
        }
        #endregion

        #region ExtrapolationMethod property
        public BrushBuilderExtrapolationMethod ExtrapolationMethod { get; set; }
        #endregion

        #region Output property
        public Brush Output
        {
            get { return _brush; }
        }
        /// <summary>
        /// Recomputes _brush from the current Input, DesignBrush and DesignColor and notifies
        /// listeners; it is the only place _brush is assigned.
        /// </summary>
        private void OnOutputChanged()
        {
            // Property callbacks that fire while XAML is still being parsed are ignored;
            // OnInitialized calls this method again once every value is set.
            if (!IsInitialized)
                return;

            // Each dependency property is read once into a local so the branches below see one
            // consistent snapshot.
            var Input = this.Input;
            var DesignBrush = this.DesignBrush;
            var DesignColor = this.DesignColor;

            if (Input != null)
            {
                if (Input is SolidColorBrush)
                {
                    if (DesignBrush is SolidColorBrush)
                    {
                        var designBrush = DesignBrush as SolidColorBrush;
                        // The design color is re-expressed relative to Input, e.g. DesignColor
                        // luminance 0.5, design brush luminance 0.7 and Input luminance 0.4 give a
                        // result luminance of 0.6 with Input's hue.
                        _brush = new SolidColorBrush(GetRelativeColor(DesignColor, designBrush.Color, GetColor(Input)))
                        {
                            Opacity = Input.Opacity
                        };
                    }
                    else if (DesignBrush is GradientBrush)
                    {
                        var gradientBrush = DesignBrush as GradientBrush;
                        GradientBrush brush;
                        if (DesignBrush is LinearGradientBrush)
                        {
                            var lgb = DesignBrush as LinearGradientBrush;
                            brush = new LinearGradientBrush()
                            {
                                StartPoint = lgb.StartPoint,
                                EndPoint = lgb.EndPoint,
                            };
                        }
                        else
                        {
                            // Any gradient design brush that is not linear is handled here as a
                            // RadialGradientBrush.
                            var rgb = DesignBrush as RadialGradientBrush;
                            brush = new RadialGradientBrush()
                            {
                                Center = rgb.Center,
                                GradientOrigin = rgb.GradientOrigin,
                                RadiusX = rgb.RadiusX,
                                RadiusY = rgb.RadiusY,
                            };
                        }
                        // The brush-wide settings are copied so the new gradient keeps the design
                        // brush's geometry and spread; only the stop colors differ.
                        brush.ColorInterpolationMode = gradientBrush.ColorInterpolationMode;
                        brush.MappingMode = gradientBrush.MappingMode;
                        brush.RelativeTransform = gradientBrush.RelativeTransform;
                        brush.SpreadMethod = gradientBrush.SpreadMethod;
                        brush.Transform = gradientBrush.Transform;

                        brush.Opacity = Input.Opacity;

                        var baseColor = GetColor(Input);
                        // Every stop keeps its offset, and its color is shifted relative to the
                        // same base color taken from Input.
                        foreach (var gs in gradientBrush.GradientStops)
                        {
                            brush.GradientStops.Add(new GradientStop()
                            {
                                Offset = gs.Offset,
                                Color = GetRelativeColor(DesignColor, gs.Color, baseColor)
                            });
                        }
                        _brush = brush;
                    }
                    else
                    {
                        // A design brush that is neither solid nor gradient, or a null one, is
                        // passed through unchanged.
                        _brush = DesignBrush;
                    }
                }
                else
                {
                    // A non-solid Input is used as it is, and DesignBrush is ignored.
                    _brush = Input;
                }
            }
            else
            {
                _brush = DesignBrush;
            }
            // Raised on every recomputation, even when the resulting brush reference is unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Output)));
        }
        private Brush _brush;

        /// <summary>
        /// Uses the ColorConverter.Convert shown in this document; for the SolidColorBrush inputs
        /// passed here it returns the brush's Color.
        /// </summary>
        private static Color GetColor(Brush brush)
        {
            return (Color)ColorConverter.Convert(brush, typeof(Color));
        }

        /// <summary>
        /// Takes relativeColor's hue, then adds baseColor2's saturation and luminance offsets from
        /// baseColor1. The saturation and luminance setters clamp the sums to 0..1.
        /// </summary>
        internal static Color GetRelativeColor(Color baseColor1, Color baseColor2, Color relativeColor)
        {
            var baseHsl1 = new C1HslColor(baseColor1);
            var baseHsl2 = new C1HslColor(baseColor2);
            var relativeHsl = new C1HslColor(relativeColor);
            relativeHsl.Saturation += baseHsl2.Saturation - baseHsl1.Saturation;
            relativeHsl.Luminance += baseHsl2.Luminance - baseHsl1.Luminance;
            // Alpha is a plain byte with no clamping setter, so the sum is clamped here, e.g. 200
            // + (255 - 128) = 327 becomes 255.
            relativeHsl.Alpha = (byte)System.Math.Max(0, System.Math.Min(255, relativeHsl.Alpha + (baseHsl2.Alpha - baseHsl1.Alpha)));
            return relativeHsl.ToColor();
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public C1BrushBuilder()
        {
            ExtrapolationMethod = BrushBuilderExtrapolationMethod.Absolute;
        }

        static C1BrushBuilder()
        {
            // By default the element takes no layout space and ignores hit testing.
            VisibilityProperty.OverrideMetadata(typeof(C1BrushBuilder), new FrameworkPropertyMetadata(Visibility.Collapsed));
            IsHitTestVisibleProperty.OverrideMetadata(typeof(C1BrushBuilder), new FrameworkPropertyMetadata(false));
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Produces the first Output once all properties set during initialization are
            // available.
            OnOutputChanged();
        }

    }
}

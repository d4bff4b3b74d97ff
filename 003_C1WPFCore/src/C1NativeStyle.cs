/*
 * Holds an HSL color value type and a set of attached properties for templates. C1HslColor
 * converts a WPF Color to hue, saturation and luminance in the range 0..1, with hue NaN for grays.
 * Callers can adjust it through clamping setters or through helpers that return new values, and
 * convert it back with ToColor. ClearStyleExtensions registers attached brush, corner-radius and
 * style properties that templates can read. Its brush and style setters do nothing for a null
 * element or a null value, so they cannot clear a value that was already set.
 */
namespace C1.WPF.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Media;
    using SmartAssembly.Attributes;

    [DoNotObfuscateType]
    public struct C1HslColor
    {
        /// <summary>
        /// Hue, saturation and luminance are stored as fractions of 0..1; hue is NaN for achromatic
        /// colors.
        /// </summary>
        private float _h;
        private float _s;
        private float _l;
        private byte _a;

        private const float half = 0.5f;
        private const float oneThird = 0.333333343267441f;
        private const float twoThirds = 0.666666686534882f;
        private const float oneSixth = 0.166666671633720f;
        /// <summary>
        /// Multiplying a byte channel by 1/255 maps it to 0..1.
        /// </summary>
        private const float one255th = 0.003921568627450f;


        /// <summary>
        /// Alpha defaults to 255, fully opaque; the components are stored without clamping.
        /// </summary>
        public C1HslColor(float h, float s, float l)
        {
            _h = h;
            _s = s;
            _l = l;
            _a = 255;
        }

        public C1HslColor(byte a, float h, float s, float l)
        {
            _h = h;
            _s = s;
            _l = l;
            _a = a;
        }

        /// <summary>
        /// Performs an RGB to HSL conversion, e.g. pure red (255,0,0) gives hue 0, luminance 0.5
        /// and saturation (1-0)/(1+0) = 1.
        /// </summary>
        public C1HslColor(Color rgbColor)
        {
            byte r = rgbColor.R;
            byte g = rgbColor.G;
            byte b = rgbColor.B;
            float var_R = (r * one255th);
            float var_G = (g * one255th);
            float var_B = (b * one255th);
            _a = rgbColor.A;

            byte min;
            byte max;
            min = r < g ? (r < b ? r : b) : (g < b ? g : b);
            max = r > g ? (r > b ? r : b) : (g > b ? g : b);

            float var_Min = (min * one255th);
            float var_Max = (max * one255th);

            // NaN marks a gray (max equals min). It survives the arithmetic below, because NaN < 0
            // is false and NaN times 1/6 stays NaN.
            _h = float.NaN;

            // The branch on the largest channel yields hue in sixths of the circle: 0..1 around
            // red, 2..3 around green, 4..5 around blue.
            if (max != min)
            {
                if (max == r)
                {
                    _h = (var_G - var_B) / (var_Max - var_Min);
                }
                else if (max == g)
                {
                    _h = 2.0f + (var_B - var_R) / (var_Max - var_Min);
                }
                else if (max == b)
                {
                    _h = 4.0f + (var_R - var_G) / (var_Max - var_Min);
                }
            }

            // When red is the maximum and blue exceeds green the hue is negative, e.g. (255,0,128)
            // gives about -0.502, wrapped to 5.498 and then scaled to about 0.916.
            if (_h < 0)
            {
                _h += 6;
            }
            _h *= oneSixth;
            _l = (var_Min + var_Max) * half;

            if (max == min)
            {
                _s = 0;
            }
            else
            {
                // Saturation divides by the sum of max and min for lighter-than-half luminance,
                // and by the distance from 2 otherwise, keeping it within 0..1.
                if (_l <= half)
                {
                    _s = (var_Max - var_Min) / (var_Max + var_Min);
                }
                else
                {
                    _s = (var_Max - var_Min) / (2 - var_Max - var_Min);
                }
            }
        }

        public float Hue
        {
            get { return _h; }
            set
            {
                // NaN is kept so the gray marker survives assignment; other values are clamped to
                // 0..1.
                _h = float.IsNaN(value) ? value : Math.Max(0, Math.Min(1, value));
            }
        }

        public float Saturation
        {
            get { return _s; }
            set
            {
                // Clamping here is what keeps GetRelativeColor's added offsets in range.
                _s = Math.Max(0, Math.Min(1, value));
            }
        }

        public float Luminance
        {
            get { return _l; }
            set
            {
                _l = Math.Max(0, Math.Min(1, value));
            }
        }

        public byte Alpha
        {
            get { return _a; }
            set { _a = value; }
        }

        /// <summary>
        /// Positive percent moves luminance toward 1 by that share of the remaining gap, and
        /// negative percent scales it toward 0. For example, with luminance 0.4, a percent of 50
        /// gives 0.7 and -50 gives 0.2. The result uses the three-argument constructor, so its
        /// alpha is 255.
        /// </summary>
        internal C1HslColor Lighter(int percent)
        {
            var luminance = _l;
            if (percent < 0)
            {
                luminance += luminance * percent * 0.01f;
            }
            else
            {
                luminance += (1 - luminance) * percent * 0.01f;
            }
            return new C1HslColor(_h, _s, luminance);
        }

        /// <summary>
        /// Mirror of Lighter: with luminance 0.4, a percent of 50 gives 0.2 and -50 gives 0.7;
        /// alpha of the result is 255.
        /// </summary>
        internal C1HslColor Darker(int percent)
        {
            var luminance = _l;
            if (percent < 0)
            {
                luminance -= (1 - luminance) * percent * 0.01f;
            }
            else
            {
                luminance -= luminance * percent * 0.01f;
            }
            return new C1HslColor(_h, _s, luminance);
        }

        /// <summary>
        /// The percent is a fraction in -1..1. Positive values move luminance toward 1 and negative
        /// values toward 0, e.g. 0.2 with 0.5 gives 0.6 and with -0.5 gives 0.1. Unlike Lighter,
        /// alpha is kept.
        /// </summary>
        internal C1HslColor ModifyLuminance(float percent)
        {
            if (percent < -1 || percent > 1)
            {
                throw new ArgumentException("The percent parameter must be between -1 and 1");
            }

            var var_l = _l;

            if (percent > 0)
            {
                var_l += (1 - var_l) * percent;
            }
            else
            {
                var_l += var_l * percent;
            }

            return new C1HslColor(_a, _h, _s, var_l);
        }

        /// <summary>
        /// Same scheme as ModifyLuminance applied to saturation; alpha, hue and luminance are kept.
        /// </summary>
        internal C1HslColor ModifySaturation(float percent)
        {
            if (percent < -1 || percent > 1)
            {
                throw new ArgumentException("The percent parameter must be between -1 and 1");
            }

            var var_s = _s;

            if (percent > 0)
            {
                var_s += (1 - var_s) * percent;
            }
            else
            {
                var_s += var_s * percent;
            }

            return new C1HslColor(_a, _h, var_s, _l);
        }

        /// <summary>
        /// Scales hue linearly toward 1 or 0 rather than rotating it around the circle; a NaN hue
        /// stays NaN.
        /// </summary>
        internal C1HslColor ModifyHue(float percent)
        {
            if (percent < -1 || percent > 1)
            {
                throw new ArgumentException("The percent parameter must be between -1 and 1");
            }

            var var_h = _h;

            if (percent > 0)
            {
                var_h += (1 - var_h) * percent;
            }
            else
            {
                var_h += var_h * percent;
            }

            return new C1HslColor(_a, var_h, _s, _l);
        }

        internal Color ToColor()
        {
            return this.ToColor(Alpha);
        }

        /// <summary>
        /// Performs an HSL to RGB conversion. var_2 and var_1 are the upper and lower channel
        /// levels, e.g. luminance 0.5 and saturation 1 give 1 and 0. With saturation 0 both equal
        /// the luminance, which is why a NaN hue can simply be read as 0.
        /// </summary>
        internal Color ToColor(byte alpha)
        {
            var var_2 = (_l < half) ? (_l * (_s + 1)) : (_l + _s - (_l * _s));
            var var_1 = _l + _l - var_2;
            var H = (float.IsNaN(_h) ? 0 : _h);

            // Red samples the hue one third ahead and blue one third behind, each wrapped back
            // into 0..1.
            float hueR = H + oneThird;
            if (hueR > 1)
            {
                hueR--;
            }
            float hueG = H;
            float hueB = H - oneThird;
            if (hueB < 0)
            {
                hueB++;
            }

            // Each channel follows a trapezoid over its shifted hue: a rise from var_1 to var_2
            // below 1/6, var_2 up to 1/2, a fall back to var_1 up to 2/3, then var_1. For pure
            // red, red's shifted hue of 1/3 yields var_2 = 1 and green's hue of 0 yields var_1 =
            // 0.
            if (hueR < oneSixth)
            {
                hueR = (var_1 + (var_2 - var_1) * hueR * 6);
            }
            else if (hueR < half)
            {
                hueR = var_2;
            }
            else if (hueR < twoThirds)
            {
                hueR = (var_1 + (var_2 - var_1) * (twoThirds - hueR) * 6);
            }
            else
            {
                hueR = var_1;
            }

            if (hueG < oneSixth)
            {
                hueG = (var_1 + (var_2 - var_1) * hueG * 6);
            }
            else if (hueG < half)
            {
                hueG = var_2;
            }
            else if (hueG < twoThirds)
            {
                hueG = (var_1 + (var_2 - var_1) * (twoThirds - hueG) * 6);
            }
            else
            {
                hueG = var_1;
            }

            if (hueB < oneSixth)
            {
                hueB = (var_1 + (var_2 - var_1) * hueB * 6);
            }
            else if (hueB < half)
            {
                hueB = var_2;
            }
            else if (hueB < twoThirds)
            {
                hueB = (var_1 + (var_2 - var_1) * (twoThirds - hueB) * 6);
            }
            else
            {
                hueB = var_1;
            }

            // Convert.ToByte rounds each float to the nearest integer and throws OverflowException
            // outside 0..255, so saturation and luminance must lie within 0..1.
            return Color.FromArgb(alpha, Convert.ToByte(hueR * 255), Convert.ToByte(hueG * 255), Convert.ToByte(hueB * 255));
        }

        /// <summary>
        /// Shortcut for an opaque color from HSL components.
        /// </summary>
        public static Color ToColor(float h, float s, float l)
        {
            var hsl = new C1HslColor(h, s, l);
            return hsl.ToColor(255);
        }
    }

    /// <summary>
    /// All members are static, so the class only serves as the owner of the attached properties
    /// registered below.
    /// </summary>
    public class ClearStyleExtensions : DependencyObject
    {
        #region MouseOverBrush
        public static readonly DependencyProperty MouseOverBrushProperty =
            DependencyProperty.RegisterAttached("MouseOverBrush", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        /// <summary>
        /// The element must not be null; the result is null when the property is unset.
        /// </summary>
        public static Brush GetMouseOverBrush(FrameworkElement element)
        {
            return element.GetValue(MouseOverBrushProperty) as Brush;
        }

        /// <summary>
        /// A null element or a null brush is ignored rather than stored.
        /// </summary>
        public static void SetMouseOverBrush(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(MouseOverBrushProperty, value);
            }
        }
        #endregion

        #region PressedBrush
        public static readonly DependencyProperty PressedBrushProperty =
            DependencyProperty.RegisterAttached("PressedBrush", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        public static Brush GetPressedBrush(FrameworkElement element)
        {
            return element.GetValue(PressedBrushProperty) as Brush;
        }

        public static void SetPressedBrush(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(PressedBrushProperty, value);
            }
        }
        #endregion

        #region FocusBrush
        public static readonly DependencyProperty FocusBrushProperty =
            DependencyProperty.RegisterAttached("FocusBrush", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        public static Brush GetFocusBrush(FrameworkElement element)
        {
            return element.GetValue(FocusBrushProperty) as Brush;
        }

        public static void SetFocusBrush(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(FocusBrushProperty, value);
            }
        }
        #endregion

        #region ButtonBackground
        public static readonly DependencyProperty ButtonBackgroundProperty =
            DependencyProperty.RegisterAttached("ButtonBackground", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        public static Brush GetButtonBackground(FrameworkElement element)
        {
            return element.GetValue(ButtonBackgroundProperty) as Brush;
        }

        public static void SetButtonBackground(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(ButtonBackgroundProperty, value);
            }
        }
        #endregion

        #region ButtonForeground
        public static readonly DependencyProperty ButtonForegroundProperty =
            DependencyProperty.RegisterAttached("ButtonForeground", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        public static Brush GetButtonForeground(FrameworkElement element)
        {
            return element.GetValue(ButtonForegroundProperty) as Brush;
        }

        public static void SetButtonForeground(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(ButtonForegroundProperty, value);
            }
        }
        #endregion

        #region ButtonCornerRadius
        public static readonly DependencyProperty ButtonCornerRadiusProperty =
            DependencyProperty.RegisterAttached("ButtonCornerRadius", typeof(CornerRadius), typeof(ClearStyleExtensions), new PropertyMetadata(default(CornerRadius)));

        public static CornerRadius GetButtonCornerRadius(FrameworkElement element)
        {
            return (CornerRadius)element.GetValue(ButtonCornerRadiusProperty);
        }

        /// <summary>
        /// CornerRadius is a struct, so only the element is checked; the registered default is a
        /// zero radius.
        /// </summary>
        public static void SetButtonCornerRadius(FrameworkElement element, CornerRadius value)
        {
            if (element != null)
            {
                element.SetValue(ButtonCornerRadiusProperty, value);
            }
        }
        #endregion

        #region CaretBrush
        public static readonly DependencyProperty CaretBrushProperty =
            DependencyProperty.RegisterAttached("CaretBrush", typeof(Brush), typeof(ClearStyleExtensions), new PropertyMetadata(null));

        public static Brush GetCaretBrush(FrameworkElement element)
        {
            return element.GetValue(CaretBrushProperty) as Brush;
        }

        public static void SetCaretBrush(FrameworkElement element, Brush value)
        {
            if (element != null && value != null)
            {
                element.SetValue(CaretBrushProperty, value);
            }
        }
        #endregion

        #region CornerRadius
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ClearStyleExtensions), new PropertyMetadata(default(CornerRadius)));

        public static CornerRadius GetCornerRadius(FrameworkElement element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(FrameworkElement element, CornerRadius value)
        {
            if (element != null)
            {
                element.SetValue(CornerRadiusProperty, value);
            }
        }
        #endregion

        #region ScrollBarStyle
        /// <summary>
        /// Scrollbar style attachedproperty
        /// </summary>
        public static readonly DependencyProperty ScrollBarStyleProperty =
           DependencyProperty.RegisterAttached("ScrollBarStyle", typeof(Style), typeof(ClearStyleExtensions), new PropertyMetadata((PropertyChangedCallback)null));

        public static Style GetScrollBarStyle(FrameworkElement element)
        {
            return (Style)element.GetValue(ScrollBarStyleProperty);
        }

        /// <summary>
        /// A null style is ignored like a null brush, so it cannot reset the attached value.
        /// </summary>
        public static void SetScrollBarStyle(FrameworkElement element, Style value)
        {
            if (element != null && value != null)
            {
                element.SetValue(ScrollBarStyleProperty, value);
            }
        }
        #endregion
    }
}

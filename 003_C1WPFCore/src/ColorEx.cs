/*
 * Color helpers over WPF's Color struct: channel access and alpha replacement, hex and
 * ARGB-integer conversion, two kinds of blending, HSV and HSL conversion, and parsing of CSS-like
 * color text. TryParse is the entry point for text. For hsl forms it hands hue, saturation and
 * lightness to FromHSL, which evaluates GetColorComponent once per channel, and Parse turns the
 * parsed bytes into a Color through FromARGB. A nullable color marks "not set": IsDefaultColor
 * treats only null as default, and Cascade walks lazy sources until one yields a value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class ColorEx
    {
        internal static Color Transparent = Colors.Transparent;
        /// <summary>
        /// Returned by Cascade when no source has a value; since it is not null, IsDefaultColor
        /// does not count it as default.
        /// </summary>
        internal static Color Default = new Color();
        internal static Color LightGray = Colors.LightGray;
        internal static Color DarkGray = Colors.DarkGray;
        internal static Color White = Colors.White;
        internal static Color Black = Colors.Black;

        public static bool IsDefaultColor(Color? color)
        {
            return !color.HasValue;
        }

        /// <summary>
        /// Each function is called in order, and only until the first non-null result, so later
        /// sources are not evaluated once one answers; an empty list returns Default.
        /// </summary>
        internal static Color? Cascade(params System.Func<Color?>[] colors)
        {
            foreach (var c in colors)
            {
                var value = c();
                if (!IsDefaultColor(value)) return value;
            }

            return Default;
        }

        public static Color FromARGB(byte a, byte r, byte g, byte b)
        {
            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }

        public static void GetARGB(Color color, out byte a, out byte r, out byte g, out byte b)
        {
            a = color.A;
            r = color.R;
            g = color.G;
            b = color.B;
        }

        /// <summary>
        /// Keeps red, green and blue and replaces alpha outright, so WithAlpha(128) lowers an
        /// opaque color and raises a transparent one to the same level.
        /// </summary>
        public static Color WithAlpha(this Color color, byte a)
        {
            byte oldA, r, g, b;
            GetARGB(color, out oldA, out r, out g, out b);
            return FromARGB(a, r, g, b);
        }

        /// <summary>
        /// Each channel is written as two uppercase hex digits; without alpha the format skips
        /// argument 0, so Colors.Red gives #FFFF0000 or #FF0000.
        /// </summary>
        public static string ToHexString(this Color color, bool includeAlpha = true) {
            return String.Format(includeAlpha ? "#{0:X2}{1:X2}{2:X2}{3:X2}" : "#{1:X2}{2:X2}{3:X2}", 
                color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Mixes the two colors channel by channel, where amount 1 keeps this color and 0 gives the
        /// background; the result is opaque whatever the input alphas were.
        /// </summary>
        public static Color Blend(this Color color, Color backgroundColor, double amount)
        {
            byte A, R, G, B;
            ColorEx.GetARGB(color, out A, out R, out G, out B);

            byte PA, PR, PG, PB;
            ColorEx.GetARGB(backgroundColor, out PA, out PR, out PG, out PB);

            // Example: R 200 over PR 100 with amount 0.25 gives 50 + 75 = 125; the byte cast drops
            // any fractional part.
            byte r = (byte)(R * amount + PR * (1f - amount));
            byte g = (byte)(G * amount + PG * (1f - amount));
            byte b = (byte)(B * amount + PB * (1f - amount));

            return FromARGB(255, r, g, b);

        }

        /// <summary>
        /// Composites this color over the background by alpha; a null or fully transparent
        /// background returns this color, and a fully transparent foreground returns the
        /// background.
        /// </summary>
        public static Color BlendWithAlpha(this Color color, Color? backgroundColor)
        {
            if (!backgroundColor.HasValue)
            {
                return color;
            }

            var back = backgroundColor.Value;

            if (color.A == 0)
            {
                return back;
            }

            if (back.A == 0)
            {
                return color;
            }

            byte A, R, G, B;
            GetARGB(color, out A, out R, out G, out B);

            byte PA, PR, PG, PB;
            GetARGB(back, out PA, out PR, out PG, out PB);

            double fA = A / 255d;
            double fPA = PA / 255d;
            // An opaque background gives an opaque result, with each channel moved from the
            // background toward this color by fA. Example: A 51, R 255, G 0, B 0 over opaque white
            // has fA 0.2, so red stays 255 and green and blue become 0.2 × (0 − 255) + 255 = 204.
            if (fA < 1 && fPA == 1)
            {
                double r = fA * (R - PR) + PR;
                double g = fA * (G - PG) + PG;
                double b = fA * (B - PB) + PB;
                return FromARGB(255, (byte)Math.Round(r), (byte)Math.Round(g), (byte)Math.Round(b));
            }
            else if (fA < 1 && fPA < 1)
            {
                // Result alpha is fA + (1 − fA) × fPA, so layers with fA and fPA of 0.5 give 0.75,
                // or 191 after rounding; each channel adds this color weighted by fA and the
                // background weighted by bChannel.
                double aChannel = fA + (1 - fA) * fPA;
                double bChannel = (1 - fA) * fPA;
                double r = fA * R + bChannel * PR;
                double g = fA * G + bChannel * PG;
                double b = fA * B + bChannel * PB;

                return FromARGB((byte)Math.Round(aChannel * 255), (byte)Math.Round(r), (byte)Math.Round(g), (byte)Math.Round(b));
            }

            // Reached only when this color is opaque (fA is 1), so it fully covers the background.
            return color;
        }

        /// <summary>
        /// Unpacks an int laid out as 0xAARRGGBB, the reverse of ToArgb; on little-endian machines
        /// BitConverter returns the least significant byte first, so bytes[3] is alpha and bytes[0]
        /// is blue, and 0x7F00FF00 gives A 127, R 0, G 255, B 0.
        /// </summary>
        internal static Color FromArgb(this int clr)
        {
            var bytes = BitConverter.GetBytes(clr);
            return Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]);
        }

        /// <summary>
        /// Packs the channels as 0xAARRGGBB; an alpha of 128 or more sets the sign bit, so such
        /// colors give negative ints, which FromArgb unpacks back to the same channels.
        /// </summary>
        public static int ToArgb(this Color clr)
        {
            return (clr.A << 24) | (clr.R << 16) | (clr.G << 8) | clr.B;
        }

        /// <summary>
        /// Looks up resourceKey in the resource dictionary of the running Application.
        /// </summary>
        private static object GetResource(string resourceKey)
        {
            return Application.Current.Resources[resourceKey];
        }

        /// <summary>
        /// Channels are expected in 0–1, and h comes out in degrees 0–360. Black and the greys,
        /// which have no hue, give s 0 and h -1. For example, (1, 0.5, 0) gives h 30, s 1, v 1.
        /// </summary>
        public static void RGBtoHSV(float r, float g, float b, out float h, out float s, out float v)
        {
            float min, max;
            min = Math.Min(r, Math.Min(g, b));
            max = Math.Max(r, Math.Max(g, b));
            v = max;
            float delta = max - min;

            // Equal channels (black, white and the greys) have no hue and end here; for channels
            // in 0–1 this also means max is above zero whenever the division above runs.
            if (delta != 0)
            {
                s = delta / max;
            }
            else
            {
                s = 0;
                h = -1;
                return;
            }

            // Hue is first found as a position from -1 to 5 in sixths of the color wheel: around 0
            // when red is largest, offset by 2 for green and 4 for blue, then shifted by the
            // difference of the other two channels.
            if (r == max)
            {
                h = (g - b) / delta;
            }
            else if (g == max)
            {
                h = 2 + (b - r) / delta;
            }
            else
            {
                h = 4 + (r - g) / delta;
            }

            h = h * 60;
            // A red-dominant color with blue above green gives a negative hue, which is wrapped
            // into 0–360; for example (1, 0, 0.5) gives -0.5 × 60 = -30 and then 330.
            if (h < 0) h += 360;
        }

        /// <summary>
        /// Takes h in degrees and s and v in 0–1, and writes channels in 0–1, the reverse of
        /// RGBtoHSV.
        /// </summary>
        public static void HSVtoRGB(out float r, out float g, out float b, float h, float s, float v)
        {
            // With zero saturation the hue is ignored, so the -1 hue that RGBtoHSV gives greys
            // returns the grey v unchanged.
            if (s == 0)
            {
                r = g = b = v;
                return;
            }
            h /= 60;
            // i picks one of six 60-degree sectors and f is the position inside it; p, q and t are
            // the low, falling and rising channel values. Example: h 30, s 1, v 1 gives i 0, f
            // 0.5, p 0, q 0.5 and t 0.5, so case 0 returns (1, 0.5, 0).
            int i = (int)Math.Floor(h);
            float f = h - i;
            float p = v * (1 - s);
            float q = v * (1 - s * f);
            float t = v * (1 - s * (1 - f));

            switch (i)
            {
                case 0:
                    r = v;
                    g = t;
                    b = p;
                    break;

                case 1:
                    r = q;
                    g = v;
                    b = p;
                    break;

                case 2:
                    r = p;
                    g = v;
                    b = t;
                    break;

                case 3:
                    r = p;
                    g = q;
                    b = v;
                    break;

                case 4:
                    r = t;
                    g = p;
                    b = v;
                    break;

                // Covers sector 5, from 300 to 360 degrees, and any i outside 0–4.
                default:
                    r = v;
                    g = p;
                    b = q;
                    break;
            }
        }

        /// <summary>
        /// Converts HSL, with h, s and l all as fractions in 0–1, into channels in 0–1; TryParse
        /// passes hue as degrees / 360. Zero lightness stays black and zero saturation gives the
        /// grey l.
        /// </summary>
        public static void FromHSL(double h, double s, double l, out double r, out double g, out double b)
        {
            r = g = b = 0;
            if (l != 0)
            {
                if (s == 0)
                    r = g = b = l;
                else
                {
                    double temp2;
                    // temp2 is the highest channel value and temp1 the lowest, and the three
                    // channels read the same hue curve a third of a turn apart. Example: h 1/3, s
                    // 1, l 0.5 gives temp2 1 and temp1 0, so red reads at 2/3 and gets 0, green at
                    // 1/3 gets 1 and blue at 0 gets 0: pure green.
                    if (l < 0.5)
                        temp2 = l * (1.0 + s);
                    else
                        temp2 = l + s - l * s;

                    double temp1 = 2.0 * l - temp2;
                    r = GetColorComponent(temp1, temp2, h + (1.0 / 3.0));
                    g = GetColorComponent(temp1, temp2, h);
                    b = GetColorComponent(temp1, temp2, h - (1.0 / 3.0));
                }
            }
        }

        /// <summary>
        /// Evaluates the hue curve at temp3: it rises from temp1 over the first sixth, stays at
        /// temp2 up to one half, falls back to temp1 by two thirds and stays there.
        /// </summary>
        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            // One wrap brings offsets from -1/3 to 4/3 back into 0–1, which covers the ±1/3 shifts
            // that FromHSL adds to an h within 0–1.
            if (temp3 < 0.0)
                temp3 += 1.0;
            else if (temp3 > 1.0)
                temp3 -= 1.0;

            if (temp3 < 1.0 / 6.0)
                return temp1 + (temp2 - temp1) * 6.0 * temp3;
            else if (temp3 < 0.5)
                return temp2;
            else if (temp3 < 2.0 / 3.0)
                return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
            else
                return temp1;
        }

        /// <summary>
        /// Unboxes an int; null or a value of any other type, including a boxed long, gives 0.
        /// </summary>
        public static int GetIntColor(object color)
        {
            int result = 0;
            if (color is int)
            {
                result = (int)color;
            }
            return result;
        }

        /// <summary>
        /// The success flag is dropped, and TryParse zeroes every channel on failure, so unreadable
        /// text and a real #00000000 give the same Color.
        /// </summary>
        public static Color Parse(string text) {
            ColorEx.TryParse(text, out var a, out var r, out var g, out var b);
	        return ColorEx.FromARGB(a, r, g, b);
        }

        /// <summary>
        /// Only FormatException and OverflowException are caught, so a null c throws from ToLower
        /// instead of returning false.
        /// </summary>
        public static bool TryParse(string c, out byte a, out byte r, out byte g, out byte b) { 
            /* supported font-color/background-color formats:
                - #FFFFFF - hexadecimal
                - #FFF - short hexadecimal
                - #AARRGGBB - hexadecimal with alpha, opacity
                - rgb(255, 0, 0) - rgb color "brackets" format
                - rgba(255, 0, 0, 0) - rgba color "brackets" format
                - hsl(360, 100%, 100%) - hsl
                - hsla(360, 100%, 100%, 1) - hsla color "brackets" format
             */

            try
            {
                // Lower-casing makes the rgb and hsl prefixes and the hex digits case-insensitive;
                // the prefix tests require index 0, so leading spaces reject the text.
                c = c.ToLower();
                if (c.IndexOf("#") == 0) // hex definition (#RRGGBB #AARRGGBB #RGB)
                {
                    // Each short digit is doubled, so #f0a reads as ff, 00 and aa: opaque, with R
                    // 255, G 0 and B 170.
                    if (c.Length == 4) // #RGB
                    {
                        a = 255;
                        r = byte.Parse(c.Substring(1, 1) + c.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(c.Substring(2, 1) + c.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(c.Substring(3, 1) + c.Substring(3, 1), System.Globalization.NumberStyles.HexNumber);
                        return true;
                    }
                    else if (c.Length == 7) // #RRGGBB
                    {
                        a = 255;
                        r = byte.Parse(c.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(c.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(c.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
                        return true;
                    }
                    else if (c.Length == 9) //#AARRGGBB
                    {
                        // Alpha comes first here, in WPF's #AARRGGBB order, not after blue.
                        a = byte.Parse(c.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                        r = byte.Parse(c.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(c.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(c.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
                        return true;
                    }
                    // A leading # with any length other than 4, 7 or 9 is rejected here.
                    a = 0;
                    r = 0;
                    g = 0;
                    b = 0;
                    return false;
                }
                else if (c.IndexOf("rgb") == 0) // color definition (rgb, rgba)
                {
                    // Only the first opening and the first closing bracket count, and any text
                    // after the closing bracket is ignored.
                    int sbIndex = c.IndexOf('(');
                    int ebIndex = c.IndexOf(')');
                    if (sbIndex > -1 && ebIndex > -1) // rgb, rgba
                    {
                        // Empty components are dropped, and int.Parse accepts surrounding spaces,
                        // so rgb(255, 0, 0) reads as 255, 0 and 0; a decimal such as 0.5 raises
                        // FormatException and rejects the text.
                        string[] comp = c.Substring(sbIndex + 1, ebIndex - (sbIndex + 1)).Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (comp.Length > 2)
                        {
                            r = (byte)int.Parse(comp[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            g = (byte)int.Parse(comp[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            b = (byte)int.Parse(comp[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            // The rgba alpha is a whole number used directly as the byte, so
                            // rgba(255, 0, 0, 128) is half-transparent red; with no fourth
                            // component the color is opaque.
                            a = (byte)(comp.Length > 3 ? (int.Parse(comp[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) : 255);
                            return true;
                        }
                    }
                }
                else if(c.IndexOf("hsl") == 0) // hsl, hsla - https://www.w3.org/TR/css-color-3/#hsl-color
                {
                    int sbIndex = c.IndexOf('(');
                    int ebIndex = c.IndexOf(')');
                    if (sbIndex > -1 && ebIndex > -1) 
                    {
                        string[] comp = c.Substring(sbIndex + 1, ebIndex - (sbIndex + 1)).Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (comp.Length > 2) {
                            // Hue in degrees becomes a fraction of a turn, so 120 gives 1/3;
                            // saturation and lightness ending in % are divided by 100, while bare
                            // numbers pass through unscaled.
                            var h = (int.Parse(comp[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 360d;
                            double tmpS;
                            if (comp[1].EndsWith("%")) {
                                tmpS = (int.Parse(comp[1].TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 100d;
                            }
                            else {
                                tmpS = (int.Parse(comp[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            }

                            double tmpL;
                            if (comp[2].EndsWith("%")) {
                                tmpL = (int.Parse(comp[2].TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture.NumberFormat)) / 100d;
                            }
                            else {
                                tmpL = (int.Parse(comp[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            }
                            // Unlike rgba, the hsla alpha is a 0–1 fraction parsed as a double and
                            // scaled by 255, so 0.5 gives 127 after truncation.
                            a = (byte)((comp.Length > 3 ? double.Parse(comp[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat) : 1) * 255);

                            // FromHSL returns channels in 0–1, which are scaled to bytes by
                            // truncation, so hsl(120, 100%, 50%) gives R 0, G 255, B 0.
                            FromHSL(h, tmpS, tmpL, out var tmpR, out var tmpG, out var tmpB);
                            r = (byte)(tmpR * 255);
                            g = (byte)(tmpG * 255);
                            b = (byte)(tmpB * 255);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // Non-hex digits or non-integer components reject the text like any other, so
                // Parse falls back to transparent black.
            }

            // This is reached by unknown prefixes, by rgb or hsl text missing a bracket or
            // holding fewer than three components, and by malformed numbers.
            a = 0;
            r = 0;
            g = 0;
            b = 0;
            return false;
        }

        /// <summary>
        /// Each call makes a new SolidColorBrush; BrushEx uses this for its fixed brushes and its
        /// blend results.
        /// </summary>
        public static Brush ToSolidBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }
    }
}

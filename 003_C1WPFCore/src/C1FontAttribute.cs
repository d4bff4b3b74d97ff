using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Attribute of a FontSetting property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    sealed class C1FontAttribute : Attribute
    {
        #region ** Public Properties
        /// <summary>
        /// Gets or sets a value indicating use as a default font.
        /// </summary>
        public bool Default
        {
            // Defaults to false. At most one C1Font attribute is allowed per property, and
            // overriding properties do not inherit it.
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating the font prefix descriptor.
        /// </summary>
        public string Prefix
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating the font family.
        /// </summary>
        public string Family
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating the font size.
        /// </summary>
        public double Size
        {
            // Zero when the attribute usage does not set it.
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating a flag whether use bold.
        /// </summary>
        public bool IsBold
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating a flag whether use italic.
        /// </summary>
        public bool IsItalic
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating the comment text for appling to a font setting property.
        /// </summary>
        public string TextForComment
        {
            get; set;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="C1FontAttribute"/> class.
        /// </summary>
        public C1FontAttribute()
        {
            Default = false;
        }
        #endregion
    }

    /// <summary>
    /// Font Descriptor
    /// </summary>
    public class C1Font
    {
        #region ** Fields
        /// <summary>
        /// Each getter is called on every property read, so nothing is cached and the values follow
        /// their source. A NaN size means unset: Create returns NaN when no size is given, and
        /// Cascade skips any size that is not finite.
        /// </summary>
        private Func<double> _getFontSize;
        /// <summary>
        /// A null family makes FontFamily return null, which Cascade treats as unset and passes on
        /// to the next font.
        /// </summary>
        private Func<FontFamily> _getFontFamily;
        /// <summary>
        /// IsBold reads SemiBold, Bold and ExtraBold as true and any other weight as false, never
        /// null. So in Cascade the first non-null font always decides bold and italic, while size
        /// and family fall through to later fonts. Example: Cascade(Create(fontSize: 12),
        /// Create(14, "Arial", true)) gives size 12, family Arial and bold false.
        /// </summary>
        private Func<FontWeight> _getFontWeight;
        /// <summary>
        /// Create maps an isItalic of true to Italic and null or false to Normal. Oblique reads as
        /// not italic.
        /// </summary>
        private Func<FontStyle> _getFontStyle;
        #endregion

        #region ** Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="C1Font"/> class.
        /// </summary>
        public C1Font(Func<double> getFontSize, Func<FontFamily> getFontFamily, Func<FontWeight> getFontWeight, Func<FontStyle> getFontStyle)
        {
            // Every delegate must be non-null, because reading the matching property invokes it
            // directly.
            _getFontSize = getFontSize;
            _getFontFamily = getFontFamily;
            _getFontWeight = getFontWeight;
            _getFontStyle = getFontStyle;
        }
        #endregion

        #region ** Event
        /// <summary>
        /// Occurs when value is changed.
        /// </summary>
        public event EventHandler Changed;

        #endregion

        #region ** Properties
        /// <summary>
        /// Gets the value of the font size.
        /// </summary>
        public double FontSize { get { return _getFontSize(); } }
        /// <summary>
        /// Gets the value of the font family.
        /// </summary>
        public string FontFamily { get { return _getFontFamily()?.Source; } }
        /// <summary>
        /// Gets the value of the font bold.
        /// </summary>
        public bool? IsBold { get { var fw = _getFontWeight(); return fw.Equals(FontWeights.Bold) || fw.Equals(FontWeights.ExtraBold) || fw.Equals(FontWeights.SemiBold); } }
        /// <summary>
        /// Gets the value of the font italic.
        /// </summary>
        public bool? IsItalic { get { return _getFontStyle() == FontStyles.Italic; } }

        /// <summary>
        /// Gets the FontStyle.
        /// </summary>
        public FontStyle FontStyle { get { return _getFontStyle(); } }

        /// <summary>
        /// Gets the FontWeight.
        /// </summary>
        public FontWeight FontWeight { get { return _getFontWeight(); } }

        #endregion

        #region ** Internal Methods
        /// <summary>
        /// Invoke to OnChanged method.
        /// </summary>
        protected internal virtual void OnChanged()
        {
            // Raised only when OnChanged is called; reading or changing the getters' sources never
            // raises it by itself.
            if (Changed != null)
                Changed(this, new EventArgs());
        }
        #endregion

        #region ** Public Methods

        /// <summary>
        /// Create an instance of the <see cref="C1Font"/>.
        /// </summary>
        public static C1Font Create(double? fontSize = null, string fontFamily = null, bool? isBold = null, bool? isItalic = null)
            => Create(() => fontSize ?? double.NaN, () => fontFamily, () => isBold, () => isItalic);

        /// <summary>
        /// Create an instance of the <see cref="C1Font"/>.
        /// </summary>
        public static C1Font Create(Func<double> getFontSize = null, Func<string> getFontFamily = null, Func<bool?> getIsBold = null, Func<bool?> getIsItalic = null)
            => new C1Font(
                () => getFontSize?.Invoke() ?? double.NaN,
                () => { var fontFamily = getFontFamily?.Invoke(); return fontFamily != null ? new FontFamily(fontFamily) : null; },
                () => { var isBold = getIsBold?.Invoke(); return isBold == true ? FontWeights.Bold : FontWeights.Normal; },
                () => { var isItalic = getIsItalic?.Invoke(); return isItalic == true ? FontStyles.Italic : FontStyles.Normal; }
            );

        /// <summary>
        /// Create an instance of the <see cref="C1Font"/>.
        /// </summary>
        public static C1Font Cascade(params C1Font[] fonts)
            => Create(
                () => { foreach (var font in fonts) if (font != null) { var fs = font.FontSize; if (fs.IsFinite()) return fs; } return double.NaN; },
                () => { foreach (var font in fonts) if (font != null) { var ff = font.FontFamily; if (ff != null) return ff; } return null; },
                () => { foreach (var font in fonts) if (font != null) { var bold = font.IsBold; if (bold != null) return bold; } return false; },
                () => { foreach (var font in fonts) if (font != null) { var italic = font.IsItalic; if (italic != null) return italic; } return false; }
            );
        #endregion
    }
}

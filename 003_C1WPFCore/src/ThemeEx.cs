/*
 * Supplies a fixed light-theme palette as static brushes. Each public property reads a Lazy field,
 * so its factory runs once on first access and every caller then shares that same Brush instance.
 * Several values build on others: selection and cursor foreground reuse the foreground brush,
 * cursor background comes from selection background, header foreground from foreground, and
 * header, border and second backgrounds branch on IsDark.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Core
{
    static class ThemeEx
    {
        #region Public API
        public static bool IsDark => _isDark.Value;
        public static Brush BackgroundColor => _backgroundColor.Value;
        public static Brush ForegroundColor => _foregroundColor.Value;
        public static Brush AccentBackground => _accentBackgroundColor.Value;
        public static Brush AccentForeground => _accentForegroundColor.Value;
        public static Brush SelectionBackgroundColor => _selectionBackgroundColor.Value;
        public static Brush SelectionForegroundColor => _selectionForegroundColor.Value;
        public static Brush CursorBackgroundColor => _cursorBackgroundColor.Value;
        /// <summary>
        /// Has no lazy of its own and returns the foreground brush itself each time.
        /// </summary>
        public static Brush CursorForegroundColor => ForegroundColor;
        public static Brush EditorBackgroundColor => _editorBackgroundColor.Value;
        public static Brush EditorForegroundColor => _editorForegroundColor.Value;
        public static Brush HeaderBackgroundColor => _headerBackgroundColor.Value;
        public static Brush HeaderForegroundColor => _headerForegroundColor.Value;
        public static Brush BorderColor => _borderColor.Value;
        public static Brush SecondBackgroundColor => _secondBackgroundColor.Value;
        #endregion

        #region Private
        /// <summary>
        /// Always false, so every IsDark branch below takes its light color.
        /// </summary>
        private static bool GetIsDark()
        {
            return false;
        }

        private static Brush GetBackgroundColor()
        {
            return new SolidColorBrush(Colors.White);
        }

        private static Brush GetForegroundColor()
        {
            return new SolidColorBrush(Colors.Black);
        }
        
        private static Brush GetAccentBackgroundColor()
        {
            // Fixed ARGB components with alpha 255, that is fully opaque.
            return ColorEx.FromARGB(255, 212, 234, 241).ToSolidBrush();
        }

        private static Brush GetAccentForegroundColor()
        {
            return new SolidColorBrush(Colors.Black);
        }

        private static Brush GetSelectionBackgroundColor()
        {
            return ColorEx.FromARGB(255, 224, 224, 224).ToSolidBrush();
        }

        private static Brush GetSelectionForegroundColor()
        {
            // Returns the shared foreground brush object, so both properties hand out the same
            // instance.
            return ForegroundColor;
        }

        private static Brush GetCursorBackgroundColor()
        {
            // Reading SelectionBackgroundColor forces that lazy first; the chain has no cycle,
            // which matters because a Lazy whose factory reads its own Value throws
            // InvalidOperationException. 207 of 255 is about 81 percent.
            return SelectionBackgroundColor.WithAlpha(207);
        }

        private static Brush GetEditorBackgroundColor()
        {
            return new SolidColorBrush(Colors.White);
        }

        private static Brush GetEditorForegroundColor()
        {
            return new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// With IsDark false this yields the 239, 239, 243 brush.
        /// </summary>
        private static Brush GetHeaderBackgroundColor() => IsDark ? ColorEx.FromARGB(255, 21, 21, 22).ToSolidBrush() : ColorEx.FromARGB(255, 239, 239, 243).ToSolidBrush();

        private static Brush GetHeaderForegroundColor()
        {
            // Passes 153 of 255, about 60 percent, to WithAlpha on the foreground brush.
            return ForegroundColor.WithAlpha(153);
        }

        private static Brush GetBorderColor()
        {
            return IsDark ? ColorEx.FromARGB(255, 38, 38, 38).ToSolidBrush() : ColorEx.FromARGB(255, 199, 199, 204).ToSolidBrush();
        }

        private static Brush GetSecondBackgroundColor()
        {
            return IsDark ? ColorEx.FromARGB(255, 169, 169, 169).ToSolidBrush() : ColorEx.FromARGB(255, 211, 211, 211).ToSolidBrush();
        }

        /// <summary>
        /// Reads a key from the application-level resource dictionary, so it depends on
        /// Application.Current being set.
        /// </summary>
        private static object GetResource(string resourceKey)
        {
            return Application.Current.Resources[resourceKey];
        }
        #endregion

        #region Lazies
        /// <summary>
        /// Default Lazy thread safety runs each factory at most once even under concurrent first
        /// access; the fields are set at type load but no factory runs until its Value is read.
        /// </summary>
        private static Lazy<bool> _isDark = new Lazy<bool>(GetIsDark);
        private static Lazy<Brush> _backgroundColor = new Lazy<Brush>(GetBackgroundColor);
        private static Lazy<Brush> _foregroundColor = new Lazy<Brush>(GetForegroundColor);
        private static Lazy<Brush> _accentBackgroundColor = new Lazy<Brush>(GetAccentBackgroundColor);
        private static Lazy<Brush> _accentForegroundColor = new Lazy<Brush>(GetAccentForegroundColor);
        private static Lazy<Brush> _selectionBackgroundColor = new Lazy<Brush>(GetSelectionBackgroundColor);
        private static Lazy<Brush> _selectionForegroundColor = new Lazy<Brush>(GetSelectionForegroundColor);
        private static Lazy<Brush> _cursorBackgroundColor = new Lazy<Brush>(GetCursorBackgroundColor);
        private static Lazy<Brush> _editorBackgroundColor = new Lazy<Brush>(GetEditorBackgroundColor);
        private static Lazy<Brush> _editorForegroundColor = new Lazy<Brush>(GetEditorForegroundColor);
        private static Lazy<Brush> _headerBackgroundColor = new Lazy<Brush>(GetHeaderBackgroundColor);
        private static Lazy<Brush> _headerForegroundColor = new Lazy<Brush>(GetHeaderForegroundColor);
        private static Lazy<Brush> _borderColor = new Lazy<Brush>(GetBorderColor);
        private static Lazy<Brush> _secondBackgroundColor = new Lazy<Brush>(GetSecondBackgroundColor);
        #endregion
    }
}

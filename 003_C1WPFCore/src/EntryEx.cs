/*
 * Each method forwards directly to the matching TextBox property or method, with no checks or
 * conversion, so a null entry throws NullReferenceException.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class EntryEx
    {
        public static string GetText(this TextBox entry)
        {
            return entry.Text;
        }

        public static void SetText(this TextBox entry, string text)
        {
            entry.Text = text;
        }

        /// <summary>
        /// The brush is set as a local value, so it takes precedence over any Foreground set by a
        /// style.
        /// </summary>
        public static void SetForeground(this TextBox entry, Brush color)
        {
            entry.Foreground = color;
        }

        internal static void SetPadding(this TextBox entry, Thickness padding)
        {
            entry.Padding = padding;
        }

        public static void SetTextAlignment(this TextBox entry, TextAlignment textAlignment)
        {
            entry.TextAlignment = textAlignment;
        }

        public static void SelectAll(this TextBox entry)
        {
            entry.SelectAll();
        }
    }
}

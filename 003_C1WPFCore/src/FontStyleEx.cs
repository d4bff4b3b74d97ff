/*
 * Exposes WPF's Normal and Italic font styles as static properties.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal class FontStyleEx
    {
        public static FontStyle Normal => FontStyles.Normal;

        public static FontStyle Italic => FontStyles.Italic;
    }
}

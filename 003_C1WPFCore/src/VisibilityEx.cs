/*
 * Converts between bool and Visibility: true maps to Visible and false to Collapsed; converting
 * back, only Visible gives true, so Hidden gives false.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class VisibilityEx
    {
        public static Visibility ToVisibility(this bool b)
        {
            return b ? Visibility.Visible : Visibility.Collapsed;
        }

        public static bool ToBool(this Visibility v)
        {
            return v == Visibility.Visible ? true : false;
        }
    }
}

/*
 * Forwards text checks, reads and writes to the WPF Clipboard class, which works on the system
 * clipboard.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class ClipboardEx
    {
        public static bool HasText()
        {
            return Clipboard.ContainsText();
        }

        public static string GetText()
        {
            return Clipboard.GetText();
        }

        public static void SetText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}

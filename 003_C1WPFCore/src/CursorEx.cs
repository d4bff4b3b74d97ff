/*
 * Exposes the resize and arrow cursors as settable properties, and reads or sets
 * Mouse.OverrideCursor, which applies across the whole application; setting null removes the
 * override.
 */
using System.Windows;
using System.Windows.Input;

namespace C1.WPF.Core
{
    internal static class CursorEx
    {
        public static Cursor SizeWestEast { get; internal set; } = Cursors.SizeWE;
        public static Cursor SizeNorthSouth { get; internal set; } = Cursors.SizeNS;
        public static Cursor Arrow { get; internal set; } = Cursors.Arrow;


        internal static Cursor GetCursor()
        {
            return Mouse.OverrideCursor;
        }

        internal static void SetCursor(Cursor cursor)
        {
            Mouse.OverrideCursor = cursor;
        }
    }
}

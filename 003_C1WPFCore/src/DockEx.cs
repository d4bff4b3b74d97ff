/*
 * Extension helpers that map a Dock side to an Orientation and to the opposite side.
 */
using System;
using System.Windows.Controls;

namespace C1.WPF.Core
{
    internal static class DockEx
    {
        public static Orientation GetOrientation(this Dock dock)
        {
            switch (dock)
            {
                case Dock.Left:
                case Dock.Right:
                    // Left and Right docking place items side by side, so they map to Horizontal;
                    // Top and Bottom map to Vertical.
                    return Orientation.Horizontal;
                case Dock.Top:
                case Dock.Bottom:
                    return Orientation.Vertical;
            }

            // Reached only for a value outside the four defined sides, such as an out-of-range
            // integer cast to Dock.
            throw new ArgumentException();
        }

        public static Dock GetOpposite(this Dock dock)
        {
            switch (dock)
            {
                case Dock.Left:
                    return Dock.Right;
                case Dock.Top:
                    return Dock.Bottom;
                case Dock.Right:
                    return Dock.Left;
                case Dock.Bottom:
                    return Dock.Top;
            }

            // Same rule as GetOrientation: any value other than the four sides throws.
            throw new ArgumentException();
        }
    }
}

/*
 * Flips an Orientation: Horizontal becomes Vertical, and any other value becomes Horizontal.
 */
using System.Windows.Controls;

namespace C1.WPF.Core
{
    internal static class OrientationEx
    {
        internal static Orientation Opposite(this Orientation value)
        {
            return value == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        }
    }
}

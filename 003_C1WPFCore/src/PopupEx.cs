/*
 * Makes an open Popup recompute its placement by calling WPF's non-public Popup.UpdatePosition
 * method through reflection.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.WPF.Core
{
    internal static class PopupEx
    {
        private static MethodInfo UpdatePositionMethod = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.NonPublic | BindingFlags.Instance);
        public static void UpdatePosition(this Popup popup)
        {
            // A null popup or a closed one skips the call.
            if (popup?.IsOpen == true)
                UpdatePositionMethod.Invoke(popup, null);
        }
    }
}

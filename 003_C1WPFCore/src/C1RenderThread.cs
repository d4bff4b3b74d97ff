/*
 * Forwards subscriptions of the static Rendering event to WPF's CompositionTarget.Rendering, which
 * fires once per frame before rendering.
 */
using System;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal class C1RenderThread
    {
        public static event EventHandler Rendering
        {
            add
            {
                CompositionTarget.Rendering += value;
            }
            remove
            {
                CompositionTarget.Rendering -= value;
            }
        }
    }
}

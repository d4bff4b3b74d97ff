/*
 * Finds the panel that lays out an ItemsControl's item containers. It first tries the visual
 * parent of the first generated container, then searches the control's template for an
 * ItemsPresenter, and returns null when neither route finds one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class ItemsControlEx
    {
        public static Panel GetItemsHost(this ItemsControl control, bool useFirstChildContainer = true)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));

            if (useFirstChildContainer)
            {
                // ContainerFromIndex gives null while container 0 is not generated, for example
                // before layout or with no items, so the search falls through.
                var firstChildContainer = control.ItemContainerGenerator.ContainerFromIndex(0);
                if (firstChildContainer != null)
                {
                    return VisualTreeHelper.GetParent(firstChildContainer) as Panel;
                }
            }

            var firstChildPresentation = control.GetChildren(true, true).OfType<FrameworkElement>().FirstOrDefault();
            if (firstChildPresentation != null)
            {
                var itemPresenter = firstChildPresentation.GetChildren(true, true).OfType<ItemsPresenter>().FirstOrDefault();
                if (itemPresenter != null && VisualTreeHelper.GetChildrenCount(itemPresenter) > 0)
                {
                    // The host is the ItemsPresenter's first visual child; a child that is not a
                    // Panel gives null.
                    return VisualTreeHelper.GetChild(itemPresenter, 0) as Panel;
                }
            }
            return null;
        }
    }
}

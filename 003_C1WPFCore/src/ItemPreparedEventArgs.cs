using System;
using System.Windows;

namespace C1.WPF.Core
{
    /// <summary>
    /// Provides information about the element/item that has been prepared for a hierarchical presenter.
    /// </summary>
    public class ItemPreparedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the item's element.
        /// </summary>
        public DependencyObject Element { get; set; }

        /// <summary>
        /// Gets or sets the item associated with the element.
        /// </summary>
        public object Item { get; set; }
    }
}

using System.Windows;
using System.Windows.Data;

namespace C1.WPF.Core
{
    /// <summary>
    /// An item template that also says where an item's children come from and how they look;
    /// C1HierarchicalPresenter applies both to the presenter it makes for the item.
    /// </summary>
    public class C1HierarchicalDataTemplate : DataTemplate
    {
        /// <summary>
        /// Gets or sets the binding to the item's children.
        /// </summary>
        public BindingBase ItemsSource { get; set; }

        /// <summary>
        /// Gets or sets the template of the children.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }
    }
}

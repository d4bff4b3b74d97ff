namespace C1.WPF.Core
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Style selector allows you to select a Style from resource for control.
    /// </summary>
    public class C1StyleSelector : StyleSelector
    {
        /// <summary>
        /// Gets or sets resource of Style
        /// </summary>
        public virtual ResourceDictionary Resources { get; set; }
    }
}

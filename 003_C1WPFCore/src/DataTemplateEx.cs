/*
 * Each call builds a new instance of the template's content tree; the generic form returns null
 * when the root is not a T.
 */
using System.Windows;

namespace C1.WPF.Core
{
    internal static class DataTemplateEx
    {
        public static DependencyObject CreateContent(this DataTemplate dataTemplate)
        {
            return dataTemplate.LoadContent();
        }

        public static T CreateContent<T>(this DataTemplate dataTemplate)
            where T : DependencyObject
        {
            return dataTemplate.LoadContent() as T;
        }
    }
}

using System.Windows.Markup;

// The XAML namespace that the program's views declare as xmlns:c1.
[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.Core")]

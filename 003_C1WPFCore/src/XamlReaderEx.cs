/*
 * Loads a XAML string through an XmlReader and casts the root object to T; a root of any other
 * type throws InvalidCastException.
 */
using System.IO;
using System.Windows.Markup;
using System.Xml;
using SmartAssembly.Attributes;

namespace C1.WPF.Core
{
    [DoNotObfuscateType]
    internal static class XamlReaderEx
    {
        internal static T Parse<T>(string strXaml) where T: class
        {
            return (T)XamlReader.Load(XmlReader.Create(new StringReader(strXaml)));
        }
    }
}

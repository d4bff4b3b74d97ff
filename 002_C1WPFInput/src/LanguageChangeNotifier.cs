/*
 * Calls a callback with the culture implied by a FrameworkElement's Language property: once at
 * construction, again each time the element loads, and whenever the bound Language value changes.
 * A OneWay binding copies Language into a private dependency property, and that property's change
 * handler runs the callback. The same culture may therefore be reported more than once.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace C1.WPF.Input
{
    internal class LanguageChangeNotifier : DependencyObject
    {
        private readonly FrameworkElement _element;
        private readonly Action<CultureInfo> _changeCallBack;
        private readonly Binding _langBind;

        public LanguageChangeNotifier(FrameworkElement element, Action<CultureInfo> changeCallBack)
        {
            _element = element;
            _changeCallBack = changeCallBack;
            _langBind = new Binding
            {
                Source = _element,
                Path = new PropertyPath("Language"),
                Mode = BindingMode.OneWay,
            };
            // Setting the binding can already raise the sink's change handler, so the callback
            // field must be assigned before this line.
            BindingOperations.SetBinding(this, LanguageSinkProperty, _langBind);
            _element.Loaded += (s, e) => OnLanguageChanged();
            OnLanguageChanged();
        }
        /// <summary>
        /// Its default is the current culture's language, read when the type is initialized, so a
        /// bound value equal to it raises no change.
        /// </summary>
        private static readonly DependencyProperty LanguageSinkProperty = DependencyProperty.Register(
            "LanguageSink",
            typeof(System.Windows.Markup.XmlLanguage),
            typeof(LanguageChangeNotifier),
            new PropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name), OnLanguageSinkChanged));

        private static void OnLanguageSinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LanguageChangeNotifier)d).OnLanguageChanged();
        }

        internal virtual void OnLanguageChanged()
        {
            _changeCallBack(GetCulture());
        }

        public CultureInfo GetCulture()
        {
            // Without an element or a Language value, the current culture is returned.
            var culture = CultureInfo.CurrentCulture;
            if (_element != null)
            {
                var language = (System.Windows.Markup.XmlLanguage)_element.GetValue(FrameworkElement.LanguageProperty);
                if (language != null)
                    try
                    {
                        culture = language.GetSpecificCulture();
                    }
                    catch (InvalidOperationException)
                    {
                        //GetSpecificCulture throws an InvalidOperationException if the XmlLanguage
                        //does not have a corresponding CultureInfo.
                        culture = new CultureInfo("en-US", false);
                    }
            }
            return culture;
        }
    }
}

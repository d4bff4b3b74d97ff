using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using Windows = global::System.Windows;
using Controls = global::System.Windows.Controls;
using Documents = global::System.Windows.Documents;
using Media = global::System.Windows.Media;
using C1.Util.Licensing;
using C1.WPF.Core;

namespace C1.WPF.Input
{
    /// <summary>
    /// Represents a button control that displays a hyperlink.
    /// </summary> 
    public class C1HyperlinkButton
        : Button
    {
        #region Dependency properties
        internal static readonly DependencyProperty ForegroundInternalProperty =
            DependencyProperty.Register("ForegroundInternal", typeof(Media.Brush), typeof(C1HyperlinkButton),
                new PropertyMetadata(delegate(DependencyObject d, DependencyPropertyChangedEventArgs args)
                { (d as C1HyperlinkButton).UpdateForeground(); }));

        /// <summary>
        /// The DependencyProperty for the <see cref="NavigateUri"/> property.
        /// </summary>
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(C1HyperlinkButton), new UIPropertyMetadata(null));

        /// <summary>
        /// The DependencyProperty for the <see cref="TargetName"/> property.
        /// Specifies the name of the content frame or window in which the target URI content should be displayed. 
        /// </summary>
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(C1HyperlinkButton), new UIPropertyMetadata(""));
        #endregion
        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="C1HyperlinkButton"/> class.
        /// </summary>
        public C1HyperlinkButton()
        {
            DefaultStyleKey = typeof(C1HyperlinkButton);

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                IsEnabledChanged += OnIsEnabledChanged;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Build the visual tree for the <see cref="C1HyperlinkButton"/> control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            string errors = "";

            _elementHyperlink = GetTemplateChild<Documents.Hyperlink>(HyperlinkElementName, true, ref errors);
            if (_elementHyperlink != null)
            {
                InitializeHyperlinkPart();
            }

            if (!string.IsNullOrEmpty(errors))
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "Template cannot be applied to C1HyperlinkButton.\nDetails: {0}", errors));
                }
            }
        }
        #endregion

        #region Hyperlink
        internal Documents.Hyperlink _elementHyperlink;

        internal const string HyperlinkElementName = "Hyperlink";

        private void InitializeHyperlinkPart()
        {
            _elementHyperlink.SetBinding(Documents.Hyperlink.NavigateUriProperty, BindingEx.From(new Binding(), this, x => x.NavigateUri, null));
            _elementHyperlink.SetBinding(Documents.Hyperlink.TargetNameProperty, BindingEx.From(new Binding(), this, x => x.TargetName, null));
            _elementHyperlink.SetBinding(Documents.Hyperlink.IsEnabledProperty, BindingEx.From(new Binding(), this, x => x.IsEnabled, null));
            SetBinding(ForegroundInternalProperty, BindingEx.From(new Binding(), this, x => x.Foreground, null));
            UpdateForeground();

            if (!System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
            {
                _elementHyperlink.RequestNavigate += (s, e) =>
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(e.Uri.OriginalString) { UseShellExecute = true });
                        e.Handled = true;
                    }
                    catch
                    { }
                };
            }
            _elementHyperlink.Click += (s, e) =>
            {
                OnClick();
                e.Handled = true;
            };
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateForeground();
        }

        private void UpdateForeground()
        {
            if (_elementHyperlink != null)
            {
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    if (IsEnabled)
                    {
                        _elementHyperlink.Foreground = Foreground;
                    }
                    else
                    {
                        _elementHyperlink.ClearValue(ForegroundProperty);
                    }
                }
#if !SILVERLIGHT
                else
                {
                    if (_elementHyperlink != null && Foreground != null)
                    {
                        Style s = XamlReaderEx.Parse<Style>(
                            "<Style xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
                                   "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" " +
                                   "TargetType=\"Hyperlink\" BasedOn=\"{StaticResource {x:Type Hyperlink}}\"> " +
                            "</Style>");
                        // The brush object is set, since only a solid color brush has a markup
                        // form; a copy, since the style freezes its setter values.
                        s.Setters.Add(new Setter(Documents.TextElement.ForegroundProperty, Foreground.CloneCurrentValue()));
                        _elementHyperlink.Style = s;
                    }
                }
#endif
            }
        }

        /// <summary>
        /// Gets or sets a value that represents the URI to navigate to when this <see cref="C1HyperlinkButton"/> is clicked.
        /// </summary>
        public Uri NavigateUri
        {
            get
            {
                return (Uri)GetValue(NavigateUriProperty);
            }
            set
            {
                SetValue(NavigateUriProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that represents the name of the target window or <see cref="Windows::Controls.Frame"/> into which to load the content of NavigateUri.
        /// </summary>
        public string TargetName
        {
            get
            {
                return (string)GetValue(TargetNameProperty);
            }
            set
            {
                SetValue(TargetNameProperty, value);
            }
        }
        #endregion Hyperlink

        #region Helper methods
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            var item = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, item, required, ref errors);
            return item as T;
        }

#endregion
    }
}

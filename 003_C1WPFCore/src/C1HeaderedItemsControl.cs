/*
 * Hosts items in C1HeaderedContentControl containers: an item that already is one serves as its
 * own container, and any other item gets a new one whose header shows the item. Each new
 * container's Style is bound to this control's ItemContainerStyle. Its header template comes from
 * HeaderTemplateSelector when that is set, else from HeaderTemplate.
 * PrepareContainerForItemOverride and ClearContainerForItemOverride work as a pair, the second
 * resetting the header values the first set. OnApplyTemplate runs the inherited C1ItemsControl
 * template step before marking this control loaded.
 */
#region Using directives
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
#endregion

namespace C1.WPF.Core
{
    public class C1HeaderedItemsControl : C1ItemsControl
    {
        #region ** fields

        /// <summary>
        /// Declared with new, so it hides C1ItemsControl's field of the same name; the base
        /// OnApplyTemplate sets its own copy and this class's override sets this one.
        /// </summary>
        internal new bool _isLoaded;

        public static readonly DependencyProperty HeaderTemplateProperty;
        public static readonly DependencyProperty HeaderTemplateSelectorProperty;

        #endregion

        #region ** constructor and initializer

        static C1HeaderedItemsControl()
        {
            HeaderTemplateProperty = DependencyPropertyEx.Register<C1HeaderedItemsControl, DataTemplate>(nameof(HeaderTemplate), null,
                (c, o, n) => c.OnHeaderTemplatePropertyChanged(o, n));
            HeaderTemplateSelectorProperty = DependencyPropertyEx.Register<C1HeaderedItemsControl, DataTemplateSelector>(nameof(HeaderTemplateSelector), null,
                (c, o, n) => c.OnHeaderTemplateSelectorPropertyChanged(o, n));
            // Points the default style lookup at this type, so a C1HeaderedItemsControl takes its
            // own theme style rather than the C1ItemsControl one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1HeaderedItemsControl), new FrameworkPropertyMetadata(typeof(C1HeaderedItemsControl)));
        }

        public C1HeaderedItemsControl()
        {
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1HeaderedItemsControl), this);
        }

        #endregion

        #region ** properties

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Takes no action: the template is read only when a container is prepared, so a new value
        /// reaches only containers prepared after the change.
        /// </summary>
        private void OnHeaderTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue)
        {
        }

        public DataTemplateSelector HeaderTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(HeaderTemplateSelectorProperty); }
            set { SetValue(HeaderTemplateSelectorProperty, value); }
        }

        private void OnHeaderTemplateSelectorPropertyChanged(DataTemplateSelector oldValue, DataTemplateSelector newValue)
        {
        }

        #endregion

        #region ** Overrides
        /// <summary>
        /// Called when the template's tree is generated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
            }

            string errMsg = string.Empty;

            //  apply
            base.OnApplyTemplate();

            _isLoaded = true;

            if (!string.IsNullOrEmpty(errMsg))
            {
                _isLoaded = false;

                // no template at all?
                if (Template == null)
                {
                    return;
                }

                // throw or hope for the best?
                if (!ViewEx.IsDesignTime(this))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1HeaderedItemsControl.\nDetails: {0}", errMsg));
                }
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Only a C1HeaderedContentControl counts as its own container; any other item, UI
            // elements included, is wrapped.
            return item is C1HeaderedContentControl;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            var container = new C1HeaderedContentControl();
            // A binding rather than a copied value, so a later change to ItemContainerStyle
            // restyles containers already generated.
            container.SetBinding(FrameworkElement.StyleProperty, new Binding().From<C1HeaderedItemsControl>(this, x => x.ItemContainerStyle));
            return container;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Element and item are the same object when the item is its own container; its own
            // header settings are then left alone, and the base preparation is skipped too.
            if (element != item)
            {
                base.PrepareContainerForItemOverride(element, item);
                var container = element as C1HeaderedContentControl;
                if (container != null)
                {
                    // The selector wins whenever it is set, even if it returns null for this item;
                    // HeaderTemplate is not used as a fallback.
                    var template = HeaderTemplateSelector != null ? HeaderTemplateSelector.SelectTemplate(item, element) : HeaderTemplate;
                    container.HeaderTemplate = template;
                    // Non-element items become the header; a UIElement item gets no header from
                    // here.
                    if (!(item is UIElement))
                    {
                        container.Header = item;
                    }
                }
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (element != item)
            {
                base.ClearContainerForItemOverride(element, item);
                var container = element as C1HeaderedContentControl;
                if (container != null)
                {
                    container.HeaderTemplate = null;
                    // Mirrors the preparation: the header is cleared only for items that were put
                    // into it, so the container keeps no reference to a data item.
                    if (!(item is UIElement))
                    {
                        container.Header = null;
                    }
                }
            }
        }

        #endregion
    }
}

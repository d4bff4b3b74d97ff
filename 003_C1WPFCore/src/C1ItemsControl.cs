/*
 * Base items control that wraps each item in a plain ContentControl, unless ItemsControl's default
 * rule treats the item, a UIElement, as its own container. The container's Style is bound to
 * ItemContainerStyle and its content is the item. Its ContentTemplate comes from
 * ItemTemplateSelector when that is set, else from this class's own ItemTemplate property.
 * Clearing a container undoes the template and content set during preparation.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
#endregion

namespace C1.WPF.Core
{
    [LicenseProvider()]
    public class C1ItemsControl : ItemsControl, IDependencyObject
    {
        #region ** fields

        internal bool _isLoaded;

        /// <summary>
        /// Hides ItemsControl.ItemTemplateProperty with a separate property; values set through a
        /// C1ItemsControl reference land here and are what container preparation reads, while the
        /// inherited ItemsControl.ItemTemplate is a different property.
        /// </summary>
        public new static readonly DependencyProperty ItemTemplateProperty;

        #endregion

        #region ** constructor and initializer

        static C1ItemsControl()
        {
            ItemTemplateProperty = DependencyPropertyEx.Register<C1ItemsControl, DataTemplate>(nameof(ItemTemplate), null,
                (c, o, n) => c.OnItemTemplatePropertyChanged(o, n));
            // Lets WPF find a default style keyed by this type rather than by ItemsControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1ItemsControl), new FrameworkPropertyMetadata(typeof(C1ItemsControl)));
        }

        public C1ItemsControl()
        {         
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1ItemsControl), this);
        }

        private void InitializeUI()
        {
        }

        #endregion

        #region ** properties

        public new DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private void OnItemTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue)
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
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1ItemsControl.\nDetails: {0}", errMsg));
                }
            }
            else
            {
                InitializeUI();
            }
        }

        #endregion

        protected override DependencyObject GetContainerForItemOverride()
        {
            var cc = new ContentControl();
            // Bound, not copied, so changing ItemContainerStyle later restyles existing
            // containers.
            cc.SetBinding(FrameworkElement.StyleProperty, new Binding().From<C1ItemsControl>(this, x => x.ItemContainerStyle));
            return cc;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Same object means the item is its own container, so nothing is set on it.
            if(element != item)
            {
                var cc = element as ContentControl;
                // A set selector wins even if it returns null for this item; ItemTemplate is then
                // not consulted.
                var template = ItemTemplateSelector != null ? ItemTemplateSelector.SelectTemplate(item, element) : ItemTemplate;
                cc.ContentTemplate = template;
                cc.Content = item;
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Clearing both values drops the container's reference to the item.
            if (element != item)
            {
                (element as ContentControl).ContentTemplate = null;
                (element as ContentControl).Content = null;
            }
        }
    }
}

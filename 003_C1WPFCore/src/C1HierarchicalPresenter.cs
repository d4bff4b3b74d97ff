using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace C1.WPF.Core
{
    /// <summary>
    /// Encapsulates any UI content in a manner where it can be arbitrarily nested inside a parent.
    /// </summary>
    [TemplatePart(Name = HeaderPresenterElementName, Type = typeof(ContentPresenter))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class C1HierarchicalPresenter : ItemsControl
    {
        #region events

        /// <summary>
        /// Occurs when an an item has been prepared.
        /// </summary>
        public event EventHandler<ItemPreparedEventArgs> ItemPrepared;

        /// <summary>
        /// Occurs when an item has been prepared.
        /// </summary>
        /// <param name="e">The event arguments of the event.</param>
        protected internal virtual void OnItemPrepared(ItemPreparedEventArgs e)
        {
            // The null check covers the case where no handler is attached; the event is raised
            // with this presenter as sender.
            if (ItemPrepared != null)
                ItemPrepared(this, e);
        }

        /// <summary>
        /// Occurs when an item has been cleared.
        /// </summary>
        public event EventHandler<ItemPreparedEventArgs> ItemCleared;

        /// <summary>
        /// Occurs when an item has been cleared.
        /// </summary>
        /// <param name="e">The event arguments of the event.</param>
        protected internal virtual void OnItemCleared(ItemPreparedEventArgs e)
        {
            // Raised after the base class has cleared the container, so handlers see the container
            // already released by the base logic.
            if (ItemCleared != null)
                ItemCleared(this, e);
        }

        #endregion events

        #region public

        /// <summary>
        /// Cached on first lookup through the parent chain; stays null for a presenter with no
        /// parent and no explicit root.
        /// </summary>
        private C1HierarchicalPresenter _rootPresenter;

        private TypeConverter _itemConverter;

        #region public properties

        /// <summary>
        /// Gets or sets the custom type converter.
        /// </summary>
        public TypeConverter ItemConverter
        {
            // When no converter was assigned, a new default converter is returned on each read
            // rather than cached, so two reads give different instances.
            internal get
            {
                if (_itemConverter == null)
                    return new C1HierarchicalPresenterConverter();

                return _itemConverter;
            }
            set
            {
                _itemConverter = value;
            }
        }

        /// <summary>
        /// Gets collection that contains items on the parent level.
        /// </summary>
        public IList ParentCollection
        {
            get
            {
                // A presenter without a parent gets a fresh, empty item collection from a
                // throwaway ItemsControl, so changes made to it are lost.
                return ParentPresenter != null
                    ? ParentPresenter.Items
                    : new ItemsControl().Items;
            }
        }

        /// <summary>
        /// Gets the items source of the parent presenter.
        /// </summary>
        public IEnumerable ParentItemsSource
        {
            get
            {
                return ParentPresenter != null
                    ? ParentPresenter.ItemsSource
                    : null;
            }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Determines whether a specified hierarchical presenter is included in the current presenter.
        /// </summary>
        /// <param name="descendant">The presenter to check.</param>
        /// <returns>True if the specified presenter is a child of the current presenter. False otherwise.</returns>
        public bool IsAncestorOf(C1HierarchicalPresenter descendant)
        {
            // Only walks upward from the descendant, so the call costs the depth of the
            // descendant, not the size of this subtree. A null descendant throws.
            return descendant.GetParents(false).ToList().Contains(this);
        }

        /// <summary>
        /// Initializes this presenter (item) by finding it's parent (and recursively other ancestors) presenter and 
        /// setting up the relationships to other presenters in it's hierarchy.
        /// </summary>
        /// <param name="rootPresenter">The root presenter of the hierarchy.</param>
        public void InitializeItem(C1HierarchicalPresenter rootPresenter)
        {
            // Starts the search at the root with no parent; every presenter on the path from the
            // root down to this one gets its parent and root links set, and the search stops once
            // this presenter is reached.
            InitializeBranch(rootPresenter, null, this, rootPresenter);
        }

        /// <summary>
        /// Returns a list of containers of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of containers this method returns.</typeparam>
        /// <returns></returns>
        public IList<T> ToList<T>() where T : C1HierarchicalPresenter
        {
            IList<T> list = new List<T>();
            // Fills the list depth-first in pre-order: each container comes before its own
            // descendants.
            ToList(list, this);
            return list;
        }

        #endregion public methods

        #endregion public

        #region internal

        #region internal properties

        /// <summary>
        /// Gets the item's parent presenter.
        /// </summary>
        internal C1HierarchicalPresenter ParentPresenter { get; set; }

        /// <summary>
        /// Gets the root presenter of the hierarchy.
        /// </summary>
        internal C1HierarchicalPresenter RootPresenter
        {
            get
            {
                // Resolved lazily through the parent chain and then kept, so a presenter
                // reparented later keeps the old root unless RootPresenter is set again.
                if (_rootPresenter == null && ParentPresenter != null)
                    _rootPresenter = ParentPresenter.RootPresenter;

                return _rootPresenter;
            }

            set
            {
                _rootPresenter = value;
            }
        }

        #endregion internal properties

        #region internal methods

        internal C1HierarchicalPresenter GetContainer(object item)
        {
            // An item that is its own container is not always known to the generator yet, so
            // falling back to the item itself still yields a presenter; any other item without a
            // generated container gives null.
            return base.ItemContainerGenerator.ContainerFromItem(item) as C1HierarchicalPresenter
                ?? item as C1HierarchicalPresenter;
        }

        /// <summary>
        /// Performs the specified action on every container below the start presenter (down the hierarchy tree).
        /// </summary>
        /// <param name="action">The action to perform on each container.</param>
        /// <param name="tag">The value passed to the action.</param>
        /// <param name="startPresenter">The presenter to start from.</param>
        internal void ForEach(Action<C1HierarchicalPresenter, object> action, object tag, C1HierarchicalPresenter startPresenter)
        {
            // Visits depth-first in pre-order; the action runs on a child before its subtree, and
            // a null container is passed to the action too, but has no subtree to visit.
            foreach (var item in startPresenter.Items)
            {
                var childPresenter = startPresenter.GetContainer(item);
                action(childPresenter, tag);
                if (childPresenter != null)
                    ForEach(action, tag, childPresenter);
            }
        }

        internal object First(Func<C1HierarchicalPresenter, object, bool> criteria, object tag, C1HierarchicalPresenter startPresenter)
        {
            object result = null;
            // Depth-first search returning the first match in pre-order; a matching child wins
            // over anything in its subtree, and later siblings are skipped once a result is found.
            foreach (var item in startPresenter.Items)
            {
                var childPresenter = startPresenter.GetContainer(item);
                if (criteria(childPresenter, tag))
                {
                    result = childPresenter;
                }
                else if (childPresenter != null)
                {
                    // An item with no generated container yet has no subtree to search.
                    result = First(criteria, tag, childPresenter);
                }

                if (result != null)
                    break;
            }

            return result;
        }

        internal IList<C1HierarchicalPresenter> All(Func<C1HierarchicalPresenter, object, bool> criteria, object tag, C1HierarchicalPresenter startPresenter)
        {
            // Unlike First, keeps walking into a matching child's subtree, so nested matches are
            // all collected in pre-order.
            var matchingItems = new List<C1HierarchicalPresenter>();
            All(matchingItems, criteria, tag, startPresenter);
            return matchingItems;
        }


        /// <summary>
        /// Sets up the root and parent presenters of the item.
        /// </summary>
        /// <param name="root">The root of the hierarchy.</param>
        /// <param name="parent">The direct parent of this item.</param>
        internal void InitializePresenter(C1HierarchicalPresenter root, C1HierarchicalPresenter parent)
        {
            this.ParentPresenter = parent;
            this.RootPresenter = root;
        }

        /// <summary>
        /// Gets containers of the parent presenter.
        /// </summary>
        /// <typeparam name="T">The type of containers to return.</typeparam>
        /// <returns>Parent container list.</returns>
        internal IList<T> GetParentContainers<T>()
        {
            // With no parent there are no sibling containers, so an empty list is returned instead
            // of null.
            if (ParentPresenter == null)
            {
                IList<T> list = new List<T>();
                return list;
            }

            return ParentPresenter.GetContainers<T>();
        }
        #endregion internal methods

        #endregion internal

        #region overrides

        /// <summary>
        /// Clears container for item.
        /// </summary>
        /// <param name="element">The container to clear.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Base clearing runs first so that ItemCleared handlers see the container after the
            // framework has detached it.
            base.ClearContainerForItemOverride(element, item);

            // raise the cleared event
            this.OnItemCleared(new ItemPreparedEventArgs()
            {
                Element = element,
                Item = item
            });
        }

        /// <summary>
        /// Prepares specified container for holding the item.
        /// </summary>
        /// <param name="element">The container to be used.</param>
        /// <param name="item">The item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // The order of these casts matters: C1HeaderedContentControl derives from
            // ContentControl, so it must be tested before the general ContentControl branch, which
            // would otherwise take it.
            var container = element as C1HeaderedContentControl;
            if (container != null)
            {
                PrepareHeaderedContentControlForItem(container, item);
            }
            else
            {
                var contentControl = element as ContentControl;
                if (contentControl != null)
                {
                    PrepareContentControlForItem(contentControl, item);
                }
                else
                {
                    var contentPresenter = element as ContentPresenter;
                    if (contentPresenter != null)
                    {
                        PrepareContentPresenterForItem(contentPresenter, item);
                    }
                    else
                    {
                        // add the items control presentation stuff
                        var presenter = element as C1HierarchicalPresenter;
                        if (presenter != null)
                        {
                            // The container prepares itself, with this presenter passed as the
                            // parent, so root and parent links and templates flow down one level.
                            presenter.PrepareHierarchicalPresenterForItem(
                                this,
                                presenter,
                                item,
                                ItemTemplate,
                                ItemTemplateSelector,
                                ItemContainerStyle,
                                ItemContainerStyleSelector);
                        }
                        else
                        {
                            // roll back to the general item prepparation
                            var itemsControl = element as ItemsControl;
                            PrepareItemsControlForItem(itemsControl, item);
                        }
                    }
                }
            }

            // A style already on the container, from the item itself or set explicitly, is kept;
            // the container style or selector is applied only when none is present.
            if (element.GetValue(FrameworkElement.StyleProperty) == null)
            {
                var style = ItemContainerStyle;
                // ItemContainerStyle takes priority; the selector is consulted only when no fixed
                // style is set.
                if (style == null && ItemContainerStyleSelector != null)
                {
                    style = ItemContainerStyleSelector.SelectStyle(item, element);
                }

                if (style != null)
                {
                    element.SetValue(FrameworkElement.StyleProperty, style);
                }
            }

            // raise the event
            this.OnItemPrepared(new ItemPreparedEventArgs()
            {
                Element = element,
                Item = item
            });
        }

        /// <summary>
        /// Determines whether specified item is it's own container.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// True if item and it's container are the same. False otherwise.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Presenters placed directly in Items are used as-is; every other item gets a new
            // presenter from GetContainerForItemOverride.
            return item is C1HierarchicalPresenter;
        }

        /// <summary>
        /// Gets the container for item override.
        /// </summary>
        /// <returns>The item container.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1HierarchicalPresenter();
        }
        #endregion overrides

        #region methods

        internal void PrepareHierarchicalPresenterForItem(C1HierarchicalPresenter parent, C1HierarchicalPresenter container,
            object item, DataTemplate itemTemplate, DataTemplateSelector itemTemplateSelector,
            Style itemContainerStyle, StyleSelector itemContainerStyleSelector)
        {
            // Root is taken from the parent's root, not from the parent itself, so every level
            // shares one root.
            this.RootPresenter = (parent != null) ? parent.RootPresenter : null;
            this.ParentPresenter = parent;

            // determine the template to use if applicable
            if (container != item && this != item)
            {
                // Header is set to the raw item unless DisplayMemberPath supplies a binding
                // instead; a template only decides how that header is drawn.
                bool displayMemberPathCase = true;
                if (itemTemplate != null)
                {
                    SetElementTemplate(itemTemplate, this);

                    // The parent's template is passed down so grandchildren use it too, unless
                    // this presenter has its own.
                    if (ItemTemplate == null)
                        ItemTemplate = itemTemplate;
                }
                else if (itemTemplateSelector != null)
                {
                    var dataTemplate = itemTemplateSelector.SelectTemplate(item, this);
                    SetElementTemplate(dataTemplate, this);

                    ItemTemplateSelector = itemTemplateSelector;
                }
                else if (!string.IsNullOrEmpty(DisplayMemberPath))
                {
                    var binding = new Binding(DisplayMemberPath);
                    SetBinding(HeaderProperty, binding);
                    displayMemberPathCase = false;
                }

                if (displayMemberPathCase)
                {
                    Header = item;
                }
            }

            if (itemContainerStyle != null)
            {
                ItemContainerStyle = itemContainerStyle;
            }

            if (itemContainerStyleSelector != null)
            {
                ItemContainerStyleSelector = itemContainerStyleSelector;
            }
        }

        private void PrepareContentPresenterForItem(ContentPresenter container, object item)
        {
            // Items that are their own containers keep their content; assigning the item to its
            // own Content would nest it in itself.
            if (container != item)
            {
                bool displayMemberPathCase = true;
                // see if we have itemtemplate set up
                if (ItemTemplate != null)
                {
                    container.ContentTemplate = ItemTemplate;
                }
                else if (ItemTemplateSelector != null)
                {
                    var template = ItemTemplateSelector.SelectTemplate(item,
                        container);
                    if (template != null)
                        container.ContentTemplate = template;
                }
                else if (!string.IsNullOrEmpty(DisplayMemberPath))
                {
                    var binding = new Binding(DisplayMemberPath);
                    container.SetBinding(ContentPresenter.ContentProperty, binding);
                    displayMemberPathCase = false;
                }

                if (displayMemberPathCase)
                {
                    container.Content = item;
                }
            }
        }

        private void PrepareContentControlForItem(ContentControl container, object item)
        {
            if (container != item)
            {
                bool displayMemberPathCase = true;

                // see if we have itemtemplate set up
                if (ItemTemplate != null)
                {
                    container.ContentTemplate = ItemTemplate;
                }
                else if (ItemTemplateSelector != null)
                {
                    var template = ItemTemplateSelector.SelectTemplate(item,
                        container);
                    if (template != null)
                        container.ContentTemplate = template;
                }
                else if (!string.IsNullOrEmpty(DisplayMemberPath))
                {
                    var binding = new Binding(DisplayMemberPath);
                    container.SetBinding(ContentControl.ContentProperty, binding);
                    displayMemberPathCase = false;
                }

                if (displayMemberPathCase)
                {
                    container.Content = item;
                }
            }
        }

        private void PrepareHeaderedContentControlForItem(C1HeaderedContentControl container, object item)
        {
            if (container != item)
            {
                // see if we have itemtemplate set up
                if (ItemTemplate != null)
                {
                    container.HeaderTemplate = ItemTemplate;
                }
                else if (ItemTemplateSelector != null)
                {
                    var template = ItemTemplateSelector.SelectTemplate(item,
                        container);
                    if (template != null)
                        container.HeaderTemplate = template;
                }

                // Existing Content and Header are kept. Header is set only for non-UI items, since
                // one UIElement cannot sit in two places of the visual tree.
                if (container.Content == null)
                    container.Content = item;

                if (!(item is UIElement) && container.Header == null)
                    container.Header = item;
            }
        }

        private void PrepareItemsControlForItem(ItemsControl container, object item)
        {
            if (container != item)
            {
                // see if we have itemtemplate set up
                if (ItemTemplate != null && container != item && this != item)
                {
                    container.ItemTemplate = ItemTemplate;
                }
            }
        }

        private void SetElementTemplate(DataTemplate template, C1HierarchicalPresenter hp)
        {
            if (template != null)
            {
                var itemTemplate = template;

                // check if this is a wrapper item template (can provide more flexibility)
                var hdt = template as C1HierarchicalDataTemplate;
                // A wrapper template can carry a child ItemsSource binding and a child template,
                // which are applied to the presenter so that its own items nest further.
                if (hdt != null)
                {
                    if (hdt.ItemsSource != null)
                    {
                        hp.SetBinding(ItemsSourceProperty, hdt.ItemsSource);
                    }

                    if (hdt.ItemTemplate != null)
                    {
                        hp.ItemTemplate = hdt.ItemTemplate;
                    }
                }

                // check if it's a hierarchical template
                var hierarchicalDataTemplate = template as HierarchicalDataTemplate;
                if (hierarchicalDataTemplate != null)
                {
                    if (hierarchicalDataTemplate.ItemsSource != null)
                    {
                        hp.SetBinding(ItemsSourceProperty, hierarchicalDataTemplate.ItemsSource);
                    }

                    if (hierarchicalDataTemplate.ItemTemplate != null)
                    {
                        hp.ItemTemplate = hierarchicalDataTemplate.ItemTemplate;
                    }
                }

                // The original template still draws the header even when it was a hierarchical
                // one.
                hp.HeaderTemplate = itemTemplate;
            }
        }

        private void All(List<C1HierarchicalPresenter> matchingItems, Func<C1HierarchicalPresenter, object, bool> criteria, object tag, C1HierarchicalPresenter startPresenter)
        {
            foreach (var item in startPresenter.Items)
            {
                var childPresenter = startPresenter.GetContainer(item);
                if (criteria(childPresenter, tag))
                {
                    matchingItems.Add(childPresenter);
                }
                if (childPresenter != null)
                    All(matchingItems, criteria, tag, childPresenter);
            }
        }

        private bool InitializeBranch(C1HierarchicalPresenter root, C1HierarchicalPresenter parent, C1HierarchicalPresenter target, C1HierarchicalPresenter current)
        {
            bool result = false;
            // The root's own links are left untouched; only presenters below it get a parent and
            // root assigned.
            if (root != current)
            {
                current.InitializePresenter(root, parent);
            }

            if (current == target)
            {
                result = true;
            }
            else
            {
                foreach (var item in current.Items)
                {
                    var childPresenter = current.GetContainer(item);
                    // An item with no generated container yet has no branch to initialize.
                    result = childPresenter != null && InitializeBranch(root, current, target, childPresenter);
                    // Stops at the first branch that contains the target, so sibling branches keep
                    // their current links.
                    if (result) break;
                }

            }

            return result;
        }

        /// <summary>
        /// One shared list is reused between calls and cleared each time, so a list returned
        /// earlier changes on the next call. It is created for the first T requested, and a later
        /// call with a different T fails the final cast.
        /// </summary>
        private IList _containers;

        private IList<T> GetContainers<T>()
        {
            if (_containers != null)
            {
                _containers.Clear();
            }
            else
            {
                _containers = new List<T>();
            }

            for (var i = 0; i < Items.Count; i++)
            {
                object container = GetContainer(Items[i]);
                if ((container != null) && (container is T))
                {
                    _containers.Add((T)container);
                }
            }
            return (IList<T>)_containers;
        }

        private IList<T> ToList<T>(IList<T> list, C1HierarchicalPresenter presenter) where T : C1HierarchicalPresenter
        {
            if (presenter != null)
            {
                for (int i = 0; i < presenter.Items.Count; i++)
                {
                    var container = presenter.GetContainer(presenter.Items[i]);
                    // Only containers of type T are added, yet any container is walked into.
                    if (container != null)
                    {
                        if (container is T typedContainer)
                            list.Add(typedContainer);
                        ToList(list, container);
                    }
                }
            }

            return list;
        }

        #endregion methods

        #region properties

        #region Header DP

        /// <summary>Identifies the Header dependency property.</summary>
        public static readonly DependencyProperty HeaderProperty = DependencyPropertyEx.Register<C1HierarchicalPresenter, object>("Header", null,
                null, (c, o, n) => c.OnHeaderPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the header content.
        /// </summary>
        public object Header
        {
            get
            {
                return GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        private void OnHeaderPropertyChanged(object oldValue, object newValue)
        {
            OnHeaderChanged(oldValue);
        }
        #endregion Header DP

        #region HeaderTemplate DP

        /// <summary>Identifies the HeaderTemplate dependency property.</summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyPropertyEx.Register<C1HierarchicalPresenter, DataTemplate>("HeaderTemplate", default(DataTemplate),
                null, (c, o, n) => c.OnHeaderTemplatePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the header content template.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get
            {
                return (DataTemplate)GetValue(HeaderTemplateProperty);
            }
            set
            {
                SetValue(HeaderTemplateProperty, value);
            }
        }

        private void OnHeaderTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue)
        {
        }

        #endregion HeaderTemplate DP

        #region IsFocused DP

        /// <summary>Identifies the IsFocused dependency property.</summary>
        public static readonly DependencyProperty IsFocusedProperty = DependencyPropertyEx.Register<C1HierarchicalPresenter, bool>("IsFocused", default(bool),
                null, (c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the is focused (fine cursor-based focus) value.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return (bool)GetValue(IsFocusedProperty);
            }
            set
            {
                SetValue(IsFocusedProperty, value);
            }
        }

        private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
        {
            ChangeVisualStateCommon(/*useTransitions:*/true);
        }
        #endregion IsFocused DP
        #endregion properties

        #region events

        private void C1Control_LostFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = false;
        }

        private void C1Control_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }

        #endregion events

        #region constructors

        static C1HierarchicalPresenter()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1HierarchicalPresenter), new FrameworkPropertyMetadata(typeof(C1HierarchicalPresenter)));
        }

        /// <summary>Initializes a new instance of the <see cref="C1HierarchicalPresenter" /> class.</summary>
        public C1HierarchicalPresenter()
        {
            Util.Licensing.LicenseHelper.Validate(typeof(C1HierarchicalPresenter), this);

            Loaded += delegate { this.ChangeVisualStateCommon(/*useTransitions:*/false); };
            IsEnabledChanged += (s, a) => ChangeVisualStateCommon(/*useTransitions:*/true);
            GotFocus += C1Control_GotFocus;
            LostFocus += C1Control_LostFocus;
        }
        #endregion constructors

        #region OnHeaderChanged DEPENDENCY

        private void InitializeUI()
        {
            if (_elementHeaderPresenter != null)
                _elementHeaderPresenter.Content = Header;
        }

        private void FinalizeUI()
        {
            if (_elementHeaderPresenter != null)
                _elementHeaderPresenter.Content = null;
        }

        private void OnHeaderChanged(object oldValue)
        {
            OnHeaderChanged();
        }

        /// <summary>Handles the OnHeaderChanged</summary>
        /// <remarks>Override this method to add additional functionality to the OnHeaderChanged.</remarks>
        protected virtual void OnHeaderChanged()
        {
            if (_elementHeaderPresenter != null)
                _elementHeaderPresenter.Content = Header;
        }
        #endregion OnHeaderChanged DEPENDENCY

        #region Templates

        internal const string HeaderPresenterElementName = "HeaderPresenter";

        internal bool _isLoaded;

        #region Change VisualStates

        internal ContentPresenter _elementHeaderPresenter;

        /// <summary>
        /// Changes the common visual state.
        /// </summary>
        /// <param name="useTransitions">Flag determining whether to use the visual state transitions</param>
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // Priority order: disabled overrides focused, which overrides mouse-over; only one
            // state in the CommonStates group is active at a time.
            if (!IsEnabled)
                VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
            else if (IsFocused)
                VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
            else if (IsMouseOver)
                VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
            else
                VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
        }

        private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
        {
            ChangeVisualStateCommon(/*useTransitions:*/true);
        }

        #endregion Change VisualStates

        #region control overrides

        /// <summary>Builds the visual tree for the <see cref="C1HierarchicalPresenter" /> control when a new template is applied.</summary>
        /// <remarks>Template-capable controls overrides the OnApplyTemplate method. 
        /// This way, you can ensure that this method is called when your project runs and the visual tree is built. 
        /// If you are unfamiliar with the OnApplyTemplate method, search MSDN for "Control.OnApplyTemplate".
        /// </remarks>
        public override void OnApplyTemplate()
        {
            // Reapplying a template first detaches the header content from the old presenter part.
            if (_isLoaded)
            {
                _isLoaded = false;
                FinalizeUI();
            }

            var errors = string.Empty; //Helper to verify references in the template

            base.OnApplyTemplate();
            _isLoaded = true;

            _elementHeaderPresenter = GetTemplateChild<ContentPresenter>(HeaderPresenterElementName, /*required:*/false, ref errors);

            // A wrong-typed template part is an error; a missing optional part leaves the string
            // empty. Without a template the method returns quietly, and at design time the error
            // is dropped instead of thrown.
            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;

                if (Template == null)
                    return;

                if (!this.IsDesignTime())
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1HierarchicalPresenter.\nDetails: {0}", errors));
            }
            else
            {
                ChangeVisualStateCommon(/*useTransitions:*/false);
                InitializeUI();
            }
        }

        private T GetTemplateChild<T>(string childName, bool required, ref string errors)
            where T : class
        {
            var o = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, o, required, ref errors);
            return o as T;
        }

        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors)
            where T : class
        {
            var o = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, o, required, ref errors);
            return o as T;
        }

        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        #endregion control overrides

        #region overrides

        /// <summary>
        /// Notification that a specified property has been changed.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs"/>
        /// that contains the information about the dependency property
        /// that has been changed.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Mouse-over has no change callback of its own here, so the visual state is refreshed
            // from the general property notification.
            if (e.Property == UIElement.IsMouseOverProperty)
                OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        #endregion
        #endregion Templates
    }
}

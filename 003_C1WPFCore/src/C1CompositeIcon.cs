using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace C1.WPF.Core
{
    /// <summary>
    /// A control that represents a symbol icon.
    /// </summary>
    [ContentProperty(nameof(Icons))]
    public class C1CompositeIcon : C1Icon, INotifyPropertyChanged
    {
        #region ** Fields

        Grid _root;

        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1CompositeIcon"/> class.
        /// </summary>
        public C1CompositeIcon()
        {
            // Subscribes before any template exists, so every add, remove or replace later
            // rebuilds the children of Root.
            InitializeModel();
        }

        private void InitializeModel()
        {
            Icons.CollectionChanged += OnIconsCollectionChanged;
            // Selects the C1CompositeIcon theme style, which has to supply the Root grid.
            DefaultStyleKey = typeof(C1CompositeIcon);
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1CompositeIcon), this);
        }

        #endregion

        #region ** Properties

        /// <summary>
        /// Gets the collection of icons to composite as a symbol icon.
        /// </summary>
        public ObservableCollection<C1Icon> Icons { get; } = new ObservableCollection<C1Icon>();

        #endregion

        #region ** Overrides

        /// <summary>
        /// Override to InitializeUI method.
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();
            // Root must be a Grid. Otherwise _root stays null and no icons are shown.
            _root = GetTemplateChild("Root") as Grid;
            // Places the icons that were added before the template was applied.
            ResetIcons();
        }

        #endregion

        #region ** Public Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public new C1CompositeIcon Clone()
        {
            var icon = new C1CompositeIcon();
            foreach (var item in Icons)
            {
                // Each child is cloned, because a WPF element can have only one visual parent.
                // Null items stay null, so positions are kept.
                icon.Icons.Add(item?.Clone());
            }
            // Of the control properties, only Foreground and Background are carried over.
            icon.Foreground = Foreground;
            icon.Background = Background;
            return icon;
        }

        #endregion

        #region ** INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke to PropertyChanged event handler.
        /// </summary>
        /// <param name="propertyName">The name of property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when none is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ** Privates

        private void OnIconsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ResetIcons();
        }

        private void ResetIcons()
        {
            if (_root != null)
            {
                // Clearing first lets every rebuild re-add all items in collection order.
                _root.ClearChildren();
                foreach (var icon in Icons)
                {
                    // Children share the same grid cell, so later icons are drawn over earlier
                    // ones.
                    _root.AddChild(icon);
                }
            }
        }

        /// <summary>
        /// Override to CloneOverride method.
        /// </summary>
        protected override C1Icon CloneOverride()
        {
            return Clone();
        }
        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
	/// <summary>
	/// Represents a combo box: an editable text over a drop-down list of <see cref="C1ComboBoxItem"/>
	/// containers. Typed text goes through C1ComboBoxItemConverterBridge and selects the item whose
	/// text it matches; choosing an item in the list selects it, shows its text and closes the list.
	/// </summary>
	[TemplatePart(Name = DropDownElementName, Type = typeof(C1DropDown))]
	[TemplatePart(Name = EditorElementName, Type = typeof(C1TextEditableContentControl))]
	public class C1ComboBox : ItemsControl
	{
		#region ** fields

		internal const string DropDownElementName = "DropDown";
		internal const string EditorElementName = "Editor";

		internal C1DropDown _elementDropDown;
		internal C1TextEditableContentControl _elementEditor;

		/// <summary>
		/// While true, text that matches no item is kept even when free text is not allowed.
		/// </summary>
		internal bool _isSettingText;

		private readonly C1ComboBoxItemConverterBridge _converter;
		private readonly C1ComboBoxCollection _selectedItems;

		/// <summary>
		/// True while one selection property is brought in line with another, so that the change
		/// is not handled twice.
		/// </summary>
		private bool _isSyncingSelection;

		/// <summary>
		/// True while a selection made by typed text is applied; the editor already holds that
		/// text, so it is not replaced.
		/// </summary>
		private bool _isCommittingText;

		/// <summary>
		/// The container whose visual content the editor shows while the list is closed.
		/// </summary>
		private C1ComboBoxItem _swappedOutItem;

		#endregion

		#region ** dependency properties

		/// <summary>
		/// Identifies the <see cref="IsEditable"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsEditableProperty = DependencyPropertyEx.Register<C1ComboBox, bool>(nameof(IsEditable), true,
			onChanged: (c, o, n) => c.UpdateIsReadOnly());

		/// <summary>
		/// Identifies the <see cref="IsTextSearchCaseSensitive"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsTextSearchCaseSensitiveProperty = DependencyPropertyEx.Register<C1ComboBox, bool>(nameof(IsTextSearchCaseSensitive), false);

		/// <summary>
		/// Identifies the <see cref="SelectedItem"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty = DependencyPropertyEx.Register<C1ComboBox, object>(nameof(SelectedItem), null,
			onChanged: (c, o, n) => c.OnSelectedItemChanged(o, n));

		/// <summary>
		/// Identifies the <see cref="SelectedIndex"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedIndexProperty = DependencyPropertyEx.Register<C1ComboBox, int>(nameof(SelectedIndex), -1,
			onChanged: (c, o, n) => c.OnSelectedIndexChanged(n));

		/// <summary>
		/// Identifies the <see cref="SelectionMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectionModeProperty = DependencyPropertyEx.Register<C1ComboBox, SelectionMode>(nameof(SelectionMode), SelectionMode.Single,
			onChanged: (c, o, n) => c.OnSelectionModeChanged(n));

		#endregion

		#region ** constructors

		static C1ComboBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1ComboBox), new FrameworkPropertyMetadata(typeof(C1ComboBox)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ComboBox"/> class.
		/// </summary>
		public C1ComboBox()
		{
			LicenseHelper.Validate(typeof(C1ComboBox), this);
			_converter = new C1ComboBoxItemConverterBridge(this);
			_selectedItems = new C1ComboBoxCollection(this);
			_selectedItems.CollectionChanged += OnSelectedItemsChanged;
		}

		#endregion

		#region ** properties and events

		/// <summary>
		/// Gets or sets whether text that matches no item can be typed.
		/// </summary>
		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether typed text must match an item's text in case as well.
		/// </summary>
		public bool IsTextSearchCaseSensitive
		{
			get { return (bool)GetValue(IsTextSearchCaseSensitiveProperty); }
			set { SetValue(IsTextSearchCaseSensitiveProperty, value); }
		}

		/// <summary>
		/// Gets or sets the selected item; in multiple selection, the first one selected.
		/// </summary>
		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		/// <summary>
		/// Gets or sets the index of the selected item in <see cref="ItemsControl.Items"/>; -1 clears the selection.
		/// </summary>
		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether one or several items can be selected.
		/// </summary>
		public SelectionMode SelectionMode
		{
			get { return (SelectionMode)GetValue(SelectionModeProperty); }
			set { SetValue(SelectionModeProperty, value); }
		}

		/// <summary>
		/// Gets the selected items; only items of the list are admitted, each once.
		/// </summary>
		public IList SelectedItems
		{
			get { return _selectedItems; }
		}

		/// <summary>
		/// Occurs when <see cref="SelectedItem"/> changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs<object>> SelectedItemChanged;

		/// <summary>
		/// Occurs when the text of the combo box is validated, as <see cref="C1TextEditableContentControl.ValidateInput"/> does.
		/// </summary>
		public event EventHandler<ValidateInputEventArgs> ValidateInput;

		#endregion

		#region ** methods

		/// <summary>
		/// Finds the next item after the selected one, wrapping round to the start, whose text
		/// satisfies match.
		/// </summary>
		/// <returns>The index of the item found, or -1.</returns>
		internal int DoCircularSearch(Func<string, bool> match)
		{
			int count = Items.Count;
			int start = SelectedIndex + 1;
			for (int n = 0; n < count; n++)
			{
				int index = (start + n) % count;
				if (match(_converter.ConvertToString(Items[index])))
					return index;
			}
			return -1;
		}

		private bool IsItemSelected(object item)
		{
			return SelectionMode == SelectionMode.Single ? Equals(item, SelectedItem) : _selectedItems.Contains(item);
		}

		private void OnSelectedItemChanged(object oldValue, object newValue)
		{
			_isSyncingSelection = true;
			try
			{
				SelectedIndex = Items.IndexOf(newValue);
				if (SelectionMode == SelectionMode.Single)
				{
					_selectedItems.Clear();
				}
				if (newValue != null && !_selectedItems.Contains(newValue))
				{
					_selectedItems.Add(newValue);
				}
			}
			finally
			{
				_isSyncingSelection = false;
			}
			UpdateContainers();
			UpdateEditor(!_isCommittingText);
			SelectedItemChanged?.Invoke(this, new PropertyChangedEventArgs<object> { OldValue = oldValue, NewValue = newValue });
		}

		private void OnSelectedIndexChanged(int newValue)
		{
			if (!_isSyncingSelection)
			{
				SelectedItem = newValue >= 0 && newValue < Items.Count ? Items[newValue] : null;
			}
		}

		/// <summary>
		/// Follows the selected items in multiple selection: the selected item stays while it is
		/// among them, and is otherwise the first of them.
		/// </summary>
		private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_isSyncingSelection)
				return;
			UpdateContainers();
			if (SelectedItem == null || !_selectedItems.Contains(SelectedItem))
			{
				SelectedItem = _selectedItems.FirstOrDefault();
			}
		}

		private void OnSelectionModeChanged(SelectionMode newValue)
		{
			if (newValue == SelectionMode.Single)
			{
				foreach (var item in _selectedItems.Where(i => !Equals(i, SelectedItem)).ToList())
				{
					_selectedItems.Remove(item);
				}
			}
		}

		private void UpdateContainers()
		{
			foreach (var item in Items)
			{
				if (ItemContainerGenerator.ContainerFromItem(item) is C1ComboBoxItem container)
				{
					container.IsSelected = IsItemSelected(item);
				}
			}
		}

		/// <summary>
		/// Shows the selected item in the editor. A visual can stand in one place only, so while
		/// the list is closed the container of a selected item whose content is a visual is
		/// swapped out, and the editor shows the visual.
		/// </summary>
		private void UpdateEditor(bool setContent)
		{
			if (_elementEditor == null)
				return;
			object content = SelectedItem is C1ComboBoxItem item ? item.Content : SelectedItem;
			var container = SelectedItem == null ? null : SelectedItem as C1ComboBoxItem ?? ItemContainerGenerator.ContainerFromItem(SelectedItem) as C1ComboBoxItem;
			var swap = content is UIElement && !_elementEditor.IsDropDownOpen ? container : null;
			if (swap != null)
				swap.SwappedOut = true;
			if (setContent)
				_elementEditor.ActualContent = content;
			_elementEditor.UpdateVisualState();
			if (_swappedOutItem != null && _swappedOutItem != swap)
				_swappedOutItem.SwappedOut = false;
			_swappedOutItem = swap;
		}

		private void UpdateIsReadOnly()
		{
			if (_elementEditor != null)
			{
				_elementEditor.IsReadOnly = !IsEditable;
				_elementEditor.UpdateIsReadOnly();
			}
		}

		/// <summary>
		/// The editor shows the selection as the list shows its items: with ItemTemplate, or
		/// else with the DisplayMemberPath value.
		/// </summary>
		private void UpdateEditorTemplate()
		{
			if (_elementEditor == null)
				return;
			DataTemplate template = ItemTemplate;
			if (template == null && !string.IsNullOrEmpty(DisplayMemberPath))
			{
				var text = new FrameworkElementFactory(typeof(TextBlock));
				text.SetBinding(TextBlock.TextProperty, new Binding(DisplayMemberPath) { StringFormat = ItemStringFormat });
				template = new DataTemplate { VisualTree = text };
			}
			_elementEditor.ContentTemplate = template;
		}

		#endregion

		#region ** event handlers

		/// <summary>
		/// Typed text selects the item whose text it is; text that matches none clears the
		/// selection and stays as typed.
		/// </summary>
		private void OnEditorEditCompleted(object sender, EventArgs e)
		{
			var item = _converter.ConvertFromStringToItem(_elementEditor.EditTextBox.Text);
			_isCommittingText = true;
			try
			{
				SelectedIndex = item == null ? -1 : Items.IndexOf(item);
			}
			finally
			{
				_isCommittingText = false;
			}
		}

		private void OnEditorValidateInput(object sender, ValidateInputEventArgs e)
		{
			ValidateInput?.Invoke(this, e);
		}

		/// <summary>
		/// While the list is open the editor keeps its text box shown.
		/// </summary>
		private void OnDropDownOpenChanged(object sender, PropertyChangedEventArgs<bool> e)
		{
			if (_elementEditor != null)
			{
				_elementEditor.IsDropDownOpen = e.NewValue;
				UpdateEditor(false);
			}
		}

		/// <summary>
		/// A click on an item selects it and closes the list; in multiple selection it adds the
		/// item to the selection or takes it out, and the list stays open.
		/// </summary>
		private void OnItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var item = ((C1ComboBoxItem)sender).Item;
			if (SelectionMode == SelectionMode.Single)
			{
				if (Equals(SelectedItem, item))
					UpdateEditor(true);
				else
					SelectedItem = item;
				if (_elementDropDown != null)
					_elementDropDown.IsDropDownOpen = false;
			}
			else if (!_selectedItems.Remove(item))
			{
				_selectedItems.Add(item);
			}
			e.Handled = true;
		}

		#endregion

		#region ** overrides

		/// <summary>
		/// Takes the editor and the drop-down from the template and joins them to the combo box.
		/// </summary>
		public override void OnApplyTemplate()
		{
			if (_elementEditor != null)
			{
				_elementEditor.EditCompleted -= OnEditorEditCompleted;
				_elementEditor.ValidateInput -= OnEditorValidateInput;
			}
			if (_elementDropDown != null)
			{
				_elementDropDown.IsDropDownOpenChanged -= OnDropDownOpenChanged;
			}
			base.OnApplyTemplate();

			string errors = string.Empty;
			_elementDropDown = GetTemplateChild(DropDownElementName) as C1DropDown;
			ApplyTemplateHelper.VerifyTemplateChild(typeof(C1DropDown), "template part", DropDownElementName, _elementDropDown, true, ref errors);
			_elementEditor = GetTemplateChild(EditorElementName) as C1TextEditableContentControl;
			ApplyTemplateHelper.VerifyTemplateChild(typeof(C1TextEditableContentControl), "template part", EditorElementName, _elementEditor, true, ref errors);
			if (!string.IsNullOrEmpty(errors))
			{
				_elementDropDown = null;
				_elementEditor = null;
				if (Template != null && !this.IsDesignTime())
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1ComboBox.\nDetails: {0}", errors));
				return;
			}

			_elementEditor.ContentConverter = _converter;
			_elementEditor.SeparateActualContent = true;
			_elementEditor.EditCompleted += OnEditorEditCompleted;
			_elementEditor.ValidateInput += OnEditorValidateInput;
			_elementDropDown.IsDropDownOpenChanged += OnDropDownOpenChanged;
			UpdateIsReadOnly();
			UpdateEditorTemplate();
			UpdateEditor(true);
		}

		/// <summary>
		/// Gives focus to the editor, so that the combo box can be typed into.
		/// </summary>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			if (e.OriginalSource == this && _elementEditor != null)
				_elementEditor.Focus();
		}

		/// <summary>
		/// Items that leave the list leave the selection too.
		/// </summary>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			foreach (var item in _selectedItems.Where(i => !Items.Contains(i)).ToList())
			{
				_selectedItems.Remove(item);
			}
			_isSyncingSelection = true;
			SelectedIndex = Items.IndexOf(SelectedItem);
			_isSyncingSelection = false;
		}

		protected override void OnItemTemplateChanged(DataTemplate oldItemTemplate, DataTemplate newItemTemplate)
		{
			base.OnItemTemplateChanged(oldItemTemplate, newItemTemplate);
			UpdateEditorTemplate();
		}

		protected override void OnDisplayMemberPathChanged(string oldDisplayMemberPath, string newDisplayMemberPath)
		{
			base.OnDisplayMemberPathChanged(oldDisplayMemberPath, newDisplayMemberPath);
			UpdateEditorTemplate();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is C1ComboBoxItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new C1ComboBoxItem();
		}

		/// <summary>
		/// Ties the container to its item and shows whether the item is selected.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			var container = (C1ComboBoxItem)element;
			container.Item = item;
			container.IsSelected = IsItemSelected(item);
			container.MouseLeftButtonUp += OnItemMouseLeftButtonUp;
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			var container = (C1ComboBoxItem)element;
			container.MouseLeftButtonUp -= OnItemMouseLeftButtonUp;
			if (container == _swappedOutItem)
			{
				container.SwappedOut = false;
				_swappedOutItem = null;
			}
			base.ClearContainerForItemOverride(element, item);
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq.Expressions;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
	/// <summary>
	/// Represents a list item in the <see cref="C1ComboBox"/> control.
	/// </summary>
	[TemplatePart(Name = "ContentPresenter", Type = typeof(ContentPresenter))]
	[TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
	[TemplateVisualState(GroupName = "CommonStates", Name = "Focused")]
	[TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
	[TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
	[TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
	[TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
	public class C1ComboBoxItem : ContentControl
	{
		/// <summary>
		/// Data object this container stands for in the combo's item list.
		/// </summary>
		internal object Item;
		private bool _swappedOut;

		internal bool _isLoaded;
		internal ContentPresenter _elementContentPresenter;

		internal const string ContentPresenterElementName = "ContentPresenter";
		#region IsSelected DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="IsSelected"/> property.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyPropertyEx.Register<C1ComboBoxItem, bool>(nameof(IsSelected), false,
			null,
			(c, o, n) => c.OnIsSelectedPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets if the item is selected.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return (bool)GetValue(IsSelectedProperty);
			}
			set
			{
				SetValue(IsSelectedProperty, value);
			}
		}

		/// <summary>
		/// Updates the owner's selection before switching the visual state, so the state reflects
		/// the settled value.
		/// </summary>
		private void OnIsSelectedPropertyChanged(bool oldValue, bool newValue)
		{
			OnIsSelectedChanged(oldValue);
			ChangeVisualStateSelection(true);
		}

		/// <summary>
		/// Keeps the parent combo's selection in step with this item; does nothing when the item is
		/// not directly parented by a C1ComboBox.
		/// </summary>
		private void OnIsSelectedChanged(bool oldValue)
		{
			var parent = Parent as C1ComboBox;
			if (parent!=null)
			{
				// In single mode, selecting makes this the selected item; deselecting clears the
				// selection only if this item was the one selected, so deselecting another item
				// leaves it intact.
				if (parent.SelectionMode == SelectionMode.Single)
				{
					if (IsSelected)
					{
						parent.SelectedItem = this;
					}
					else 
					{
						if (parent.SelectedItem == this)
							parent.SelectedIndex = -1;
					}
				}
				else
				{
					// In other modes, the Contains checks stop duplicate adds and removes of
					// absent entries when this handler runs again for the same item.
					if (IsSelected)
					{
						if (!parent.SelectedItems.Contains(this))
							parent.SelectedItems.Add(this);
					}
					else
					{
						if (parent.SelectedItems.Contains(this))
							parent.SelectedItems.Remove(this);
					}
				}
			}
		}

		#endregion

		#region IsMouseOver DependencyProperty

		/// <summary>
		/// Is called when the value of the <see cref="UIElement.IsMouseOver"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
		{
			ChangeVisualStateCommon(true);
		}

		#endregion

		#region IsFocused DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="IsFocused"/> property.
		/// </summary>
		public static readonly DependencyProperty IsFocusedProperty = DependencyPropertyEx.Register<C1ComboBoxItem, bool>(nameof(IsFocused), false,
			null,
			(c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets if item is focused.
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

		/// <summary>
		/// Is called when the value of the <see cref="IsFocused"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
		{
			ChangeVisualStateCommon(true);
		}

		#endregion

		#region SelectedBackground DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="SelectedBackgroundProperty"/> property.
		/// </summary>
		public static readonly DependencyProperty SelectedBackgroundProperty = DependencyPropertyEx.Register<C1ComboBoxItem, Brush>(nameof(SelectedBackground), null,
			null,
			(c, o, n) => c.OnSelectedBackgroundPropertyChanged(o,n));

		/// <summary>
		/// Gets or sets the brush used to paint the selected item background.
		/// </summary>
		public Brush SelectedBackground
		{
			get
			{
				return (Brush)GetValue(SelectedBackgroundProperty);
			}
			set
			{
				SetValue(SelectedBackgroundProperty, value);
			}
		}

		/// <summary>
		/// Is called when the value of the <see cref="SelectedBackgroundProperty"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnSelectedBackgroundPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		#endregion
		#region MouseOverBrush DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="MouseOverBrushProperty"/> property.
		/// </summary>
		public static readonly DependencyProperty MouseOverBrushProperty = DependencyPropertyEx.Register<C1ComboBoxItem, Brush>(nameof(MouseOverBrush), null,
			null,
			(c, o, n) => c.OnMouseOverBrushPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the brush used to paint the mouse hover background.
		/// </summary>
		public Brush MouseOverBrush
		{
			get
			{
				return (Brush)GetValue(MouseOverBrushProperty);
			}
			set
			{
				SetValue(MouseOverBrushProperty, value);
			}
		}

		/// <summary>
		/// Is called when the value of the <see cref="MouseOverBrushProperty"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		#endregion
		#region CornerRadius DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="CornerRadiusProperty"/> property.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty = DependencyPropertyEx.Register<C1ComboBoxItem, CornerRadius>(nameof(CornerRadius), new CornerRadius(),
			null,
			(c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the corner radius for item background.
		/// </summary>
		public CornerRadius CornerRadius
		{
			get
			{
				return (CornerRadius)GetValue(CornerRadiusProperty);
			}
			set
			{
				SetValue(CornerRadiusProperty, value);
			}
		}
		
		/// <summary>
		/// Is called when the value of the <see cref="CornerRadiusProperty"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
		}

		#endregion

		/// <summary>
		/// While swapped out, the presenter shows no content although Content keeps its value;
		/// setting it false restores the presenter's content.
		/// </summary>
		internal bool SwappedOut
		{
			set
			{
				_swappedOut = value;
				UpdateContentPresenter();
			}
		}

		internal void ChangeVisualStateCondition(bool isSelect, bool useTransitions)
		{
			if (isSelect)
				VisualStateManagerEx.GoToState(this, "SelectFirstOne", useTransitions);
			else
				VisualStateManagerEx.GoToState(this, "UnselectPrevious", useTransitions);
		}

		/// <summary>
		/// No-op until a template has supplied the presenter; InitializeUI calls it again once the
		/// presenter is found.
		/// </summary>
		private void UpdateContentPresenter()
		{
			if (_elementContentPresenter != null)
			{
				_elementContentPresenter.Content = _swappedOut ? null : Content;
			}
		}

		/// <summary>
		/// Is called when the value of the <see cref="ContentControl.Content"/> property changes.
		/// </summary>
		/// <param name="oldContent">The old value of the content.</param>
		/// <param name="newContent">The new value of the content.</param>
		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);

			UpdateContentPresenter();
		}

		/// <summary>
		/// Method that applies visual state for CommonStates group.
		/// </summary>
		/// <param name="useTransitions">True to use transitions when updating the visual state, false to snap directly to the new visual state.</param>
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			if (!IsEnabled)
			{
				VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
				return;
			}

			if (IsFocused)
			{
				VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
				return;
			}

			if (IsMouseOver)
			{
				VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
				return;
			}

			VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
		}

		/// <summary>
		/// Method that applies visual state for SelectionStates group.
		/// </summary>
		/// <param name="useTransitions">True to use transitions when updating the visual state, false to snap directly to the new visual state.</param>
		protected void ChangeVisualStateSelection(bool useTransitions)
		{
			// Exactly one of the two selection states is always applied.
			if (IsSelected)
			{
				VisualStateManagerEx.GoToState(this, "Selected", useTransitions);
				return;
			}

			if (!IsSelected)
			{
				VisualStateManagerEx.GoToState(this, "Unselected", useTransitions);
				return;
			}
		}

		private void C1Control_LostFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = false;
		}

		private void C1Control_GotFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = true;
		}

		static C1ComboBoxItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1ComboBoxItem), new FrameworkPropertyMetadata(typeof(C1ComboBoxItem)));
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="C1ComboBoxItem"/> class.
		/// </summary>
		public C1ComboBoxItem()
		{
			// License check runs first, before any handlers are attached.
			LicenseHelper.Validate(typeof(C1ComboBoxItem), this);
			// The first state change skips transitions so an item does not animate into its
			// initial look.
			Loaded += (a, c) =>
			{
				ChangeVisualStateCommon(false);
				ChangeVisualStateSelection(false);
			};
			IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
			GotFocus += C1Control_GotFocus;
			LostFocus += C1Control_LostFocus;
			InitializeModel();
		}

		/// <summary>
		/// Items start unselected and are not tab stops, so Tab does not stop on each entry.
		/// </summary>
		private void InitializeModel()
		{
			IsSelected = false;
			IsTabStop = false;
		}

		private void InitializeUI()
		{
			UpdateContentPresenter();
			// The ContentPresenter part is optional, so a template may leave it out.
			_elementContentPresenter?.SetBinding(ContentPresenter.ContentTemplateSelectorProperty,
				new Binding().From(this,
					x => x.ContentTemplateSelector));
		}

		/// <summary>
		/// Clears the presenter content set by the previous template so the old presenter stops
		/// showing this item's content.
		/// </summary>
		private void FinalizeUI()
		{
			if (_elementContentPresenter != null)
			{
				_elementContentPresenter.Content = null;
			}
		}

		/// <summary>
		/// This method is invoked when the <see cref="Control.Template"/> property changes from
		/// <see cref="FrameworkElement.OnApplyTemplate"/>. It is used to get the control template child parts.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// On a template re-apply, releases the previous template's presenter before fetching
			// the new one.
			if (_isLoaded)
			{
				_isLoaded = false;
				FinalizeUI();
			}
			string errors = string.Empty;
			base.OnApplyTemplate();
			_isLoaded = true;
			// The part is not required, so a missing ContentPresenter does not by itself add to
			// errors.
			_elementContentPresenter = GetTemplateChild<ContentPresenter>(ContentPresenterElementName, false, ref errors);
			if (String.IsNullOrEmpty(errors))
			{
				ChangeVisualStateCommon(false);
				ChangeVisualStateSelection(false);
				InitializeUI();
			}
			else
			{
				// With no template the failure is ignored; outside design time a template error
				// throws.
				_isLoaded = false;
				if (Template == null)
					return;
				if (!(this.IsDesignTime()))
					throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to C1ComboBoxItem.\nDetails: {0}", errors));
			}
		}

		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			DependencyObject child = base.GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return (child as T);
		}

		/// <summary>
		/// Looks up a named resource on the template root and reports its absence or wrong type
		/// through errors.
		/// </summary>
		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object resource = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
			return (resource as T);
		}

		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}

		/// <summary>
		/// Is called when the value of a dependency property changes.
		/// </summary>
		/// <param name="e">The event data for this event.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == UIElement.IsMouseOverProperty)
				OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using C1.WPF.Core;

namespace C1.WPF.Input
{
	/// <summary>
	/// Represents a <see cref="System.Windows.Controls.Button"/> control that enables user to select from a 
	/// collection of items by pressing the dropdown button.<br/>
	/// <br/>
	/// The <see cref="C1DropDownButton"/> has the similar base class, visual style and some 
	/// functionality as <see cref="System.Windows.Controls.Button"/> and <see cref="System.Windows.Controls.ContentControl" />,
	/// with additional drop-down part that allows to integrate with property window style views.<br/>
	/// <see cref="C1DropDownButton"/> element allows:<br/>
	/// <b>1) </b> Show dropdown with the customized control.<br/>
	/// <b>2) </b> Customize the appearance of the dropdown button.<br/>
	/// <b>3) </b> Customize the appearance of the popup.<br/>
	/// Following example shows how C1DropDownButton can be used:
	/// <code title="Explicitly create controls to add to a UIElement collection." lang="XAML">
	/// &lt;c1:C1DropDownButton Height="23"&gt;
	///     &lt;c1:C1DropDownButton.Header&gt;
	///         &lt;Path Width="24" Height="12" Stretch="Fill" Fill="#FF000000"
	///                         Data="F1 M 37.75,43.625L 41.25,55.5L 45.375,42.875L 47.75,42.875L 51.5837,56.8614L 55.625,43.625L 57.875,43.625L 52.5,61.125L 49.625,61.125L 46.7713,51.1625L 43.75,61.125L 40.9375,61.125L 35.625,43.625L 37.75,43.625 Z " /&gt;
	///     &lt;/c1:C1DropDownButton.Header&gt;
	///     &lt;RichTextBox /&gt;
	/// &lt;/c1:C1DropDownButton&gt;
	/// </code>
	/// </summary>
	[TemplatePart(Name = DropDownButtonElementName, Type = typeof(C1ToggleButton))]
	[TemplatePart(Name = DropDownPopupElementName, Type = typeof(Popup))]
	[TemplatePart(Name = AutoSizeElementName, Type = typeof(AutoSizeContentPresenter))]
	[TemplateVisualState(Name = "Opened", GroupName = "DropDownOpenStates")]
	[TemplateVisualState(Name = "Closed", GroupName = "DropDownOpenStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Valid", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidUnfocused", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidFocused", GroupName = "ValidationStatesStates")]

	[StyleTypedProperty(Property = "DropDownButtonStyle", StyleTargetType = typeof(C1ToggleButton))]
	[StyleTypedProperty(Property = "DropDownIconStyle", StyleTargetType = typeof(ContentControl))]
	[StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
	public partial class C1DropDownButton : ContentControl, INotifyPropertyChanged
	{
		#region ** fields

		/// <summary>
		/// Enables the drop-down behavior and data display for the control.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpenProperty =
			DependencyPropertyEx.Register<C1DropDownButton, bool>(
				"IsDropDownOpen",
				false,
				null,
				(c, o, n) => c.OnIsDropDownOpenPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the height of the drop-down portion of the control
		/// </summary>
		public static readonly DependencyProperty DropDownHeightProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"DropDownHeight",
				double.NaN,
				null,
				(c, o, n) => c.OnDropDownHeightPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the width of the drop-down portion of the control
		/// </summary>
		public static readonly DependencyProperty DropDownWidthProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"DropDownWidth",
				double.NaN,
				null,
				(c, o, n) => c.OnDropDownWidthPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the maximum height of the control's drop-down portion.
		/// </summary>
		public static readonly DependencyProperty MaxDropDownHeightProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"MaxDropDownHeight",
				double.PositiveInfinity,
				null,
				(c, o, n) => c.OnMaxDropDownHeightPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the maximum width of the control's drop-down portion.
		/// </summary>
		public static readonly DependencyProperty MaxDropDownWidthProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"MaxDropDownWidth",
				double.PositiveInfinity,
				null,
				(c, o, n) => c.OnMaxDropDownWidthPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the minimum height of the control’s drop-down portion.
		/// </summary>
		public static readonly DependencyProperty MinDropDownHeightProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"MinDropDownHeight",
				0D,
				null,
				(c, o, n) => c.OnMinDropDownHeightPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the minimum width of the control’s drop-down portion.
		/// </summary>
		public static readonly DependencyProperty MinDropDownWidthProperty =
			DependencyPropertyEx.Register<C1DropDownButton, double>(
				"MinDropDownWidth",
				0D,
				null,
				(c, o, n) => c.OnMinDropDownWidthPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets a value that indicates whether the dropdown grows above or below the first element on which it is anchored.
		/// </summary>
		public static readonly DependencyProperty DropDownDirectionProperty =
			DependencyPropertyEx.Register<C1DropDownButton, DropDownDirection>(
				"DropDownDirection",
				DropDownDirection.BelowOrAbove,
				null,
				(c, o, n) => c.OnDropDownDirectionPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets a value specifying whether the drop down should close when the
		/// user clicks outside of it.
		/// </summary>
		public static readonly DependencyProperty AutoCloseProperty =
			DependencyPropertyEx.Register<C1DropDownButton, bool>(
				"AutoClose",
				true,
				null,
				(c, o, n) => c.OnAutoClosePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the corner radius of the drop-down region of the control.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyPropertyEx.Register<C1DropDownButton, CornerRadius>(
				"CornerRadius",
				new (),
				null,
				(c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets how the drop-down is automatically resized depending on its content.
		/// </summary>
		public static readonly DependencyProperty AutoSizeModeProperty =
			DependencyPropertyEx.Register<C1DropDownButton, AutoSizeMode>(
				"AutoSizeMode", 
				AutoSizeMode.GrowAndShrink, 
				null,
				(c, o, n) => c.OnAutoSizeModePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the custom popup <see cref="Style"/>.
		/// </summary>
		public static readonly DependencyProperty PopupStyleProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Style>(
				"PopupStyle", 
				new Style {TargetType = typeof(C1Border) }, 
				null,
				(c, o, n) => c.OnPopupStylePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the custom Header template.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty =
			DependencyPropertyEx.Register<C1DropDownButton, object>(
				"Header",
				null,
				null,
				(c, o, n) => c.OnHeaderPropertyChanged(o, n));

		/// <summary>
		/// Identifies the <see cref="HeaderTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderTemplateProperty =
			DependencyPropertyEx.Register<C1DropDownButton, DataTemplate>(
				"HeaderTemplate",
				null,
				null,
				(c, o, n) => c.OnHeaderTemplatePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the <see cref="Style"/> that is applied to the dropdown button.
		/// </summary>
		public static readonly DependencyProperty DropDownButtonStyleProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Style>(
				"DropDownButtonStyle",
				null,
				null,
				(c, o, n) => c.OnDropDownButtonStylePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the drop-down symbol template.
		/// </summary>
		public static readonly DependencyProperty DropDownIconTemplateProperty =
			DependencyPropertyEx.Register<C1DropDownButton, C1IconTemplate>(
				"DropDownIconTemplate",
				C1IconTemplate.ChevronDown,
				null,
				(c, o, n) => c.OnDropDownIconTemplatePropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the <see cref="Style"/> that is applied to the dropdown icon.
		/// </summary>
		public static readonly DependencyProperty DropDownIconStyleProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Style>(
				"DropDownIconStyle",
				null,
				null,
				(c, o, n) => c.OnDropDownIconStylePropertyChanged(o, n));

		/// <summary>
		/// Gets whether the control currently has logical focus.
		/// </summary>
		public static readonly DependencyProperty IsFocusedProperty =
			DependencyPropertyEx.Register<C1DropDownButton, bool>(
				"IsFocused",
				false,
				null,
				(c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the custom error <see cref="Style"/>.
		/// </summary>
		public static readonly DependencyProperty ValidationDecoratorStyleProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Style>(
				"ValidationDecoratorStyle",
				null,
				null,
				(c, o, n) => c.OnValidationDecoratorStylePropertyChanged(o, n));

		/// <summary>
		/// Identifies the <see cref="MouseOverBrushProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MouseOverBrushProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Brush>(
				"MouseOverBrush",
				null,
				null,
				(c, o, n) => c.OnMouseOverBrushPropertyChanged(o, n));

		/// <summary>
		/// Identifies the <see cref="PressedBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PressedBrushProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Brush>(
				"PressedBrush",
				null,
				null,
				(c, o, n) => c.OnPressedBrushPropertyChanged(o, n));

		/// <summary>
		/// Identifies the <see cref="FocusBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FocusBrushProperty =
			DependencyPropertyEx.Register<C1DropDownButton, Brush>(
				"FocusBrush",
				null,
				null,
				(c, o, n) => c.OnFocusBrushPropertyChanged(o, n));

		/// <summary>
		/// Created in InitializeUI over the template's popup. It stays null until a template with
		/// all required parts has been applied.
		/// </summary>
		internal RelativePopup _relPopup;

		/// <summary>
		/// Copied into _relPopup only when the template is applied. A later change reaches the
		/// popup only when the template is applied again.
		/// </summary>
		internal bool _dontConstrainPopup;
		/// <summary>
		/// IsDropDownOpenChanged is raised only while this is true; it starts true.
		/// </summary>
		private bool _raiseIsDropDownOpenChanged = true;
		/// <summary>
		/// True while UpdateIsDropDownOpen writes the state into the toggle button and the popup.
		/// This keeps the Checked, Unchecked and Closed events those writes raise from being fed
		/// back into IsDropDownOpen.
		/// </summary>
		private bool _isToggling;
		/// <summary>
		/// Root visual whose mouse, focus and size events close the drop-down. It is non-null
		/// exactly while those handlers are attached.
		/// </summary>
		private FrameworkElement _root;
		/// <summary>
		/// True only after OnApplyTemplate has found both required parts. Until then, opening or
		/// closing changes only the property and the visual state.
		/// </summary>
		internal bool _isLoaded;
		#endregion ** end of fields

		#region ** properties

		/// <summary>
		/// Gets or sets a value that indicates whether the drop-down is open.
		/// </summary>
		public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			set { SetValue(IsDropDownOpenProperty, value); }
		}

		/// <summary>
		/// Occurs when the dropdown associated with the control closes or opens, 
		/// changing the value of <see cref="IsDropDownOpen"/>.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs<bool>> IsDropDownOpenChanged;

		/// <summary>
		/// Gets or sets the height of the control's drop-down portion.
		/// </summary>
		public double DropDownHeight
		{
			get { 
				return (double)GetValue(DropDownHeightProperty);
			}
			set { SetValue(DropDownHeightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the width of the control's drop-down portion.
		/// </summary>
		public double DropDownWidth
		{
			get { return (double)GetValue(DropDownWidthProperty); }
			set { SetValue(DropDownWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the maximum height of the control's drop-down portion.
		/// </summary>
		public double MaxDropDownHeight
		{
			get { return (double)GetValue(MaxDropDownHeightProperty); }
			set { SetValue(MaxDropDownHeightProperty, value); }
		}


		/// <summary>
		/// Gets or sets the maximum width of the control's drop-down portion.
		/// </summary>
		public double MaxDropDownWidth
		{
			get { return (double)GetValue(MaxDropDownWidthProperty); }
			set { SetValue(MaxDropDownWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum height of the control’s drop-down portion.
		/// </summary>
		public double MinDropDownHeight
		{
			get { return (double)GetValue(MinDropDownHeightProperty); }
			set { SetValue(MinDropDownHeightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum width of the control’s drop-down portion.
		/// </summary>
		public double MinDropDownWidth
		{
			get { return (double)GetValue(MinDropDownWidthProperty); }
			set { SetValue(MinDropDownWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the drop-down grows above or below the control.
		/// </summary>
		public DropDownDirection DropDownDirection
		{
			get { return (DropDownDirection)GetValue(DropDownDirectionProperty); }
			set { SetValue(DropDownDirectionProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value specifying whether the drop down should close when the
		/// user clicks outside of it.
		/// </summary>
		public bool AutoClose
		{
			get { return (bool)GetValue(AutoCloseProperty); }
			set { SetValue(AutoCloseProperty, value); }
		}

		/// <summary>
		/// Gets or sets the corner radius of the drop-down region of the control.
		/// </summary>
		/// <remarks>
		/// The property value applies to the corners of the content region of the drop-down
		/// region only; for information about how to change the corner radius of the <see cref="C1DropDownButton"/> control,
		/// see <see cref="CornerRadius"/>.
		/// </remarks>
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		/// <summary>
		/// Gets or sets how the drop-down is automatically resized depending on its content.
		/// </summary>
		public AutoSizeMode AutoSizeMode
		{
			get { return (AutoSizeMode)GetValue(AutoSizeModeProperty); }
			set { SetValue(AutoSizeModeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Popup"/> <see cref="Style"/> associated with the control.
		/// </summary>
		public Style PopupStyle
		{
			get { return (Style)GetValue(PopupStyleProperty); }
			set { SetValue(PopupStyleProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the Header value for the control.
		/// </summary>
		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets the <see cref="Visibility"/> of the header.
		/// </summary>
		public System.Windows.Visibility HeaderVisibility
		{
			// This is not a dependency property. The Header and HeaderTemplate change handlers
			// raise PropertyChanged for it so bindings refresh. It is Collapsed only when both are
			// null.
			get
			{
				return (Header == null && HeaderTemplate == null) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> for the control's Header.
		/// </summary>
		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Style"/> applied to the dropdown button.
		/// </summary>
		public Style DropDownButtonStyle
		{
			get { return (Style)GetValue(DropDownButtonStyleProperty); }
			set { SetValue(DropDownButtonStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the drop-down symbol template.
		/// </summary>
		public C1IconTemplate DropDownIconTemplate
		{
			get { return (C1IconTemplate)GetValue(DropDownIconTemplateProperty); }
			set { SetValue(DropDownIconTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Style"/> applied to the dropdown icon.
		/// </summary>
		public Style DropDownIconStyle
		{
			get { return (Style)GetValue(DropDownIconStyleProperty); }
			set { SetValue(DropDownIconStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the control currently has logical focus.
		/// </summary>
		public bool IsFocused
		{
			get { return (bool)GetValue(IsFocusedProperty); }
			set { SetValue(IsFocusedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the custom error <see cref="Style"/>.
		/// </summary>
		public Style ValidationDecoratorStyle
		{
			get { return (Style)GetValue(ValidationDecoratorStyleProperty); }
			set { SetValue(ValidationDecoratorStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used to paint the mouse over state of the control.
		/// </summary>
		public Brush MouseOverBrush
		{
			get { return (Brush)GetValue(MouseOverBrushProperty); }
			set { SetValue(MouseOverBrushProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used to paint the pressed state of the control.
		/// </summary>
		public Brush PressedBrush
		{
			get { return (Brush)GetValue(PressedBrushProperty); }
			set { SetValue(PressedBrushProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used to paint the focus state of the control.
		/// </summary>
		public Brush FocusBrush
		{
			get { return (Brush)GetValue(FocusBrushProperty); }
			set { SetValue(FocusBrushProperty, value); }
		}
		#endregion ** end of properties

		#region ** Events

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion ** end of Events

		#region ** EventHandler
		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">The name of the property that changed.</param>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Sets the visual states for the open/closed state.
		/// </summary>
		/// <param name="useTransitions">Specifies whether to use transition animations.</param>
		protected void ChangeVisualStateDropDownOpen(bool useTransitions)
		{
			if (IsDropDownOpen)
			{
				VisualStateManagerEx.GoToState(this, "Opened", useTransitions);
			}
			else if (!IsDropDownOpen)
			{
				VisualStateManagerEx.GoToState(this, "Closed", useTransitions);
			}
		}

		/// <summary>
		/// Sets the visual states for the common states.
		/// </summary>
		/// <param name="useTransitions">Specifies whether to use transition animations.</param>
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// Precedence is Disabled, then Focused, then MouseOver, then Normal, so a focused
			// control under the mouse shows Focused.
			if (!IsEnabled)
			{
				VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
			}
			else if(IsFocused)
			{
				VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
			}
			else if (IsMouseOver)
			{
				VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
			}
			else
			{
				VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
			}
		}
		

		/// <summary>
		/// Pushes IsDropDownOpen into the template parts: the popup, the toggle button's check
		/// state, and the root handlers that close the popup.
		/// </summary>
		private void UpdateIsDropDownOpen()
		{
			// Close the drop down popup if the control is disabled.
			if (!IsEnabled)
			{
				// The property callback runs this method again, nested, before the outer call goes
				// on. The outer call then reads false and closes everything as well.
				IsDropDownOpen = false; 
			}
			
			// Set after the nested call above, which resets it to false on exit.
			_isToggling = true;

			if(_isLoaded)
			{
				// Set the value of the DropDownButton.IsChecked property to IsDropDownOpen because the _popup won't close
				// automatically when the window is deactivated.
				if (IsDropDownOpen && !ViewEx.IsDesignTime(this))
				{
					// Handlers are attached and the location is computed before IsOpen is set. The
					// popup then appears at its final place, and the first outside click is
					// already seen.
					ShowAutoClosePopup();

					if (_relPopup != null)
					{
						_relPopup.UpdateLocation(true);
					}

					_elementDropDownPopup.IsOpen = true;
					_elementDropDownButton.IsChecked = true;
				}
				else 
				{
					// Handlers are detached on every close, so the next open reads the root visual
					// again.
					HideAutoClosePopup();

					if (_elementDropDownPopup != null)
					{
						_elementDropDownPopup.IsOpen = false;
					}

					_elementDropDownButton.IsChecked = false;
				}
			}

			_isToggling = false;
		}

		private void arrow_Unchecked(object sender, RoutedEventArgs e)
		{
			// Checked and Unchecked bubble, so toggles inside the button's content also arrive
			// here. Only the button itself drives IsDropDownOpen.
			if (e.OriginalSource == _elementDropDownButton)
			{
				arrow_Toggle(false);
			}
		}
		

		private void arrow_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (e.OriginalSource == _elementDropDownButton)
			{
				arrow_Toggle(true);
			}
		}

		private void arrow_Toggle(bool open)
		{
			// Ignored while UpdateIsDropDownOpen sets IsChecked; otherwise the state it just wrote
			// would be written back.
			if (_isToggling)
			{
				return;
			}
			IsDropDownOpen = open;
		}

		private void _popup_Closed(object sender, EventArgs e)
		{
			// Close the dropdown when the popup is closed without the control's notice. 
			if (!_isToggling)
			{
				IsDropDownOpen = false;
			}
		}

		/// <summary>
		/// Indicates whether the popup portion of a <see cref="C1DropDownButton"/> grows above or below 
		/// the first element on which it is anchored. Returns prefered positions for popup.
		/// </summary>
		protected virtual List<AnchorMatching> GetPreferedLocations()
		{
			// List order is priority, and on each side left edges are aligned before right edges.
			// For BelowOrAbove the order is below-left, below-right, above-left, above-right, then
			// below-left again. A direction not listed gives an empty list, and nothing is
			// repeated.
			List<AnchorMatching> prefered = new List<AnchorMatching>();
			// RelativePopup calls this method through a delegate, so a new DropDownDirection is
			// used at the next location update without re-creating it.
			switch (DropDownDirection)
			{
				case DropDownDirection.AboveOrBelow:
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopLeft, MoveableElementAnchor = Anchor.BottomLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopRight, MoveableElementAnchor = Anchor.BottomRight });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomLeft, MoveableElementAnchor = Anchor.TopLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomRight, MoveableElementAnchor = Anchor.TopRight });
					break;
				case DropDownDirection.ForceAbove:
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopLeft, MoveableElementAnchor = Anchor.BottomLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopRight, MoveableElementAnchor = Anchor.BottomRight });
					break;
				case DropDownDirection.BelowOrAbove:
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomLeft, MoveableElementAnchor = Anchor.TopLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomRight, MoveableElementAnchor = Anchor.TopRight });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopLeft, MoveableElementAnchor = Anchor.BottomLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.TopRight, MoveableElementAnchor = Anchor.BottomRight });
					break;
				case DropDownDirection.ForceBelow:
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomLeft, MoveableElementAnchor = Anchor.TopLeft });
					prefered.Add(new AnchorMatching { FixedElementAnchor = Anchor.BottomRight, MoveableElementAnchor = Anchor.TopRight });
					break;
			}
			if (prefered.Count > 0)
			{
				//repeat the first location at the end of the list
				prefered.Add(prefered[0]);
			}
			return prefered;
		}

		private void HideAutoClosePopup()
		{
			// A second call returns at once because _root is already null.
			if (_root == null) return;

			_root.PreviewMouseLeftButtonDown -= OnMouseButtonDown;
			_root.PreviewMouseRightButtonDown -= OnMouseButtonDown;

			_root.LostKeyboardFocus -= root_LostKeyboardFocus;
			_root.SizeChanged -= _root_SizeChanged;
			_root = null;
		}

		private void ShowAutoClosePopup()
		{
			// Handlers are attached at most once per open.
			if (_root != null) return;

			_root = this.C1GetRootVisual() as FrameworkElement;

			// With no FrameworkElement root, outside clicks, focus loss and resize do not close
			// the drop-down.
			if (_root == null) return;
			
			_root.PreviewMouseLeftButtonDown += OnMouseButtonDown;
			_root.PreviewMouseRightButtonDown += OnMouseButtonDown;

			_root.LostKeyboardFocus += root_LostKeyboardFocus;
			_root.SizeChanged += _root_SizeChanged;
		}

		private void _root_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			//rootFrameworkElement resize, need to close _popup.
			IsDropDownOpen = false;
		}

		private void root_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// Closes only when keyboard focus has left every element, as when the window loses
			// activation. Moving focus into the popup or to another element keeps it open.
			if (Keyboard.FocusedElement == null)
			{
				IsDropDownOpen = false;
			}
		}

		private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (AutoClose)
			{
				_elementDropDownButton.IsChecked = false;
			}
		}

		private void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Attached to the root only while the drop-down is open. Each hit test uses the
			// element's RenderSize in that element's own coordinates.
			if (!AutoClose || _elementDropDownPopup == null)
			{
				return;
			}
			// Clicks on the toggle button are left to the button, which unchecks itself. Closing
			// here first would let the same click check it again and reopen the drop-down.
			UIElement popupChild = _elementDropDownPopup.Child;
			UIElement source = e.OriginalSource as UIElement;
			//close popup when user clicks outside of both the dropdown button and the popup
			if (_elementDropDownButton == null || !new Rect(_elementDropDownButton.RenderSize).Contains(e.GetPosition(_elementDropDownButton)))
			{
				// && binds tighter than ||. The drop-down closes when there is no popup child, or
				// when the source is not inside the popup child (followed across the popup
				// boundary) and the point lies outside the child's bounds.
				if (popupChild == null 
					|| (source == null || !popupChild.IsAncestorOfPopupAware(source))
					&& !new Rect(popupChild.RenderSize).Contains(e.GetPosition(popupChild)))
				{
					//stop click processing if user clicked on this control
					if(new Rect(RenderSize).Contains(e.GetPosition(this)))
					{
						// The preview handler runs on the root before the click reaches this
						// control. Marking it handled keeps the click that closed the drop-down
						// from also acting on the control.
						e.Handled = true;
					}
					IsDropDownOpen = false;
				}
			}
		}
		#endregion ** end of EventHandler
	}
}

using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Input;

using C1.WPF.Core;
using System.Globalization;

namespace C1.WPF.Input
{
	public partial class C1DropDownButton
	{
		#region ** Constructor
		public C1DropDownButton()
		{
			C1.Util.Licensing.LicenseHelper.Validate(typeof(C1DropDownButton),this);

			Loaded += (a, c) =>
			{
				// States are applied without transitions so the control does not animate into its
				// initial look.
				ChangeVisualStateDropDownOpen(false);
				ChangeVisualStateCommon(false);
			};

			IsEnabledChanged += (s, a) =>
			{
				ChangeVisualStateCommon(true);
			};

			// GotFocus and LostFocus bubble, so focus on the inner toggle button or on the content
			// also sets IsFocused.
			GotFocus += C1Control_GotFocus;
			LostFocus += C1Control_LostFocus;
			
			InitializeModel();
		}
		#endregion ** end of Constructor

		#region ** initialize
		static C1DropDownButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1DropDownButton), new FrameworkPropertyMetadata(typeof(C1DropDownButton)));
			InitializeStatic();
		}


		private static void InitializeStatic()
		{
			IsTabStopProperty.OverrideMetadata(typeof(C1DropDownButton), new FrameworkPropertyMetadata(false));
		}

		private void InitializeModel()
		{
			// This is a second IsEnabledChanged handler besides the constructor's. It closes the
			// drop-down on any change, including when the control becomes enabled.
			IsEnabledChanged += (a, c) =>
			{
				IsDropDownOpen = false;
			};



			// hide dropdown when C1DropDownButton is hidden:
			IsVisibleChanged += (s, e) =>
			{
				// Closes when the control becomes hidden, since the popup shows in its own window.
				if (!(bool)e.NewValue)
					IsDropDownOpen = false;
			};
		}

		private void InitializeUI()
		{
			// Syncs the new parts with a value of IsDropDownOpen set before the template was
			// applied. The Checked, Unchecked and Closed handlers are attached only afterwards.
			UpdateIsDropDownOpen();
			BindingEx.SetBinding
				(_elementDropDownButton, C1DropDownButton.StyleProperty, this, "DropDownButtonStyle", BindingMode.Default, null, true);

			BindingEx.SetBinding
				(_elementDropDownButton, BackgroundProperty, this, "Background", BindingMode.Default);

			BindingEx.SetBinding
				(_elementDropDownButton, ForegroundProperty, this, "Foreground", BindingMode.Default);

			BindingEx.SetBinding
				(_elementDropDownButton, BorderBrushProperty, this, "BorderBrush", BindingMode.Default, null, false);

			BindingEx.SetBinding
				(_elementDropDownButton, C1ToggleButton.MouseOverBrushProperty, this, "MouseOverBrush", BindingMode.Default);

			BindingEx.SetBinding
				(_elementDropDownButton, C1ToggleButton.PressedBrushProperty, this, "PressedBrush", BindingMode.Default);
			
			
			
			// attach handlers to UI elements:
			_elementDropDownButton.IsThreeState = false;
			// Follows the popup, which UpdateIsDropDownOpen above may already have opened.
			_elementDropDownButton.IsChecked = _elementDropDownPopup.IsOpen;
			_elementDropDownButton.Checked += new RoutedEventHandler(arrow_Checked);
			
			_elementDropDownButton.Unchecked += new RoutedEventHandler(arrow_Unchecked);
			
			_elementDropDownPopup.Closed += new EventHandler(_popup_Closed);
			

			// Re-created on every template application, over the newly found popup.
			_relPopup = new RelativePopup(this, GetPreferedLocations, _elementDropDownPopup);
			_relPopup._dontConstrain = _dontConstrainPopup;
			_relPopup.UpdateLocation(false);

			PreviewKeyDown += (s, e) =>
			{				
				// Escape is not marked handled, so other handlers still receive it.
				if (e.Key.Equals(Key.Escape))
					IsDropDownOpen = false;
			};
		}
		#endregion ** end of initialize

		#region ** overrides
		/// <summary>
		/// Builds the visual tree for the control.
		/// </summary>
		public override void OnApplyTemplate()
		{
			if (_isLoaded)
			{
				_isLoaded = false;
			}

			string errors = string.Empty;

			base.OnApplyTemplate();

			// Set before the parts are looked up and cleared again if a required part is missing.
			// InitializeUI relies on it being true.
			_isLoaded = true;
			_elementDropDownButton = GetTemplateChild<C1ToggleButton>(DropDownButtonElementName, true, ref errors);

			_elementDropDownPopup = GetTemplateChild<Popup>(DropDownPopupElementName, true, ref errors);
			// AutoSize is optional; the button and popup parts are required.
			_elementAutoSize = GetTemplateChild<AutoSizeContentPresenter>(AutoSizeElementName, false, ref errors);

			if (!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				// With no template, _isLoaded stays false, so the control only changes the
				// property and visual state.
				if (Template == null)
				{
					// template can be missing for custom themes:
					System.Diagnostics.Debug.Assert(false, errors);
				}
				else if (!ViewEx.IsDesignTime(this))
				{
					// At design time the error is swallowed so the designer can still render.
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1DropDownButton.\nDetails: {0}", errors));
				}
			}
			else
			{
				// initialize states:
				ChangeVisualStateDropDownOpen(false);
				ChangeVisualStateCommon(false);
				InitializeUI();
			}
		}

		/// <summary>
		/// Gets a <typeparamref name="T"/> template child with a specified name.
		/// </summary>
		/// <remarks>Expected types: Rectangle, ContentPresenter, ButtonBase, TextBox, TextBlock</remarks>
		/// <typeparam name="T">Expected type.</typeparam>
		/// <param name="childName">The name of the controlpart.</param>
		/// <param name="required">Whether the child must be present in the template.</param>
		/// <param name="errors">Error collector.</param>
		/// <returns>Returns the requested control or null if not available.</returns>
		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			DependencyObject child = base.GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return child as T;
		}

		/// <summary>
		/// Gets a <typeparamref name="T"/> template child with a specified name.
		/// </summary>
		/// <remarks>Expected types: Rectangle, ContentPresenter, ButtonBase, TextBox, TextBlock</remarks>
		/// <typeparam name="T">Expected type.</typeparam>
		/// <param name="root">The root visual element.</param>
		/// <param name="resourceName">The name of the resource.</param>
		/// <param name="required">Whether the child must be present in the template.</param>
		/// <param name="errors">Error collector.</param>
		/// <returns>Returns the requested control or null if not available.</returns>
		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object child = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, child, required, ref errors);
			return child as T;
		}

#pragma warning disable 0169

		/// <summary>
		/// Gets a <see cref="Storyboard"/> resource with a specified name.
		/// </summary>
		/// <param name="root">The root visual element.</param>
		/// <param name="resourceName">The name of the resource.</param>
		/// <param name="required">Whether the child must be present in the template.</param>
		/// <param name="errors">Error collector.</param>
		/// <returns>Returns the requested control or null if not available.</returns>
		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}

		/// <summary>
		/// InvokesPropertyChanged in derived classes, enabling additional
		/// property change notifications without the need to directly
		/// override the dependency property and provide the extra logic.
		/// </summary>
		/// <param name="e">Property Event Arguments.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// IsMouseOver has no change callback of its own here. This routes its changes to the
			// common visual state.
			if(e.Property == FrameworkElement.IsMouseOverProperty)
			{
				OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
			}
		}

		#endregion ** end of overrides
	}
}

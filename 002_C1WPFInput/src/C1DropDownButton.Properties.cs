/*
 * Holds the change callbacks that the dependency properties registered in the main class file
 * invoke. The IsDropDownOpen path runs in a fixed order: resize the auto-size presenter on open,
 * sync the popup and toggle button through UpdateIsDropDownOpen, raise IsDropDownOpenChanged, then
 * switch the Opened/Closed visual state. Header and HeaderTemplate changes notify
 * HeaderVisibility. Focus and mouse-over changes refresh the common visual state. Most other
 * callbacks do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using C1.WPF.Core;

namespace C1.WPF.Input
{
	public partial class C1DropDownButton
	{
		private void OnIsDropDownOpenPropertyChanged(bool oldValue, bool newValue)
		{
			// Runs before the event, so the popup and toggle button already match the new value
			// when IsDropDownOpenChanged handlers run.
			OnIsDropDownOpenChanged(oldValue); 
			
			// When _raiseIsDropDownOpenChanged is false, only the event is skipped; the popup sync
			// and visual state still happen.
			if (IsDropDownOpenChanged != null && _raiseIsDropDownOpenChanged)
			{
				IsDropDownOpenChanged(this, new PropertyChangedEventArgs<bool>
				{
					OldValue = oldValue,
					NewValue = newValue
				});
			}

			ChangeVisualStateDropDownOpen(true);
		}

		private void OnIsDropDownOpenChanged(bool oldValue)
		{
			// Reads the current property value rather than a parameter.
			if (IsDropDownOpen )
			{
				//refresh the auto size when the dropdown is opened.
				if(_elementAutoSize != null)
				 _elementAutoSize.InvalidateAutoSize();
			}
			// On a disabled control this sets IsDropDownOpen back to false, which re-enters this
			// callback.
			UpdateIsDropDownOpen();
		}

		private void OnDropDownHeightPropertyChanged(double oldValue, double newValue)
		{
		}

		private void OnDropDownWidthPropertyChanged(double oldValue, double newValue)
		{
		}

		private void OnMaxDropDownHeightPropertyChanged(double oldValue, double newValue)
		{
		}

		private void OnMaxDropDownWidthPropertyChanged(double oldValue, double newValue)
		{
		}


		private void OnMinDropDownHeightPropertyChanged(double oldValue, double newValue)
		{
		}

		private void OnMinDropDownWidthPropertyChanged(double oldValue, double newValue)
		{
		}
		
		private void OnDropDownDirectionPropertyChanged(DropDownDirection oldValue, DropDownDirection newValue)
		{
		}

		private void OnAutoClosePropertyChanged(bool oldValue, bool newValue)
		{
		}

		private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
		}

		private void OnAutoSizeModePropertyChanged(AutoSizeMode oldValue, AutoSizeMode newValue)
		{
		}

		private void OnPopupStylePropertyChanged(Style oldValue, Style newValue)
		{
		}

		private void OnHeaderPropertyChanged(object oldValue, object newValue)
		{
			OnHeaderChanged(oldValue);
		}

		private void OnHeaderChanged(object oldValue)
		{
			// HeaderVisibility is computed from Header and HeaderTemplate and has no dependency
			// property, so bindings only see a change through this notification. For example,
			// Header null with a template set gives Visible.
			OnPropertyChanged("HeaderVisibility");
		}

		private void OnHeaderTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue)
		{
			OnHeaderTemplateChanged(oldValue);
		}

		private void OnHeaderTemplateChanged(DataTemplate oldValue)
		{
			OnPropertyChanged("HeaderVisibility");
		}

		private void OnDropDownButtonStylePropertyChanged(Style oldValue, Style newValue)
		{
		}

		private void OnDropDownIconTemplatePropertyChanged(C1IconTemplate oldValue, C1IconTemplate newValue)
		{
		}

		private void OnDropDownIconStylePropertyChanged(Style oldValue, Style newValue)
		{
		}

		private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
		{
			ChangeVisualStateCommon(true);
		}

		private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
		{
			ChangeVisualStateCommon(true);
		}

		private void OnValidationDecoratorStylePropertyChanged(Style oldValue, Style newValue)
		{
		}

		private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		private void OnPressedBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		private void C1Control_LostFocus(object sender, RoutedEventArgs e)
		{
			// The IsFocused callback moves the control between the Focused state and its other
			// common states.
			IsFocused = false;
		}

		private void C1Control_GotFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = true;
		}
	}
}

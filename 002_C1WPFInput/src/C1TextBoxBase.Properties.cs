using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.WPF.Core;

namespace C1.WPF.Input
{
	public partial class C1TextBoxBase
	{
		/// <summary>
		/// Identifies the <see cref="Placeholder"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty PlaceholderProperty = null;
		private void OnPlaceholderPropertyChanged(string oldValue, string newValue)
		{
		}
		/// <summary>
		/// Gets or sets the placeholder.
		/// </summary>
		public string Placeholder
		{
			get
			{
				return (string)GetValue(PlaceholderProperty);
			}
			set
			{
				SetValue(PlaceholderProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IsFocused"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsFocusedProperty = null;
		/// <summary>
		/// Selection and placeholder update run first, then the focus visual state changes with
		/// transitions.
		/// </summary>
		private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
		{
			this.OnIsFocusedChanged(oldValue);
			this.ChangeVisualStateFocus(true);
		}
		private void OnIsFocusedChanged(bool oldValue)
		{
			// Select-on-focus applies only while the control is both focused and enabled; it runs
			// before the placeholder update.
			if (this.IsFocused && this.IsEnabled)
			{
				this.DoSelectOnFocus();
			}
			this.UpdatePlaceholderVisibility();
		}
		/// <summary>
		/// Gets whether the control has focus.
		/// </summary>
		public bool IsFocused
		{
			get
			{
				return (bool)GetValue(IsFocusedProperty);
			}

			// Written only by this control's GotFocus and LostFocus handlers. IsPlaceholderVisible
			// and the focus states read this property, not the one inherited from UIElement.
			private set
			{ SetValue(IsFocusedProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="CornerRadius"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty CornerRadiusProperty = null;

		/// <summary>
		/// Identifies the <see cref="SelectOnFocus"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty SelectOnFocusProperty = null;
		private void OnSelectOnFocusPropertyChanged(SelectOnFocusCondition oldValue, SelectOnFocusCondition newValue)
		{
		}
		/// <summary>
		/// Gets or sets the select on focus behavior
		/// </summary>
		public SelectOnFocusCondition SelectOnFocus
		{
			get
			{
				return (SelectOnFocusCondition)GetValue(SelectOnFocusProperty);
			}

			set
			{
				SetValue(SelectOnFocusProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="ValidationDecoratorStyle"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty ValidationDecoratorStyleProperty = null;
		private void OnValidationDecoratorStylePropertyChanged(System.Windows.Style oldValue, System.Windows.Style newValue)
		{
		}
		/// <summary>
		/// Gets or sets the style of validation decorator.
		/// </summary>
		public System.Windows.Style ValidationDecoratorStyle
		{
			get
			{
				return (System.Windows.Style)GetValue(ValidationDecoratorStyleProperty);
			}
			set
			{
				SetValue(ValidationDecoratorStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="MouseOverBorderBrush"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty MouseOverBorderBrushProperty = null;
		private void OnMouseOverBorderBrushPropertyChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
		{
		}
		/// <summary>
		/// Gets or sets the border brush when mouse is over.
		/// </summary>
		public System.Windows.Media.Brush MouseOverBorderBrush
		{
			get
			{
				return (System.Windows.Media.Brush)GetValue(MouseOverBorderBrushProperty);
			}
			set
			{
				SetValue(MouseOverBorderBrushProperty, value);
			}
		}
		
		/// <summary>
		/// Identifies the <see cref="FocusBrush"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty FocusBrushProperty = null;
		private void OnFocusBrushPropertyChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
		{
		}
		/// <summary>
		/// Gets or sets the control focused border brush.
		/// </summary>
		public System.Windows.Media.Brush FocusBrush
		{
			get
			{
				return (System.Windows.Media.Brush)GetValue(FocusBrushProperty);
			}
			set
			{
				SetValue(FocusBrushProperty, value);
			}
		}

		/// <summary>
		/// LostFocus bubbles, so focus leaving an element inside the template also lands here.
		/// </summary>
		private void C1Control_LostFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = false;
		}

		/// <summary>
		/// GotFocus bubbles, so focus reaching an element inside the template also marks the
		/// control as focused.
		/// </summary>
		private void C1Control_GotFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = true;
		}
	}
}

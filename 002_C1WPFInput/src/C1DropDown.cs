using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Collections.Concurrent;
using System.Globalization;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
	/// <summary>
	/// Encapsulates the functionality used to represent a drop down control.
	/// </summary>
	public class C1DropDown : C1DropDownButton
	{
		internal bool _isLoaded;
		#region ShowButton property
		/// <summary>
		/// Dependency property backing the ShowButton property
		/// </summary>
		public static readonly DependencyProperty ShowButtonProperty = DependencyPropertyEx.Register<C1DropDown, bool>(nameof(ShowButton), true, null,
			(c, o, n) => c.OnShowButtonPropertyChanged(o, n));

		/// <summary>
		/// No-op before the template supplies the button; InitializeUI applies it after the
		/// template is applied.
		/// </summary>
		private void UpdateShowButton()
		{
			if (_elementDropDownButton != null)
			{
				// Collapsed rather than Hidden, so a hidden button takes no layout space.
				_elementDropDownButton.Visibility = ShowButton ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// This property determines whether the drop down button should be shown or not.
		/// </summary>
		public bool ShowButton
		{
			get
			{
				return (bool)GetValue(ShowButtonProperty);
			}
			set
			{
				SetValue(ShowButtonProperty, value);
			}
		}

		/// <summary>
		/// Is called when the value of the <see cref="ShowButtonProperty"/> property changes
		/// </summary>
		/// <param name="oldValue">The old value of the property</param>
		/// <param name="newValue">The new value of the property</param>
		private void OnShowButtonPropertyChanged(bool oldValue, bool newValue)
		{
			OnShowButtonChanged(oldValue);
		}

		private void OnShowButtonChanged(bool oldValue)
		{
			UpdateShowButton();
		}
		#endregion

		#region MouseOverBorderBrush DependencyProperty

		/// <summary>
		/// Dependency property backing the <see cref="MouseOverBorderBrushProperty"/> property.
		/// </summary>
		public static readonly DependencyProperty MouseOverBorderBrushProperty = DependencyPropertyEx.Register<C1DropDown, Brush>(nameof(MouseOverBorderBrush), null,
			null,
			(c, o, n) => c.OnMouseOverBorderBrushPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the brush used to paint the mouse over button state.
		/// </summary>
		public Brush MouseOverBorderBrush
		{
			get
			{
				return (Brush)GetValue(MouseOverBorderBrushProperty);
			}
			set
			{
				SetValue(MouseOverBorderBrushProperty, value);
			}
		}

		/// <summary>
		/// Is called when the value of the <see cref="MouseOverBorderBrushProperty"/> property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnMouseOverBorderBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}

		#endregion

		static C1DropDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1DropDown), new FrameworkPropertyMetadata(typeof(C1DropDown)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1DropDown"/> class.
		/// </summary>
		public C1DropDown()
		{
			LicenseHelper.Validate(typeof(C1DropDown), this);
		}

		private void InitializeUI()
		{
			UpdateShowButton();
		}

		/// <summary>
		/// This method is invoked when the <see cref="Control.Template"/> property changes from
		/// <see cref="FrameworkElement.OnApplyTemplate"/>. It is used to get the control template child parts.
		/// </summary>
		public override void OnApplyTemplate()
		{
			if (_isLoaded)
			{
				_isLoaded = false;
			}
			string errors = string.Empty;
			base.OnApplyTemplate();
			_isLoaded = true;
			if (String.IsNullOrEmpty(errors))
			{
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
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1DropDown.\nDetails: {0}", errors));
			}
		}
	}
}

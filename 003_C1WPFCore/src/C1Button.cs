using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace C1.WPF.Core
{
	/// <summary>
	/// Represents a control that a user can click to raise the <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> event and react to.
	/// </summary>
	public class C1Button : Button
	{
		#region ** Fields

		internal bool _isLoaded;
		#endregion ** Fields

		#region ** Constructor

		static C1Button()
		{
			// Points the default style key at C1Button, so the theme style for this type is used
			// instead of the one for Button.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(C1Button), new FrameworkPropertyMetadata(typeof(C1Button)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1Button"/> class.
		/// </summary>
		public C1Button()
		{
			C1.Util.Licensing.LicenseHelper.Validate(typeof(C1Button), this);
		}

		#endregion ** Constructor

		#region ** Dependency Properties
		/// <summary>
		/// Gets or sets the border alignment to control the alignment of button border.
		/// </summary>
		public static readonly DependencyProperty BorderAlignmentProperty =
			DependencyPropertyEx.Register<C1Button, BorderAlignment>("BorderAlignment", BorderAlignment.Inner,
			null,
			delegate(C1Button c, BorderAlignment o, BorderAlignment n)
			{
				c.OnBorderAlignmentPropertyChanged(o, n);
			});
		/// <summary>
		/// Gets or sets the background brush of the button when the mouse is over the button.
		/// </summary>
		public static readonly DependencyProperty MouseOverBrushProperty =
		DependencyPropertyEx.Register<C1Button, Brush>("MouseOverBrush", null,
			null,
			delegate(C1Button c, Brush o, Brush n)
			{
				c.OnMouseOverBrushPropertyChanged(o, n);
			});
		/// <summary>
		/// Gets or sets the background brush of the button when the button is pressed.
		/// </summary>
		public static readonly DependencyProperty PressedBrushProperty =
			DependencyPropertyEx.Register<C1Button, Brush>("PressedBrush", null,
			null,
			delegate(C1Button c, Brush o, Brush n)
			{
				c.OnPressedBrushPropertyChanged(o, n);
			});
		/// <summary>
		/// Gets or sets the corner radius of the border of the button.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyPropertyEx.Register<C1Button, CornerRadius>("CornerRadius", new CornerRadius(),
			null,
			delegate(C1Button c, CornerRadius o, CornerRadius n)
			{
				c.OnCornerRadiusPropertyChanged(o, n);
			});
		/// <summary>
		/// Gets or sets the border brush of the button when the keyboard is focused over the button.
		/// </summary>
		public static readonly DependencyProperty FocusBrushProperty =
			DependencyPropertyEx.Register<C1Button, Brush>("FocusBrush", null,
			null,
			delegate(C1Button c, Brush o, Brush n)
			{
				c.OnFocusBrushPropertyChanged(o, n);
			});
		#endregion


		#region ** Properties
		/// <summary>
		/// Gets or sets the border alignment to control the alignment of button border.
		/// </summary>
		public BorderAlignment BorderAlignment
		{
			// Defaults to BorderAlignment.Inner.
			get { return (BorderAlignment)GetValue(BorderAlignmentProperty); }
			set { SetValue(BorderAlignmentProperty, value); }
		}
		private void OnBorderAlignmentPropertyChanged(BorderAlignment oldValue, BorderAlignment newValue)
		{
		}
		/// <summary>
		/// Gets or sets the background brush of the button when the mouse is over the button.
		/// </summary>
		public Brush MouseOverBrush
		{
			// Null unless set, like PressedBrush and FocusBrush.
			get { return (Brush)GetValue(MouseOverBrushProperty); }
			set { SetValue(MouseOverBrushProperty, value); }
		}
		private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}
		/// <summary>
		/// Gets or sets the background brush of the button when the button is pressed.
		/// </summary>
		public Brush PressedBrush
		{
			get { return (Brush)GetValue(PressedBrushProperty); }
			set { SetValue(PressedBrushProperty, value); }
		}
		private void OnPressedBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}
		/// <summary>
		/// Gets or sets the corner radius of the border of the button.
		/// </summary>
		public CornerRadius CornerRadius
		{
			// Defaults to a radius of zero on every corner.
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
		private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
		}
		/// <summary>
		/// Gets or sets the border brush of the button when the keyboard is focused over the button.
		/// </summary>
		public Brush FocusBrush
		{
			get { return (Brush)GetValue(FocusBrushProperty); }
			set { SetValue(FocusBrushProperty, value); }
		}
		private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
		}
		#endregion ** Properties

		#region ** Override

		/// <summary>
		/// Builds the visual tree for the control when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// Marks the control as not loaded while the template is rebuilt, so a second template
			// application starts from the unloaded state.
			if (_isLoaded)
			{
				_isLoaded = false;
			}
			string errors = string.Empty;
			base.OnApplyTemplate();
			// Set only after the base call has built the template tree.
			_isLoaded = true;
			// When errors are collected, the control stays unloaded. Without a template it returns
			// quietly, at design time it does not throw, and otherwise the errors are reported in
			// an exception.
			if (!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				if (Template == null)
				{
					return;
				}
				if (!ViewEx.IsDesignTime(this))
				{
					// Invariant culture keeps the message format the same under every machine
					// locale.
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1Button.\nDetails: {0}", errors));
				}
			}
			else
			{
				// Runs only when no errors were collected, after the template tree exists.
				InitializeUI();
			}
		}

		#endregion

		#region ** Initialization

		/// <summary>
		/// Initializes the UI.
		/// </summary>
		private void InitializeUI()
		{


		}

		#endregion ** Initialization
	}
}

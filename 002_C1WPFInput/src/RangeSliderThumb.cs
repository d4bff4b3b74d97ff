using System;
using System.Globalization;
using System.Windows;
using C1.Util.Licensing;
using C1.WPF.Core;

namespace C1.WPF.Input
{
	/// <summary>
	/// Represents the thumb control that is in RangeSlider.
	/// </summary>
	public class RangeSliderThumb :
		System.Windows.Controls.Primitives.Thumb
	{
		/// <summary>
		/// Identifies the <see cref="CornerRadius"/> dependency property.
		/// </summary>
		public static readonly System.Windows.DependencyProperty CornerRadiusProperty;

		/// <summary>
		/// Gets or sets the corner radius.
		/// </summary>
		public System.Windows.CornerRadius CornerRadius
		{
			get
			{
				return (System.Windows.CornerRadius)GetValue(CornerRadiusProperty);
			}
			set
			{
				SetValue(CornerRadiusProperty, value);
			}
		}
		private void OnCornerRadiusPropertyChanged(System.Windows.CornerRadius oldValue, System.Windows.CornerRadius newValue)
		{
		}

		/// <summary>
		/// Registers CornerRadius with all corners at zero by default and forwards each change to
		/// the instance handler. It also overrides the default style key so the thumb takes its own
		/// implicit style rather than the one for Thumb.
		/// </summary>
		static RangeSliderThumb()
		{
			CornerRadiusProperty = DependencyPropertyEx.Register<RangeSliderThumb, System.Windows.CornerRadius>("CornerRadius", default(System.Windows.CornerRadius), null, (c, o, n) => {
				c.OnCornerRadiusPropertyChanged(o, n);
			});
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSliderThumb), new FrameworkPropertyMetadata(typeof(RangeSliderThumb)));
		}

		/// <summary>
		/// Creates a new instance of RangeSliderThumb.
		/// </summary>
		public RangeSliderThumb()
		{
			LicenseHelper.Validate(typeof(RangeSliderThumb), this);
		}

		internal bool _isLoaded;

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or
		/// internal processes (such as a rebuilding layout pass) call
		/// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest
		/// terms, this means the method is called just before a UI element displays in an
		/// application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// _isLoaded is false while the template is being applied and becomes true only once
			// base.OnApplyTemplate has returned.
			if (_isLoaded)
				_isLoaded = false;
			var errors = string.Empty;
			base.OnApplyTemplate();
			_isLoaded = true;
			if(!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				// With no template set at all, the control stays unloaded without throwing.
				if (Template == null)
					return;
				// In the designer a template error is swallowed so the design surface keeps
				// rendering.
				if (!ViewEx.IsDesignTime(this))
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Template cannot be applied to RangeSliderThumb.\nDetails: {0}", errors));
			}
		}
	}
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
	/// <summary>
	/// Container for content that does not shrink when its content is reduced in Size.
	/// </summary>
	public class AutoSizeContentPresenter : ContentPresenter
	{
		/// <summary>
		/// Largest size reported so far in a growing mode. It is updated only in GrowOnly and
		/// GrowHorizontally.
		/// </summary>
		private Size _cachedSize;

		/// <summary>
		/// Instantiates a new instance of the AutoSizeContentPresenter class.
		/// </summary>
		public AutoSizeContentPresenter()
		{
			LicenseHelper.Validate(typeof(AutoSizeContentPresenter), this);
		}
		/// <summary>
		/// Identifies the AutoSizeMode dependency property.
		/// </summary>
		public static readonly DependencyProperty AutoSizeModeProperty = DependencyPropertyEx.Register<AutoSizeContentPresenter, AutoSizeMode>("AutoSizeMode", AutoSizeMode.GrowAndShrink, null,
			(c, o, n) => c.OnAutoSizeModePropertyChanged(o, n));
		/// <summary>
		/// Invalidates the auto size.
		/// </summary>
		public void InvalidateAutoSize()
		{
			// Resetting to 0x0 lets the next measure start again from the current content size.
			_cachedSize = default(Size);
			this.InvalidateMeasure();
		}
		/// <summary>
		/// Measures  the size in layout required for child elements and determines their Size.
		/// </summary>
		/// <param name="availableSize">The available size passed on to the base measurement.</param>
		/// <returns>Always returns the required size.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size size = base.MeasureOverride(availableSize);
			// Each dimension keeps its maximum across measures. For example, 100x20 then 60x30
			// reports 100x30.
			if (this.AutoSizeMode == AutoSizeMode.GrowOnly)
			{
				_cachedSize = new Size(Math.Max(_cachedSize.Width, size.Width), Math.Max(_cachedSize.Height, size.Height));
				return _cachedSize;
			}
			else if (this.AutoSizeMode == AutoSizeMode.GrowHorizontally)
			{
				// Only the width is held. The height follows the content, so 100x20 then 60x30
				// reports 100x30, and then 50x10 reports 100x10.
				_cachedSize = new Size(Math.Max(_cachedSize.Width, size.Width), size.Height);
				return _cachedSize;
			}
			// GrowAndShrink leaves the cache untouched, so a later switch back to a growing mode
			// resumes from the old maximum.
			return size;
		}
		/// <summary>
		/// Gets or sets the AutoSizeMode associated with this
		/// presenter.
		/// </summary>
		/// <value>A AutoSizeMode value that defines the size behavior.</value>
		public AutoSizeMode AutoSizeMode
		{
			get { return (AutoSizeMode)GetValue(AutoSizeModeProperty); }
			set { SetValue(AutoSizeModeProperty, value); }
		}

		private void OnAutoSizeModePropertyChanged(AutoSizeMode oldValue, AutoSizeMode newValue)
		{
			if (newValue != oldValue)
			{
				// Changing the mode keeps the cached size. Only InvalidateAutoSize clears it.
				this.InvalidateMeasure();
			}
		}
	}
}

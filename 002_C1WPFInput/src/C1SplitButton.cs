using C1.Util.Licensing;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using C1.WPF.Core;
using System.Linq.Expressions;

namespace C1.WPF.Input
{
	/// <summary>
	/// C1SplitButton consist of a button and dropdown allowing to execute first clicked button by users.
	/// </summary>
	[TemplatePart(Name = "Button", Type = typeof(C1Button))]
	public class C1SplitButton : C1DropDown
	{
		internal bool _isLoaded;
		internal C1Button _elementButton;
		internal const string ButtonElementName = "Button";

		/// <summary>
		/// Points the default style key at this type so the split button takes its own implicit
		/// style rather than the one for C1DropDown.
		/// </summary>
		static C1SplitButton()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1SplitButton), new FrameworkPropertyMetadata(typeof(C1SplitButton)));
		}

		/// <summary>
		/// Creates a new instance of C1SplitButton.
		/// </summary>
		public C1SplitButton()
		{
			LicenseHelper.Validate(typeof(C1SplitButton), this);
		}

		/// <summary>
		/// Occurs when button click.
		/// </summary>
		public event RoutedEventHandler Click;

		private void InitializeUI()
		{
			// Click is re-raised with the inner button's sender and arguments, so handlers see the
			// template's button as sender, not this control.
			_elementButton.Click += (s, e) =>
			{
				Click?.Invoke(s, e);
			};
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or
		/// internal processes (such as a rebuilding layout pass) call
		/// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest
		/// terms, this means the method is called just before a UI element displays in an
		/// application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			if (_isLoaded)
				_isLoaded = false;
			var errors = string.Empty;
			base.OnApplyTemplate();
			_isLoaded = true;
			// Button is a required part, so a template without it produces an error below instead
			// of a null button.
			_elementButton = GetTemplateChild<C1Button>(ButtonElementName, true, ref errors);
			if(!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				if (Template == null)
					return;
				if (!ViewEx.IsDesignTime(this))
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1SplitButton.\nDetails: {0}", errors));
			}
			else
			{
				// Runs only when every required part was found, so _elementButton is not null
				// here.
				InitializeUI();
			}
		}
		/// <summary>
		/// The result is null when the part is absent or is not a T; VerifyTemplateChild gets the
		/// required flag and appends to errors.
		/// </summary>
		T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			var child = GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return child as T;
		}
		/// <summary>
		/// Looks the key up in root.Resources; the result is null when the key is absent or the
		/// value is not a T.
		/// </summary>
		static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object resource = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
			return resource as T;
		}

		static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}
	}
}

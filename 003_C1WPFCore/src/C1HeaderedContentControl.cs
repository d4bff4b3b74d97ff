using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;
	
namespace C1.WPF.Core
{
[System.Windows.TemplateVisualStateAttribute(Name = "Normal", GroupName = "CommonStates")]
[System.Windows.TemplateVisualStateAttribute(Name = "MouseOver", GroupName = "CommonStates")]
[System.Windows.TemplateVisualStateAttribute(Name = "Disabled", GroupName = "CommonStates")]
[System.Windows.TemplateVisualStateAttribute(Name = "Focused", GroupName = "CommonStates")]
[System.Windows.TemplatePartAttribute(Name="HeaderPresenter", Type=typeof(ContentPresenter))]
public class C1HeaderedContentControl : System.Windows.Controls.ContentControl, IDependencyObject
{
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// State priority is fixed: Disabled wins over Focused, Focused wins over MouseOver,
			// and Normal applies only when none hold. Each branch returns right after choosing a
			// state, so reordering these checks changes which state shows when several conditions
			// are true at once.
			if (!(IsEnabled))
			{
				C1.WPF.Core.VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
				return;
			}
			if (IsFocused)
			{
				C1.WPF.Core.VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
				return;
			}
			if (IsMouseOver)
			{
				C1.WPF.Core.VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
				return;
			}
			C1.WPF.Core.VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
		}

		internal System.Boolean _isLoaded;

		
public static readonly System.Windows.DependencyProperty HeaderProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Object>(
	"Header",			 null, 
			null, 
		(c, o, n) => { c.OnHeaderPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the Header property.
		/// </summary>
		public System.Object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}


		/// <summary>
		/// Handles changes to the Header property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderPropertyChanged(System.Object oldValue, System.Object newValue)
		{
			OnHeaderChanged(oldValue);
		}

		private void OnHeaderChanged(object oldValue)
		{
			// The presenter is null before the template is applied. In that case InitializeUI
			// later copies Header into it, so a change made early is not lost.
			if (_elementHeaderPresenter != null)
			{
			_elementHeaderPresenter.Content = Header;
			}
			// Header is registered as a logical child, so it takes part in inherited properties,
			// resource lookup and element-name lookup. The old value is removed before the new one
			// is added, so a value is never parented twice. Null on either side goes through these
			// same calls.
			RemoveLogicalChild(oldValue);
			AddLogicalChild(Header);
		}
		
		
		
	internal const string HeaderPresenterElementName = @"HeaderPresenter";
	
	internal ContentPresenter _elementHeaderPresenter;
	
	


public static readonly System.Windows.DependencyProperty HeaderTemplateProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.DataTemplate>(
	"HeaderTemplate",			 null, 
			null, 
		(c, o, n) => { c.OnHeaderTemplatePropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderTemplate property.
		/// </summary>
		public System.Windows.DataTemplate HeaderTemplate
		{
			get { return (System.Windows.DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderTemplate property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderTemplatePropertyChanged(System.Windows.DataTemplate oldValue, System.Windows.DataTemplate newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderFontFamilyProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.Media.FontFamily>(
	"HeaderFontFamily",			new System.Windows.Media.FontFamily("Portable User Interface"), 
			null, 
		(c, o, n) => { c.OnHeaderFontFamilyPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderFontFamily property.
		/// </summary>
		public System.Windows.Media.FontFamily HeaderFontFamily
		{
			get { return (System.Windows.Media.FontFamily)GetValue(HeaderFontFamilyProperty); }
			set { SetValue(HeaderFontFamilyProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderFontFamily property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderFontFamilyPropertyChanged(System.Windows.Media.FontFamily oldValue, System.Windows.Media.FontFamily newValue)
		{
		}
		
		
		

public static readonly System.Windows.DependencyProperty HeaderFontSizeProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Double>(
	"HeaderFontSize",			11d, 
			null, 
		(c, o, n) => { c.OnHeaderFontSizePropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderFontSize property.
		/// </summary>
		public System.Double HeaderFontSize
		{
			get { return (System.Double)GetValue(HeaderFontSizeProperty); }
			set { SetValue(HeaderFontSizeProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderFontSize property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderFontSizePropertyChanged(System.Double oldValue, System.Double newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderFontStretchProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.FontStretch>(
	"HeaderFontStretch",			default(System.Windows.FontStretch), 
			null, 
		(c, o, n) => { c.OnHeaderFontStretchPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderFontStretch property.
		/// </summary>
		public System.Windows.FontStretch HeaderFontStretch
		{
			get { return (System.Windows.FontStretch)GetValue(HeaderFontStretchProperty); }
			set { SetValue(HeaderFontStretchProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderFontStretch property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderFontStretchPropertyChanged(System.Windows.FontStretch oldValue, System.Windows.FontStretch newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderFontStyleProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.FontStyle>(
	"HeaderFontStyle",			default(System.Windows.FontStyle), 
			null, 
		(c, o, n) => { c.OnHeaderFontStylePropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderFontStyle property.
		/// </summary>
		public System.Windows.FontStyle HeaderFontStyle
		{
			get { return (System.Windows.FontStyle)GetValue(HeaderFontStyleProperty); }
			set { SetValue(HeaderFontStyleProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderFontStyle property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderFontStylePropertyChanged(System.Windows.FontStyle oldValue, System.Windows.FontStyle newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderFontWeightProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.FontWeight>(
	"HeaderFontWeight",			default(System.Windows.FontWeight), 
			null, 
		(c, o, n) => { c.OnHeaderFontWeightPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderFontWeight property.
		/// </summary>
		public System.Windows.FontWeight HeaderFontWeight
		{
			get { return (System.Windows.FontWeight)GetValue(HeaderFontWeightProperty); }
			set { SetValue(HeaderFontWeightProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderFontWeight property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderFontWeightPropertyChanged(System.Windows.FontWeight oldValue, System.Windows.FontWeight newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderPaddingProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.Thickness>(
	"HeaderPadding",			default(System.Windows.Thickness), 
			null, 
		(c, o, n) => { c.OnHeaderPaddingPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderPadding property.
		/// </summary>
		public System.Windows.Thickness HeaderPadding
		{
			get { return (System.Windows.Thickness)GetValue(HeaderPaddingProperty); }
			set { SetValue(HeaderPaddingProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderPadding property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderPaddingPropertyChanged(System.Windows.Thickness oldValue, System.Windows.Thickness newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HorizontalHeaderAlignmentProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.HorizontalAlignment>(
	"HorizontalHeaderAlignment",			System.Windows.HorizontalAlignment.Stretch, 
			null, 
		(c, o, n) => { c.OnHorizontalHeaderAlignmentPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HorizontalHeaderAlignment property.
		/// </summary>
		public System.Windows.HorizontalAlignment HorizontalHeaderAlignment
		{
			get { return (System.Windows.HorizontalAlignment)GetValue(HorizontalHeaderAlignmentProperty); }
			set { SetValue(HorizontalHeaderAlignmentProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HorizontalHeaderAlignment property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHorizontalHeaderAlignmentPropertyChanged(System.Windows.HorizontalAlignment oldValue, System.Windows.HorizontalAlignment newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty VerticalHeaderAlignmentProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.VerticalAlignment>(
	"VerticalHeaderAlignment",			System.Windows.VerticalAlignment.Stretch, 
			null, 
		(c, o, n) => { c.OnVerticalHeaderAlignmentPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the VerticalHeaderAlignment property.
		/// </summary>
		public System.Windows.VerticalAlignment VerticalHeaderAlignment
		{
			get { return (System.Windows.VerticalAlignment)GetValue(VerticalHeaderAlignmentProperty); }
			set { SetValue(VerticalHeaderAlignmentProperty, value); }
		}


		/// <summary>
		/// Handles changes to the VerticalHeaderAlignment property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnVerticalHeaderAlignmentPropertyChanged(System.Windows.VerticalAlignment oldValue, System.Windows.VerticalAlignment newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderBackgroundProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.Media.Brush>(
	"HeaderBackground",			 null, 
			null, 
		(c, o, n) => { c.OnHeaderBackgroundPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderBackground property.
		/// </summary>
		public System.Windows.Media.Brush HeaderBackground
		{
			get { return (System.Windows.Media.Brush)GetValue(HeaderBackgroundProperty); }
			set { SetValue(HeaderBackgroundProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderBackground property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderBackgroundPropertyChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
		{
		}
		
		
		


public static readonly System.Windows.DependencyProperty HeaderForegroundProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Windows.Media.Brush>(
	"HeaderForeground",			 null, 
			null, 
		(c, o, n) => { c.OnHeaderForegroundPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the HeaderForeground property.
		/// </summary>
		public System.Windows.Media.Brush HeaderForeground
		{
			get { return (System.Windows.Media.Brush)GetValue(HeaderForegroundProperty); }
			set { SetValue(HeaderForegroundProperty, value); }
		}


		/// <summary>
		/// Handles changes to the HeaderForeground property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnHeaderForegroundPropertyChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
		{
		}
		
		
		
		
		private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
		{
			ChangeVisualStateCommon(true);
		}


/// <summary>
/// Hides the inherited UIElement.IsFocused with a settable dependency property owned by this
/// control, so focus state lives here and raises a change callback. It is set to true on GotFocus
/// and false on LostFocus; both events are routed, so focus landing on a child element also marks
/// this control as focused.
/// </summary>
public static readonly System.Windows.DependencyProperty IsFocusedProperty = 
			DependencyPropertyEx.Register<C1.WPF.Core.C1HeaderedContentControl, System.Boolean>(
	"IsFocused",			false, 
			null, 
		(c, o, n) => { c.OnIsFocusedPropertyChanged(o, n); });
		
		
		
		/// <summary>
		/// Gets or sets the IsFocused property.
		/// </summary>
		public System.Boolean IsFocused
		{
			get { return (System.Boolean)GetValue(IsFocusedProperty); }
			set { SetValue(IsFocusedProperty, value); }
		}


		/// <summary>
		/// Handles changes to the IsFocused property.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		private void OnIsFocusedPropertyChanged(System.Boolean oldValue, System.Boolean newValue)
		{
			ChangeVisualStateCommon(true);
		}
		
		
		


static C1HeaderedContentControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1HeaderedContentControl), new FrameworkPropertyMetadata(typeof(C1HeaderedContentControl)));
			InitializeStatic();
		}

		private static void InitializeStatic()
		{
			// The control is not a tab stop by default, so keyboard focus passes to the content
			// inside it rather than stopping on the container itself.
			Control.IsTabStopProperty.OverrideMetadata(typeof(C1HeaderedContentControl), new FrameworkPropertyMetadata(false));
		}
		public C1HeaderedContentControl()
		{
			C1.Util.Licensing.LicenseHelper.Validate(typeof(C1HeaderedContentControl), this);
			
		// Loaded sets the first visual state without animation. Later enable and disable changes
		// go through transitions.
		this.Loaded += (a,b) => ChangeVisualStateCommon(false);
		this.IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
		this.GotFocus += C1Control_GotFocus;
		this.LostFocus += C1Control_LostFocus;

                InitializeModel();
		}
		
		
		private void C1Control_LostFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = false;
		}
		private void C1Control_GotFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = true;
		}
		
		

		private void InitializeModel()
		{
			// The header font size and family follow the control's own FontSize and FontFamily
			// through bindings. Setting HeaderFontSize or HeaderFontFamily directly replaces the
			// local binding, and from then on the header stops following the control's font.
			BindingEx.SetBinding(this, C1.WPF.Core.C1HeaderedContentControl.HeaderFontSizeProperty, this, @"FontSize", System.Windows.Data.BindingMode.Default, null, true);
			BindingEx.SetBinding(this, C1.WPF.Core.C1HeaderedContentControl.HeaderFontFamilyProperty, this, @"FontFamily", System.Windows.Data.BindingMode.Default, null, true);
		}

		private void InitializeUI()
		{
			if (_elementHeaderPresenter != null)
			{
			_elementHeaderPresenter.Content = Header;
			}
			
		}

 		private void FinalizeUI()
		{
			if (_elementHeaderPresenter != null)
			{
			_elementHeaderPresenter.Content = null;
			}
			
		}
		
		
		public override void OnApplyTemplate()
		{
			// A template can be applied more than once. The header presenter from the previous
			// template is emptied first, so Header is not left as the content of an element that
			// is being dropped before it is handed to the new presenter.
			if (_isLoaded)
			{
				_isLoaded = false;
				FinalizeUI();
			}
			string error = string.Empty;
			base.OnApplyTemplate();
			_isLoaded = true;

 			// HeaderPresenter is passed as not required. A template without it still loads, but
 			// the header content is then never shown. An error is raised only when the named
 			// element is present with the wrong type, depending on how VerifyTemplateChild reports
 			// it.
 			this._elementHeaderPresenter = GetTemplateChild<ContentPresenter>(HeaderPresenterElementName, false, ref error);
			if(!string.IsNullOrEmpty(error))
			{
			// On a template error the control is marked as not loaded. With no template at all it
			// returns quietly. At design time the error is also swallowed so the designer can keep
			// rendering; at run time it throws, and the message carries the collected error text.
			_isLoaded = false;		
			if(this.Template == null)
			return;
			if(!ViewEx.IsDesignTime(this))
			{
				throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to C1HeaderedContentControl.\nDetails: {0}", error));
			}
		}
			else
			{

				// The state is applied without transitions here, because the new template should
				// appear directly in the current state rather than animate into it. The same holds
				// for the Loaded handler.
				ChangeVisualStateCommon(false);

 			InitializeUI();

 			
			}

		}	
			
		/// <summary>
		/// This method is a safe way to find child elements. Instead of using GetTemplateChild
		/// or LayoutTreeHelper to find child elements, use this method. 
		/// </summary>
		/// <typeparam name="T">The type you want to find from child elements.</typeparam>
		/// <param name="childName">The child element's name.</param>
		/// <param name="required">Required element or not.</param>
		/// <param name="errors">Error messages output.</param>
		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			// A name that is not found returns null. VerifyTemplateChild adds any problem to
			// errors, and the as-cast then gives null when the element has the wrong type rather
			// than throwing.
			DependencyObject obj = base.GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(
				typeof(T), 
				"template part", 
				childName, 
				obj,
				required,
				ref errors);
			return obj as T;
		}

		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object obj = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(
				typeof(T), 
				"resource", 
				resourceName, 
				obj,
				required,
				ref errors);
			return obj as T;
		}


		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}
		
	
	/// <summary>
	/// IsMouseOver is a read-only framework property that has no callback of its own here. It is
	/// caught in this override so that hovering updates the visual state. The base call runs first
	/// so the normal property handling is kept.
	/// </summary>
	protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
		{ 
			base.OnPropertyChanged( e );
			if (e.Property == System.Windows.UIElement.IsMouseOverProperty) 
			{ 
				OnIsMouseOverPropertyChanged((System.Boolean)e.OldValue, (System.Boolean)e.NewValue); 
			}  
		}
	
	}
	
	
			
			
}

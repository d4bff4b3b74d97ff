/*
 * Extends the WPF TextBox with a C1Text property kept in step with Text, a placeholder shown or
 * hidden through visual states, focus tracking with optional select-on-focus, and an internal
 * TextTranslation notification. The static constructor registers the dependency properties and
 * overrides Text metadata so that every Text change reaches OnTextPropertyChanged. The instance
 * constructor wires the focus, Loaded, TextChanged and text-composition handlers. Typed text is
 * mirrored into C1Text, and C1Text assignments are pushed back into Text; after a template is
 * applied, InternalText is bound to Text so each change refreshes the placeholder. A private bit
 * set coordinates IME composition events with TextChanged and the Text callback, so
 * TextTranslation fires once per settled edit.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.Util.Licensing;
using C1.WPF.Core;

namespace C1.WPF.Input
{
	/// <summary>
	/// Represents the base class for C1 controls that use C1TextBoxBase.
	/// </summary>
	[TemplatePart(Name = "Placeholder", Type = typeof(TextBlock))]
	[TemplatePart(Name = "FocusVisual", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "RootElement", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "PART_ContentHost", Type = typeof(FrameworkElement))]
	[TemplateVisualState(Name = "HidePlaceholder", GroupName = "PlaceholderStates")]
	[TemplateVisualState(Name = "ShowPlaceholder", GroupName = "PlaceholderStates")]
	[TemplateVisualState(Name = "Valid", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidUnfocused", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidFocused", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
	[StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public partial class C1TextBoxBase : TextBox, INotifyPropertyChanged
	{
		internal Storyboard _currentState;

		private bool? _isTabStop;
		/// <summary>
		/// Bit set of Flags values, read and written only through GetFlag and SetFlag, both of
		/// which accept combined masks.
		/// </summary>
		private Flags _flags;
		private enum Flags
		{
			ImeStarted = 0x00000004,
			ImeUpdated = 0x00000008,
			ImeReplaceStarted = 0x00000010,
			IgnorePromptChange = 0x00000020,
			LASTCOMMON = IgnorePromptChange,
			TextChangedTriggered = 0x00000040,
			CallbackTriggered = 0x00000080,
		}

		#region ** fields

		/// <summary>
		/// Identifies the <see cref="C1Text"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty C1TextProperty;
		/// <summary>
		/// Has no public wrapper; it exists to be bound to Text in InitializeUI, so its change
		/// callback runs the instance OnTextChanged, which copies the value into C1Text and
		/// refreshes the placeholder.
		/// </summary>
		private static readonly DependencyProperty InternalTextProperty;

		/// <summary>
		/// True only after a template application in which every required part was found.
		/// </summary>
		internal bool _isLoaded;
		internal TextBlock _elementPlaceholder;
		internal const string PlaceholderElementName = "Placeholder";
		internal FrameworkElement _elementFocusVisual;
		internal const string FocusVisualElementName = "FocusVisual";
		internal FrameworkElement _elementRootElement;
		internal const string RootElementElementName = "RootElement";
		internal FrameworkElement _elementPART_ContentHost;
		internal const string PART_ContentHostElementName = "PART_ContentHost";

		#endregion ** fields

		#region Public Events

		/// <summary>
		/// Occurs when user click on a key.
		/// </summary>
		public event System.Windows.Input.KeyEventHandler KeyDown;

		#endregion ** events

		/// <summary>
		/// Gets or sets the current text.
		/// </summary>
		public string C1Text
		{
			get { return (string)GetValue(C1TextProperty); }
			set
			{ SetValue(C1TextProperty, value); }
		}

		#region INotifyPropertyChanged Members
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion ** INotifyPropertyChanged Members

		/// <summary>
		/// Gets whether the placeholder visible.
		/// </summary>
		public virtual bool IsPlaceholderVisible
		{
			get
			{
				// Read-only: the placeholder shows whenever Text is null or empty, even with
				// focus. Editable: it shows only while the box is unfocused and empty, so an empty
				// editable box hides it on GotFocus and shows it again on LostFocus.
				return this.IsReadOnly ? string.IsNullOrEmpty(this.Text) : !IsFocused && string.IsNullOrEmpty(this.Text);
			}
		}

		#region New Public Members
		/// <summary>
		/// Raised once an edit has been seen by both the TextChanged event and the Text property
		/// callback, or when an IME composition session starts.
		/// </summary>
		internal event EventHandler TextTranslation;
		internal virtual void OnTextTranslation()
		{
			if (TextTranslation != null)
			{
				TextTranslation(this, EventArgs.Empty);
			}
		}

		internal virtual void DoSelectOnFocus()
		{
			// Always selects everything on each focus. OnDefaultSelection, the registered default,
			// selects only when the caret is at 0 with nothing selected, so a selection placed
			// before focus is kept.
			if (SelectOnFocus == SelectOnFocusCondition.Always ||
				(SelectOnFocus == SelectOnFocusCondition.OnDefaultSelection && SelectionStart == 0 && SelectionLength == 0))
			{
				try
				{
					this.Select(0, this.Text.Length);
				}
				catch (Exception)
				{
					// System.Windows.Controls.TextBox can fail when selecting programmatically
					// while the text is changing; the control stays consistent, so the failure is ignored.
				}
			}
		}
		#endregion

		#region ** Text Dependency Property

		/// <summary>
		/// Called when the value of the Text dependency property has changed.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs e)
		{
			var newValue = (string)e.NewValue;
			// Setting C1Text only when it differs keeps the C1Text callback, which writes back
			// into Text, from looping.
			if (newValue != (string)GetValue(C1TextProperty))
			{
				SetValue(C1TextProperty, newValue);
			}
			UpdatePlaceholderVisibility();
		}

		/// <summary>
		/// Updates the visibility of the placeholder
		/// </summary>
		protected void UpdatePlaceholderVisibility()
		{
			ChangeVisualStatePlaceholder(true);
			OnPropertyChanged("IsPlaceholderVisible");
		}

		#endregion

		#region ** Press Key Dependency event

		/// <summary>
		/// Raises the KeyDown event
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// This KeyDown is a separate public event that hides UIElement.KeyDown; its handlers
			// run before TextBox key handling and can set Handled to suppress it.
			if (KeyDown != null)
			{
				KeyDown(this, e);
			}

			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}
		#endregion

		private void OnIsEnabledChanged(bool oldValue)
		{
			if (this.IsEnabled)
			{
				if (_isTabStop.HasValue)
				{
					IsTabStop = _isTabStop.Value;
				}
			}
			else
			{
				_isTabStop = base.IsTabStop;
				IsTabStop = false;
			}
		}

		#region ** Text property handling

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as C1TextBoxBase;
			var newValue = e.NewValue as string;
			// A null C1Text is stored into Text as an empty string. The comparison keeps a value
			// that came from Text from being written back into it.
			if (control.Text != newValue)
			{
				control.Text = newValue ?? "";
			}
		}

		private void C1TextBoxBase_TextChanged(object sender, TextChangedEventArgs e)
		{
			ProcessTextChangedEvent(e);
		}

		private void ProcessTextChangedEvent(TextChangedEventArgs e)
		{
			bool imeComposition = false;

			// A start that carried existing composition text marks a replacing session. If no
			// non-empty update has followed, this TextChanged belongs to the new session just
			// starting, so nothing is applied yet.
			if (GetFlag(Flags.ImeReplaceStarted))
			{
				imeComposition = true;
				SetFlag(Flags.ImeReplaceStarted, false);

				// new composition session replaces existing one

				if (!GetFlag(Flags.ImeUpdated))
				{
					// if starting next session right away, don't apply anything now
					return;
				}
			}

			if (GetFlag(Flags.ImeUpdated))
			{
				SetFlag(Flags.ImeUpdated, false);
				if (!imeComposition)
				{
					// in some cases, the update event can be triggered twice.
					// For example, MSPinyin text for hello is
					//		h		-> start
					//			h	-> update
					//		he		-> update
					//			he	-> update
					//		hell	-> update
					//		hello	-> update
					// however, when committing the text, two update' s are received, as in this sequence:
					//		hello	-> update
					//		hello	-> update
					//		hello	-> end
					// With each of the update, the BitState becomes ImeUpdated. Therefore, the second
					// update should be ignored.
					return;
				}
			}

			// The first TextChanged after a composition starts raises TextTranslation directly. It
			// also clears both pairing flags, so a half pair left over from before the session
			// cannot match later events.
			if (GetFlag(Flags.ImeStarted))
			{
				SetFlag(Flags.ImeStarted, false);
				SetFlag(Flags.TextChangedTriggered | Flags.CallbackTriggered, false);
				OnTextTranslation();
				return;
			}

			// TextChanged and the Text property callback can arrive in either order, and whichever
			// comes second raises TextTranslation and clears the other's flag. For example, if the
			// callback came first and set CallbackTriggered, this event raises the notification
			// and clears it.
			if (GetFlag(Flags.CallbackTriggered))
			{
				OnTextTranslation();
				SetFlag(Flags.CallbackTriggered, false);
			}
			else
			{
				SetFlag(Flags.TextChangedTriggered, true);
			}
		}

		private void OnTextPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (GetFlag(Flags.ImeUpdated))
			{
				// when ImeUpdated, no action should be taken when
				// either TextChanged or TextPropertyChanged is triggered

				return;
			}

			// Mirrors the pairing in ProcessTextChangedEvent: if TextChanged arrived first, this
			// callback completes the pair.
			if (GetFlag(Flags.TextChangedTriggered))
			{
				OnTextTranslation();
				SetFlag(Flags.TextChangedTriggered, false);
			}
			else
			{
				SetFlag(Flags.CallbackTriggered, true);
			}
		}

		private static void OnTextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((C1TextBoxBase)d).OnTextPropertyChanged(e);
		}

		private void C1TextBoxBase_TextInputStart(object sender, TextCompositionEventArgs e)
		{
			SetFlag(Flags.ImeStarted, true);
			// ImeReplaceStarted is set only when the new composition already holds text; a start
			// with empty composition text clears it.
			SetFlag(Flags.ImeReplaceStarted, !string.IsNullOrEmpty(e.TextComposition.CompositionText));
		}

		private void C1TextBoxBase_TextInputUpdate(object sender, TextCompositionEventArgs e)
		{
			// An update with empty composition text clears ImeUpdated, so only non-empty updates
			// suppress the change notifications that follow.
			SetFlag(Flags.ImeUpdated, !string.IsNullOrEmpty(e.TextComposition.CompositionText));
		}

		private bool GetFlag(Flags flag)
		{
			// True only when every bit in flag is set; for a combined mask such as
			// TextChangedTriggered | CallbackTriggered, both bits must be on.
			return flag == (_flags & flag);
		}

		private void SetFlag(Flags flag, bool on)
		{
			if (on)
			{
				_flags |= flag;
			}
			else
			{
				// Clearing with a combined mask turns off all of its bits at once, as
				// ProcessTextChangedEvent does for both pairing flags.
				_flags &= ~flag;
			}
		}
		#endregion

		static C1TextBoxBase()
		{
			C1TextProperty = DependencyProperty.Register("C1Text", typeof(String), typeof(C1TextBoxBase),
			  new PropertyMetadata("", new PropertyChangedCallback(OnTextChanged)));

			InternalTextProperty = DependencyProperty.Register("InternalText", typeof(String), typeof(C1TextBoxBase),
			  new PropertyMetadata(""
			 , delegate (DependencyObject d, DependencyPropertyChangedEventArgs a)
			 {
				 (d as C1TextBoxBase).OnTextChanged(a);
			 }));

			// Placeholder is registered under the string held in PlaceholderElementName, which is
			// the same as the template part name.
			PlaceholderProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.String>(PlaceholderElementName, null, null, (c, o, n) => {
				c.OnPlaceholderPropertyChanged(o, n);
			});
			IsFocusedProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.Boolean>("IsFocused", false, null, (c, o, n) => {
				c.OnIsFocusedPropertyChanged(o, n);
			});
			CornerRadiusProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.Windows.CornerRadius>("CornerRadius", default(System.Windows.CornerRadius), null, (c, o, n) => {
				c.OnCornerRadiusPropertyChanged(o, n);
			});
			SelectOnFocusProperty = DependencyPropertyEx.Register<C1TextBoxBase,SelectOnFocusCondition>("SelectOnFocus", SelectOnFocusCondition.OnDefaultSelection, null, (c, o, n) => {
				c.OnSelectOnFocusPropertyChanged(o, n);
			});
			ValidationDecoratorStyleProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.Windows.Style>("ValidationDecoratorStyle", null, null, (c, o, n) => {
				c.OnValidationDecoratorStylePropertyChanged(o, n);
			});
			MouseOverBorderBrushProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.Windows.Media.Brush>("MouseOverBorderBrush", null, null, (c, o, n) => {
				c.OnMouseOverBorderBrushPropertyChanged(o, n);
			});
			FocusBrushProperty = DependencyPropertyEx.Register<C1TextBoxBase,System.Windows.Media.Brush>("FocusBrush", null, null, (c, o, n) => {
				c.OnFocusBrushPropertyChanged(o, n);
			});
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1TextBoxBase), new FrameworkPropertyMetadata(typeof(C1TextBoxBase)));
			InitializeStatic();
		}

		private static void InitializeStatic()
		{
			// Overriding Text metadata for this type adds OnTextPropertyChangedCallback, so every
			// Text change, whether typed or set in code, reaches the IME pairing logic.
			TextProperty.OverrideMetadata(typeof(C1TextBoxBase), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnTextPropertyChangedCallback)));
			IsEnabledProperty.OverrideMetadata(typeof(C1TextBoxBase), new FrameworkPropertyMetadata(true));
		}

		/// <summary>
		/// Creates a new instance of C1TextBoxBase.
		/// </summary>
		public C1TextBoxBase()
		{
			LicenseHelper.Validate(typeof(C1TextBoxBase), this);
			// Loaded applies the placeholder and focus states without transitions, so the first
			// display does not animate.
			Loaded += (a, c) =>
			{
				ChangeVisualStatePlaceholder(false);
				ChangeVisualStateFocus(false);
			};
			// Focus events set IsFocused, whose change callback selects text when configured,
			// refreshes the placeholder and moves to Focused or Unfocused with transitions.
			GotFocus += C1Control_GotFocus;
			LostFocus += C1Control_LostFocus;
			InitializeModel();
		}

		private void InitializeModel()
		{
			UpdatePlaceholderVisibility();
			TextChanged += (s, e) =>
			{
				// Copies typed or pasted text into C1Text; the inequality check stops the C1Text
				// callback from writing Text again.
				if ((string)GetValue(C1TextBoxBase.C1TextProperty) != Text)
				{
					SetValue(C1TextBoxBase.C1TextProperty, Text);
				}
			};
			AddHandler(TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(C1TextBoxBase_TextInputStart), false);
			AddHandler(TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(C1TextBoxBase_TextInputUpdate), false);
			// handledEventsToo is true for TextChanged, so the IME bookkeeping still runs when
			// another handler marks the event handled; the composition start and update handlers
			// get only unhandled events.
			AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(C1TextBoxBase_TextChanged), true);
		}

		private void InitializeUI()
		{
			// Binding InternalText to this control's Text makes each Text change reach the
			// instance OnTextChanged. This runs on every successful template application, and a
			// new SetBinding replaces the earlier binding on InternalText.
			SetBinding(InternalTextProperty, BindingEx.From(new System.Windows.Data.Binding(), this, x => x.Text));
			UpdatePlaceholderVisibility();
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
			// Placeholder and FocusVisual are optional, while RootElement and PART_ContentHost are
			// required. Problems are collected in errors and reported together after all four
			// lookups.
			_elementPlaceholder = GetTemplateChild<TextBlock>(PlaceholderElementName, false, ref errors);
			_elementFocusVisual = GetTemplateChild<FrameworkElement>(FocusVisualElementName, false, ref errors);
			_elementRootElement = GetTemplateChild<FrameworkElement>(RootElementElementName, true, ref errors);
			_elementPART_ContentHost = GetTemplateChild<FrameworkElement>(PART_ContentHostElementName, true, ref errors);
			if(!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				// With no template at all the failure is silent; a template that lacks required
				// parts throws, except in the designer.
				if (Template == null)
					return;
				if (!ViewEx.IsDesignTime(this))
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1TextBoxBase.\nDetails: {0}", errors));
			}
			else
			{
				// States are applied without transitions because the visual tree has just been
				// built.
				ChangeVisualStatePlaceholder(false);
				ChangeVisualStateFocus(false);
				InitializeUI();
			}
		}
		/// <summary>
		/// Looks up a named part and passes it to ApplyTemplateHelper.VerifyTemplateChild, which
		/// can append to errors. The part is returned cast to T, or null when it is absent or of
		/// another type.
		/// </summary>
		T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			var child = GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return child as T;
		}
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

		#region ** Corner Radius Dependency Property

		/// <summary>
		/// Gets or sets the corner radius.
		/// </summary>
		public CornerRadius CornerRadius
		{
			get
			{
				return (CornerRadius)GetValue(CornerRadiusProperty);
			}
			set
			{
				SetValue(CornerRadiusProperty, value);
			}
		}
		private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
		}
		#endregion

		#region State

		protected void ChangeVisualStatePlaceholder(bool useTransitions)
		{
			// Goes to ShowPlaceholder when IsPlaceholderVisible holds and HidePlaceholder
			// otherwise. useTransitions is false at load and template time, and true after text or
			// focus changes.
			if (IsPlaceholderVisible)
			{
				VisualStateManagerEx.GoToState(this, "ShowPlaceholder", useTransitions);
			}
			else if (!IsPlaceholderVisible)
			{
				VisualStateManagerEx.GoToState(this, "HidePlaceholder", useTransitions);
			}

		}

		protected void ChangeVisualStateFocus(bool useTransitions)
		{
			// Goes to Focused or Unfocused from the IsFocused dependency property, which the
			// GotFocus and LostFocus handlers keep current.
			if (IsFocused)
			{
				VisualStateManagerEx.GoToState(this, "Focused", useTransitions);;
			}
			else if (!IsFocused)
			{
				VisualStateManagerEx.GoToState(this, "Unfocused", useTransitions);
			}
		}

		#endregion
	}
}

/*
 * Keeps a double Value in step with the text of a templated text box, in both directions.
 * UpdateFormat turns Format into an edit-time format (_format), a count of decimals to keep and a
 * scale divisor. UpdateTextFromValue uses _format while the text part has focus and Format
 * otherwise. Each edit raises TextTranslation. ElementText_TextTranslation compares the new text
 * with _lastCorrectSymbols, parses it with TryParseValue, writes Value and moves the caret. Value
 * changes pass through OnValueChanged, which clamps against Minimum/Maximum according to
 * RangeValidationMode and rewrites the text. A suspend counter keeps those rewrites from being
 * parsed again. InitializeUI runs only after OnApplyTemplate has found the required text part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
	/// <summary>
	/// The C1NumericBox control represents a Windows text box control.
	/// </summary>
	[TemplateVisualState(Name = "ShowButtons", GroupName = "ButtonsVisibilityStates")]
	[TemplateVisualState(Name = "HideButtons", GroupName = "ButtonsVisibilityStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Valid", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidUnfocused", GroupName = "ValidationStatesStates")]
	[TemplateVisualState(Name = "InvalidFocused", GroupName = "ValidationStatesStates")]
	[TemplatePart(Name = DecreaseElementName, Type = typeof(C1RepeatButton))]
	[TemplatePart(Name = IncreaseElementName, Type = typeof(C1RepeatButton))]
	[TemplatePart(Name = TextElementName, Type = typeof(C1TextBoxBase))]
	[StyleTypedProperty(Property = "IncreaseIconStyle", StyleTargetType = typeof(ContentControl))]
	[StyleTypedProperty(Property = "DecreaseIconStyle", StyleTargetType = typeof(ContentControl))]
	[StyleTypedProperty(Property = "IncreaseButtonStyle", StyleTargetType = typeof(C1RepeatButton))]
	[StyleTypedProperty(Property = "DecreaseButtonStyle", StyleTargetType = typeof(C1RepeatButton))]
	[StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
	public partial class C1NumericBox : Control
	{
		#region ** ctor
		/// <summary>
		/// Matches an exponent block at the start of the substring: 'e' or 'E', an optional sign,
		/// then one or more zeros, as in "E+000". Custom-format scanning uses it to consume the
		/// whole block in one step.
		/// </summary>
		static private readonly Regex ExpFormatRegex = new Regex(@"^(e|E)(\+|\-)?0+");
		/// <summary>
		/// Format used while editing, built by UpdateFormat; it is "" for a null or empty Format
		/// and for G or R, which means general formatting.
		/// </summary>
		private string _format = string.Empty;
		/// <summary>
		/// Divisor applied to parsed text and to step increments. One '%' gives 100 and one '‰'
		/// gives 1000, so with "0%" the text "50%" parses to 0.5.
		/// </summary>
		private double _valueScale = 1;
		/// <summary>
		/// Symbols of the last accepted text. Edits are diffed against this list, and it is the
		/// text restored when a general-format edit cannot be parsed.
		/// </summary>
		private IList<string> _lastCorrectSymbols = new List<string>();
		/// <summary>
		/// Symbol cache for the current Culture, refilled by OnCultureChanged and used for
		/// formatting, parsing and caret arithmetic.
		/// </summary>
		private string _numberGroupSeparator;
		private string _numberDecimalSeparator;
		private string _percentSymbol;
		private string _perMilleSymbol;
		private string _currencySymbol;
		/// <summary>
		/// Number of fraction digits CutDecimals keeps; -1 means no truncation.
		/// </summary>
		private int _decimals;
		/// <summary>
		/// Nesting depth of programmatic text writes; while it is above zero, TextTranslation is
		/// ignored.
		/// </summary>
		private int _textUpdateCounter;
		/// <summary>
		/// Set for the X and D standard formats; Value is then formatted and parsed as a long,
		/// which drops any fraction.
		/// </summary>
		private bool _isHex;
		private bool _isDecimal;
		/// <summary>
		/// IsTabStop saved on focus and restored when the text part loses focus, since Shift+Tab
		/// clears it for the moment.
		/// </summary>
		private bool _isTabStopInternal;
		private LanguageChangeNotifier _langNotifier;
		/// <summary>
		/// True only inside TextTranslation for general or exponential edit formats. It lets
		/// UpdateTextFromValue keep a trailing decimal separator, and the "0" before it, that the
		/// user has just typed.
		/// </summary>
		private bool _retainDecimalSeparator;
		//Workaround to prevent text translation on TouchMouse under WPF
		private Key _lastInputKey = Key.None;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1NumericBox"/> class.
		/// </summary>
		public C1NumericBox()
		{
			LicenseHelper.Validate(typeof(C1NumericBox), this);
			// States are set without transitions so the control first appears directly in its
			// resting state.
			this.Loaded += (a, oldvalue) =>
			{
				ChangeVisualStateButtonsVisibility(false);
				ChangeVisualStateCommon(false);
			};
			// Disabled outranks every other common state, so the common state is recomputed
			// whenever IsEnabled flips.
			this.IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
			// These handlers set the IsFocused property, whose change callback refreshes the
			// common visual state.
			this.GotFocus += C1Control_GotFocus;
			this.LostFocus += C1Control_LostFocus;
			InitializeModel();
		}

		private void InitializeModel()
		{
			// With no error template, validation errors show only through the states chosen by
			// ChangeValidationErrorState.
			Validation.SetErrorTemplate(this, null);
			// This first pass runs before the culture symbols are cached. It has no text part to
			// write to yet, and OnCultureChanged runs UpdateFormat again once the symbols are
			// filled.
			UpdateFormat(Format);
			OnCultureChanged(Culture);
			// Language changes come through the notifier and are written to Culture, which goes
			// back through OnCultureChanged.
			_langNotifier = new LanguageChangeNotifier(this, c => Culture = c);
			Loaded += (s, e) =>
			{
				ChangeValidationErrorState(this);
			};
		}

		private void InitializeUI()
		{
			// Caret and digit-position arithmetic assume left-to-right text, whatever the
			// control's own FlowDirection is.
			_elementText.FlowDirection = FlowDirection.LeftToRight;

			GotFocus += C1NumericBox_GotFocus;
			LostFocus += C1NumericBox_LostFocus;
			MouseEnter += C1NumericBox_MouseEnter;
			MouseLeave += C1NumericBox_MouseLeave;

			// Hooks on the text part: mouse-down focus redirection, focus sync, parsing of each
			// edit, and key handling in the preview phase so arrow keys are seen before the text
			// box moves the caret.
			_elementText.PreviewMouseLeftButtonDown += _elementText_PreviewMouseLeftButtonDown;
			_elementText.GotFocus += ElementText_GotFocus;
			_elementText.LostFocus += ElementText_LostFocus;
			_elementText.TextTranslation += ElementText_TextTranslation;
			// The text part's own select-on-focus is turned off; ElementText_GotFocus applies this
			// control's SelectOnFocus instead.
			_elementText.SelectOnFocus = SelectOnFocusCondition.Never;
			_elementText.PreviewKeyDown += ElementText_KeyDown;
			this.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(OnErrorEvent));

			_elementText.BindInputMethodProperties(this);
			// Text and selection are pushed first and SelectionChanged is hooked afterwards, so
			// this initial Select does not feed back into SelectionStart/SelectionLength.
			UpdateTextFromValue();
			UpdateSelection();
			_elementText.SelectionChanged += ElementText_SelectionChanged;

			// The Increase and Decrease parts are optional, so a template may leave them out.
			if (_elementDecrease != null)
			{
				// The button's style and brushes follow the control's own properties through
				// bindings, so restyling the control restyles the button.
				_elementDecrease.SetBinding(StyleProperty, this, "DecreaseButtonStyle", BindingMode.Default, null, true);
				_elementDecrease.SetBinding(BackgroundProperty, this, "Background", BindingMode.Default, null, false);
				_elementDecrease.SetBinding(ForegroundProperty, this, "Foreground", BindingMode.Default, null, false);
				_elementDecrease.SetBinding(BorderBrushProperty, this, "BorderBrush", BindingMode.Default, null, false);
				_elementDecrease.SetBinding(C1RepeatButton.MouseOverBrushProperty, this, "MouseOverBrush", BindingMode.Default, null, false);
				_elementDecrease.SetBinding(C1RepeatButton.PressedBrushProperty, this, "PressedBrush", BindingMode.Default, null, false);

				_elementDecrease.Click += ElementDecrease_Click;
			}

			if (_elementIncrease != null)
			{
				_elementIncrease.SetBinding(StyleProperty, this, "IncreaseButtonStyle", BindingMode.Default, null, true);
				_elementIncrease.SetBinding(BackgroundProperty, this, "Background", BindingMode.Default, null, false);
				_elementIncrease.SetBinding(ForegroundProperty, this, "Foreground", BindingMode.Default, null, false);
				_elementIncrease.SetBinding(BorderBrushProperty, this, "BorderBrush", BindingMode.Default, null, false);
				_elementIncrease.SetBinding(C1RepeatButton.MouseOverBrushProperty, this, "MouseOverBrush", BindingMode.Default, null, false);
				_elementIncrease.SetBinding(C1RepeatButton.PressedBrushProperty, this, "PressedBrush", BindingMode.Default, null, false);

				_elementIncrease.Click += ElementIncrease_Click;
			}
			// Read-only state is applied now that the parts exist; earlier changes to IsReadOnly
			// had nothing to act on.
			HandleIsReadOnlyProperty();
		}

		/// <summary>
		/// Builds the visual tree of the control and connects the template parts.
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

			// Only the text part is required. The buttons may be missing, and each missing or
			// mistyped part adds a message to errors.
			_elementText = GetTemplateChild<C1TextBoxBase>(TextElementName, true, ref errors);
			_elementIncrease = GetTemplateChild<C1RepeatButton>(IncreaseElementName, false, ref errors);
			_elementDecrease = GetTemplateChild<C1RepeatButton>(DecreaseElementName, false, ref errors);

			// If a required part is missing, the control stays unloaded. With no template or at
			// design time it returns quietly; at run time it throws with the collected messages.
			if (!string.IsNullOrEmpty(errors))
			{
				_isLoaded = false;
				if (this.Template == null)
					return;
				if (!ViewEx.IsDesignTime(this))
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1NumericBox.\nDetails: {0}", errors));
				}
			}
			else
			{
				ChangeVisualStateButtonsVisibility(false);
				ChangeVisualStateCommon(false);
				InitializeUI();
			}
		}

		/// <summary>
		/// Looks up a named part, records an error if it is absent or of the wrong type, and
		/// returns null in either case.
		/// </summary>
		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			DependencyObject child = base.GetTemplateChild(childName);
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
			return child as T;
		}

		/// <summary>
		/// Same check for an entry in the root element's resources instead of a named part.
		/// </summary>
		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			object resource = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
			return resource as T;
		}

		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}

		/// <summary>
		/// Text captured by BeginEdit and written into the text part on the next focus.
		/// </summary>
		private string keyChar = string.Empty;
		/// <summary>
		/// Set only around the Value assignment in SetValue so that OnValueChanged skips clamping.
		/// </summary>
		private bool AllowOutOfRangeValues { get; set; }
		/// <summary>
		/// The in-range value closest to zero. For [-5,10] it is 0, for [-10,-3] it is -3, and for
		/// [2,8] it is 2.
		/// </summary>
		private double DefaultValue
		{
			get
			{
				if (Minimum <= 0)
				{
					if (Maximum >= 0)
						return 0;
					return Maximum;
				}
				return Minimum;
			}
		}

		/// <summary>
		/// A value that is unchecked or in range is assigned with clamping bypassed. Otherwise it
		/// is assigned normally so that OnValueChanged can correct it. If Value ends up equal to
		/// the old value, OnValueChanged is called directly, because the property raises no change
		/// for an unchanged value. That direct call still clamps, rewrites the text and raises
		/// ValueChanged.
		/// </summary>
		internal void SetValue(double value, bool checkRange)
		{
			if (!checkRange || IsInRange(value))
			{
				AllowOutOfRangeValues = true;
				Value = value;
				AllowOutOfRangeValues = false;
			}
			else
			{
				var oldvalue = Value;
				Value = value;
				if (Value == oldvalue)
				{
					OnValueChanged(oldvalue);
				}
			}
		}

		private bool IsInRange(double value)
		{
			// NaN is in range only when AllowNull is set; otherwise both comparisons are false for
			// NaN.
			return (AllowNull && double.IsNaN(value)) || (Minimum <= value && value <= Maximum);
		}

		private void OnCultureChanged(CultureInfo oldValue)
		{
			// A null Culture is put back to its old value, which re-enters this method through the
			// property callback.
			if (Culture == null)
			{
				Culture = oldValue;
			}
			else
			{
				var numberFormat = Culture.NumberFormat;
				_numberGroupSeparator = numberFormat.NumberGroupSeparator;
				_numberDecimalSeparator = numberFormat.NumberDecimalSeparator;
				_percentSymbol = numberFormat.PercentSymbol;
				_perMilleSymbol = numberFormat.PerMilleSymbol;
				_currencySymbol = numberFormat.CurrencySymbol;
				// The format is analysed again because C, P and N take their decimal counts from
				// the culture, and custom formats insert the culture's percent and per-mille
				// symbols.
				if (Format != null)
				{
					UpdateFormat(Format);
				}
			}
		}

		/// <summary>
		/// Stores the typed text and subscribes a one-shot handler that applies it on the next
		/// focus; it always returns true.
		/// </summary>
		internal bool BeginEdit(TextCompositionEventArgs inputEventArgs)
		{
			//Show the symbol it typed while preview text input event.
			//Fix Bug: 143154
			keyChar = inputEventArgs.Text;
			GotFocus += NumericColumn_GotFocus;
			return true;
		}

		private void NumericColumn_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focus that arrives from a spin button drops the pending character and only removes
			// the handler.
			if (e.OriginalSource is System.Windows.Controls.Primitives.RepeatButton)
			{
				this.GotFocus -= NumericColumn_GotFocus;
				return;
			}
			// The typed character replaces the whole text. The caret goes after it, except for a
			// decimal separator, where it stays wherever the text assignment leaves it.
			_elementText.Text = keyChar;
			if (keyChar != _numberDecimalSeparator)
			{
				Select(keyChar.Length, 0);
			}
			// Only the focus that follows BeginEdit takes the typed character.
			this.GotFocus -= NumericColumn_GotFocus;
		}

		#region ** Culture property
		/// <summary>
		/// Gets or sets the culture used in numeric formatting.
		/// </summary>
		[Obsolete("The Culture property is obsolete, use the FrameworkElement.Language property instead.")]
		public CultureInfo Culture
		{
			get { return (CultureInfo)GetValue(CultureProperty); }
			set
			{
				SetValue(CultureProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Culture"/> dependency property.
		/// </summary>
		[Obsolete("The Culture property is obsolete, use the FrameworkElement.Language property instead.")]
		public static readonly DependencyProperty CultureProperty = DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(C1NumericBox), new PropertyMetadata(CultureInfo.CurrentCulture, OnCulturePropertyChanged));
		private static void OnCulturePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Forwards the change to the instance, passing the old culture so that a null value
			// can be undone.
			var numericBox = d as C1NumericBox;
			var oldvalue = (CultureInfo)e.OldValue;
			numericBox.OnCultureChanged(oldvalue);
		}
		#endregion

		private string GetTextValue()
		{
			// The internal Text getter reads the text part directly rather than TextProperty, so
			// it needs an applied template.
			return _elementText.Text;
		}

		#region ** events
		/// <summary>
		/// Occurs when the value of the control has changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs<double>> ValueChanged;
		/// <summary>
		/// Raises the <see cref="ValueChanged"/> event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnValueChanged(PropertyChangedEventArgs<double> e)
		{
			// ValueChanged is raised only from the path in OnValueChanged(double) that does not
			// write a corrected value back.
			if (ValueChanged != null)
				ValueChanged(this, e);
		}
		#endregion

		#region ** property changes

		private void OnFormatChanged(string oldValue)
		{
			// The old format is restored before throwing, so the property does not keep the
			// rejected string.
			if (!UpdateFormat(Format))
			{
				string invalidFormat = Format;
				Format = oldValue;
				throw new ArgumentException(string.Format("Invalid format {0}", invalidFormat));
			}
		}

		private void OnMaximumChanged(double oldValue)
		{
			// A Maximum below Minimum is raised to Minimum, which re-enters this callback with the
			// two equal. In any mode other than OnLostFocus, an out-of-range Value is then moved
			// to Maximum; for example, Value 80 becomes 50 when Maximum drops to 50.
			if (Maximum < Minimum)
			{
				Maximum = Minimum;
			}
			else if (this.RangeValidationMode != RangeValidationMode.OnLostFocus && !IsInRange(Value))
			{
				Value = Maximum;
			}
		}

		private void OnMinimumChanged(double oldValue)
		{
			// Mirror of OnMaximumChanged: Minimum is capped at Maximum, and an out-of-range Value
			// moves to Minimum unless validation waits for lost focus.
			if (Minimum > Maximum)
			{
				Minimum = Maximum;
			}
			else if (this.RangeValidationMode != RangeValidationMode.OnLostFocus && !IsInRange(Value))
			{
				Value = Minimum;
			}
		}

		/// <summary>
		/// Unless SetValue has bypassed it, this corrects the new value. NaN becomes DefaultValue
		/// when nulls are not allowed. In Always mode an out-of-range value reverts to the old one.
		/// Anything still outside [Minimum, Maximum] is clamped. With a range of 0..10 and an old
		/// value of 4, entering 15 gives 4 in Always mode and 10 in the other modes.
		/// </summary>
		private void OnValueChanged(double oldValue)
		{
			double newValue = Value;
			if (!AllowOutOfRangeValues)
			{
				if (double.IsNaN(newValue))
				{
					if (!AllowNull)
						newValue = DefaultValue;
				}
				else
				{
					if (this.RangeValidationMode == RangeValidationMode.Always && !IsInRange(newValue))
						newValue = oldValue;
					if (newValue < Minimum)
						newValue = Minimum;
					if (newValue > Maximum)
						newValue = Maximum;
				}
			}

			// A corrected value is written back, which re-enters this callback; that second pass
			// reaches the else branch. The NaN test is needed because NaN != NaN is true, so
			// without it a NaN value would be written back over and over.
			if ((!double.IsNaN(newValue) || !double.IsNaN(Value)) && newValue != Value)
			{
				SetValue(ValueProperty, newValue);
			}
			else
			{
				// The text is rewritten and ValueChanged is raised only once the value needs no
				// further correction.
				UpdateTextFromValue();
				OnValueChanged(new PropertyChangedEventArgs<double>() { OldValue = oldValue, NewValue = Value });
			}
			// Validation errors may have changed with the value, so the validation visual state is
			// refreshed.
			ChangeValidationErrorState(this);
		}

		private void OnIsReadOnlyChanged(bool oldValue)
		{
			HandleIsReadOnlyProperty();
		}

		private void OnIntervalChanged(int oldValue)
		{
		}

		#endregion

		/// <summary>
		/// Up and Down step by Increment, PageUp and PageDown by ten times Increment, and each step
		/// is divided by _valueScale. With "0%" and Increment 1, Up adds 0.01, which shows as one
		/// percent more.
		/// </summary>
		private bool ProcessInputKey(Key key)
		{
			if (key == Key.Up || key == Key.PageUp
			|| key == Key.Down || key == Key.PageDown)
			{
				// These keys are reported as handled whenever HandleUpDownKeys is set, even with a
				// zero Increment, so the text box never moves its caret on them. All other keys
				// return false.
				if (HandleUpDownKeys)
				{
					if (Increment != 0)
					{
						double incr = 0;
						switch (key)
						{
							case Key.Up:
								incr = Increment;
								break;
							case Key.PageUp:
								incr = Increment * 10;
								break;
							case Key.Down:
								incr = (-Increment);
								break;
							case Key.PageDown:
								incr = (-Increment) * 10;
								break;
						}
						if (incr != 0)
						{
							incr /= _valueScale;
							// From an empty (NaN) value a step lands on DefaultValue instead of
							// adding to NaN.
							if (double.IsNaN(this.Value))
							{
								this.SetValue(DefaultValue, true);
							}
							else
							{
								this.SetValue(Value + incr, true);
							}
							SelectDefaultText();
						}
					}
					return true;
				}
			}
			return false;
		}

		#region ** Managing text

		#region ** Value<->Text

		/// <summary>
		/// Counts the characters before position that are digits, '-' or the first character of the
		/// decimal separator. For "1,234.5" and position 4 the result is 3, because the group
		/// separator is skipped.
		/// </summary>
		private int GetCursorPositionWithoutSymbols(string text, int position)
		{
			int newPosition = 0;
			for (int i = 0; i < position; i++)
			{
				if (char.IsDigit(text[i]) || (text[i] == '-') || text[i] == _numberDecimalSeparator[0])
				{
					newPosition++;
				}
			}
			return newPosition;
		}

		/// <summary>
		/// Returns the logical index of the decimal separator in the text part, and reports whether
		/// the caret sits just after it.
		/// </summary>
		private int GetDecimalSeparatorPosition(out bool afterDecimalSeparator)
		{
			var text = _elementText.Text;
			afterDecimalSeparator = text.IndexOf(_numberDecimalSeparator) + 1 == SelectionStart;
			var position = text.IndexOf(_numberDecimalSeparator);
			return GetCursorPositionWithoutSymbols(text, position);
		}

		/// <summary>
		/// Inverse of GetCursorPositionWithoutSymbols: the caret goes before the counted character
		/// whose number exceeds position. For "1,234.5" and position 3 it lands at index 4, before
		/// the '4'. If beforeThousandSeparator is set and the count has been reached at a group
		/// separator, the caret stops before that separator. Otherwise it falls back to the end of
		/// the text.
		/// </summary>
		private void SetCursorPosition(int position, bool beforeThousandSeparator)
		{
			int newPosition = 0;
			string text = _elementText.Text;
			// The trailing percent symbol is trimmed so the caret is never placed after it.
			if (!string.IsNullOrEmpty(text))
				text = text.TrimEnd(_percentSymbol[0]);
			_elementText.SelectionLength = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (char.IsDigit(text[i]) || (text[i] == '-') || text[i] == _numberDecimalSeparator[0])
				{
					newPosition++;
					if (newPosition > position)
					{
						_elementText.SelectionStart = i;
						return;
					}
				}

				if (newPosition == position)
				{
					if (beforeThousandSeparator && text[i] == _numberGroupSeparator[0])
					{
						_elementText.SelectionStart = i;
						return;
					}
				}
			}
			_elementText.SelectionStart = text.Length;
		}

		private void UpdateTextFromValue()
		{
			// Writing the text raises TextTranslation; suspending updates makes that handler
			// ignore the write.
			SuspendTextUpdate();
			try
			{
				if (_elementText != null)
				{
					// Edit mode applies only while the text part has logical focus and is
					// editable. Otherwise the display Format is used.
					var hasFocus = this.C1GetLogicalFocusedElement() == _elementText && !IsReadOnly;
					var hasDropSeparator = _retainDecimalSeparator && hasFocus;
					#region** Get formatted value
					var format = hasFocus ? _format : Format;
					// A NaN value shows as empty text. Hex and D formats format a long, so the
					// fraction is dropped.
					string newText = Double.IsNaN(Value) ? "" : (_isHex || _isDecimal)
						? ((long)Value).ToString(format, Culture.NumberFormat)
						: Value.ToString(format, Culture.NumberFormat);
					#endregion

					#region ** Processing exponential notation (SilverLight does not support)
					bool isExponential = IsExponential(newText);
					// While editing, exponential text is expanded to plain digits so the user
					// edits the full number.
					if (hasFocus)
					{
						if (isExponential)
						{
							newText = ProcessExponential();
						}

						// While editing, a lone leading zero before the separator is dropped, so
						// "0.50" is edited as ".50". This does not happen while a separator the
						// user just typed is being kept.
						if (!hasDropSeparator && newText.Length > 1)
						{
							if (char.IsDigit(newText[0]) && char.GetNumericValue(newText[0]) == 0 && newText[1] == _numberDecimalSeparator[0])
							{
								newText = newText.Substring(1);
							}
						}

						// A separator the user typed but the value cannot show, as in "12."
						// parsing to 12, is appended again so typing can continue.
						if (hasDropSeparator)
						{
							if (_elementText.Text.Contains(_numberDecimalSeparator) || _elementText.Text.Contains("."))
							{
								if (!newText.Contains(_numberDecimalSeparator))
								{
									newText = newText + _numberDecimalSeparator;
								}
							}
						}
					}
					#endregion

					#region** Hack if value is 0 and user enter numbers before 0
					// If the current text equals the new text once leading zeros and group
					// separators are stripped, the current text is kept. Current "007" against new
					// "7" keeps "007", so zeros typed in front are not erased. X and D formats are
					// left out.
					if (hasFocus && (string.IsNullOrEmpty(Format) || !Format.StartsWith("X") && !Format.StartsWith("D")))
					{
						if (IsLeadingZero(newText)) newText = _elementText.Text;
					}
					#endregion


					if (hasFocus)
					{
						// The baseline for diffing is recorded only while editing, where
						// TextTranslation uses it.
						_lastCorrectSymbols = CompositeTextUtils.ConvertToSymbolList(newText);
					}

					_elementText.Text = newText;
					UpdateSelection();
				}
			}
			finally
			{
				ResumeTextUpdate();
			}
		}

		/// <summary>
		/// It hack if value is 0 and user enter numbers before 0
		/// </summary>
		/// <param name="newText"></param>
		/// <returns></returns>
		private bool IsLeadingZero(string newText)
		{
			// New text that starts with the separator is never treated as a leading-zero variant.
			if (newText.StartsWith(_numberDecimalSeparator)) return false;

			// Leading zeros and group separators are stripped one at a time from the old text, and
			// each shortened form is compared with the new text. Old text that starts with a group
			// separator qualifies only if a '0' follows it directly.
			var oldText = RemoveSymbols(_elementText.Text);
			newText = RemoveSymbols(newText);

			if (oldText.StartsWith(_numberGroupSeparator) && oldText.IndexOf("0") != 1)
			{
				return false;
			}
			while (oldText.StartsWith("0") || oldText.StartsWith(_numberGroupSeparator))
			{
				oldText = oldText.Substring(1);
				if (oldText.Equals(newText)) return true;
			}
			return false;
		}

		/// <summary>
		/// Remove the newText symbols for string that we are going to compare.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private string RemoveSymbols(string text)
		{
			// Strips leading characters while the text starts with the currency symbol, '-' or
			// '(', then removes one trailing ')'. With '$' as the currency symbol, "($1,200)"
			// becomes "1,200".
			while (text.Length > 0 && (text.StartsWith(_currencySymbol, StringComparison.Ordinal) || text.StartsWith("-") || text.StartsWith("(")))
			{
				text = text.Substring(1);
			}
			if (text.EndsWith(")"))
			{
				text = text.Substring(0, text.Length - 1);
			}

			return text;
		}

		private string ProcessExponential()
		{
			// Formats with 99 fixed decimals and trims trailing zeros. For example, 1.5E-05
			// becomes "0.000015", and a whole number loses its dangling separator. Zero would trim
			// to "0.", so it is returned as "0".
			var result = Value.ToString("F99", Culture.NumberFormat).TrimEnd('0');
			if (Value != 0)
			{
				if (result[result.Length - 1].ToString() == _numberDecimalSeparator)
				{
					return result.Replace(_numberDecimalSeparator, string.Empty);
				}
				return result;
			}
			return "0";
		}

		private bool IsExponential(string text)
		{
			// Text counts as exponential only if it contains 'E' and Format is itself an E or G
			// style. Text from "F2" never counts, even if it contains a currency 'E'.
			string tempFormat = Format ?? "";
			return text.ToUpperInvariant().Contains("E") && (tempFormat.ToUpperInvariant().Contains("E") || tempFormat.ToUpperInvariant().Contains("G"));
		}

		//Ticket: TFS-28432: resolved offset caused by leading zero when formatted as Exponential notation with sign symbol
		private bool NeedLeadingZeroOffset { get; set; }
		/// <summary>
		/// On losing focus with an exponential Format, this remembers the caret and whether the
		/// edit text began with '0'.
		/// </summary>
		private void SaveSelectionForExponential()
		{
			var newText = _isHex || _isDecimal ? ((long)Value).ToString(Format, Culture.NumberFormat) : Value.ToString(Format, Culture.NumberFormat);
			if (IsExponential(newText))
			{
				if (_elementText.Text != string.Empty)
				{
					NeedLeadingZeroOffset = _elementText.Text[0] == '0';
				}
				PreviousSelection = _elementText.SelectionStart;
			}
		}
		/// <summary>
		/// Restores the saved caret one position earlier when the saved text began with '0'. This
		/// runs before UpdateTextFromValue rewrites the text on focus.
		/// </summary>
		private void SetSelectionForExponential()
		{
			var newText = _isHex || _isDecimal ? ((long)Value).ToString(Format, Culture.NumberFormat) : Value.ToString(Format, Culture.NumberFormat);
			if (IsExponential(newText))
			{
				int newSelectionIndex = NeedLeadingZeroOffset ? PreviousSelection - 1 : PreviousSelection;
				SelectionStart = newSelectionIndex;
			}
		}

		private int PreviousSelection { get; set; }

		#endregion

		#endregion

		/// <summary>
		/// Sets text without parsing it and makes that text the new diff baseline. It does nothing
		/// before the template is applied.
		/// </summary>
		private void UpdateText(string newText)
		{
			if (_elementText == null) return;
			SuspendTextUpdate();
			try
			{
				_elementText.Text = newText;
				_lastCorrectSymbols = CompositeTextUtils.ConvertToSymbolList(newText);
			}
			finally
			{
				ResumeTextUpdate();
			}
		}

		/// <summary>
		/// Derives _format, _decimals, _isHex, _isDecimal and _valueScale from a format string,
		/// then rewrites the text. Standard formats are a letter plus up to two digits. Everything
		/// else is scanned as a custom pattern and rebuilt into an edit format that keeps the
		/// pattern's decimals, grouping, scaling and percent/per-mille symbols.
		/// </summary>
		private bool UpdateFormat(string format)
		{
			// Every field is reset first, so no state from the previous format leaks into the new
			// one.
			_format = "0";
			_isHex = false;
			_isDecimal = false;
			int symbolForPercent = 0;
			int symbolForPerMille = 0;
			int symbolsAfterDecimalSeparator = 0;
			int validDigitCount;
			if (string.IsNullOrEmpty(format))
			{
				_decimals = -1;
				_format = string.Empty;
			}
			else if (Regex.IsMatch(format, @"^(F|N|C|P|D|E|G|R|X)\d{0,2}$", RegexOptions.IgnoreCase))
			{
				// C, P and N take their decimal counts from the culture. E defaults to 6 decimals.
				// G and R clear the format, so editing is unformatted and nothing is truncated.
				char first = char.ToUpper(format[0]);
				switch (first)
				{
					case 'C':
						_decimals = this.Culture.NumberFormat.CurrencyDecimalDigits;
						break;
					case 'P':
						_decimals = this.Culture.NumberFormat.PercentDecimalDigits;
						symbolForPercent = 1;
						break;
					case 'E':
						_decimals = 6;
						break;
					case 'G':
					case 'R':
						_decimals = -1;
						format = string.Empty;
						break;
					case 'N':
					default:
						_decimals = this.Culture.NumberFormat.NumberDecimalDigits;
						break;
				}

				// Digits after the letter override the decimal count, so "N3" keeps 3. For G and R
				// the format is already empty, so "G5" keeps -1.
				if (format.Length > 1 && char.IsDigit(format[1]))
				{
					try
					{
						_decimals = int.Parse(format.Substring(1));
					}
					catch { }
				}

				if (first == 'E')
				{
					// E is rebuilt as a custom pattern that keeps the letter's case: "E2" becomes
					// "#.00E0", "E" becomes "#.000000E0", and "E0" becomes "0E0".
					format = (_decimals > 0 ? "#." + new string('0', _decimals) : "0") + format[0] + "0";
				}

				_isHex = first == 'X';
				_isDecimal = first == 'D';
				_format = format;
			}
			else
			{
				#region Parse: get _decimals, validDigitCount
				_decimals = 0;
				bool hasGroupSeparator = false;
				string eFormatValue = null;
				bool isEscaped = false;
				bool isAfterIntegerPart = false;
				bool isExponentialFormat = false;
				bool isDigitFound = false;
				int thousandsSeparatorCount = 0;
				int increment = 1;
				// The step is usually 1, but it jumps past the whole exponent block once one is
				// matched.
				for (int i = 0; i < format.Length; i += increment)
				{
					increment = 1;
					// The character after a backslash is skipped entirely.
					if (isEscaped)
						isEscaped = false;
					else
					{
						char currentCh = format[i];
						// Only the first section of a multi-section pattern is analysed.
						if (currentCh == ';')
							break;
						switch (currentCh)
						{
							case '\\':
								isEscaped = true;
								continue;
							case '#':
							case '0':
								// Placeholders after the exponent are ignored. Those after the
								// decimal point count as decimals.
								if (isExponentialFormat)
									continue;
								if (isAfterIntegerPart)
								{
									_decimals++;
									continue;
								}
								// Commas count as grouping only when another digit placeholder
								// follows them. Commas still pending at the '.' become scaling
								// commas.
								if (isDigitFound)
								{
									if (thousandsSeparatorCount > 0)
									{
										hasGroupSeparator = true;
										thousandsSeparatorCount = 0;
									}
								}
								else
								{
									isDigitFound = true;
								}
								continue;
							case '.':
								if (isAfterIntegerPart || isExponentialFormat)
									continue;
								// The number of scaling commas directly before the point is
								// recorded at the first '.' only.
								symbolsAfterDecimalSeparator = thousandsSeparatorCount;
								isAfterIntegerPart = true;
								continue;
							case ',':
								thousandsSeparatorCount++;
								continue;
							case '%':
								symbolForPercent++;
								continue;
							case '‰':
								symbolForPerMille++;
								continue;
							case 'E':
							case 'e':
								if (!isExponentialFormat)
								{
									var match = ExpFormatRegex.Match(format.Substring(i));
									if (match.Success)
									{
										// If the exponent comes before any point, the commas
										// pending at that position are treated as scaling commas.
										if (!isAfterIntegerPart)
										{
											symbolsAfterDecimalSeparator = thousandsSeparatorCount;
										}
										eFormatValue = match.Value;
										increment = eFormatValue.Length;
										isExponentialFormat = true;
									}
								}
								continue;
						}
					}
				}
				#endregion

				#region Build Dynamic format string

				// Example: "#,##0.00%" gives 2 decimals, grouping and one percent, and builds
				// "#,#.00%". A zero-decimal pattern starts from "0", or from "#,0" when grouped.
				validDigitCount = _decimals == 0 ? 1 : 0;
				// Grouping is dropped when the pattern has an exponent.
				bool hasGroupSeparators = hasGroupSeparator && eFormatValue == null;
				StringBuilder newFormat = new StringBuilder(validDigitCount == 1 && !hasGroupSeparators ? "0" : "#");
				if (hasGroupSeparators)
				{
					newFormat.Append(validDigitCount == 1 ? ",0" : ",#");
				}
				// Scaling commas are kept, so the edit text uses the same scale as the display
				// text.
				if (symbolsAfterDecimalSeparator > 0)
				{
					newFormat.Append(',', symbolsAfterDecimalSeparator);
				}
				// Decimals are rebuilt as fixed '0' placeholders, so the edit text always shows
				// the full fraction.
				if (validDigitCount != 1)
				{
					newFormat.Append('.');
					newFormat.Append('0', _decimals);
				}
				if (eFormatValue != null)
					newFormat.Append(eFormatValue);

				if (symbolForPercent > 0)
					newFormat.Insert(newFormat.Length, _percentSymbol, symbolForPercent);

				if (symbolForPerMille > 0)
					newFormat.Insert(newFormat.Length, _perMilleSymbol, symbolForPerMille);

				_format = newFormat.ToString();
				#endregion
			}

			// Each '%' adds 2 to the power of ten, each '‰' adds 3, and each scaling comma
			// subtracts 3. With "0,,.0" the base is -6, so a typed "1.5" becomes 1.5 / 10^-6 =
			// 1,500,000.
			int scaleFactorBase = symbolForPercent * 2 + (symbolForPerMille - symbolsAfterDecimalSeparator) * 3;
			_valueScale = scaleFactorBase == 0 ? 1 : Math.Pow(10, scaleFactorBase);

			UpdateTextFromValue();
			return true;
		}

		internal void SelectDefaultText()
		{
			// Selects the whole current text.
			SelectionStart = 0;
			SelectionLength = _elementText.Text.Length;
			UpdateSelection();
		}

		/// <summary>
		/// Selects a range of text in the control.
		/// </summary>
		/// <param name="start">The zero-based character index of the first character in the current text of the control to be selected.</param>
		/// <param name="length">The number of characters to select.</param>
		public void Select(int start, int length)
		{
			// Stores the requested range and pushes it to the text part if one is ready.
			SelectionStart = start;
			SelectionLength = length;
			UpdateSelection();
		}

		private void UpdateSelection()
		{
			// The range is pushed only when it differs from the text part's selection and the
			// start is not negative.
			if (_elementText != null && (_elementText.SelectionStart != SelectionStart || _elementText.SelectionLength != SelectionLength) && SelectionStart >= 0)
			{

				if (!BrowserInteropHelper.IsBrowserHosted)
				{
					// Outside browser hosting, nothing is selected while the text part is not
					// attached to a presentation source.
					var source = PresentationSource.FromVisual(_elementText);
					if (source == null || source.RootVisual == null) return;
				}
				_elementText.Select(SelectionStart, SelectionLength);
			}
		}

		private void C1NumericBox_MouseEnter(object sender, MouseEventArgs e)
		{
		}
		private void C1NumericBox_MouseLeave(object sender, MouseEventArgs e)
		{
		}

		private void _elementText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A click on an unfocused text part focuses the control instead and swallows the
			// click. The control's focus handler then moves focus into the text part, so
			// SelectOnFocus decides the selection rather than the click.
			if(!_elementText.IsFocused)
			{
				this.Focus();
				e.Handled = true;
			}
		}

		private void C1NumericBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// IsTabStop is captured on every focus so it can be restored after Shift+Tab changes
			// it.
			_isTabStopInternal = this.IsTabStop;

			// Focus is passed into the text part only when editing is allowed; a read-only control
			// keeps focus itself.
			if (_elementText != null && !IsReadOnly)
			{
				_elementText.Focus();
			}
			ChangeValidationErrorState(this);
		}
		private void C1NumericBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ChangeValidationErrorState(this);
		}

		private void OnErrorEvent(object sender, RoutedEventArgs e)
		{
			ChangeValidationErrorState(sender as C1NumericBox);
		}

		private void ChangeValidationErrorState(C1NumericBox numericBox)
		{
			// With errors, the state depends on focus; without errors, the control goes to
			// "Valid".
			if (Validation.GetErrors(numericBox).Count > 0)
			{
				if (IsFocused)
				{
					VisualStateManagerEx.GoToState(numericBox, "NumericInvalidFocused", false);
				}
				else
				{
					VisualStateManagerEx.GoToState(numericBox, "NumericInvalidUnfocused", false);
				}
			}
			else
			{
				VisualStateManagerEx.GoToState(numericBox, "Valid", false);
			}
		}

		private void ElementText_KeyDown(object sender, KeyEventArgs e)
		{
			// A read-only control swallows every key in the text part.
			if (this.IsReadOnly)
			{
				e.Handled = true;
				return;
			}

			#region *** fix bug Workaround to prevent text translation on TouchMouse under WPF - Bug 63173
			// Shift+Tab clears IsTabStop so reverse tabbing leaves the control instead of stopping
			// on the control itself. ElementText_LostFocus restores it.
			if (KeyboardUtil.Shift && e.Key == System.Windows.Input.Key.Tab)
			{
				this._isTabStopInternal = this.IsTabStop;
				this.IsTabStop = false;
			}
			// The key is kept so the next TextTranslation can tell Backspace from Delete.
			_lastInputKey = e.Key;
			#endregion

			e.Handled = ProcessInputKey(e.Key);
		}

		private void ElementText_TextTranslation(object sender, EventArgs e)
		{
			// The key is read once and reset, so it applies only to the edit it caused.
			var lastInputKey = _lastInputKey; // - Bug 63173 Workaround to prevent text translation on TouchMouse under WPF
			_lastInputKey = Key.None; // - Bug 63173 Workaround to prevent text translation on TouchMouse under WPF
			// Programmatic writes are ignored, and so are edits made while the text part lacks
			// logical focus, unless the no-matter-focus flag is set.
			if (IsTextUpdateSuspended)
				return;
			if (!_textTranslationNoMatterFocus && this.C1GetLogicalFocusedElement() != _elementText)
				return;

			var strVal = _elementText.Text;
			double val;
			// Partial negative zeros such as "-", "-0" or "-0." are kept as typed, since parsing
			// would give 0 and lose the sign. They become the new baseline, and the three shortest
			// forms put the caret at the end.
			if (Regex.IsMatch(strVal, @"^-0*(\.|\" + _numberDecimalSeparator + ")?0*$"))
			{
				if (strVal == "-" || strVal == "-0" || strVal == ("-" + _numberDecimalSeparator))
				{
					Select(strVal.Length, 0);
				}
				_lastCorrectSymbols = CompositeTextUtils.ConvertToSymbolList(strVal);
				return;
			}
			// A doubled separator in a negative zero, as in "-0..", is collapsed to one, with the
			// caret after it.
			if (Regex.IsMatch(strVal, @"^-0*(\" + _numberDecimalSeparator + "\\" + _numberDecimalSeparator + ")?0*$"))
			{
				_elementText.Text = strVal.Replace(_numberDecimalSeparator + _numberDecimalSeparator, _numberDecimalSeparator);
				int pos = _elementText.Text.IndexOf(_numberDecimalSeparator) + 1;
				Select(pos, 0);
				return;
			}

			string fmtText = CompositeTextUtils.ConvertSymbolListToString(_lastCorrectSymbols);
			// In general or exponential edit formats the typed text is largely kept. In fixed
			// formats the text is always rebuilt from Value.
			var formatWithE = _format == "" || IsExponential(_format) ;

			var symbolList = CompositeTextUtils.ConvertToSymbolList(strVal);
			// The change is described by an offset plus added and removed symbol counts between
			// the baseline and the new text.
			var change = CompositeTextUtils.GetTextChange(_lastCorrectSymbols, symbolList, _elementText.SelectionStart);
			_retainDecimalSeparator = formatWithE;
			// In OnLostFocus mode, values are assigned unchecked while typing and are corrected
			// when focus leaves.
			var doRangeValidationAfterParse = !(this.RangeValidationMode == RangeValidationMode.OnLostFocus);
			try
			{
				string[] newFocus = null;
				// In fixed formats the decimal separator cannot be deleted. The text is rebuilt
				// and the caret moves before the separator on Backspace and after it on Delete;
				// for "12.50" that is index 2 or 3.
				if (!formatWithE && change.AddedLength == 0 && change.RemovedLength == 1)
				{
					if (_lastCorrectSymbols[change.Offset] == _numberDecimalSeparator)
					{
						switch (lastInputKey)
						{
							case Key.Delete:
							case Key.Back:
								UpdateTextFromValue();
								Select(this.Text.IndexOf(_numberDecimalSeparator) + (lastInputKey == Key.Back ? 0 : 1), 0);
								return;
						}
					}
				}
				// Text that is only a separator sets the value to 0. The caret then goes after the
				// separator in the rebuilt text, or before an exponent, or to the end. With F2 a
				// typed "." becomes ".00", with the caret at 1.
				if (IsDecimalSeparatorTyped(strVal, lastInputKey))
				{
					if (Value == 0) UpdateTextFromValue(); else SetValue(0, doRangeValidationAfterParse);
					var idx = _elementText.Text.IndexOf(_numberDecimalSeparator);
					if (idx >= 0) idx++;
					else
					{
						idx = _elementText.Text.IndexOfAny(new char[] { 'E', 'e' });
						if (idx < 0)
							idx = _elementText.Text.Length;
					}
					Select(idx, 0);
					return; // Separator symbol just input
				}
				// A single typed separator or exponent marker does not insert anything. The text
				// is rebuilt and the caret jumps to just after the first such symbol in the
				// baseline. Typing '.' anywhere in "12.50" moves the caret to index 3.
				if (change.AddedLength == 1)
				{
					#region Processing decimal-separator as inserted char
					var addedSymbol = symbolList[change.Offset];
					if (IsDecimalSeparatorTyped(addedSymbol, lastInputKey))
					{
						newFocus = new string[] { _numberDecimalSeparator };
					}
					else if (!_isHex)
					{
						if (addedSymbol.ToLower() == "e" || lastInputKey == Key.E)
						{
							newFocus = new string[] { "E", "e" };
						}
					}
					#endregion
					//fixed bug 63108 "C1NumericBox shows Exponential number when input without keyboard."
					if (newFocus != null)
					{
						// In general mode, a typed '.' is changed to the culture separator when
						// the baseline has no separator yet.
						if (formatWithE && newFocus[0] == _numberDecimalSeparator && !_lastCorrectSymbols.Contains(newFocus[0]) && addedSymbol == ".")
						{
							strVal = strVal.Replace(".", _numberDecimalSeparator);
						}
						UpdateTextFromValue();
						foreach (var s in newFocus)
						{
							int idx = _lastCorrectSymbols.IndexOf(s);
							if (idx >= 0)
							{
								Select(idx + 1, 0); // because selection start = index +1
								break;
							}
						}
						// In general mode a lone separator is added to the previous text and
						// parsing continues; in fixed formats handling stops here.
						if (formatWithE)
						{
							if (strVal == _numberDecimalSeparator)
							{
								strVal = fmtText + _numberDecimalSeparator;
							}
						}
						else
						{
							return; // Decimal separator symbol just input
						}
					}
				}
				bool valueParsed = false;
				// In general mode, text with an exponent marker is not parsed here; it falls
				// through to the restore below.
				if (!formatWithE || strVal.IndexOfAny(new char[] { 'e', 'E' }) < 0)
				{
					// An empty parse gives NaN, which becomes DefaultValue unless nulls are
					// allowed.
					if (TryParseValue(strVal, out val))
					{
						valueParsed = true;
						if (double.IsNaN(val) && !AllowNull)
						{
							val = DefaultValue;
						}
						if (!val.Equals(Value))
						{
							var srcText = strVal;
							var cursorPos = _elementText.SelectionStart;
							SetValue(val, doRangeValidationAfterParse);
							// When the value is accepted, the caret is moved from the typed text
							// to the rebuilt text by counting significant digits. In general mode,
							// right after a separator has been typed, the caret goes just after
							// the separator.
							if (!doRangeValidationAfterParse || IsInRange(val))
							{
								int newCursorPos;
								if (formatWithE && newFocus != null && newFocus[0] == _numberDecimalSeparator)
								{
									newCursorPos = _elementText.Text.IndexOf(_numberDecimalSeparator) + 1;
								}
								else
								{
									newCursorPos = GetTranslatedCursorPosition(srcText, _elementText.Text, cursorPos);
								}
								Select(newCursorPos, 0);
							}
						}
						else if (formatWithE)
						{
							//fixed bug 63108 "C1NumericBox shows Exponential number when input without keyboard."
							UpdateText(NormalizeEmptyFormatText(strVal));
							// In general mode an unchanged value keeps the user's own text,
							// normalized; a single character leaves the caret after it.
							if (strVal.Length == 1) Select(1, 0);
						}
						else
						{
							// In fixed formats an unchanged value rebuilds the text and keeps the
							// caret index. The exception is a typed group separator, where the
							// caret stays wherever the rebuild put it.
							var cursorPos = _elementText.SelectionStart;
							UpdateTextFromValue();
							if (!(change.AddedLength == 1 && change.Offset < symbolList.Count && symbolList[change.Offset] == _numberGroupSeparator))
								Select(cursorPos, 0);
						}
					}
				}
				// Unparsable text reverts to the baseline in general mode and is rebuilt from
				// Value in fixed formats.
				if (!valueParsed)
				{
					if (formatWithE)
					{
						UpdateText(fmtText);
						UpdateSelection();
					}
					else
					{
						UpdateTextFromValue();
					}
				}
			}
			finally
			{
				// Cleared on every exit path so later rebuilds drop trailing separators again.
				_retainDecimalSeparator = false;
			}
			ChangeValidationErrorState(this);
		}

		internal void ElementIncrease_Click(object sender, RoutedEventArgs e)
		{
			// Focus comes first, so the text is shown in edit format before the step. Stepping is
			// range-checked: with a maximum of 10, stepping 9.5 up by 1 stays at 9.5 in Always
			// mode and becomes 10 in the other modes.
			this.Focus();
			if (double.IsNaN(this.Value))
			{
				this.SetValue(DefaultValue, true);
			}
			else
			{
				this.SetValue(Value + Increment / _valueScale, true);
			}
			SelectDefaultText();
		}

		internal void ElementDecrease_Click(object sender, RoutedEventArgs e)
		{
			// Same as ElementIncrease_Click but subtracts Increment / _valueScale.
			this.Focus();
			if (double.IsNaN(this.Value))
			{
				this.SetValue(DefaultValue, true);
			}
			else
			{
				this.SetValue(Value - Increment / _valueScale, true);
			}
			SelectDefaultText();
		}

		private void ElementText_SelectionChanged(object sender, RoutedEventArgs e)
		{
			//Bug with selection loss
			SelectionStart = _elementText.SelectionStart;
			// Mirrors the text part's selection into the control's properties so Select and
			// SelectOnFocus start from current values.
			SelectionLength = _elementText.SelectionLength;
		}

		private void ElementText_GotFocus(object sender, RoutedEventArgs e)
		{
			// The exponential caret is restored before the text switches to edit format.
			SetSelectionForExponential();
			UpdateTextFromValue();
			// The whole text is selected when SelectOnFocus is Always, or when it is
			// OnDefaultSelection and the stored selection is empty at index 0.
			if (SelectOnFocus == SelectOnFocusCondition.Always || 
				SelectOnFocus == SelectOnFocusCondition.OnDefaultSelection && SelectionStart == 0 && SelectionLength == 0)
			{
				SelectDefaultText();
			}
		}
		private void ElementText_LostFocus(object sender, RoutedEventArgs e)
		{
			// SetValue(Value, true) applies range checks deferred by OnLostFocus mode. With a
			// maximum of 10, a typed 15 raises no property change, so the direct OnValueChanged
			// call clamps it to 10. The text is then rebuilt with the display Format.
			SaveSelectionForExponential();
			SetValue(Value, true);
			UpdateTextFromValue();
			this.IsTabStop = _isTabStopInternal;
		}

		private void HandleIsReadOnlyProperty()
		{
			// Read-only disables both spin buttons as well as text editing.
			if (this._elementDecrease != null)
				this._elementDecrease.IsEnabled = !IsReadOnly;
			if (this._elementIncrease != null)
				this._elementIncrease.IsEnabled = !IsReadOnly;
			if (this._elementText != null)
				this._elementText.IsReadOnly = IsReadOnly;
		}



		private void SuspendTextUpdate()
		{
			// Nesting counter; ResumeTextUpdate never takes it below zero, so an extra resume is
			// harmless.
			_textUpdateCounter++;
		}

		private void ResumeTextUpdate() => ResumeTextUpdateImpl();

		void ResumeTextUpdateImpl()
		{
			if (_textUpdateCounter > 0)
				_textUpdateCounter--;
		}

		private bool IsTextUpdateSuspended
		{
			get { return _textUpdateCounter > 0; }
		}
		/// <summary>
		/// Empty text parses to NaN. Hex and D parse as long, and a lone separator gives 0.
		/// Otherwise the text is parsed as a double, then parsed again after CutDecimals. Every
		/// success is divided by _valueScale, so with "#,#.00%" the text "12.345%" gives 12.34 /
		/// 100 = 0.1234.
		/// </summary>
		private bool TryParseValue(string value, out double result)
		{
			result = 0;

			value = PrepareForParsing(value);

			bool parsed;
			if (string.IsNullOrEmpty(value))
			{
				parsed = true;
				result = double.NaN;
			}
			else if (_isHex)
			{
				long tmp;
				parsed = long.TryParse(value, NumberStyles.HexNumber, Culture.NumberFormat, out tmp);
				if (parsed)
				{
					result = tmp;
				}
			}
			else if (_isDecimal)
			{
				long tmp;
				parsed = long.TryParse(value, NumberStyles.Integer, Culture.NumberFormat, out tmp);
				if (parsed)
				{
					result = tmp;
				}
			}
			else if (value == _numberDecimalSeparator)
			{
				parsed = true;
				result = 0;
			}
			else
			{
				parsed = double.TryParse(value, NumberStyles.Any, Culture.NumberFormat, out result);
				if (parsed)
				{
					string cutVal = CutDecimals(value);
					if (value == "")
					{
						result = 0;
					}
					else
					{
						double tmp;
						if (double.TryParse(cutVal, NumberStyles.Any, Culture.NumberFormat, out tmp))
						{
							result = tmp;
						}
					}
				}
			}

			if (parsed)
			{
				result = result / _valueScale;
			}

			return parsed;
		}

		private string PrepareForParsing(string value)
		{
			// Removes percent, per-mille, currency and group symbols and maps '.' to the culture
			// separator. It also turns native digits into ASCII and prefixes "0" to "-.5"-style
			// text.
			if (string.IsNullOrEmpty(value) || value == " ") return value;

			value = value.Replace(_percentSymbol, "")
				.Replace(_perMilleSymbol, "")
				.Replace(_currencySymbol, "")
				.Replace(_numberGroupSeparator, "")
				.Replace(@".", _numberDecimalSeparator);
			if (value.Equals(" "))
				value = string.Empty;
			value = ConvertToInvariantNumber(value);
			if (value.StartsWith("-" + _numberDecimalSeparator))
				value = value.Insert(1, @"0");

			return value;
		}

		/// <summary>
		/// Cut decimals to fit required precision
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string CutDecimals(string value)
		{
			// Keeps at most _decimals digits after the separator and copies any non-digit tail,
			// such as an exponent, unchanged. With 2 decimals "3.14159" gives "3.14" and "1.234E5"
			// gives "1.23E5". With 0 decimals "3.9" gives "3", because the separator is written
			// only with the first digit kept.
			if (string.IsNullOrEmpty(value) || _decimals < 0) return value;

			value = value.Trim();

			int decimalIdx = value.IndexOf(_numberDecimalSeparator);
			if (decimalIdx < 0)
				return value;

			var sb = new StringBuilder(value.Length);
			sb.Append(value.Substring(0, decimalIdx));

			int decimalCount = _decimals;
			int charCount = 0;
			for (int pos = decimalIdx + _numberDecimalSeparator.Length; pos < value.Length; pos++)
			{
				char ch = value[pos];
				if (char.IsDigit(ch))
				{
					charCount++;
					if (charCount <= decimalCount)
					{
						if (charCount == 1)
						{
							sb.Append(_numberDecimalSeparator);
						}
						sb.Append(ch);
					}
				}
				else
				{
					sb.Append(value.Substring(pos));
					break;
				}
			}
			return sb.ToString();
		}

		private string ConvertToInvariantNumber(string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			var res = new StringBuilder(str.Length);
			foreach (var ch in str)
			{
				// Any Unicode decimal digit above '9' is replaced by the ASCII digit with the same
				// numeric value.
				res.Append(char.IsDigit(ch) && ch > '9' ? (char)('0' + (int)char.GetNumericValue(ch)) : ch);
			}

			return res.ToString();
		}

		static bool SubstrEqual(string substr, string str, int idx)
		{
			// Compares substr with str starting at idx over substr's length; a null substr
			// compares zero characters.
			return string.Compare(substr, 0, str, idx, substr != null ? substr.Length : 0) == 0;
		}

		/// <summary>
		/// Get selection start position
		/// </summary>
		/// <param name="originalText">The source text.</param>
		/// <param name="translatedText">The text after processing.</param>
		/// <param name="originalPosition">The selection start before processing.</param>
		/// <returns>The new selection start position</returns>
		private int GetTranslatedCursorPosition(string originalText, string translatedText, int originalPosition)
		{
			// The position is returned unchanged for empty texts, a caret at 0, hex, or an
			// exponent present in only one of the texts. Adjustment happens only when neither text
			// has an exponent.
			if (string.IsNullOrEmpty(originalText) || string.IsNullOrEmpty(translatedText) || (originalPosition == 0) || _isHex)
				return originalPosition;

			var newCursorPos = originalPosition;

			// #39191 - Check exponential format
			var originalExp = originalText.ToUpper().IndexOf("E"); //Check exponential symbol on original text
			var processedExp = translatedText.ToUpper().IndexOf("E"); //Check exponential symbol on processed text
			if ((originalExp >= 0) != (processedExp >= 0)) //Verify if one is missing
				return originalPosition; // do not change anything

			originalText = originalText.Trim();
			translatedText = translatedText.Trim();
			var cursorAtEnd = originalPosition == originalText.Length;
			// The character just after the caret is included in the count.
			var cursorPos = Math.Min(originalPosition + 1, originalText.Length);
			originalText = originalText.Substring(0, cursorPos);
			var currSymbol = originalText[cursorPos - 1];

			if (originalText.ToUpper().IndexOf("E") < 0) // Does NOT use exponential format
			{ // handle sign symbol
				// A sign at the caret maps to 1 if the rebuilt text starts with a sign and to 0
				// otherwise.
				if (IsSign(currSymbol))
				{
					if (!IsSign(translatedText[0])) return 0;
					return 1;
				}

				// get digits before cursor
				int digitCount, digitIdx;
				// Example: "1234" with the caret at its end becomes "1,234". Four digits are
				// counted, the fourth digit of the new text is at index 4, and because the caret
				// was at the end the result is 5.
				CalculateDigits(originalText, true, -1, out digitCount, out digitIdx);
				if (digitCount > 0)
				{
					// count digits same count in translated text
					int newDigitCount;
					CalculateDigits(translatedText, true, digitCount, out newDigitCount, out digitIdx);
					if (digitIdx >= 0)
					{
						// translated digits count can be less then the original
						// because original text can have leading zero that will be eliminated after processed.
						newCursorPos = digitIdx;
						if (cursorAtEnd || !char.IsDigit(currSymbol) || newDigitCount < digitCount)
							// increment cursor position if adding text with leading zeros like '9,000' => '123,000'
							newCursorPos++;
					}
				}
			}
			return newCursorPos;
		}

		private static bool IsSign(char ch)
		{
			return ch == '+' || ch == '-';
		}

		/// <summary>
		/// Returns the index of the first separator ('.' or the culture one) or of the first
		/// nonzero digit; other characters are passed over. "-007" gives 3.
		/// </summary>
		private int SkipLeadingZeros(string str)
		{
			if (string.IsNullOrEmpty(str))
				return 0;

			for (int idx = 0; idx < str.Length; idx++)
			{
				if (SubstrEqual(_numberDecimalSeparator, str, idx) || SubstrEqual(@".", str, idx))
					return idx; // decimal separator
				var ch = str[idx];
				if (char.IsDigit(ch) && char.GetNumericValue(ch) != 0)
					return idx; // not zero
			}

			return str.Length;
		}

		/// <summary>
		/// Counts digits from the start, optionally after leading zeros, and records the index of
		/// the last digit counted. It stops once stopAtDigitCount is reached, when that is
		/// positive.
		/// </summary>
		private void CalculateDigits(string str, bool skipLeadingZeros, int stopAtDigitCount, out int digitCount, out int digitIdx)
		{
			digitCount = 0;
			digitIdx = -1;
			if (string.IsNullOrEmpty(str))
				return;

			var i = 0;
			if (skipLeadingZeros)
				i = SkipLeadingZeros(str);

			for (; i < str.Length; i++)
			{
				if (char.IsDigit(str[i]))
				{
					digitCount++;
					digitIdx = i;
					if (stopAtDigitCount > 0 && digitCount == stopAtDigitCount)
						break;
				}
			}
		}

		/// <summary>
		/// Normalizes general-format text. A leading '-' is kept, a run of leading zeros becomes a
		/// single zero, and other characters in the zero prefix are dropped. From the first nonzero
		/// digit or the separator onward, the rest is copied as is. "007" gives "07" and "00.5"
		/// gives "0.5".
		/// </summary>
		private string NormalizeEmptyFormatText(string strVal)
		{
			if (string.IsNullOrEmpty(strVal))
				return strVal;
			// remove empty format symbols
			strVal = strVal.Trim();
			var sb = new StringBuilder(strVal.Length);
			bool addedFirstZero = false;
			bool allowSymbol = true;
			for (int i = 0; i < strVal.Length & allowSymbol; i++)
			{
				var ch = strVal[i];
				if (i == 0 && ch == '-')
				{
					allowSymbol = true;
					sb.Append(ch);
					continue;
				}
				if (char.IsDigit(ch))
				{
					allowSymbol = char.GetNumericValue(ch) == 0;
					if (allowSymbol && !addedFirstZero)
					{
						sb.Append(ch);
						addedFirstZero = true;
					}
				}
				else
				{
					allowSymbol = ch != _numberDecimalSeparator[0];
				}

				if (!allowSymbol)
				{
					sb.Append(strVal.Substring(i));
				}
			}

			return sb.ToString();
		}

		private bool IsDecimalSeparatorTyped(string symbol, Key lastKey)
		{
			// Only the symbol is compared; the key argument is not consulted.
			return symbol == _numberDecimalSeparator;
		}


		#region ** Visual State Methods
		/// <summary>
		/// Change VisualState of Button visibility.
		/// </summary>
		/// <param name="useTransitions"></param>
		protected void ChangeVisualStateButtonsVisibility(bool useTransitions)
		{
			// Chooses between the "ShowButtons" and "HideButtons" states from ShowButtons.
			if (ShowButtons)
			{
				VisualStateManagerEx.GoToState(this, "ShowButtons", useTransitions);
			}
			else if (!ShowButtons)
			{
				VisualStateManagerEx.GoToState(this, "HideButtons", useTransitions);
			}
		}

		/// <summary>
		/// Change VisualState of Common state.
		/// </summary>
		/// <param name="useTransitions"></param>
		protected void ChangeVisualStateCommon(bool useTransitions)
		{
			// Priority order: Disabled, then Focused, then MouseOver, then Normal.
			if (!IsEnabled)
			{
				VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
			}
			else if (IsFocused)
			{
				VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
			}  
			else if (IsMouseOver)
			{
				VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
			}
			else
			{
				VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
			}
		}
		#endregion
	} // C1NumericBox
	#endregion
}

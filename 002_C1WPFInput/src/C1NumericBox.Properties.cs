using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Automation.Peers;
using C1.WPF.Core;

namespace C1.WPF.Input
{
	public partial class C1NumericBox
	{
		#region ** fields

		/// <summary>
		/// When true, text edits are parsed even while the inner text box lacks logical focus.
		/// </summary>
		private bool _textTranslationNoMatterFocus;
		/// <summary>
		/// True only after OnApplyTemplate found every required part.
		/// </summary>
		internal bool _isLoaded;
		internal C1TextBoxBase _elementText;
		/// <summary>
		/// Template part names; Text is required, Increase and Decrease are looked up as optional.
		/// </summary>
		internal const string TextElementName = "Text";
		internal C1.WPF.Core.C1RepeatButton _elementIncrease;
		internal const string IncreaseElementName = "Increase";
		internal C1.WPF.Core.C1RepeatButton _elementDecrease;
		internal const string DecreaseElementName = "Decrease";

		#endregion

		#region ** Format

		/// <summary>
		/// Gets or sets the format string to apply when displaying the number.
		/// </summary>
		public string Format
		{
			get
			{
				return (string)GetValue(FormatProperty);
			}
			set
			{
				SetValue(FormatProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Format"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FormatProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, string>(
				nameof(Format),
				"F0",
				null,
				(c, o, n) => c.OnFormatPropertyChanged(o, n));

        /// <summary>
        /// Rebuilds the edit format; on failure the old format is restored before throwing. The
        /// default "F0" edits with no fraction digits.
        /// </summary>
        private void OnFormatPropertyChanged(string oldValue, string newValue)
		{
            OnFormatChanged(oldValue);
        }

		#endregion

		#region ** Maximum

		/// <summary>
		/// Gets or sets the maximum value in the range of values that can be entered.
		/// </summary>
		public double Maximum
		{
			get
			{
				return (double)GetValue(MaximumProperty);
			}
			set
			{
				SetValue(MaximumProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Maximum"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MaximumProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, double>(
				nameof(Maximum),
				Double.PositiveInfinity,
				null,
				(c, o, n) => c.OnMaximumPropertyChanged(o, n));

        /// <summary>
        /// Maximum starts at positive infinity and Minimum at negative infinity, so DefaultValue
        /// starts at 0. A Maximum below Minimum is raised to match.
        /// </summary>
        private void OnMaximumPropertyChanged(double oldValue, double newValue)
		{
            OnMaximumChanged(oldValue);
        }

		#endregion

		#region ** Minimum

		/// <summary>
		/// Gets or sets the minimum value in the range of values that can be entered.
		/// </summary>
		public double Minimum
		{
			get
			{
				return (double)GetValue(MinimumProperty);
			}
			set
			{
				SetValue(MinimumProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Minimum"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MinimumProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, double>(
				nameof(Minimum),
				Double.NegativeInfinity,
				null,
				(c, o, n) => c.OnMinimumPropertyChanged(o, n));

        /// <summary>
        /// A Minimum above Maximum is lowered to match; outside OnLostFocus mode Value is pulled
        /// into range.
        /// </summary>
        private void OnMinimumPropertyChanged(double oldValue, double newValue)
		{
            OnMinimumChanged(oldValue);
        }

		#endregion

		#region ** Increment

		/// <summary>
		/// Gets or sets the value to increment or decrement the <see cref="C1NumericBox"/> value when the increase or decrease button is clicked.
		/// </summary>
		public double Increment
		{
			get
			{
				// Stepping is in shown units: divided by the display scale before adding, and ten
				// times for page keys. Zero stops stepping, yet the keys are still consumed.
				return (double)GetValue(IncrementProperty);
			}
			set
			{
				SetValue(IncrementProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Increment"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IncrementProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, double>(
				nameof(Increment),
				1.0,
				null,
				(c, o, n) => c.OnIncrementPropertyChanged(o, n));

        private void OnIncrementPropertyChanged(double oldValue, double newValue)
		{
        }

		#endregion

		#region ** Value

		/// <summary>
		/// Gets or sets the numeric value of the control.
		/// </summary>
		public double Value
		{
			get
			{
				// NaN means no value; it survives only with AllowNull, otherwise it becomes
				// DefaultValue.
				return (double)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Value"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, double>(
				nameof(Value),
				0.0,
				null,
				(c, o, n) => c.OnValuePropertyChanged(o, n));

        /// <summary>
        /// Clamping, NaN handling and the text refresh live in OnValueChanged, which may write
        /// Value again and re-enter here.
        /// </summary>
        private void OnValuePropertyChanged(double oldValue, double newValue)
		{
            OnValueChanged(oldValue);
        }
		#endregion

		#region ** ShowButtons

		/// <summary>
		/// Gets or sets a value indicating whether the buttons are visible or not.
		/// </summary>
		public bool ShowButtons
		{
			get
			{
				return (bool)GetValue(ShowButtonsProperty);
			}
			set
			{
				SetValue(ShowButtonsProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="ShowButtons"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowButtonsProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, bool>(
				nameof(ShowButtons),
				true,
				null,
				(c, o, n) => c.OnShowButtonsPropertyChanged(o, n));

        private void OnShowButtonsPropertyChanged(bool oldValue, bool newValue)
		{
            // Runtime changes animate; Loaded and template application switch without transitions.
            ChangeVisualStateButtonsVisibility(true);
        }

		#endregion

		#region ** IsReadOnly

		/// <summary>
		/// Gets or sets the value indicating whether the user can insert text in the text box.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return (bool)GetValue(IsReadOnlyProperty);
			}
			set
			{
				SetValue(IsReadOnlyProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IsReadOnly"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, bool>(
				nameof(IsReadOnly),
				false,
				null,
				(c, o, n) => c.OnIsReadOnlyPropertyChanged(o, n));

        private void OnIsReadOnlyPropertyChanged(bool oldValue, bool newValue)
		{
            // Also disables both buttons and makes the inner text box read-only; while read-only
            // the text shows Format and every key is swallowed.
            OnIsReadOnlyChanged(oldValue);
        }

		#endregion

		#region ** TextAlignment

		/// <summary>
		/// Gets or sets how the text should be aligned in the <see cref="C1NumericBox"/>.
		/// </summary>
		public TextAlignment TextAlignment
		{
			get
			{
				return (TextAlignment)GetValue(TextAlignmentProperty);
			}
			set
			{
				SetValue(TextAlignmentProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="TextAlignment"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TextAlignmentProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, TextAlignment>(
				nameof(TextAlignment),
				TextAlignment.Right,
				null,
				(c, o, n) => c.OnTextAlignmentPropertyChanged(o, n));

        private void OnTextAlignmentPropertyChanged(TextAlignment oldValue, TextAlignment newValue)
		{
        }

		#endregion

		#region ** Text

        internal string Text
		{
			get
			{
				// Reads the inner text box, so it needs an applied template. The setter stores
				// TextProperty only and never changes the displayed text.
				return GetTextValue();
			}
			set
			{
				SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Text"/> dependency property.
		/// </summary>
        internal static readonly DependencyProperty TextProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, string>(
				nameof(Text),
				null,
				null,
				(c, o, n) => c.OnTextPropertyChanged(o, n));

        private void OnTextPropertyChanged(string oldValue, string newValue)
		{
        }

		#endregion

		#region ** SelectionStart

		/// <summary>
		/// Gets or sets the location of the cursor.
		/// </summary>
		public int SelectionStart
		{
			get
			{
				// Mirrored from the inner text box by SelectionChanged. Writing it alone does not
				// move the caret; Select or UpdateSelection pushes it to the text box, and a
				// negative value is never pushed.
				return (int)GetValue(SelectionStartProperty);
			}
			set
			{
				SetValue(SelectionStartProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="SelectionStart"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectionStartProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, int>(
				nameof(SelectionStart),
				0,
				null,
				(c, o, n) => c.OnSelectionStartPropertyChanged(o, n));

        private void OnSelectionStartPropertyChanged(int oldValue, int newValue)
		{
        }

		#endregion

		#region ** SelectionLength

		/// <summary>
		/// Gets or sets the number of characters to select from the text of C1NumericBox.
		/// </summary>
		public int SelectionLength
		{
			get
			{
				return (int)GetValue(SelectionLengthProperty);
			}
			// Same mirroring as SelectionStart; it takes effect only through Select or
			// UpdateSelection.
			set
			{
				SetValue(SelectionLengthProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="SelectionLength"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectionLengthProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, int>(
				nameof(SelectionLength),
				0,
				null,
				(c, o, n) => c.OnSelectionLengthPropertyChanged(o, n));

        private void OnSelectionLengthPropertyChanged(int oldValue, int newValue)
		{
        }

		#endregion

		#region ** AllowNull

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="T:C1NumericBox"/> allows the users to delete the value stored in the value property.
		/// </summary>
		public bool AllowNull
		{
			get
			{
				// Emptying the text gives NaN; when false, NaN is replaced by DefaultValue after
				// parsing and in OnValueChanged.
				return (bool)GetValue(AllowNullProperty);
			}
			set
			{
				SetValue(AllowNullProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="AllowNull"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AllowNullProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, bool>(
				nameof(AllowNull),
				false,
				null,
				(c, o, n) => c.OnAllowNullPropertyChanged(o, n));

        private void OnAllowNullPropertyChanged(bool oldValue, bool newValue)
		{
        }

		#endregion

		#region ** Delay

		/// <summary>
		/// Gets or sets the delay between pressing the increase or decrease button and when the associated command first executes.
		/// </summary>
		public int Delay
		{
			get
			{
				return (int)GetValue(DelayProperty);
			}
			set
			{
				SetValue(DelayProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Delay"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DelayProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, int>(
				nameof(Delay),
				300,
				null,
				(c, o, n) => c.OnDelayPropertyChanged(o, n));

        private void OnDelayPropertyChanged(int oldValue, int newValue)
		{
        }

		#endregion

		#region ** Interval

		/// <summary>
		/// Gets or sets the time between successive executions of the command as long as a <see cref="C1NumericBox"/> increase or decrease button is pressed.
		/// </summary>
		public int Interval
		{
			get
			{
				return (int)GetValue(IntervalProperty);
			}
			set
			{
				SetValue(IntervalProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Interval"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IntervalProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, int>(
				nameof(Interval),
				50,
				null,
				(c, o, n) => c.OnIntervalPropertyChanged(o, n));

        private void OnIntervalPropertyChanged(int oldValue, int newValue)
		{
            OnIntervalChanged(oldValue);
        }

		#endregion

		#region ** Placeholder

		/// <summary>
		/// Gets or sets the object to be displayed when the <see cref="T:C1NumericBox"/> value is not defined.
		/// </summary>
		public object Placeholder
		{
			get
			{
				return GetValue(PlaceholderProperty);
			}
			set
			{
				SetValue(PlaceholderProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="Placeholder"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PlaceholderProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, object>(
				nameof(Placeholder),
				null,
				null,
				(c, o, n) => c.OnPlaceholderPropertyChanged(o, n));

        private void OnPlaceholderPropertyChanged(object oldValue, object newValue)
		{
        }

		#endregion

		#region ** HandleUpDownKeys

		/// <summary>
		/// Gets or sets the Boolean value indicating whether <see cref="T:C1NumericBox"/> can respond to the Up and Down arrow keys.
		/// </summary>
		public bool HandleUpDownKeys
		{
			get
			{
				// When false, arrow and page keys reach the inner text box instead of stepping the
				// value.
				return (bool)GetValue(HandleUpDownKeysProperty);
			}
			set
			{
				SetValue(HandleUpDownKeysProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="HandleUpDownKeys"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HandleUpDownKeysProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, bool>(
				nameof(HandleUpDownKeys),
				true,
				null,
				(c, o, n) => c.OnHandleUpDownKeysPropertyChanged(o, n));

        private void OnHandleUpDownKeysPropertyChanged(bool oldValue, bool newValue)
		{
        }

		#endregion

		#region ** RangeValidationMode

		/// <summary>
		/// Gets or sets the <see cref="Input.RangeValidationMode"/> that determines the result of the <see cref="C1NumericBox"/> 
		/// value range validation.
		/// </summary>
		public RangeValidationMode RangeValidationMode
		{
			get
			{
				// The default OnLostFocus keeps out-of-range typed values until focus leaves and
				// leaves Value alone when the range changes. Always reverts an out-of-range change
				// to the previous value; any other mode clamps at once.
				return (RangeValidationMode)GetValue(RangeValidationModeProperty);
			}
			set
			{
				SetValue(RangeValidationModeProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="RangeValidationMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RangeValidationModeProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, RangeValidationMode>(
				nameof(RangeValidationMode),
				RangeValidationMode.OnLostFocus,
				null,
				(c, o, n) => c.OnRangeValidationModePropertyChanged(o, n));

        private void OnRangeValidationModePropertyChanged(RangeValidationMode oldValue, RangeValidationMode newValue)
		{
        }

		#endregion

		#region ** CornerRadius

		/// <summary>
		/// Gets or sets the <see cref="Thickness"/> value of the border rounded corner radius.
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

		/// <summary>
		/// Identifies the <see cref="CornerRadius"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, CornerRadius>(
				nameof(CornerRadius),
				default(CornerRadius),
				null,
				(c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
		{
        }

		#endregion

		#region ** SelectOnFocus

		/// <summary>
		/// Gets or sets the condition for selecting the text when the <see cref="T:C1NumericBox"/> gets focus.
		/// </summary>
		public SelectOnFocusCondition SelectOnFocus
		{
			get
			{
				// Always selects all text on focus; OnDefaultSelection does so only when nothing
				// is selected and the caret is at 0.
				return (SelectOnFocusCondition)GetValue(SelectOnFocusProperty);
			}
			set
			{
				SetValue(SelectOnFocusProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="SelectOnFocus"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectOnFocusProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, SelectOnFocusCondition>(
				nameof(SelectOnFocus),
				SelectOnFocusCondition.OnDefaultSelection,
				null,
				(c, o, n) => c.OnSelectOnFocusPropertyChanged(o, n));

        private void OnSelectOnFocusPropertyChanged(SelectOnFocusCondition oldValue, SelectOnFocusCondition newValue)
		{
        }

		#endregion

		#region ** IncreaseIconTemplate

		/// <summary>
		/// Gets or sets a custom <see cref="C1IconTemplate"/> used for increase button.
		/// </summary>
		public C1IconTemplate IncreaseIconTemplate
		{
			get
			{
				return (C1IconTemplate)GetValue(IncreaseIconTemplateProperty);
			}
			set
			{
				SetValue(IncreaseIconTemplateProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IncreaseIconTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IncreaseIconTemplateProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, C1IconTemplate>(
				nameof(IncreaseIconTemplate),
				null,
				null,
				(c, o, n) => c.OnIncreaseIconTemplatePropertyChanged(o, n));

        private void OnIncreaseIconTemplatePropertyChanged(C1IconTemplate oldValue, C1IconTemplate newValue)
		{
        }

		#endregion

		#region ** DecreaseIconTemplate

		/// <summary>
		/// Gets or sets a custom <see cref="C1IconTemplate"/> used for decrease button.
		/// </summary>
		public C1IconTemplate DecreaseIconTemplate
		{
			get
			{
				return (C1IconTemplate)GetValue(DecreaseIconTemplateProperty);
			}
			set
			{
				SetValue(DecreaseIconTemplateProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="DecreaseIconTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DecreaseIconTemplateProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, C1IconTemplate>(
				nameof(DecreaseIconTemplate),
				null,
				null,
				(c, o, n) => c.OnDecreaseIconTemplatePropertyChanged(o, n));

        private void OnDecreaseIconTemplatePropertyChanged(C1IconTemplate oldValue, C1IconTemplate newValue)
		{
        }

		#endregion

		#region ** IncreaseIconStyle

		/// <summary>
		/// Gets or sets a custom <see cref="Style"/> used for increase icon.
		/// </summary>
		public Style IncreaseIconStyle
		{
			get
			{
				return (Style)GetValue(IncreaseIconStyleProperty);
			}
			set
			{
				SetValue(IncreaseIconStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IncreaseIconStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IncreaseIconStyleProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Style>(
				nameof(IncreaseIconStyle),
				null,
				null,
				(c, o, n) => c.OnIncreaseIconStylePropertyChanged(o, n));

        private void OnIncreaseIconStylePropertyChanged(Style oldValue, Style newValue)
		{
        }

		#endregion

		#region ** DecreaseIconStyle

		/// <summary>
		/// Gets or sets a custom <see cref="Style"/> used for decrease icon.
		/// </summary>
		public Style DecreaseIconStyle
		{
			get
			{
				return (Style)GetValue(DecreaseIconStyleProperty);
			}
			set
			{
				SetValue(DecreaseIconStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="DecreaseIconStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DecreaseIconStyleProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Style>(
				nameof(DecreaseIconStyle),
				null,
				null,
				(c, o, n) => c.OnDecreaseIconStylePropertyChanged(o, n));

        private void OnDecreaseIconStylePropertyChanged(Style oldValue, Style newValue)
		{
        }

		#endregion

		#region ** IncreaseButtonStyle

		/// <summary>
		/// Gets or sets a custom <see cref="Style"/> used for increase button.
		/// </summary>
		public Style IncreaseButtonStyle
		{
			get
			{
				return (Style)GetValue(IncreaseButtonStyleProperty);
			}
			set
			{
				// Bound as the increase button's Style when the template is applied.
				SetValue(IncreaseButtonStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IncreaseButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IncreaseButtonStyleProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Style>(
				nameof(IncreaseButtonStyle),
				null,
				null,
				(c, o, n) => c.OnIncreaseButtonStylePropertyChanged(o, n));

        private void OnIncreaseButtonStylePropertyChanged(Style oldValue, Style newValue)
		{
        }

		#endregion

		#region ** DecreaseButtonStyle

		/// <summary>
		/// Gets or sets a custom <see cref="Style"/> used for <see cref="C1NumericBox"/> decrease button.
		/// </summary>
		public Style DecreaseButtonStyle
		{
			get
			{
				return (Style)GetValue(DecreaseButtonStyleProperty);
			}
			set
			{
				SetValue(DecreaseButtonStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="DecreaseButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DecreaseButtonStyleProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Style>(
				nameof(DecreaseButtonStyle),
				null,
				null,
				(c, o, n) => c.OnDecreaseButtonStylePropertyChanged(o, n));

        private void OnDecreaseButtonStylePropertyChanged(Style oldValue, Style newValue)
		{
        }

		#endregion

		#region ** IsMouseOver

        /// <summary>
        /// IsMouseOver belongs to UIElement, so its change arrives through OnPropertyChanged.
        /// </summary>
        private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
		{
            ChangeVisualStateCommon(true);
        }

		#endregion

		#region ** IsFocused

		/// <summary>
		/// Gets a value indicating whether the control has a focus.
		/// </summary>
		/// <remarks>
		/// This property might change only in two cases:
		/// 1. The control is focused (the flag is set type),
		/// 2. The control is lost focus (the flag is cleared).
		/// </remarks>
		public bool IsFocused
		{
			get
			{
				// Hides UIElement.IsFocused. GotFocus and LostFocus are routed, so this stays true
				// while the inner text box holds focus, not only the control itself.
				return (bool)GetValue(IsFocusedProperty);
			}
			set
			{
				SetValue(IsFocusedProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="IsFocused"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsFocusedProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, bool>(
				nameof(IsFocused),
				false,
				null,
				(c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

        private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
		{
            // Drives the CommonStates and the choice between focused and unfocused invalid states.
            ChangeVisualStateCommon(true);
        }

		#endregion

		#region ** ValidationDecoratorStyle

		/// <summary>
		/// Gets or sets a custom <see cref="Style"/> used for <see cref="C1ValidationDecorator"/>.
		/// </summary>
		public Style ValidationDecoratorStyle
		{
			get
			{
				return (Style)GetValue(ValidationDecoratorStyleProperty);
			}
			set
			{
				SetValue(ValidationDecoratorStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="ValidationDecoratorStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValidationDecoratorStyleProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Style>(
				nameof(ValidationDecoratorStyle),
				null,
				null,
				(c, o, n) => c.OnValidationDecoratorStylePropertyChanged(o, n));

        private void OnValidationDecoratorStylePropertyChanged(Style oldValue, Style newValue)
		{
        }

		#endregion

		#region ** MouseOverBrush

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used for mouse over area.
		/// </summary>
		public Brush MouseOverBrush
		{
			get
			{
				// Also bound onto both repeat buttons when the template is applied.
				return (Brush)GetValue(MouseOverBrushProperty);
			}
			set
			{
				SetValue(MouseOverBrushProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="MouseOverBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MouseOverBrushProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Brush>(
				nameof(MouseOverBrush),
				null,
				null,
				(c, o, n) => c.OnMouseOverBrushPropertyChanged(o, n));

        private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
        }

		#endregion

		#region ** MouseOverBorderBrush

		/// <summary>
		/// Gets or sets the border <see cref="Brush"/> used for mouse over area.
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
		/// Identifies the <see cref="MouseOverBorderBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MouseOverBorderBrushProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Brush>(
				nameof(MouseOverBorderBrush),
				null,
				null,
				(c, o, n) => c.OnMouseOverBorderBrushPropertyChanged(o, n));

        private void OnMouseOverBorderBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
        }

		#endregion

		#region ** CaretBrush

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> for caret.
		/// </summary>
		public Brush CaretBrush
		{
			get
			{
				return (Brush)GetValue(CaretBrushProperty);
			}
			set
			{
				SetValue(CaretBrushProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="CaretBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CaretBrushProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Brush>(
				nameof(CaretBrush),
				null,
				null,
				(c, o, n) => c.OnCaretBrushPropertyChanged(o, n));

        private void OnCaretBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
        }

		#endregion

		#region ** PressedBrush

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used for pressed area.
		/// </summary>
		public Brush PressedBrush
		{
			get
			{
				// Also bound onto both repeat buttons when the template is applied.
				return (Brush)GetValue(PressedBrushProperty);
			}
			set
			{
				SetValue(PressedBrushProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="PressedBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PressedBrushProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Brush>(
				nameof(PressedBrush),
				null,
				null,
				(c, o, n) => c.OnPressedBrushPropertyChanged(o, n));

        private void OnPressedBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
        }

		#endregion

		#region ** FocusBrush

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> used for focus area.
		/// </summary>
		public Brush FocusBrush
		{
			get
			{
				return (Brush)GetValue(FocusBrushProperty);
			}
			set
			{
				SetValue(FocusBrushProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="FocusBrush"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FocusBrushProperty =
			C1.WPF.Core.DependencyPropertyEx.Register<C1NumericBox, Brush>(
				nameof(FocusBrush),
				null,
				null,
				(c, o, n) => c.OnFocusBrushPropertyChanged(o, n));

        private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
		{
        }

		#endregion

		#region ** handlers

		private void C1Control_LostFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = false;
		}

		private void C1Control_GotFocus(object sender, RoutedEventArgs e)
		{
			IsFocused = true;
		}

		/// <summary>
		/// Invoked whenever the value of a dependency property on this control changes.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == UIElement.IsMouseOverProperty)
			{
				OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
			}
		}

		#endregion

		#region ** ctor

		static C1NumericBox()
		{
            // Points the default style key at this type so the theme's style and template apply.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(C1NumericBox), new System.Windows.FrameworkPropertyMetadata(typeof(C1NumericBox)));
		}
		#endregion
	}
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.Core;
using C1.Util.Licensing;

namespace C1.WPF.Input
{
    /// <summary>
    /// Represents a .NET Framework control that enables the display of a single line of static or editable text.
    /// </summary>
    [TemplatePart(Name = EditControlElementName, Type = typeof(C1TextBoxBase))]
    [TemplatePart(Name = ContentControlElementName, Type = typeof(System.Windows.Controls.ContentPresenter))]
    [TemplateVisualState(Name = VisualStateMetadata.StateValid, GroupName = VisualStateMetadata.GroupValidationStatesStates)]
    [TemplateVisualState(Name = VisualStateMetadata.StateInvalidUnfocused, GroupName = VisualStateMetadata.GroupValidationStatesStates)]
    [TemplateVisualState(Name = VisualStateMetadata.StateInvalidFocused, GroupName = VisualStateMetadata.GroupValidationStatesStates)]
	[StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
    public class C1TextEditableContentControl : C1EditableContentControl
    {
        internal C1TextBoxBase _elementEditControl;
        internal const string EditControlElementName = "EditControl";
        internal System.Windows.Controls.ContentPresenter _elementContentControl;
        internal const string ContentControlElementName = "ContentControl";

        /// <summary>
        /// Commits the edited text when leaving edit mode and refreshes the text box when entering it.
        /// </summary>
        protected override void OnIsInEditModeChanged()
        {
            // Before the template is applied the text box does not exist, so committing and
            // refreshing are skipped; the placeholder flag is still updated.
            if (_isLoaded)
            {
                if (!IsInEditMode)
                {
                    // With no converter, leaving edit mode keeps ActualContent unchanged. The
                    // constructor always sets a converter, so this only happens if it is later set
                    // to null.
                    if (ContentConverter != null)
                    {
                        ActualContent = ContentConverter.ConvertFromString(_elementEditControl.Text);
                    }
                }
                else
                {
                    // Read-only state is refreshed before the text is loaded. UpdateText then
                    // selects the whole text, so the first key typed replaces it.
                    UpdateIsReadOnly();
                    UpdateText(ActualContent);
                }

                base.OnIsInEditModeChanged();
            }

            UpdateIsWatermarked();
        }

        /// <summary>
        /// Determines whether pressing the given key starts editing.
        /// </summary>
        /// <param name="key">Pressed key.</param>
        /// <returns>True if key press can be used to start editing, otherwise false.</returns>
        protected override bool ShouldEnterEditModeOnKeyDown(Key key)
        {
            // A key starts editing only when KeyboardUtil maps it to a string. Navigation and
            // modifier keys presumably map to null and so do not start editing.
            C1KeyEventArgs args = new C1KeyEventArgs() { Key = key };
            return KeyboardUtil.GetKeyString(args) != null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is dirty, i.e. Has modifications
        /// but those modifications have not been committed yet.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                // Dirty means the text differs from the snapshot taken when editing started.
                // Before the template is applied this is always false.
                return _elementEditControl != null && _elementEditControl.Text != _textBeforeEditing;
            }
            set
            {
                // Setting false makes the current text the new baseline. Setting true has no
                // effect.
                if (!value && _elementEditControl != null)
                {
                    _textBeforeEditing = _elementEditControl.Text;
                    return;
                }
            }
        }

        /// <summary>
        /// Restores the text that was present when editing started.
        /// </summary>
        protected override void OnEditCanceled()
        {
            // This restores the snapshot taken in textBox_EditStarted. It needs the template to
            // have been applied.
            _elementEditControl.Text = _textBeforeEditing;
            base.OnEditCanceled();
        }

        internal bool IsReadOnly;

        /// <summary>
        /// Occurs when IValidatingControl.Text property value has been changed. Property will be updated if IsValidInput property set to true.
        /// </summary>
        public event EventHandler<ValidateInputEventArgs> ValidateInput;

        /// <summary>
        /// Occurs when the user presses a key while a C1TextEditableContentControl control is in edit mode.
        /// </summary>
        public event EventHandler<KeyEventArgs> TextBoxKeyDown;

        /// <summary>
        /// Occurs when the user releases a key while a C1TextEditableContentControl control is in edit mode.
        /// </summary>
        public event EventHandler<KeyEventArgs> TextBoxKeyUp;

        /// <summary>
        /// Occurs when the input string had been changed.
        /// </summary>
        public event EventHandler<TextEditedEventArgs> TextEdited;

        private int _oldSelectionStart;
        private int _oldSelectionLength;
        internal C1.WPF.Core.C1KeyEventArgs _lastKey;
        private string _textBeforeEditing;

        /// <summary>
        /// Gets the text box that is associated with the control.
        /// </summary>
        public C1TextBoxBase EditTextBox
        {
            get
            {
                return _elementEditControl;
            }
        }

        private bool OnIsValidInput(string input)
        {
            // Input is valid by default, so with no subscribers every input passes. All handlers
            // share one args object, so the last one to set IsValidInput decides.
            ValidateInputEventArgs e = new ValidateInputEventArgs() { Input = input, IsValidInput = true };

            if (ValidateInput != null)
            {
                ValidateInput(this, e);
            }

            return e.IsValidInput;
        }

        #region ** text updating
        internal bool _isLoaded;
        private string _oldText = string.Empty;

        private void UpdateText(object content)
        {
            if (_elementEditControl != null)
            {
                var text = ConvertToString(content);
                // A converter may return null; the text box always receives at least an empty
                // string.
                if (text == null)
                {
                    text = "";
                }
                // _oldText is set before the assignment because assigning Text raises TextChanged,
                // and that handler compares against _oldText.
                _oldText = text;
                _elementEditControl.Text = text;
                try
                {
                    _elementEditControl.Select(0, _elementEditControl.Text.Length);

                }
                catch(NullReferenceException)
                {
                }
            }
        }

        private string ConvertToString(object item)
        {
            // With no converter, a null item becomes an empty string rather than null.
            if (ContentConverter != null)
            {
                return ContentConverter.ConvertToString(item);
            }
            if (item != null)
            {
                return item.ToString();
            }
            return string.Empty;
        }
        #endregion textbox updating

        internal override void OnActualContentChanged(object oldContent, object newContent)
        {
            if (_isLoaded)
            {
                // The text box is refreshed only when the new content's string passes
                // ValidateInput. The visual state is updated in both cases.
                if (OnIsValidInput(ConvertToString(newContent)) && _elementEditControl != null)
                {
                    UpdateText(newContent);
                }
                UpdateVisualState();
            }
           
            UpdateIsWatermarked();
        }

        #region ** event handlers
        /// <summary>
        /// Confirm or cancel editing when user enters Esc or Enter.
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            bool done = false;

            switch (e.Key)
            {
                case Key.Escape:
                case Key.Enter:
                    // Escape always reverts. Enter reverts only when validation fails and the text
                    // box is not empty.
                    if (!OnIsValidInput(_elementEditControl.Text) || e.Key == Key.Escape)
                    {
                        if (e.Key == Key.Escape || !string.IsNullOrEmpty(_elementEditControl.Text))
                        {
                            OnEditCanceled();
                        }
                    }
                    done = true;
                    break;

                default:
                    break;
            }

            // TextBoxKeyUp is raised for every key, after any revert, so handlers see the restored
            // text.
            if (TextBoxKeyUp != null)
            {
                TextBoxKeyUp(this, e);
            }

            // Escape and Enter leave edit mode: Enter commits the text, Escape has reverted it. A
            // handler that marks the event handled keeps edit mode, but the event is still marked
            // handled.
            if (done)
            {
                if (!e.Handled)
                {
                    IsInEditMode = false;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Force OnTextChanged() be handled.
        /// </summary>
        internal void OnTextChanged()
        {
            // The handler never reads its sender or args, so nulls are acceptable here.
            this.textBox_TextChanged(null, null);
        }

        /// <summary>
        /// Verify user input and change value if needed.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_lastKey != null)
            {
                // TextEdited is raised only for these user edits: printable keys, Back, Delete,
                // Ctrl+Z, Ctrl+V, Shift+Insert, an IME key that lengthens non-empty text, and
                // Enter. Any other change only refreshes the snapshot at the end.
                if (KeyboardUtil.GetKeyString(_lastKey) != null
                    || _lastKey.Key == Key.Back
                    || _lastKey.Key == Key.Delete
                    || (_lastKey.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    || (_lastKey.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    || (_lastKey.Key == Key.Insert && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    || ((int)_lastKey.Key == (int)Key.ImeProcessed && _oldText.Length > 0 && _elementEditControl.Text.Length > _oldText.Length)
                    || (_lastKey.Key == Key.Enter))
                {
                    if (TextEdited != null)
                    {
                        // isBackSpaceKey is true only for IME-processed keys. In that case both
                        // texts reported to handlers omit the last character. For example, "abc"
                        // is reported as "ab".
                        var isBackSpaceKey = (int)_lastKey.Key == (int)Key.ImeProcessed;
                        var oldText = isBackSpaceKey ? _elementEditControl.Text.Substring(0, _elementEditControl.Text.Length - 1) : _elementEditControl.Text;
                        var evtArgs = new TextEditedEventArgs
                        {
                            LastKey = _lastKey.Key,
                            CurrentText = oldText,
                            CurrentSelectionStart = _elementEditControl.SelectionStart,
                            NewText = oldText,
                            NewSelectionStart = _elementEditControl.SelectionStart
                        };

                        TextEdited(this, evtArgs);
                        // The handler is detached so that the Text assignments below do not
                        // re-enter it. It is reattached after the handler has run.
                        _elementEditControl.TextChanged -= new TextChangedEventHandler(textBox_TextChanged);

                        if (!evtArgs.Cancel)
                        {
                            // After an IME key, the text is rewritten only when the handler
                            // changed NewText.
                            if (!isBackSpaceKey || !evtArgs.NewText.Equals(oldText))
                            {
                                _elementEditControl.Text = evtArgs.NewText;
                                int start, length;
                                // The selection runs from NewSelectionStart to the end of the
                                // text. For example, with text "abcd" and a start of 1, Select(1,
                                // 3) is applied. A start past the end puts the caret at the end.
                                if (_elementEditControl.Text.Length > evtArgs.NewSelectionStart)
                                {
                                    start = evtArgs.NewSelectionStart;
                                    length = _elementEditControl.Text.Length - start;
                                }
                                else
                                {
                                    start = _elementEditControl.Text.Length;
                                    length = 0;
                                    _elementEditControl.Select(start, length);
                                }

                                // The computed selection is applied only when the handler changed
                                // the text.
                                if (!evtArgs.CurrentText.Equals(evtArgs.NewText))
                                {
                                    _elementEditControl.Select(start, length);
                                }
                            }
                        }
                        else
                        {
                            // Cancel restores the text and selection as they were before this
                            // change. IME edits are left as they are.
                            if (!isBackSpaceKey)
                            {
                                _elementEditControl.Text = _oldText;
                                _elementEditControl.Select(_oldSelectionStart, _oldSelectionLength);
                            }
                        }

                        _elementEditControl.TextChanged += new TextChangedEventHandler(textBox_TextChanged);
                    }
                }
            }

            // The snapshot is refreshed after every change, so the next cancel reverts one step.
            _oldText = _elementEditControl.Text;
            _oldSelectionStart = _elementEditControl.SelectionStart;
            _oldSelectionLength = _elementEditControl.SelectionLength;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // _lastKey is set before the handlers run. It is rebuilt afterwards so that it
            // reflects any changes the handlers made to e. Args is cleared so that no reference to
            // the routed args is kept.
            _lastKey = new C1.WPF.Core.C1KeyEventArgs(e);
            if (TextBoxKeyDown != null)
            {
                TextBoxKeyDown(this, e);
            }

            _lastKey = new C1.WPF.Core.C1KeyEventArgs(e);
            _lastKey.Args = null;
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _elementEditControl.Select(0, _elementEditControl.Text.Length);
        }

        private void textBox_EditStarted(object sender, EventArgs e)
        {
            // This is the baseline used by IsDirty and OnEditCanceled.
            _textBeforeEditing = _elementEditControl.Text;
        }
        #endregion event handlers

        void InitializeModel()
        {
            EditStarted += textBox_EditStarted;

            // Setting the converter here means it is non-null by default; OnIsInEditModeChanged
            // relies on this to commit edits.
            ContentConverter = new StringToObjectConverter(true);

            UpdateVisualState();
        }

        void InitializeUI()
        {
            _elementEditControl.GotFocus += textBox_GotFocus;
            // PreviewKeyDown runs before the text box changes its text, so _lastKey is known by
            // the time TextChanged fires.
            _elementEditControl.PreviewKeyDown += textBox_KeyDown;

            FrameworkElementEx.BindInputMethodProperties(_elementEditControl, this);

            _elementEditControl.TextChanged += textBox_TextChanged;
            _elementEditControl.KeyUp += new KeyEventHandler(textBox_KeyUp);

            UpdateIsReadOnly();

            this.EditControl = _elementEditControl;
            this.ContentControl = _elementContentControl;

            // This pushes the current content into the new text box. _isLoaded is already true at
            // this point, so the call is not skipped.
            OnActualContentChanged(null, this.ActualContent);
            this.UpdateVisualState();

            var binding = new System.Windows.Data.Binding("CaretBrush")
            {
                Source = this
            };
            // The text box caret follows this control's CaretBrush property.
            _elementEditControl.SetBinding(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty, binding);
        }

        /// <summary>
        /// Build the control's visualTree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
            }

            var errors = string.Empty;

            // Call base.OnApplyTemplate first to ensure that VisualTree is available.
            base.OnApplyTemplate();

            // _isLoaded must be true before InitializeUI runs, otherwise OnActualContentChanged
            // would skip loading the text.
            _isLoaded = true;

            _elementEditControl = GetTemplateChild<C1.WPF.Input.C1TextBoxBase>(EditControlElementName, true, ref errors);
            _elementContentControl = GetTemplateChild<System.Windows.Controls.ContentPresenter>(ContentControlElementName, true, ref errors);

            // When required parts are missing, the control stays unloaded. With no template it
            // returns silently, and at design time it does not throw.
            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;
                if (Template == null)
                {
                    return;
                }

                if (!ViewEx.IsDesignTime(this))
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Template cannot be applied to C1TextEditableContentControl.\nDetails: {0}", errors));
                }
            }
            else
            {
                InitializeUI();
            }
        }

        internal void UpdateIsReadOnly()
        {
            if (_elementEditControl == null)
            {
                return;
            }

            // A disabled control always makes the text box read-only, whatever IsReadOnly says.
            _elementEditControl.IsReadOnly = this.IsEnabled
                ? this.IsReadOnly
                : true;
        }

        internal void UpdateIsWatermarked()
        {
            // The placeholder shows only for null content; an empty string counts as content.
            this.IsPlaceholderVisible = (this.ActualContent == null);
        }

        T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            // Missing or mistyped parts are appended to errors, and the method returns null for
            // them.
            DependencyObject childElement = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, childElement, required, ref errors);

            return childElement as T;
        }

        static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            var element = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, element, required, ref errors);

            return element as T;
        }

        static System.Windows.Media.Animation.Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<System.Windows.Media.Animation.Storyboard>(root, resourceName, required, ref errors);
        }

        static C1TextEditableContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1TextEditableContentControl), new FrameworkPropertyMetadata(typeof(C1TextEditableContentControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1TextEditableContentControl"/> class.
        /// </summary>
        public C1TextEditableContentControl()
        {
            // The license is checked before any state is set up.
            LicenseHelper.Validate(typeof(C1TextEditableContentControl), this);
            
            InitializeModel();
        }

        /// <summary>
        /// Identifies the <see cref="TextAlignment" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = DependencyPropertyEx.Register<C1TextEditableContentControl, TextAlignment>(
            nameof(TextAlignment),
            TextAlignment.Left,
            null,
            (c, o, n) => c.OnTextAlignmentPropertyChanged(o, n));
        /// <summary>
        /// Gets or sets the alignment of the text.
        /// </summary>
        /// <returns>
        /// One of the <see cref="TextAlignment"/> enumeration values that specifies the alignment of the text.
        /// </returns>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>Callback to call when the TextAlignment property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnTextAlignmentPropertyChanged(TextAlignment oldValue, TextAlignment newValue)
        {
        }

        /// <summary>
        /// Identifies the <see cref="Placeholder" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty = DependencyPropertyEx.Register<C1TextEditableContentControl, string>(
            nameof(Placeholder),
            null,
            null,
            (c, o, n) => c.OnPlaceholderPropertyChanged(o, n));
        /// <summary>
        /// Gets or sets short hint describing the expected value of the control.
        /// </summary>
        /// <returns>
        /// Short hint describing the expected value of the control.
        /// </returns>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        /// <summary>Callback to call when the Placeholder property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnPlaceholderPropertyChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Identifies the <see cref="IsPlaceholderVisible" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPlaceholderVisibleProperty = DependencyPropertyEx.Register<C1TextEditableContentControl, bool>(
            nameof(IsPlaceholderVisible),
            false,
            null,
            (c, o, n) => c.OnIsPlaceholderVisiblePropertyChanged(o, n));

        /// <summary>
        /// Gets a value indicating whether the placeholder of the control is visible.
        /// </summary>
        public bool IsPlaceholderVisible
        {
            get { return (bool)GetValue(IsPlaceholderVisibleProperty); }
            internal set { SetValue(IsPlaceholderVisibleProperty, value); }
        }

        /// <summary>Callback to call when the IsPlaceholderVisible property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnIsPlaceholderVisiblePropertyChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Identifies the <see cref="ValidationDecoratorStyleProperty" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValidationDecoratorStyleProperty = DependencyPropertyEx.Register<C1TextEditableContentControl, Style>(
            nameof(ValidationDecoratorStyle),
            null,
            null,
            (c, o, n) => c.OnValidationDecoratorStylePropertyChanged(o, n));
        /// <summary>
        /// Gets or sets the style of ValidationDecorator visual part.
        /// </summary>
        /// <returns>
        /// Style of ValidationDecorator visual part.
        /// </returns>
        public Style ValidationDecoratorStyle
        {
            get { return (Style)GetValue(ValidationDecoratorStyleProperty); }
            set { SetValue(ValidationDecoratorStyleProperty, value); }
        }

        /// <summary>Callback to call when the ValidationDecoratorStyle property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnValidationDecoratorStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        /// <summary>
        /// Identifies the <see cref="CaretBrush" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty CaretBrushProperty = DependencyPropertyEx.Register<C1TextEditableContentControl, Brush>(
            nameof(CaretBrush),
            null,
            null,
            (c, o, n) => c.OnCaretBrushPropertyChanged(o, n));
        /// <summary>
        /// Gets or sets the brush used to render the text cursor.
        /// </summary>
        /// <returns>
        /// A brush used to render the text cursor.
        /// </returns>
        public Brush CaretBrush
        {
            get { return (Brush)GetValue(CaretBrushProperty); }
            set { SetValue(CaretBrushProperty, value); }
        }

        /// <summary>Callback to call when the CaretBrush property has changed.</summary>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        private void OnCaretBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }
	}

    /// <summary>
    /// Provides data for the ValidateInput event.
    /// </summary>
    public class ValidateInputEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the input string to validate.
        /// </summary>
        public string Input { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the input is valid.
        /// </summary>
        public bool IsValidInput { get; set; }
    }
}

/*
 * Keeps a TokenizedMask in step with the text box. An edit reaches OnTextTranslation, and
 * ProcessTextChange compares the new text with _prevTextSymbols and hands the difference to the
 * mask. UpdateText then writes the mask's symbols back into Text, sets the caret, refreshes Value
 * and raises MaskedTextChanged. Changes to Mask, PromptChar, Culture, Value and TextMaskFormat go
 * through the same UpdateText or UpdateValueProperty path. The bits in _flags mark writes the
 * control makes itself, so the change callbacks those writes trigger do not feed them back into
 * the mask.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using C1.Util.Licensing;
using C1.WPF.Core;
using Globalization = global::System.Globalization;

namespace C1.WPF.Input
{
    /// <summary>
    /// Represents the control that allows the user to enter and edit the composite text using specified composite text
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class C1MaskedTextBox : C1TextBoxBase
    {
        #region Static Fields
        /// <summary>
        /// Culture Dependency Property.
        /// </summary>
        [System.Obsolete("The Culture property is obsolete, use the FrameworkElement.Language property instead.", false)]
        public static readonly DependencyProperty CultureProperty =
            DependencyProperty.Register("Culture", typeof(Globalization::CultureInfo), typeof(C1MaskedTextBox),
            new PropertyMetadata(Globalization::CultureInfo.CurrentCulture, OnCulturePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>

        public static readonly DependencyProperty ValueProperty =
            DependencyPropertyEx.Register<C1MaskedTextBox, string>("Value", null, null, (c,o,n) => c.OnValuePropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="Mask"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaskProperty =
            DependencyPropertyEx.Register<C1MaskedTextBox, string>("Mask", null, null, (c,o,n) => c.OnMaskPropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="PromptChar"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PromptCharProperty =
            DependencyPropertyEx.Register<C1MaskedTextBox, char>("PromptChar", '\0', null, (c, o, n) => c.OnPromptCharPropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="TextMaskFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextMaskFormatProperty =
            DependencyPropertyEx.Register<C1MaskedTextBox, MaskFormat>("TextMaskFormat", MaskFormat.IncludePromptOnly, null,
            (c, o, n) => c.OnTextMaskFormatPropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="ReplaceMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ReplaceModeProperty =
            DependencyPropertyEx.Register<C1MaskedTextBox, bool>("ReplaceMode", false, null,
            (c,o,n) => c.OnReplaceModePropertyChanged(o, n));

        #endregion //Static Fields

        #region Fields
        /// <summary>
        /// The mask holds the current symbols. While it has no mask (IsEmpty), the control acts as
        /// a plain text box and Text passes through unchanged.
        /// </summary>
        private readonly TokenizedMask _tokenizedMask = new TokenizedMask();
        /// <summary>
        /// Caret position restored when the mask rejects an edit. It is refreshed on every
        /// selection change and after each accepted edit.
        /// </summary>
        private int _lastCorrectCursorPosition;
        private Flags _flags;
        /// <summary>
        /// Symbols from the last update. The next edit is compared against them, and they supply
        /// the previous text of MaskedTextChanged.
        /// </summary>
        private IList<string> _prevTextSymbols = new System.Collections.Generic.List<string>();
        /// <summary>
        /// The callback writes each culture it receives into Culture, which runs OnCultureChanged
        /// and can redraw the masked text.
        /// </summary>
        private LanguageChangeNotifier _langNotifier;
        #endregion //Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="C1MaskedTextBox"/> class.
        /// </summary>
        public C1MaskedTextBox()
        {
            LicenseHelper.Validate(typeof(C1MaskedTextBox), this);
            InitializeModel();
        }

        /// <summary>
        /// Initializes the layout of a C1MaskedTextBox.
        /// </summary>
        private void InitializeModel()
        {
            // The registered default is '\0', so this assignment always runs OnPromptCharChanged,
            // which puts '_' into the mask's prompt presenter and redraws the text.
            PromptChar = '_';
            SelectionChanged += C1MaskedTextBox_SelectionChanged;
            // The value equals the registered default, so the effective value does not change and
            // no change callback runs here.
            TextMaskFormat = MaskFormat.IncludePromptOnly;
            _langNotifier = new LanguageChangeNotifier(this, c => Culture = c);
        }

        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a flag value indicating whether the editor is loaded.
        /// </summary>
        internal bool _isLoaded;

        /// <summary>
        /// Gets or sets the culture that determines the format of displayed values.
        /// </summary>
        [System.Obsolete("The Culture property is obsolete, use the FrameworkElement.Language property instead.", false)]
        public Globalization::CultureInfo Culture
        {
            get 
            { 
                return (Globalization::CultureInfo)GetValue(CultureProperty);
            }
            set
            {
                SetValue(CultureProperty, value);
            }
        }

        private static void OnCulturePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mtb = (C1MaskedTextBox)d;
            var oldValue = (Globalization::CultureInfo)e.OldValue;

            // The old culture is passed along so that OnCultureChanged can restore it when the new
            // value is null.
            mtb.OnCultureChanged(oldValue);
        }

        /// <summary>
        /// Gets whether the control value is valid according to the mask.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Validity is decided entirely by the mask model.
                return _tokenizedMask.GetIsValid();
            }
        }
        #endregion //Properties

        #region Events
        /// <summary>
        /// Occurs when the value of the property changes.
        /// </summary>
        public event MaskedTextChangedEventHandler MaskedTextChanged;
        #endregion //Events

        #region Methods
        /// <summary>
        /// Updates value.
        /// </summary>
        public void UpdateValue()
        {
        }

        /// <summary>
        /// Builds the visual tree for the <see cref="C1MaskedTextBox"/> control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // _isLoaded is false while the base class applies the template and true only after it
            // returns.
            _isLoaded = false;
            base.OnApplyTemplate();
            _isLoaded = true;
        }

        private void OnCultureChanged(Globalization::CultureInfo oldValue)
        {
            // Null is refused by restoring the previous culture. That nested set re-enters this
            // method with a non-null culture, which then proceeds normally.
            if (Culture == null)
            {
                Culture = oldValue;
                return;
            }

            // The text is redrawn only when the mask's culture actually differs. The cursor is 0
            // and the call is treated as successful.
            if (_tokenizedMask.Culture != Culture)
            {
                _tokenizedMask.Culture = Culture;
                UpdateText(0, true);
            }
        }

        internal override void OnTextTranslation()
        {
            base.OnTextTranslation();

            // Text written by UpdateText sets IgnoreTextChange, so that write is not processed as
            // a user edit a second time.
            if (GetFlag(Flags.IgnoreTextChange)) return;
            ProcessTextChangeAndUpdate();
        }

        /// <summary>
        /// Raises the <see cref="MaskedTextChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// The <see cref="MaskedTextChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected virtual void OnMaskedTextChanged(MaskedTextChangedEventArgs e)
        {
            if (MaskedTextChanged != null)
            {
                MaskedTextChanged(this, e);
            }
        }

        /// <summary>
        /// Result of one edit: the text the mask produced, the caret to apply and whether the mask
        /// accepted the change.
        /// </summary>
        private class TextProcessingInfo
        {
            public TextProcessingInfo(string text, int cursorPosition, bool isSuccess)
            {
                Text = text;
                CursorPosition = cursorPosition;
                IsSuccess = isSuccess;
            }

            public string Text 
            { 
                get; 
                private set; 
            }

            public int CursorPosition 
            {
                get;
                private set;
            }

            public bool IsSuccess 
            {
                get; 
                private set; 
            }
        }

        /// <summary>
        /// Turns the difference between _prevTextSymbols and the current text into arguments for
        /// the mask. The overlapping part of the change, min(added, removed) symbols, goes into
        /// addedSymbols. Surplus inserted symbols go into the list named removedSymbols. A surplus
        /// of removed symbols becomes a count in removeLength.
        /// </summary>
        private TextProcessingInfo ProcessTextChange()
        {
            bool replaceMode = ReplaceMode;
            if (_tokenizedMask.IsEmpty)
            {
                // With no mask, the text and caret are kept as they are and the edit always counts
                // as accepted.
                return new TextProcessingInfo(Text, SelectionStart, true);
            }

            //if overstrike and select some text and enter some text, actual text replace is keyboard + selected text length
            //however on tokenized mask it is incorrect, because changed selection is already changed
            IList<string> newTextSymbols = CompositeTextUtils.ConvertToSymbolList(Text);
            // The current caret is passed to the diff along with both symbol lists. The result
            // gives Offset, AddedLength and RemovedLength.
            TextChangeInfo textChange = CompositeTextUtils.GetTextChange(_prevTextSymbols, newTextSymbols, SelectionStart);
            var addedSymbols = new List<string>();
            var removedSymbols = new List<string>();

            int removeLength = 0;

            // Example: Offset 1, AddedLength 2, RemovedLength 3 gives notChangedChars 2. Symbols 1
            // and 2 go to addedSymbols and removeLength is 1. For Offset 2, AddedLength 1,
            // RemovedLength 0, addedSymbols stays empty and symbol 2 goes to removedSymbols.
            int notChangedChars = Math.Min(textChange.AddedLength, textChange.RemovedLength);
            for (int i = textChange.Offset; i < textChange.Offset + notChangedChars; i++)
            {
                addedSymbols.Add(newTextSymbols[i]);
            }
            if (textChange.AddedLength > textChange.RemovedLength)
            {
                int alteredOffset = textChange.Offset + notChangedChars;
                int alteredLength = textChange.AddedLength - textChange.RemovedLength;
                for (int i = alteredOffset; i < alteredOffset + alteredLength; i++)
                {
                    removedSymbols.Add(newTextSymbols[i]);
                }
            }
            else
            {
                //if there is only remove without alter, shift is compensated automatically
                removeLength = textChange.RemovedLength - textChange.AddedLength;
            }
            
            int cursorPosition;
            // The mask applies the change, reports whether it was accepted and returns the caret
            // it wants.
            bool isSuccess = _tokenizedMask.ProcessTextChange(textChange.Offset, addedSymbols, removedSymbols, removeLength, replaceMode, out cursorPosition);

            // The caret never goes back before the current SelectionStart. For example, a mask
            // cursor of 3 with SelectionStart 5 gives 5.
            return new TextProcessingInfo(CompositeTextUtils.ConvertSymbolListToString(_tokenizedMask.GetTextSymbols()), Math.Max(cursorPosition, SelectionStart), isSuccess);
        }

        private void ProcessTextChangeAndUpdate()
        {
            var textProcessing = ProcessTextChange();
            UpdateText(textProcessing.CursorPosition, textProcessing.IsSuccess);
        }

        /// <summary>
        /// Writes the mask's symbols into Text and updates the caret, _prevTextSymbols and Value.
        /// MaskedTextChanged is raised only after all of that and after the ignore flag is cleared,
        /// so handlers see a consistent state.
        /// </summary>
        private void UpdateText(int cursorPosition, bool success)
        {
            MaskedTextChangedEventArgs ev = null;
            string prevText = CompositeTextUtils.ConvertSymbolListToString(_prevTextSymbols);
            // Without a mask, Text is the source of truth. Only the baseline, Value and the event
            // are updated.
            if (_tokenizedMask.IsEmpty)
            {
                _prevTextSymbols = CompositeTextUtils.ConvertToSymbolList(Text);
                if (prevText != Text)
                {
                    ev = new MaskedTextChangedEventArgs(Text, prevText);
                }
                UpdateValueProperty();
                if (ev != null)
                {
                    OnMaskedTextChanged(ev);
                }
                return;
            }

            // The caret is captured before Text is reassigned, so the check below uses the
            // position from before the write.
            int selOffset = SelectionStart;
            // While this flag is set, the Text assignment below is not processed again by
            // OnTextTranslation. The finally block clears it even if something throws.
            SetFlag(Flags.IgnoreTextChange, true);
            try
            {
                var symbols = _tokenizedMask.GetTextSymbols();
                var newText = CompositeTextUtils.ConvertSymbolListToString(symbols);
                bool updatedText = Text != newText;
                if (updatedText)
                {
                    Text = newText;
                    // The mask rejected the edit, so the caret returns to the last accepted
                    // position.
                    if (!success)
                    {
                        SelectionStart = _lastCorrectCursorPosition;
                    }
                    else
                    {
                        // The requested caret is skipped when it is negative, or when both the old
                        // caret and the request are 0. In the case 0 and 0, the caret stays
                        // wherever the Text assignment left it.
                        if ((selOffset != 0 || cursorPosition != 0) && cursorPosition >= 0)
                        {
                            SelectionStart = cursorPosition;
                        }
                        _lastCorrectCursorPosition = SelectionStart;
                    }
                }

                // The baseline is replaced even when Text already matched, so the next comparison
                // starts from the mask's symbols.
                _prevTextSymbols = symbols;

                // The comparison is against the previous symbols, not the current Text. A user
                // edit that the mask accepts unchanged still raises the event.
                if (prevText != newText)
                {
                    ev = new MaskedTextChangedEventArgs(newText, prevText);
                }
                UpdateValueProperty();
            }
            finally
            {
                SetFlag(Flags.IgnoreTextChange, false);
            }

            if (ev != null)
            {
                OnMaskedTextChanged(ev);
            }
        }

        /// <summary>
        /// Value is the mask text rendered in TextMaskFormat, or the plain Text when there is no
        /// mask. IgnoreValueChange stops OnValueChanged from writing that value back into Text.
        /// </summary>
        private void UpdateValueProperty()
        {
            SetFlag(Flags.IgnoreValueChange, true);
            try
            {
                string text = _tokenizedMask.IsEmpty ? Text : CompositeTextUtils.ConvertSymbolListToString(_tokenizedMask.GetTextSymbols(TextMaskFormat));
                if (Value != text)
                {
                    Value = text;
                }
            }
            finally
            {
                SetFlag(Flags.IgnoreValueChange, false);
            }
        }

        private void UpdatePromptFromMask()
        {
            // Only the first character of the mask's prompt presenter is mirrored into PromptChar.
            // The flag stops OnPromptCharChanged from pushing it back into the mask and redrawing.
            if (_tokenizedMask.PromptPresenter[0] == PromptChar)
            {
                return;
            }
            SetFlag(Flags.IgnorePromptChange, true);
            try
            {
                PromptChar = _tokenizedMask.PromptPresenter[0];
            }
            finally
            {
                SetFlag(Flags.IgnorePromptChange, false);
            }
        }

        #region Event handler wrappers
        private void C1MaskedTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Every selection change becomes the fallback caret, including the changes UpdateText
            // makes itself.
            _lastCorrectCursorPosition = SelectionStart;
        }
        #endregion

        #region Flags
        private bool GetFlag(Flags flag)
        {
            // True only when every bit of the given flag is set.
            return (_flags & flag) == flag;
        }

        private void SetFlag(Flags flag, bool on)
        {
            if (on)
            {
                _flags |= flag;
            }
            else
            {
                _flags &= ~flag;
            }
        }
        #endregion

        #endregion //Methods

        #region Dependency Properties

        /// <summary>
        /// Gets or sets the control value.
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void OnValuePropertyChanged(string oldValue, string newValue)
        {
            OnValueChanged(oldValue);
        }

        private void OnValueChanged(string oldValue)
        {
            // Assignments made by UpdateValueProperty are ignored here. A null Value becomes an
            // empty Text.
            if (GetFlag(Flags.IgnoreValueChange)) return;
            Text = Value ?? "";
        }

        /// <summary>
        /// Gets or sets the mask value.
        /// </summary>
        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        private void OnMaskPropertyChanged(string oldValue, string newValue)
        {
            OnMaskChanged(oldValue);
        }

        /// <summary>
        /// Before the mask is replaced, the accepted input is saved with trailing spaces trimmed.
        /// When the mask is removed, that text becomes the plain Text. When a mask is added to an
        /// unmasked box, the whole existing Text is inserted at offset 0, passed as
        /// ProcessTextChange passes inserted symbols. The text is then redrawn.
        /// </summary>
        private void OnMaskChanged(string oldValue)
        {
            bool wasEmpty = _tokenizedMask.IsEmpty;
            // The true argument asks the mask for only valid, tested input, so literals and
            // prompts do not pile up in the saved text.
            var symbols = _tokenizedMask.GetTextSymbols(MaskFormat.IncludePromptOnly, 
                true);  //show only valid & tested input
            string oldText = CompositeTextUtils.ConvertSymbolListToString(symbols).TrimEnd(' ');
            _tokenizedMask.UpdateMask(CompositeTextUtils.ConvertToSymbolList(Mask), true);
            UpdatePromptFromMask();

            if (!wasEmpty && _tokenizedMask.IsEmpty)
            {
                Text = oldText;
                return;
            }
            if (wasEmpty && !_tokenizedMask.IsEmpty)
            {
                int _;
                // The mask's cursor is not needed here because UpdateText(0, true) follows.
                _tokenizedMask.ProcessTextChange(0, null, CompositeTextUtils.ConvertToSymbolList(Text), 0, false, out _);
            }
            UpdateText(0, true);
        }

        /// <summary>
        /// Gets or sets the char used to represent the positions of the input characters within the mask. This is a 
        /// dependency property.
        /// </summary>
        [TypeConverter(typeof(CharConverter))]
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        private void OnPromptCharPropertyChanged(char oldValue, char newValue)
        {
            OnPromptCharChanged(oldValue);
        }

        private void OnPromptCharChanged(char oldValue)
        {
            // Skipped when the change came from UpdatePromptFromMask, since the mask already holds
            // this prompt.
            if (GetFlag(Flags.IgnorePromptChange)) return;
            _tokenizedMask.PromptPresenter = PromptChar.ToString();
            UpdateText(0, true);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the literal characters in the mask and the prompt characters 
        /// representing editable characters are included or excluded from the text returned 
        /// by the <see cref="Value"/> property.
        /// </summary>
        public MaskFormat TextMaskFormat
        {
            get { return (MaskFormat)GetValue(TextMaskFormatProperty); }
            set { SetValue(TextMaskFormatProperty, value); }
        }

        private void OnTextMaskFormatPropertyChanged(MaskFormat oldValue, MaskFormat newValue)
        {
            OnTextMaskFormatChanged(oldValue);
        }

        private void OnTextMaskFormatChanged(MaskFormat oldValue)
        {
            // Only Value depends on the format, so the displayed Text is left as it is.
            UpdateValueProperty();
        }

        /// <summary>
        /// Gets or sets a value whether the text in the control can be overwritten by typing or pasting.
        /// </summary>
        public bool ReplaceMode
        {
            get { return (bool)GetValue(ReplaceModeProperty); }
            set { SetValue(ReplaceModeProperty, value); }
        }

        /// <summary>
        /// Nothing to do here, because ProcessTextChange reads ReplaceMode on each edit.
        /// </summary>
        private void OnReplaceModePropertyChanged(bool oldValue, bool newValue)
        {
        }

        #endregion

        /// <summary>
        /// Bit flags stored in _flags. Each one guards one kind of self-triggered property change.
        /// </summary>
        private enum Flags
        {
            IgnoreTextChange = 1,
            LASTCOMMON = IgnoreValueChange,
            IgnoreValueChange = 1 << 1,
            IgnorePromptChange = 1 << 5,
        }
    }
}

using System;
using C1.WPF.Core;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace C1.WPF.Input
{
    /// <summary>
    /// The C1AutoCompleteTextBox control provides users the ability to display a table of autocomplete suggestions underneath text controls.
    /// The table of suggestions is generated using the AutoComplete event and it is displayed after a specified delay. By default, the focused suggested item
    /// is displayed in-text, and can be easily accepted or dismissed using the corresponding 'Enter' and 'Backspace' keys.
    /// </summary>
    public class C1AutoCompleteTextBox : C1TextBox, IDependencyObject
    {
        #region fields

        /// <summary>
        /// Identifies the <see cref="Delay" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DelayProperty =
            DependencyPropertyEx.Register<C1AutoCompleteTextBox, TimeSpan>("Delay", TimeSpan.FromMilliseconds(200));

        private TextBlock _autoCompleteTextBlock;
        private ScrollViewer _autoCompleteScrollViewer;
        private bool _afterAutoComplete = false;

        private const string ContentScrollViewerPartName = "PART_ContentHost";

        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="C1AutoCompleteTextBox" /> class. 
        /// </summary>
        public C1AutoCompleteTextBox()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            DefaultStyleKey = typeof(C1AutoCompleteTextBox);
        }

        private void InitializeUI()
        {
            _autoCompleteScrollViewer = GetTemplateChild("AutoComplete") as ScrollViewer;
            _autoCompleteScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _autoCompleteScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _autoCompleteScrollViewer.BorderThickness = ThicknessEx.Create(0);

            _autoCompleteTextBlock = new TextBlock();
            _autoCompleteTextBlock.Margin = ThicknessEx.Create(2, 0, 0, 0);
            _autoCompleteScrollViewer.Content = _autoCompleteTextBlock;

            var contentScrollViewer = GetTemplateChild(ContentScrollViewerPartName) as ScrollViewer;
            contentScrollViewer.ScrollChanged += OnContentScrollChanged;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the length of time between the last user inputted key and the reporting of an autocompleted string.
        /// </summary>
        public TimeSpan Delay
        {
            get { return (TimeSpan)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        /// <summary>
        /// Gets the automatically suggested text as a string.
        /// </summary>
        public string AutoCompleteText
        {
            get
            {
                return _autoCompleteText;
            }
            private set
            {
                if (_autoCompleteText != value)
                {
                    _autoCompleteText = value;
                    OnPropertyChanged(nameof(AutoCompleteText));
                    OnPropertyChanged(nameof(IsPlaceholderVisible));
                }
            }
        }

        #endregion

        private string _autoCompleteText = "";
        private SemaphoreSlim _autoCompleteSemaphore = new SemaphoreSlim(1);

        #region events

        /// <summary>
        /// Occurs when a string is entered into the text box and the minimum autocomplete character threshold has been reached.
        /// </summary>
        public event EventHandler<TextBoxAutoCompleteEventArgs> AutoComplete;

        private async void OnAutoComplete(string text)
        {
            // Debounce: a suggestion is requested only when the text has not changed during Delay.
            await Task.Delay(Delay);
            if (text != this.Text)
            {
                return;
            }

            // Only one AutoComplete handler runs at a time. The text is checked again because it
            // may have changed while waiting.
            await _autoCompleteSemaphore.WaitAsync();
            try
            {
                if (text != this.Text)
                {
                    return;
                }

                TextBoxAutoCompleteEventArgs e = new TextBoxAutoCompleteEventArgs(text);
                OnAutoComplete(e);
                await e.WaitDeferralsAsync();
                // The user may have typed on while the handler's deferrals ran.
                if (text != this.Text)
                {
                    return;
                }

                try
                {
                    // The flag stops OnTextChanged from treating the handler's text as user typing
                    // and starting a new request. In that case it only moves the caret to the end.
                    _afterAutoComplete = true;
                    this.Text = e.Text;
                }
                finally
                {
                    _afterAutoComplete = false;
                }
                AutoCompleteText = e.AutoComplete ?? "";
                UpdateAutoCompleteText();
                UpdatePlaceholderText();
            }
            finally
            {
                _autoCompleteSemaphore.Release();
            }
        }

        /// <summary>
        /// Raises the <see cref="AutoComplete"/> event.
        /// </summary>
        /// <param name="e">The <see cref="TextBoxAutoCompleteEventArgs"/> instance containing the event data.</param>
        internal void OnAutoComplete(TextBoxAutoCompleteEventArgs e)
        {
            if(AutoComplete != null)
                AutoComplete(this, e);
        }
        #endregion


        private void UpdateAutoCompleteText()
        {
            if(_autoCompleteTextBlock != null)
            {
                FormattedString fs = new FormattedString();
                // The typed text is drawn transparent in the overlay so the suggestion lines up
                // just after it.
                fs.AddSpan(Text, BrushEx.Transparent);
                fs.AddSpan(AutoCompleteText);
                LabelEx.SetFormattedText(_autoCompleteTextBlock, fs);
                _autoCompleteTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void UpdatePlaceholderText()
        {
        }

        /// <summary>
        /// Perform the initial setup.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InitializeUI();
        }

        /// <summary>
        /// Event handler for the text area text change event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if(_afterAutoComplete)
            {
                SelectionStart = Text.Length;
                base.OnTextChanged(e);
                return;
            }
            string currentText = Text;
            int currentTextLength = currentText.Length;

            if (e.Changes.Count != 1)
            {
                AutoCompleteText = "";
            }
            else
            {
                // Length before the change. It is only correct when the change list holds exactly
                // one entry.
                int previousTextLength = currentTextLength + e.Changes.ElementAt(0).RemovedLength - e.Changes.ElementAt(0).AddedLength;
                if (currentTextLength > previousTextLength)
                {
                    // characters added
                    if (AutoCompleteText.Length > 0 && AutoCompleteText.StartsWith(currentText.Substring(previousTextLength, currentTextLength - previousTextLength)))
                    {
                        AutoCompleteText = AutoCompleteText.Substring(currentTextLength - previousTextLength);
                    }
                    else
                    {
                        AutoCompleteText = "";
                    }
                }
            }

            UpdateAutoCompleteText();
            base.OnTextChanged(e);
            OnAutoComplete(Text);
        }

        private void OnContentScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            double verticalOffset = e.VerticalOffset;
            double horizontalOffset = e.HorizontalOffset;

            // Keeps the suggestion overlay scrolled in step with the editing area.
            _autoCompleteScrollViewer.ScrollToVerticalOffset(verticalOffset);
            _autoCompleteScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
        }

        /// <summary>
        /// True if there is no text displayed in the text editor.
        /// </summary>
        public override bool IsPlaceholderVisible
        {
            get
            {
                return string.IsNullOrWhiteSpace(Text) && string.IsNullOrWhiteSpace(AutoCompleteText);
            }
        }

        /// <summary>
        /// Event handler responsible for the handling of key presses.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Back)
            {
                if (AutoCompleteText.Length > 0)
                {
                    int selectionLength = Math.Max(1, SelectionLength);
                    // Backspace at the end of the text puts the deleted characters back at the
                    // front of the suggestion. For "hel" with suggestion "lo", the suggestion
                    // becomes "llo".
                    if (Text.Length > selectionLength && SelectionStart + SelectionLength == Text.Length)
                    {
                        // repopulate the text box with the deleted characters.
                        AutoCompleteText = Text.Substring(Text.Length - selectionLength, selectionLength) + AutoCompleteText;
                    }
                    else
                    {
                        AutoCompleteText = "";
                    }
                }
            }

            // autocomplete on right arrow key or enter key if enter key isn't supposed to add a new line to the text box (accept returns is false).
            if ((e.Key == Key.Right && AutoCompleteText.Length > 0 && SelectionStart == Text.Length && SelectionLength == 0) ||
                (!AcceptsReturn && e.Key == Key.Enter && AutoCompleteText.Length > 0))
            {
                Text = Text + AutoCompleteText;
                SelectionStart = Text.Length;
            }

            base.OnPreviewKeyDown(e);
        }
    }
}

namespace C1.WPF.Input
{
    using C1.WPF.Core;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents a control which enables you to select a file.
    /// </summary>
    [TemplatePart(Name = "Text", Type = typeof(C1TextBoxBase))]
    [TemplatePart(Name = "Browse", Type = typeof(C1.WPF.Core.C1Button))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Valid", GroupName = "ValidationStatesStates")]
    [TemplateVisualState(Name = "InvalidUnfocused", GroupName = "ValidationStatesStates")]
    [TemplateVisualState(Name = "InvalidFocused", GroupName = "ValidationStatesStates")]
    [StyleTypedProperty(Property = "BrowseIconStyle", StyleTargetType = typeof(ContentControl))]
    [StyleTypedProperty(Property = "BrowseButtonStyle", StyleTargetType = typeof(C1Button))]
    [StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
    public class C1FilePicker : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// The one dialog instance lives as long as the control, so its file names, filter and
        /// folder carry over between Browse calls and back OpenRead and SelectedFileName when no
        /// FileInfo is set.
        /// </summary>
        private OpenFileDialog _fileDialog;
        /// <summary>
        /// This flag is kept apart from SelectedFile and SelectedFiles; only Browse sets it to true
        /// and only ClearSelection sets it to false.
        /// </summary>
        private bool _hasSelectedFiles;
        /// <summary>
        /// True only while the click and key handlers are attached to the current template parts,
        /// so FinalizeUI runs only on parts that were hooked.
        /// </summary>
        internal bool _isLoaded;

        internal C1TextBoxBase _elementText;
        internal const string TextElementName = "Text";

        internal C1Button _elementBrowse;
        internal const string BrowseElementName = "Browse";

        /// <summary>
        /// Gets or sets the horizontal text alignment.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyPropertyEx.Register<C1FilePicker, TextAlignment>(nameof(TextAlignment), TextAlignment.Left,
            onPropertyChangedAction: (c, o, n) => c.OnTextAlignmentPropertyChanged(o, n));

        /// <summary>
        /// Registered under the same "Text" string as the template part name.
        /// </summary>
        internal static readonly DependencyProperty TextProperty =
            DependencyPropertyEx.Register<C1FilePicker, string>(TextElementName, null,
            onPropertyChangedAction: (c, o, n) => c.OnTextPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a value indicating whether the picker is currently focused.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyPropertyEx.Register<C1FilePicker, bool>(nameof(IsFocused), false,
            onPropertyChangedAction: (c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the picker placeholder.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyPropertyEx.Register<C1FilePicker, string>(nameof(Placeholder), C1.WPF.Input.Resources.Resources.SelectAFile,
            onPropertyChangedAction: (c, o, n) => c.OnPlaceholderPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a value indicating whether the file dialog box allows multiple files to be selected.
        /// </summary>
        public static readonly DependencyProperty MultiselectProperty =
            DependencyPropertyEx.Register<C1FilePicker, bool>(nameof(Multiselect), false,
            onPropertyChangedAction: (c, o, n) => c.OnMultiselectPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the current file name filter string, which determines the choices that appear in the "Files of type" box in the dialog box.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyPropertyEx.Register<C1FilePicker, string>(nameof(Filter), null,
            onPropertyChangedAction: (c, o, n) => c.OnFilterPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the index of the filter currently selected in the file dialog box.
        /// </summary>
        public static readonly DependencyProperty FilterIndexProperty =
            DependencyPropertyEx.Register<C1FilePicker, int>(nameof(FilterIndex), 0,
            onPropertyChangedAction: (c, o, n) => c.OnFilterIndexPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the currently selected file.
        /// </summary>
        public static readonly DependencyProperty SelectedFileProperty =
            DependencyPropertyEx.Register<C1FilePicker, FileInfo>(nameof(SelectedFile), null,
            onPropertyChangedAction: (c, o, n) => c.OnSelectedFilePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the collection of currently selected files.
        /// </summary>
        public static readonly DependencyProperty SelectedFilesProperty =
            DependencyPropertyEx.Register<C1FilePicker, IEnumerable<FileInfo>>(nameof(SelectedFiles), null,
            onPropertyChangedAction: (c, o, n) => c.OnSelectedFilesPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the degree to which the corners are rounded.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyPropertyEx.Register<C1FilePicker, CornerRadius>(nameof(CornerRadius), default(CornerRadius),
            onPropertyChangedAction: (c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the initial directory that is displayed by the file dialog box.
        /// </summary>
        public static readonly DependencyProperty InitialDirectoryProperty =
            DependencyPropertyEx.Register<C1FilePicker, string>(nameof(InitialDirectory), null,
            onPropertyChangedAction: (c, o, n) => c.OnInitialDirectoryPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets value of the browse icon template.
        /// </summary>
        public static readonly DependencyProperty BrowseIconTemplateProperty =
            DependencyPropertyEx.Register<C1FilePicker, C1IconTemplate>(nameof(BrowseIconTemplate), null,
            onPropertyChangedAction: (c, o, n) => c.OnBrowseIconTemplatePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the style that the icon button uses when it's rendered.
        /// </summary>
        public static readonly DependencyProperty BrowseIconStyleProperty =
            DependencyPropertyEx.Register<C1FilePicker, Style>(nameof(BrowseIconStyle), null,
            onPropertyChangedAction: (c, o, n) => c.OnBrowseIconStylePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the style that the inner icon button uses when it's rendered.
        /// </summary>
        public static readonly DependencyProperty BrowseButtonStyleProperty =
            DependencyPropertyEx.Register<C1FilePicker, Style>(nameof(BrowseButtonStyle), null,
            onPropertyChangedAction: (c, o, n) => c.OnBrowseButtonStylePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the style that the icon button uses when it's rendered.
        /// </summary>
        public static readonly DependencyProperty ValidationDecoratorStyleProperty =
            DependencyPropertyEx.Register<C1FilePicker, Style>(nameof(ValidationDecoratorStyle), null,
            onPropertyChangedAction: (c, o, n) => c.OnValidationDecoratorStylePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the brush for background when the selected file is pointed to (hovered).
        /// </summary>
        public static readonly DependencyProperty MouseOverBrushProperty =
            DependencyPropertyEx.Register<C1FilePicker, Brush>(nameof(MouseOverBrush), null,
            onPropertyChangedAction: (c, o, n) => c.OnMouseOverBrushPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the brush for border when the selected file is pointed to (hovered).
        /// </summary>
        public static readonly DependencyProperty MouseOverBorderBrushProperty =
            DependencyPropertyEx.Register<C1FilePicker, Brush>(nameof(MouseOverBorderBrush), null,
            onPropertyChangedAction: (c, o, n) => c.OnMouseOverBorderBrushPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the brush for background when the selected file is pressed.
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty =
            DependencyPropertyEx.Register<C1FilePicker, Brush>(nameof(PressedBrush), null,
            onPropertyChangedAction: (c, o, n) => c.OnPressedBrushPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the brush for background when the selected file has focus.
        /// </summary>
        public static readonly DependencyProperty FocusBrushProperty =
            DependencyPropertyEx.Register<C1FilePicker, Brush>(nameof(FocusBrush), null,
            onPropertyChangedAction: (c, o, n) => c.OnFocusBrushPropertyChanged(o, n));

        /// <summary>
        /// Reads the template text box, so it needs the template to be applied first; before that
        /// _elementText is null.
        /// </summary>
        private string GetTextValue() => _elementText.Text;

        #region events

        /// <summary>
        /// Occurs when the list of selected files has been changed.
        /// </summary>
        public event EventHandler SelectedFilesChanged;

        /// <summary>
        /// Raises the <see cref="SelectedFilesChanged"/> event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected virtual void OnSelectedFilesChanged(EventArgs e)
        {
            SelectedFilesChanged?.Invoke(this, e);
        }
        #endregion events

        /// <summary>
        /// Opens the selected file for reading.
        /// </summary>
        /// <returns>A read-only <see cref="Stream" />.</returns>
        public Stream OpenRead()
        {
            // Multiselect browsing never assigns SelectedFile, and a SecurityException leaves it
            // unchanged, so in those cases the stream comes from the dialog's own OpenFile.
            return SelectedFile != null ? SelectedFile.OpenRead() : _fileDialog.OpenFile();
        }

        /// <summary>
        /// Gets the name of the selected file.
        /// </summary>
        public string SelectedFileName
        {
            get
            {
                // Falls back to the dialog's SafeFileName, which is the bare name without its
                // folder, whenever SelectedFile is null.
                return SelectedFile != null ? SelectedFile.Name : _fileDialog.SafeFileName;
            }
        }

        /// <summary>
        /// Builds a new list on every read, taken from the dialog rather than from SelectedFiles.
        /// </summary>
        private List<string> SelectedFileNames
        {
            get
            {
                List<string> result = new List<string>();
                foreach (string fileName in _fileDialog.SafeFileNames)
                {
                    // Each name is quoted so names with spaces stay apart once UpdateText joins
                    // them with spaces; for example, a b.txt and c.txt show as "a b.txt" "c.txt".
                    result.Add(string.Concat("\"", fileName, "\""));
                }
                return result;
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed. This method is called by the framework directly
        /// or via generated application classes.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        /// <summary>
        /// Gets a value indicating whether some file is selected.
        /// </summary>
        public bool HasSelectedFiles
        {
            get { return _hasSelectedFiles; }
        }

        /// <summary>
        /// Clears the list of selected files.
        /// </summary>
        public void ClearSelection()
        {
            // Reset also wipes the dialog's filter, filter index, folder and multiselect setting,
            // so UpdateDialog must follow to apply this control's values again.
            _fileDialog.Reset();
            UpdateDialog();
            // The flag is cleared before the properties are nulled, so the HasSelectedFiles
            // notifications raised by their change handlers report false.
            _hasSelectedFiles = false;
            SelectedFile = null;
            SelectedFiles = null;
            // Setting the properties to null makes UpdateText read names back from the reset
            // dialog, so the box is cleared directly here, and only if the template is applied.
            if (_elementText != null)
            {
                _elementText.Text = string.Empty;
            }
            // This is raised on every call, even when nothing was selected.
            OnSelectedFilesChanged(new EventArgs());
        }

        private void Browse()
        {
            // A cancelled dialog returns false and leaves the selection, the flag and the text
            // unchanged.
            if (_fileDialog.ShowDialog().Value)
            {
                // Set before the properties, so the HasSelectedFiles notices that their change
                // handlers raise report true. A SecurityException below still leaves the dialog
                // choice counted as a selection, for the handlers of SelectedFilesChanged too.
                _hasSelectedFiles = true;
                try
                {
                    // Only the property that matches the current Multiselect mode is assigned; the
                    // other one keeps its earlier value.
                    if (Multiselect)
                    {
                        // The list is wrapped read-only so callers can't change the selection
                        // through SelectedFiles.
                        SelectedFiles = new ReadOnlyCollection<FileInfo>(_fileDialog.FileNames.Select(f => new FileInfo(f)).ToList());
                    }
                    else
                    {
                        SelectedFile = new FileInfo(_fileDialog.FileName);
                    }
                }
                catch (SecurityException)
                {
                    UpdateText();
                }

                OnSelectedFilesChanged(new EventArgs());
            }
        }

        private void ElementBrowse_Click(object sender, RoutedEventArgs e)
        {
            Browse();
        }

        private void ElementText_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete is the only key handled; since the box is read-only, this is the keyboard way
            // to clear the selection.
            if (e.Key == Key.Delete)
            {
                ClearSelection();
            }
        }

        private void UpdateDialog()
        {
            // Multiselect is set outside the try, so it is applied even when the filter
            // assignments throw.
            _fileDialog.Multiselect = Multiselect;
            // An ArgumentOutOfRangeException here is swallowed; if Filter throws, FilterIndex is
            // skipped and the dialog keeps what it had.
            try
            {
                _fileDialog.Filter = Filter;
                _fileDialog.FilterIndex = FilterIndex;
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            // Applied after the try, so the initial folder is always passed on whatever happened
            // to the filter.
            _fileDialog.InitialDirectory = InitialDirectory;
        }

        private void UpdateText()
        {
            if (_elementText != null)
            {
                // The mode decides which source is shown: quoted dialog names when multiselect,
                // otherwise SelectedFileName.
                if (Multiselect)
                {
                    _elementText.Text = string.Join(" ", SelectedFileNames.ToArray());
                }
                else
                {
                    _elementText.Text = SelectedFileName;
                }
            }
        }

        /// <summary>
        /// Change to the correct visual state for the <see cref="T:C1.WPF.Input.C1FilePicker" />.
        /// </summary>
        /// <param name="useTransitions">A value indicating whether to use transitions.</param>
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // The checks run in priority order: Disabled, then Focused, then MouseOver, then
            // Normal. Only the CommonStates group is set here.
            if (!IsEnabled)
            {
                VisualStateManagerEx.GoToState(this, "Disabled", useTransitions);
                return;
            }
            if (IsFocused)
            {
                VisualStateManagerEx.GoToState(this, "Focused", useTransitions);
                return;
            }
            if (IsMouseOver)
            {
                VisualStateManagerEx.GoToState(this, "MouseOver", useTransitions);
                return;
            }
            VisualStateManagerEx.GoToState(this, "Normal", useTransitions);
        }
        #region Control properties

        /// <summary>
        /// Gets or sets the horizontal text alignment.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        private void OnTextAlignmentPropertyChanged(TextAlignment oldValue, TextAlignment newValue)
        {
        }

        /// <summary>
        /// Gets or sets the text shown in the <see cref="T:C1.WPF.Input.C1FilePicker" />.
        /// </summary>
        internal string Text
        {
            // The getter returns what the template text box shows, not the value stored in
            // TextProperty.
            get { return GetTextValue(); }
            set { SetValue(TextProperty, value); }
        }
        private void OnTextPropertyChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the picker is currently focused.
        /// </summary>
        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            // The setter is private, so only the control's GotFocus and LostFocus handlers change
            // it.
            private set { SetValue(IsFocusedProperty, value); }
        }
        private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
        {
            // Every focus change moves the template to a new visual state, with transitions.
            ChangeVisualStateCommon(true);
        }

        /// <summary>
        /// Gets or sets the picker placeholder.
        /// </summary>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
        private void OnPlaceholderPropertyChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file dialog box allows multiple files to be selected.
        /// </summary>
        public bool Multiselect
        {
            get { return (bool)GetValue(MultiselectProperty); }
            set { SetValue(MultiselectProperty, value); }
        }
        private void OnMultiselectPropertyChanged(bool oldValue, bool newValue)
        {
            OnMultiselectChanged(oldValue);
        }
        private void OnMultiselectChanged(bool oldValue)
        {
            // Switching modes pushes the new setting to the dialog and redraws the text in the new
            // format, from the same dialog names.
            UpdateDialog();
            UpdateText();
        }

        /// <summary>
        /// Gets or sets the current file name filter string, which determines the choices that appear in the "Files of type" box in the dialog box.
        /// </summary>
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        private void OnFilterPropertyChanged(string oldValue, string newValue)
        {
            OnFilterChanged(oldValue);
        }
        private void OnFilterChanged(string oldValue)
        {
            // Filter changes reach the dialog at once, so the next Browse uses them.
            UpdateDialog();
        }

        /// <summary>
        /// Gets or sets the index of the filter currently selected in the file dialog box.
        /// </summary>
        public int FilterIndex
        {
            get { return (int)GetValue(FilterIndexProperty); }
            set { SetValue(FilterIndexProperty, value); }
        }
        private void OnFilterIndexPropertyChanged(int oldValue, int newValue)
        {
            OnFilterIndexChanged(oldValue);
        }
        private void OnFilterIndexChanged(int oldValue)
        {
            // The index goes to the dialog together with Filter, inside the same try.
            UpdateDialog();
        }

        /// <summary>
        /// Gets or sets the currently selected file.
        /// </summary>
        public FileInfo SelectedFile
        {
            get { return (FileInfo)GetValue(SelectedFileProperty); }
            set { SetValue(SelectedFileProperty, value); }
        }
        private void OnSelectedFilePropertyChanged(FileInfo oldValue, FileInfo newValue)
        {
            OnSelectedFileChanged(oldValue);
        }
        private void OnSelectedFileChanged(FileInfo oldValue)
        {
            // Redraws the text and notifies HasSelectedFiles and SelectedFileName, both of which
            // depend on SelectedFile.
            UpdateText();
            RaisePropertyChanged("HasSelectedFiles");
            RaisePropertyChanged("SelectedFileName");
        }

        /// <summary>
        /// Gets or sets the collection of currently selected files.
        /// </summary>
        public IEnumerable<FileInfo> SelectedFiles
        {
            get { return (IEnumerable<FileInfo>)GetValue(SelectedFilesProperty); }
            set { SetValue(SelectedFilesProperty, value); }
        }
        private void OnSelectedFilesPropertyChanged(IEnumerable<FileInfo> oldValue, IEnumerable<FileInfo> newValue)
        {
            OnSelectedFilesChanged(oldValue);
        }
        private void OnSelectedFilesChanged(IEnumerable<FileInfo> oldValue)
        {
            UpdateText();
            // SelectedFileName is not raised here because it reads only SelectedFile and the
            // dialog.
            RaisePropertyChanged("HasSelectedFiles");
        }

        /// <summary>
        /// Gets or sets the degree to which the corners are rounded.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
        {
        }

        /// <summary>
        /// Gets or sets the initial directory that is displayed by the file dialog box.
        /// </summary>
        public string InitialDirectory
        {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }
        private void OnInitialDirectoryPropertyChanged(string oldValue, string newValue)
        {
            OnInitialDirectoryChanged(oldValue);
        }
        private void OnInitialDirectoryChanged(string oldValue)
        {
            // The folder goes to the dialog at once and is applied again after each
            // ClearSelection.
            UpdateDialog();
        }

        /// <summary>
        /// Gets or sets value of the browse icon template.
        /// </summary>
        public C1IconTemplate BrowseIconTemplate
        {
            get { return (C1IconTemplate)GetValue(BrowseIconTemplateProperty); }
            set { SetValue(BrowseIconTemplateProperty, value); }
        }
        private void OnBrowseIconTemplatePropertyChanged(C1IconTemplate oldValue, C1IconTemplate newValue)
        {
        }

        /// <summary>
        /// Gets or sets the style that the icon button uses when it's rendered.
        /// </summary>
        public Style BrowseIconStyle
        {
            get { return (Style)GetValue(BrowseIconStyleProperty); }
            set { SetValue(BrowseIconStyleProperty, value); }
        }
        private void OnBrowseIconStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        /// <summary>
        /// Gets or sets the style that the inner icon button uses when it's rendered.
        /// </summary>
        public Style BrowseButtonStyle
        {
            get { return (Style)GetValue(BrowseButtonStyleProperty); }
            set { SetValue(BrowseButtonStyleProperty, value); }
        }
        private void OnBrowseButtonStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        /// <summary>
        /// IsMouseOver is an inherited read-only property, so its changes arrive here through the
        /// OnPropertyChanged override.
        /// </summary>
        private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
        {
            ChangeVisualStateCommon(true);
        }

        /// <summary>
        /// Gets or sets the style that the icon button validation decorator uses when it's rendered.
        /// </summary>
        public Style ValidationDecoratorStyle
        {
            get { return (Style)GetValue(ValidationDecoratorStyleProperty); }
            set { SetValue(ValidationDecoratorStyleProperty, value); }
        }
        private void OnValidationDecoratorStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        /// <summary>
        /// Gets or sets the brush for background when the selected file is pointed to (hovered).
        /// </summary>
        public Brush MouseOverBrush
        {
            get { return (Brush)GetValue(MouseOverBrushProperty); }
            set { SetValue(MouseOverBrushProperty, value); }
        }
        private void OnMouseOverBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Gets or sets the brush for border when the selected file is pointed to (hovered).
        /// </summary>
        public Brush MouseOverBorderBrush
        {
            get { return (Brush)GetValue(MouseOverBorderBrushProperty); }
            set { SetValue(MouseOverBorderBrushProperty, value); }
        }
        private void OnMouseOverBorderBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Gets or sets the brush for background when the selected file is pressed.
        /// </summary>
        public Brush PressedBrush
        {
            get { return (Brush)GetValue(PressedBrushProperty); }
            set { SetValue(PressedBrushProperty, value); }
        }
        private void OnPressedBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Gets or sets the brush for background when the selected file has focus.
        /// </summary>
        public Brush FocusBrush
        {
            get { return (Brush)GetValue(FocusBrushProperty); }
            set { SetValue(FocusBrushProperty, value); }
        }
        private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }
        #endregion control properties

        private void C1Control_LostFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = false;
        }

        private void C1Control_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }

        /// <summary>
        /// Sets the default style key of the <see cref="C1FilePicker" />.
        /// </summary>
        static C1FilePicker()
        {
            // Makes the theme template be looked up by this type instead of by Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1FilePicker), new FrameworkPropertyMetadata(typeof(C1FilePicker)));
        }

        /// <summary>
        /// Creates new instance of control.
        /// </summary>
        public C1FilePicker()
        {
            // The license check runs before any handler is hooked or the dialog is created.
            C1.Util.Licensing.LicenseHelper.Validate(typeof(C1FilePicker), this);
            // The first visual state on load is set without transitions; later enable changes
            // animate.
            Loaded += (a, c) =>
                {
                    ChangeVisualStateCommon(false);
                };
            IsEnabledChanged += (s, a) =>
                {
                    ChangeVisualStateCommon(true);
                };
            GotFocus += C1Control_GotFocus;
            LostFocus += C1Control_LostFocus;

            InitializeModel();
        }

        /// <summary>
        /// Initializes the control after some properties are initialized in the constructor.
        /// </summary>
        private void InitializeModel()
        {
            // The dialog is created in the constructor, before any property-changed callback can
            // call UpdateDialog.
            _fileDialog = new OpenFileDialog();
            // Keyboard navigation inside the control is turned off, so Tab does not step into the
            // template's text box and button.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
        }

        /// <summary>
        /// Initializes the content.
        /// </summary>
        private void InitializeUI()
        {
            // UpdateText runs here so a selection made before the template existed shows in the
            // new text box.
            _elementText.KeyDown += ElementText_KeyDown;
            UpdateText();
            // Read-only so the shown text can only change through a selection or ClearSelection.
            _elementText.IsReadOnly = true;

            // The button's style, colours and brushes follow the picker's own properties through
            // these bindings.
            _elementBrowse.SetBinding(FrameworkElement.StyleProperty, this, "BrowseButtonStyle", 
                                      BindingMode.Default, null, true);
            _elementBrowse.SetBinding(BackgroundProperty, this, "Background", BindingMode.Default, null, false);
            _elementBrowse.SetBinding(ForegroundProperty, this, "Foreground", BindingMode.Default, null, false);
            _elementBrowse.SetBinding(BorderBrushProperty, this, "BorderBrush", BindingMode.Default, null, false);
            _elementBrowse.SetBinding(C1Button.MouseOverBrushProperty, this, "MouseOverBrush", BindingMode.Default,
                                      null, false);
            _elementBrowse.SetBinding(C1Button.PressedBrushProperty, this, "PressedBrush", BindingMode.Default,
                                      null, false);
            // Hooked last; FinalizeUI unhooks it and the key handler when the template is
            // replaced.
            _elementBrowse.Click += ElementBrowse_Click;
        }

        private void FinalizeUI()
        {
            // Detaches from the previous template parts so they don't keep firing Browse or
            // ClearSelection after a new template is applied.
            _elementText.KeyDown -= ElementText_KeyDown;
            _elementBrowse.Click -= ElementBrowse_Click;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding 
        /// layout pass) call the <see cref="M:System.Windows.FrameworkElement.ApplyTemplate" /> method. In simplest terms, 
        /// this means the method is called just before a UI element displays in an
        /// application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // When a template is applied again, the handlers are first removed from the old parts
            // before new ones are looked up.
            if (_isLoaded)
            {
                _isLoaded = false;
                FinalizeUI();
            }

            string errors = string.Empty;
            base.OnApplyTemplate();
            // Set before the lookups and set back to false if any required part is missing, so
            // FinalizeUI never runs on parts that were never hooked.
            _isLoaded = true;
            _elementText = GetTemplateChild<C1TextBoxBase>(TextElementName,
                                                           true,
                                                           ref errors);
            _elementBrowse = GetTemplateChild<C1Button>(BrowseElementName,
                                                   true,
                                                   ref errors);
            // Errors are checked only after both parts have been looked up, so one message covers
            // every missing part.
            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;
                // With no template at all, the method returns quietly instead of throwing.
                if (Template == null)
                {
                    return;
                }

                // At design time a missing part is tolerated; at run time it throws with the
                // collected details.
                if (!this.IsDesignTime())
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Template cannot be applied to C1FilePicker.\nDetails: {0}",
                            errors));
                }
            }
            else
            {
                // The visual state is set without transitions before the handlers are attached.
                ChangeVisualStateCommon(false);
                InitializeUI();
            }
        }

        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject child = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            // A part of the wrong type comes back as null through the "as" cast.
            return child as T;
        }

        private static T GetTemplateChildResource<T>(
            FrameworkElement root,
            string resourceName,
            bool required,
            ref string errors) where T : class
        {
            object resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;
        }

        private static Storyboard GetTemplateChildResource(
            FrameworkElement root,
            string resourceName,
            bool required,
            ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only IsMouseOver is forwarded; every other property change goes to the base class
            // alone.
            if (e.Property == UIElement.IsMouseOverProperty)
            {
                OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
    }
}

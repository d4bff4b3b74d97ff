#region Ref

using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using C1.WPF.Core;
using C1.Util.Licensing;

#if MAUI
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using NotifyCollectionChangedEventHandler = System.Collections.Specialized.NotifyCollectionChangedEventHandler;
#endif

#endregion Ref

namespace C1.WPF.Input
{
    /// <summary>Represents a container that allows to edit its text.</summary>
    #region Template Parts
    [TemplatePart(Name = C1Tag.ContentElementName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = C1Tag.EditorElementName, Type = typeof(C1TextBoxBase))]
    [TemplatePart(Name = C1Tag.RemoveElementName, Type = typeof(C1Button))]
    [StyleTypedProperty(Property = nameof(CloseIconStyle), StyleTargetType = typeof(ContentControl))]
    #endregion
    public partial class C1Tag : ContentControl
    {
        #region ** fields
        private bool _settingAppendText;
        private int _prevSelectionStart;
        #endregion fields

        #region ** object model

        #region ** initializer

        /// <summary>Initializes a new instance of the <see cref="C1Tag" /> class.</summary>
        public C1Tag()
        {
            // initialize the license
            LicenseHelper.Validate(typeof(C1Tag), this);

            // initialize the UI and event-handling
            InitializeModel();
        }

        private void InitializeModel()
        {
            AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OnKeyDown), true);

            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseDoubleClick += OnMouseDoubleClick;
           
            LostFocus += OnLostFocus;
        }

        #endregion

        #region ** methods

        private void InitializeUI()
        {
            _elementEditor.TextChanged += Editor_TextChanged;
            _elementEditor.SelectionChanged += Editor_SelectionChanged;
            _elementRemove.Click += RemoveButton_Click;
        }

        private void FinalizeUI()
        {
            _elementEditor.TextChanged -= Editor_TextChanged;
            _elementEditor.SelectionChanged -= Editor_SelectionChanged;
            _elementRemove.Click -= RemoveButton_Click;
        }

        #region Visual state

        /// <summary>Updates the visual state of the control.</summary>
        protected internal void UpdateVisualState()
        {
            if (_elementEditor == null || _elementContent == null) return;

            if (IsInEditMode)
            {
                _elementEditor.Opacity = 1;
                _elementEditor.IsTabStop = true;
                _elementEditor.IsHitTestVisible = true;
                _elementContent.Visibility = Visibility.Collapsed;
            }
            else
            {
                _elementEditor.Opacity = float.Epsilon;
                _elementEditor.IsTabStop = false;
                _elementEditor.IsHitTestVisible = false;
                _elementContent.Visibility = Visibility.Visible;
                _elementContent.Content = _elementEditor.Text;
            }
        }
        #endregion Visual state

        #region Editing text
        internal void SetAppendText(string? text, int start, int length)
        {
            _settingAppendText = true;
            _elementEditor.Text = text;
            _elementEditor.Select(start, length);
            _settingAppendText = false;
        }

        internal void SetTextInternal(string? text)
        {
            _elementEditor.Text = text;
            IsInEditMode = false;
        }

        internal bool IsDeletingText()
        {
            return _prevSelectionStart >= _elementEditor.SelectionStart;
        }

        private void TagEditFinishing(bool onKeyEnter)
        {
            if (Text!.Equals((string)Content))
            {
                IsInEditMode = false;
                OnEndEdit(this, new RoutedEventArgs());
                return;
            }

            CancelEventArgs e = new();
            OnContentUpdating(this, e);
            if (!e.Cancel)
            {
                IsInEditMode = false;
                OnEndEdit(this, new RoutedEventArgs());
            }
            else
            {
                if (onKeyEnter)
                {
                    _elementEditor.Focus();
                    _elementEditor.SelectAll();
                }
                else
                {
                    _elementEditor.Text = Content.ToString();
                    IsInEditMode = false;
                }
            }
        }
        #endregion Editing text
        #endregion
        #endregion

        #region ** event handlers

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            OnRemoveButtonClicked(sender, e);
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_settingAppendText)
            {
                OnTagEdited(this, new TagEditedEventArgs(_elementEditor.Text));
            }
        }

        private void Editor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            _prevSelectionStart = _elementEditor.SelectionStart;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsInEditMode && IsEditable && IsTagEditable)
            {
                IsInEditMode = true;
                _elementEditor.Focus();
                _elementEditor.SelectionStart = _elementEditor.Text.Length;

                OnBeginEdit(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter when IsInEditMode:
                    TagEditFinishing(true);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    _elementEditor.Text = Content.ToString();
                    IsInEditMode = false;
                    e.Handled = true;
                    break;
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Only an edit in progress is finished.
            if (IsInEditMode)
                TagEditFinishing(false);
        }
        #endregion ** event handlers

        #region ** internal properties

        internal string? Text => _elementEditor.Text;

        #endregion

        #region ** internal events

        internal event RoutedEventHandler BeginEdit;
        private void OnBeginEdit(object sender, RoutedEventArgs e)
        {
            if (BeginEdit != null)
            {
                BeginEdit(this, e);
            }
        }

        /// <summary>
        /// Occurs before the content is updated.
        /// </summary>
        public event EventHandler<CancelEventArgs>? ContentUpdating;
        ///<summary>Raises the <see cref="ContentUpdating"/> event.</summary>
        ///<param name="sender">The source of the event.</param>
        ///<param name="e">A <see cref="CancelEventArgs"/> that contains the event data.</param>
        protected virtual void OnContentUpdating(object? sender, CancelEventArgs e)
        {
            if (ContentUpdating != null) ContentUpdating(sender, e);
        }

        internal event RoutedEventHandler EndEdit;
        private void OnEndEdit(object sender, RoutedEventArgs e)
        {
            if (EndEdit != null)
            {
                EndEdit(this, e);
            }
        }

        /// <summary>Occurs when the button next to <see cref="C1Tag"/> is pressed.</summary>
        public event RoutedEventHandler RemoveButtonClicked;
        ///<summary>Raises the <see cref="RemoveButtonClicked" /> event. </summary>
        ///<param name="sender">The source of the event.</param>
        ///<param name="e">A <see cref="RoutedEventArgs" /> that contains the event data.</param>
        protected virtual void OnRemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            if (RemoveButtonClicked != null)
                RemoveButtonClicked(this, e);
        }

        /// <summary>Occurs when the text of the tag is edited.</summary>
        public event TagEditedEventHandler? TagEdited;
        /// <summary>Raises the <see cref="TagEdited" /> event.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="TagEditedEventArgs" /> that contains the event data.</param>
        protected virtual void OnTagEdited(object? sender, TagEditedEventArgs e)
        {
            if (TagEdited != null)
            {
                TagEdited(this, e);
            }
        }
        #endregion
    }

    partial class C1Tag
    {
        #region ** public properties

        #region IsInEditMode

        /// <summary>
        /// Provides a way of getting or setting IsInEditModeProperty in code.
        /// </summary>
        public bool IsInEditMode
        {
            get => (bool)GetValue(IsInEditModeProperty);
            set => SetValue(IsInEditModeProperty, value);
        }

        private void OnIsInEditModePropertyChanged(bool oldValue, bool newValue)
        {
            OnIsInEditModeChanged(oldValue);
        }

        private void OnIsInEditModeChanged(bool oldValue)
        {
            if (oldValue)
                Content = _elementEditor.Text;

            UpdateVisualState();
        }

        #endregion

        #region IsEditable

        /// <summary>
        /// Provides a way of getting or setting IsEditableProperty in code.
        /// </summary>
        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        private void OnIsEditablePropertyChanged(bool oldValue, bool newValue)
        {
            OnIsEditableChanged(oldValue);
        }

        private void OnIsEditableChanged(bool oldValue)
        {
            if (IsInEditMode)
            {
                IsInEditMode = false;
            }
        }

        #endregion

        #region IsTagEditable

        /// <summary>
        /// Provides a way of getting or setting IsTagEditableProperty in code.
        /// </summary>
        public bool IsTagEditable
        {
            get => (bool)GetValue(IsTagEditableProperty);
            set => SetValue(IsTagEditableProperty, value);
        }

        private void OnIsTagEditablePropertyChanged(bool oldValue, bool newValue)
        {
            OnIsTagEditableChanged(oldValue);
        }

        private void OnIsTagEditableChanged(bool oldValue)
        {
            if (IsInEditMode)
            {
                IsInEditMode = false;
            }
        }

        #endregion

        #region CornerRadius

        /// <summary>
        /// Provides a way of getting or setting the corner radius of the <see cref="C1Tag"/>.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
        {
        }

        #endregion CornerRadius

        #region CloseIconStyle

        /// <summary>
        /// Provides a way of applying style to the close icon.
        /// </summary>
        public Style CloseIconStyle
        {
            get => (Style)GetValue(CloseIconStyleProperty);
            set => SetValue(CloseIconStyleProperty, value);
        }

        private void OnCloseIconStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        #endregion CloseIconStyle

        #region CloseIconTemplate

        /// <summary>
        /// Provides a way of changing the icon of closing part.
        /// </summary>
        public C1IconTemplate CloseIconTemplate
        {
            get => (C1IconTemplate)GetValue(CloseIconTemplateProperty);
            set => SetValue(CloseIconTemplateProperty, value);
        }

        private void OnCloseIconTemplatePropertyChanged(C1IconTemplate oldValue, C1IconTemplate newValue)
        {
        }

        #endregion CloseIconTemplate        

        #endregion
    }

    partial class C1Tag
    {
        #region ** fields

        internal bool _isLoaded;

        internal ContentPresenter _elementContent;
        internal const string ContentElementName = "Content";
        internal C1TextBoxBase _elementEditor;
        internal const string EditorElementName = "Editor";
        internal C1Button _elementRemove;
        internal const string RemoveElementName = "Remove";

        #endregion ** fields

        #region ** constructor

        /// <summary>
        /// Initializes the <see cref="C1Tag"/> class.
        /// </summary> 
        static C1Tag()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1Tag), new FrameworkPropertyMetadata(typeof(C1Tag)));
        }

        #endregion

        #region ** dependency properties

        /// <summary>
        /// Identifies the <see cref="IsInEditMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty
            = DependencyPropertyEx.Register<C1Tag, bool>(nameof(IsInEditMode), false,
                onChanged: (c, o, n) => c.OnIsInEditModePropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="IsEditable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty
            = DependencyPropertyEx.Register<C1Tag, bool>(nameof(IsEditable), true,
                onChanged: (c, o, n) => c.OnIsEditablePropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="IsTagEditable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTagEditableProperty
            = DependencyPropertyEx.Register<C1Tag, bool>(nameof(IsTagEditable), true,
                onChanged: (c, o, n) => c.OnIsTagEditablePropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyPropertyEx.Register<C1Tag, CornerRadius>(nameof(CornerRadius),
                onChanged: (c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="CloseIconStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseIconStyleProperty =
            DependencyPropertyEx.Register<C1Tag, Style>(nameof(CloseIconStyle),
                onChanged: (c, o, n) => c.OnCloseIconStylePropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="CloseIconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseIconTemplateProperty
            = DependencyPropertyEx.Register<C1Tag, C1IconTemplate>(nameof(CloseIconTemplate), C1IconTemplate.Close,
                onChanged: (c, o, n) => c.OnCloseIconTemplatePropertyChanged(o, n));

        #endregion ** dependency properties

        #region ** overrides

        /// <summary>Called when the <see cref="Control.Template" /> property changes.</summary>
        public override void OnApplyTemplate()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
                FinalizeUI();
            }

            string errorMessage = string.Empty;
            base.OnApplyTemplate();
            _isLoaded = true;

            _elementContent =
                GetTemplateChild<ContentPresenter>(ContentElementName, true, ref errorMessage);
            _elementEditor =
                GetTemplateChild<C1TextBoxBase>(EditorElementName, true, ref errorMessage);
            _elementRemove =
                GetTemplateChild<C1Button>(RemoveElementName, true, ref errorMessage);

            if (string.IsNullOrEmpty(errorMessage))
            {
                InitializeUI();
            }
            else
            {
                _isLoaded = false;
                if (Template == null)
                {
                    return;
                }

                if (!ViewEx.IsDesignTime(this))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1Tag.\nDetails: {0}", errorMessage));
                }
            }
        }
        #endregion overrides

        #region ** private methods

        #region ** common private routines
        private T? GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            var child = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            return child as T;
        }
        private static T? GetTemplateChildResource<T>(FrameworkElement root, string resourceName,
            bool required, ref string errors) where T : class
        {
            var child = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, child, required,
                ref errors);
            return child as T;
        }
        private static Storyboard? GetTemplateChildResource(FrameworkElement root, string resourceName,
           bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        #endregion ** common private routines

        #endregion ** private methods
    }

    partial class C1Tag
    {
        #region ** public events

        #region TagEdited

        /// <summary>
        /// Represents the method that will handle the <see cref="TagEdited"/> event raised by <see cref="C1Tag"/>.
        /// </summary>
        public delegate void TagEditedEventHandler(object sender, TagEditedEventArgs e);

        #endregion

        #endregion ** public events
    }
}

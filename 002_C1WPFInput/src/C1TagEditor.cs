/*
 * A WPF control that keeps an observable collection of C1Tag items and shows them either as
 * separate tag elements in a wrap panel ahead of a text editor (Tag mode) or as one
 * separator-joined string inside that editor (Text mode). Editor text changes are split on
 * Separator and turned into tag insertions or removals. Each change to the collection in turn
 * hooks bindings and events onto the tag, places it in or removes it from the panel, and
 * recomputes Text, placeholder, read-only and editor visibility. The flags _internalChangingText
 * and _settingAppendText suppress parts of that handling while the control writes to the editor
 * itself. OnApplyTemplate must find the template parts before editor-dependent members such as
 * SetEditorText, GetEditorText or Text-mode UpdateTextFromTags are used.
 */
using C1.Util.Licensing;
using C1.WPF.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace C1.WPF.Input
{
    /// <summary>
    /// The container panel holds the tags in collection order followed by one trailing child that
    /// is never removed. Insertions at Children.Count - 1 and the removal loop that stops at index
    /// Count - 2 both rely on that layout, and in Tag mode a tag's index in Tags equals its child
    /// index in the panel.
    /// </summary>
    [TemplatePart(Name = "Container", Type = typeof(C1WrapPanel))]
    [TemplatePart(Name = "Editor", Type = typeof(C1TextBoxBase))]
    [TemplatePart(Name = "TagScrollViewer", Type = typeof(ScrollViewer))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [StyleTypedProperty(Property = "TagStyle", StyleTargetType = typeof(C1Tag))]
    public class C1TagEditor : Control
    {
        /// <summary>
        /// True while the control itself rewrites editor text or inserts tags. Editor_TextChanged
        /// still parses the text then, but it raises no Editing event and does not call UpdateText.
        /// </summary>
        private bool _internalChangingText = false;
        /// <summary>
        /// While true, Editor_TextChanged returns at once, so text written by the append helpers or
        /// by the separator appends is not parsed again.
        /// </summary>
        private bool _settingAppendText = false;
        /// <summary>
        /// In Tag mode, Backspace or Delete on an empty editor removes the last tag only when this
        /// is true. Otherwise that key press only sets it, so the first press after the editor
        /// becomes empty removes nothing.
        /// </summary>
        private bool _alreadyEmptyEditor = true;
        /// <summary>
        /// In Tag mode this is the whole editor text; in Text mode it is the entry under the caret,
        /// or empty when the caret is past the last entry. Enter handling commits it.
        /// </summary>
        private string _tempEditorText = null;
        /// <summary>
        /// Stays -1 in Tag mode. In Text mode it is the index of the entry holding the caret, as
        /// found by FindTextEditPosition, or -1 past the last entry.
        /// </summary>
        private int _editorPosition = -1;
        private C1Tag _currentEditTag = null;
        /// <summary>
        /// The last editor text that Editor_TextChanged handled, so a notification that leaves the
        /// text unchanged is ignored.
        /// </summary>
        private string _preText = string.Empty;
        /// <summary>
        /// The caret start recorded on every selection change; IsDeletingText compares it with the
        /// current caret.
        /// </summary>
        private int _prevSelectionStart;

        /// <summary>
        /// Only the instance created in InitializeModel gets Tags_CollectionChanged attached; the
        /// setter just stores a value.
        /// </summary>
        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(ObservableCollection<C1Tag>), typeof(C1TagEditor),
            new PropertyMetadata(null, null));

        /// <summary>
        /// Gets the collection of <see cref="C1Tag" />.
        /// </summary>
        public ObservableCollection<C1Tag> Tags
        {
            get { return (ObservableCollection<C1Tag>)GetValue(TagsProperty); }
            internal set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Receives the edited text and its position: the tag index for a tag edit, or the
        /// Text-mode entry index (-1 in Tag mode).
        /// </summary>
        public delegate void TagEditorEditingEventHandler(object sender, TagEditorEditingEventArgs e);

        public event TagEditorEditingEventHandler Editing;

        /// <summary>
        /// Each OnX raiser below calls its event only when handlers are attached and passes the
        /// sender through unchanged. So TagInserting, TagInserted, TagRemoved and TagExited carry a
        /// tag as sender, while Editing, TagUpdating and TagsReset carry this control.
        /// </summary>
        protected virtual void OnEditing(object sender, TagEditorEditingEventArgs e)
        {
            if (Editing != null)
            {
                Editing(sender, e);
            }
        }

        public event RoutedEventHandler TagInserted;

        protected virtual void OnTagInserted(object sender, RoutedEventArgs e)
        {
            if (TagInserted != null)
            {
                TagInserted(sender, e);
            }
        }

        /// <summary>
        /// Raised by Tag_ContentUpdating only when the new text is not already a tag. A handler can
        /// still cancel the update.
        /// </summary>
        public event EventHandler<CancelEventArgs> TagUpdating;

        protected virtual void OnTagUpdating(object sender, CancelEventArgs e)
        {
            if (TagUpdating != null)
            {
                TagUpdating(sender, e);
            }
        }

        /// <summary>
        /// Raised from Insert before the new tag joins Tags. Setting Cancel stops that insertion,
        /// and Insert then returns false.
        /// </summary>
        public event EventHandler<CancelEventArgs> TagInserting;

        protected virtual void OnTagInserting(object sender, CancelEventArgs e)
        {
            if (TagInserting != null)
            {
                TagInserting(sender, e);
            }
        }

        public event RoutedEventHandler TagRemoved;

        protected virtual void OnTagRemoved(object sender, RoutedEventArgs e)
        {
            if (TagRemoved != null)
            {
                TagRemoved(sender, e);
            }
        }

        public event RoutedEventHandler TagExited;

        protected virtual void OnTagExited(object sender, RoutedEventArgs e)
        {
            if (TagExited != null)
            {
                TagExited(sender, e);
            }
        }

        /// <summary>
        /// Raised for a Reset notification, which comes from Tags.Clear in the Text-mode bulk
        /// resynchronization.
        /// </summary>
        public event RoutedEventHandler TagsReset;

        protected virtual void OnTagsReset(object sender, RoutedEventArgs e)
        {
            if (TagsReset != null)
            {
                TagsReset(sender, e);
            }
        }

        /// <summary>
        /// True only after every template part was found, until the template is applied again. Most
        /// Update methods do nothing while it is false.
        /// </summary>
        internal bool _isLoaded;
        internal C1WrapPanel _elementContainer;
        internal const string ContainerElementName = "Container";

        internal C1TextBoxBase _elementEditor;
        internal const string EditorElementName = "Editor";

        internal ScrollViewer _elementTagScrollViewer;
        internal const string TagScrollViewerElementName = "TagScrollViewer";

        /// <summary>
        /// Chooses one state by priority: Disabled, then Focused, then MouseOver, then Normal. So a
        /// disabled control never shows focus or hover.
        /// </summary>
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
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

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyPropertyEx.Register<C1TagEditor, string>(nameof(Placeholder),
                null,
                null,
                (c, o, n) => c.OnPlaceholderPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the text placeholder.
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
        /// External code can only read this. UpdateText recomputes it: in Tag mode from the tags
        /// plus any pending editor text, in Text mode as a copy of the editor text.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyPropertyEx.Register<C1TagEditor, string>(nameof(Text),
                string.Empty,
                null,
                (c, o, n) => c.OnTextPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the text value when <see cref="DisplayMode" /> is Tag.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            internal set { SetValue(TextProperty, value); }
        }

        private void OnTextPropertyChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Defaults to a comma. It is a string, so a multi-character separator works: splitting,
        /// joining and caret arithmetic all use Separator.Length.
        /// </summary>
        public static readonly DependencyProperty SeparatorProperty =
            DependencyPropertyEx.Register<C1TagEditor, string>(nameof(Separator),
                ",",
                null,
                (c, o, n) => c.OnSeparatorPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the character that use to separate the <see cref="C1Tag" />.
        /// </summary>
        public string Separator
        {
            get { return (string)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }

        private void OnSeparatorPropertyChanged(string oldValue, string newValue)
        {
            OnSeparatorChanged(oldValue);
        }

        /// <summary>
        /// An empty separator is rejected. The old value is written back first, which re-enters
        /// this handler with the old value and reformats the editor, and then ArgumentException is
        /// thrown. For example, changing ";" to "" leaves ";" in place and throws.
        /// </summary>
        private void OnSeparatorChanged(string oldValue)
        {
            if (Separator.Equals(string.Empty))
            {
                Separator = oldValue;
                throw new ArgumentException(C1.WPF.Input.Resources.Resources.Separator_ArgumentException);
            }

            // When loaded, the Text-mode editor string is rebuilt with the new separator and Text
            // is recomputed. The tags themselves keep their content.
            if (_isLoaded)
            {
                UpdateTextFromTags();
                UpdateText();
            }
        }

        public static readonly DependencyProperty DisplayModeProperty =
            DependencyPropertyEx.Register<C1TagEditor, DisplayMode>(nameof(DisplayMode),
                DisplayMode.Tag,
                null,
                (c, o, n) => c.OnDisplayModePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the display mode of <see cref="C1TagEditor"/>. 
        /// </summary>
        public DisplayMode DisplayMode
        {
            get { return (DisplayMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        private void OnDisplayModePropertyChanged(DisplayMode oldValue, DisplayMode newValue)
        {
            OnDisplayModeChanged(oldValue);
        }

        /// <summary>
        /// Switching modes moves the tags between the panel and the editor string.
        /// _internalChangingText keeps the editor rewrites from raising Editing.
        /// </summary>
        private void OnDisplayModeChanged(DisplayMode oldValue)
        {
            _internalChangingText = true;
            if (_elementContainer != null && _elementEditor != null)
            {
                if (DisplayMode == DisplayMode.Tag)
                {
                    foreach (C1Tag tag in Tags)
                    {
                        // A tag is placed only when it has no parent, because WPF does not let an
                        // element join a panel while it already has one. New tags go in just
                        // before the trailing child.
                        if (tag.Parent == null)
                        {
                            _elementContainer.Children.Insert(_elementContainer.Children.Count - 1, tag);
                        }
                    }
                    // Entering Tag mode drops whatever Text-mode string was in the editor. The
                    // tags already in Tags stay as they are.
                    _elementEditor.Text = "";
                    _elementEditor.TextWrapping = TextWrapping.NoWrap;
                    _alreadyEmptyEditor = true;
                }
                else
                {
                    // Walks backwards from the second-to-last child, removing every tag element
                    // but keeping the trailing one. Going backwards keeps the remaining indexes
                    // valid.
                    for (var child = _elementContainer.Children.Count - 2;
                        child >= 0;
                        child--)
                    {
                        _elementContainer.Children.RemoveAt(child);
                    }

                    // In Text mode the tags live only as the joined string written into the
                    // editor, which may wrap.
                    UpdateTextFromTags();
                    _elementEditor.TextWrapping = TextWrapping.Wrap;
                }
            }

            // These run even without template parts, since each one checks _isLoaded itself.
            UpdatePlaceholder();
            UpdateTextVisibleStatus();
            _internalChangingText = false;
        }

        public static readonly DependencyProperty TagStyleProperty =
            DependencyPropertyEx.Register<C1TagEditor, Style>(nameof(TagStyle),
                null,
                null,
                (c, o, n) => c.OnTagStylePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets the style to apply when <see cref="DisplayMode" /> is set to tag.
        /// </summary>
        public Style TagStyle
        {
            get { return (Style)GetValue(TagStyleProperty); }
            set { SetValue(TagStyleProperty, value); }
        }

        private void OnTagStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        public static readonly DependencyProperty TagWrappingProperty =
            DependencyPropertyEx.Register<C1TagEditor, bool>(nameof(TagWrapping),
                true,
                null,
                (c, o, n) => c.OnTagWrappingPropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="C1Tag"/> wrapping is enable.
        /// </summary>
        public bool TagWrapping
        {
            get { return (bool)GetValue(TagWrappingProperty); }
            set { SetValue(TagWrappingProperty, value); }
        }

        private void OnTagWrappingPropertyChanged(bool oldValue, bool newValue)
        {
            OnTagWrappingChanged(oldValue);
        }

        private void OnTagWrappingChanged(bool oldValue)
        {
            UpdateTagWrapping();
        }

        /// <summary>
        /// AddBindings ties each tag's IsTagEditable to this value.
        /// </summary>
        public static readonly DependencyProperty IsTagEditableProperty =
            DependencyPropertyEx.Register<C1TagEditor, bool>(nameof(IsTagEditable),
                true,
                null,
                (c, o, n) => c.OnIsTagEditablePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a value indicating whether all the <see cref="C1Tag" /> are editable.
        /// </summary>
        public bool IsTagEditable
        {
            get { return (bool)GetValue(IsTagEditableProperty); }
            set { SetValue(IsTagEditableProperty, value); }
        }

        private void OnIsTagEditablePropertyChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Besides being bound into each tag, this feeds the editor's read-only state and gates
        /// Backspace removal of the last tag.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyPropertyEx.Register<C1TagEditor, bool>(nameof(IsEditable),
                true,
                null,
                (c, o, n) => c.OnIsEditablePropertyChanged(o, n));

        /// <summary>
        /// Gets or sets a value indicating whether the editor is editable.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        private void OnIsEditablePropertyChanged(bool oldValue, bool newValue)
        {
            OnIsEditableChanged(oldValue);
        }

        private void OnIsEditableChanged(bool oldValue)
        {
            UpdateTextReadOnlyStatus();
        }

        /// <summary>
        /// Zero or less, including the default -1, means no limit. Reaching the limit only makes
        /// the editor read-only; Insert itself applies no count check.
        /// </summary>
        internal static readonly DependencyProperty MaxSelectedItemsProperty = DependencyPropertyEx.Register<C1TagEditor, int>(nameof(MaxSelectedItems),
            -1,
            null,
            (c, o, n) => c.OnMaxSelectedItemsPropertyChanged(o, n));

        internal int MaxSelectedItems
        {
            get { return (int)GetValue(MaxSelectedItemsProperty); }
            set { SetValue(MaxSelectedItemsProperty, value); }
        }

        private void OnMaxSelectedItemsPropertyChanged(int oldValue, int newValue)
        {
            OnMaxSelectedItemsChanged(oldValue);
        }

        private void OnMaxSelectedItemsChanged(int oldValue)
        {
            UpdateTextReadOnlyStatus();
        }

        /// <summary>
        /// Starts true and is recomputed by UpdateTextReadOnlyStatus. InitializeUI binds the
        /// editor's IsReadOnly one-way to it, and each change re-evaluates the editor's visibility.
        /// </summary>
        internal static readonly DependencyProperty IsTextReadOnlyProperty = DependencyPropertyEx.Register<C1TagEditor, bool>(nameof(IsTextReadOnly),
            true,
            null,
            (c, o, n) => c.OnIsTextReadOnlyPropertyChanged(o, n));

        internal bool IsTextReadOnly
        {
            get { return (bool)GetValue(IsTextReadOnlyProperty); }
            set { SetValue(IsTextReadOnlyProperty, value); }
        }

        private void OnIsTextReadOnlyPropertyChanged(bool oldValue, bool newValue)
        {
            OnIsTextReadOnlyChanged(oldValue);
        }

        private void OnIsTextReadOnlyChanged(bool oldValue)
        {
            UpdateTextVisibleStatus();
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyPropertyEx.Register<C1TagEditor, CornerRadius>(nameof(CornerRadius),
           default(CornerRadius),
           null,
           (c, o, n) => c.OnCornerRadiusPropertyChanged(o, n));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        private void OnCornerRadiusPropertyChanged(CornerRadius oldValue, CornerRadius newValue)
        {
        }

        /// <summary>
        /// This is the control's own property and hides UIElement.IsFocused. It is set by the
        /// GotFocus and LostFocus handlers, which as routed events also fire when a child such as
        /// the editor gains or loses focus.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty = DependencyPropertyEx.Register<C1TagEditor, bool>(nameof(IsFocused),
            false,
            null,
            (c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            set { SetValue(IsFocusedProperty, value); }
        }

        private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
        {
            ChangeVisualStateCommon(true);
        }

        public static readonly DependencyProperty MouseOverBorderBrushProperty = DependencyPropertyEx.Register<C1TagEditor, Brush>(nameof(MouseOverBorderBrush),
           null,
           null,
           (c, o, n) => c.OnMouseOverBorderBrushPropertyChanged(o, n));

        public Brush MouseOverBorderBrush
        {
            get { return (Brush)GetValue(MouseOverBorderBrushProperty); }
            set { SetValue(MouseOverBorderBrushProperty, value); }
        }

        private void OnMouseOverBorderBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// Called from the OnPropertyChanged override, because IsMouseOver belongs to the base
        /// class and has no change callback here.
        /// </summary>
        private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
        {
            ChangeVisualStateCommon(true);
        }

        public static readonly DependencyProperty FocusBrushProperty = DependencyPropertyEx.Register<C1TagEditor, Brush>(nameof(FocusBrush),
           null,
           null,
           (c, o, n) => c.OnFocusBrushPropertyChanged(o, n));

        public Brush FocusBrush
        {
            get { return (Brush)GetValue(FocusBrushProperty); }
            set { SetValue(FocusBrushProperty, value); }
        }

        private void OnFocusBrushPropertyChanged(Brush oldValue, Brush newValue)
        {
        }

        /// <summary>
        /// The count limit wins over IsEditable. For example, with MaxSelectedItems 3 and 3 tags
        /// the editor is read-only even when IsEditable is true; with 2 tags it follows
        /// !IsEditable.
        /// </summary>
        private void UpdateTextReadOnlyStatus()
        {
            if (MaxSelectedItems > 0 && Tags.Count >= MaxSelectedItems)
            {
                IsTextReadOnly = true;
            }
            else
            {
                IsTextReadOnly = !IsEditable;
            }
        }

        /// <summary>
        /// The editor is collapsed only when it is read-only, at least one tag exists and the mode
        /// is Tag. An empty control therefore keeps its editor, with its placeholder, visible, and
        /// Text mode always shows it because the tags are its text.
        /// </summary>
        private void UpdateTextVisibleStatus()
        {
            if (_isLoaded)
            {
                if (IsTextReadOnly && Tags.Count > 0 && DisplayMode == DisplayMode.Tag)
                {
                    _elementEditor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _elementEditor.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Appends at the end of Tags without checking for duplicates; callers check ContainsTag
        /// first. In Tag mode the editor is cleared and the collection handler places the element.
        /// </summary>
        public void InsertTag(string text, object tag = null)
        {
            if (DisplayMode == DisplayMode.Tag)
            {
                InsertTagInternal(Tags.Count, text, tag);
            }
            else
            {
                // In Text mode only the collection changes here. The editor gets just a Separator
                // appended under _settingAppendText, so Editor_TextChanged skips it, and the caret
                // then moves to the end.
                InsertTextInternal(Tags.Count, text, tag);
                if (_isLoaded)
                {
                    _settingAppendText = true;
                    _elementEditor.Text += Separator;
                    _settingAppendText = false;
                    _elementEditor.Select(_elementEditor.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// The two modes differ. With tags [a,b,c] and InsertTag(1,"x"), Tag mode gives [a,x,b,c],
        /// while Text mode first removes index 1 and gives [a,x,c]. In Text mode, an index equal to
        /// Tags.Count removes nothing and appends.
        /// </summary>
        public void InsertTag(int index, string text, object tag = null)
        {
            if (DisplayMode == DisplayMode.Tag)
            {
                InsertTagInternal(index, text, tag);
            }
            else
            {
                RemoveTagAtInternal(index);
                InsertTextInternal(index, text, tag);
                // The editor exists only once the template is applied, as in the other overload.
                if (_isLoaded)
                {
                    _elementEditor.Select(_elementEditor.Text.Length, 0);
                }
            }
        }

        public void RemoveTagAt(int index)
        {
            RemoveTagAtInternal(index);
        }

        public void RemoveTag(C1Tag tag)
        {
            RemoveTagInternal(tag);
        }

        /// <summary>
        /// Removes backwards one tag at a time, so each removal raises TagRemoved and unhooks that
        /// tag. Tags.Clear would instead raise a single Reset.
        /// </summary>
        public void ClearTags()
        {
            for (var i = Tags.Count - 1; i >= 0; i--)
            {
                RemoveTagAtInternal(i);
            }
        }

        /// <summary>
        /// Acts only in Text mode and needs the template's editor. It rewrites the editor with the
        /// joined tags and puts the caret back at its old numeric index; _internalChangingText
        /// suppresses the Editing event.
        /// </summary>
        public void UpdateTextFromTags()
        {
            if (DisplayMode == DisplayMode.Text)
            {
                _internalChangingText = true;
                var editorCursorPos = _elementEditor.SelectionStart;
                _elementEditor.Text = GetTextFromTags();
                _elementEditor.Select(editorCursorPos, 0);
                _internalChangingText = false;
            }
        }

        /// <summary>
        /// The write goes through normal parsing in Editor_TextChanged, since no suppression flag
        /// is set.
        /// </summary>
        public void SetEditorText(string text)
        {
            _elementEditor.Text = text;
        }

        public string GetEditorText()
        {
            return _elementEditor.Text;
        }

        /// <summary>
        /// Writes under _internalChangingText, so the text is still parsed but no Editing event or
        /// UpdateText follows. The caret is then moved to the end.
        /// </summary>
        internal void UpdateEditorText(string text)
        {
            _internalChangingText = true;
            _elementEditor.Text = text;
            _elementEditor.Select(_elementEditor.Text.Length, 0);
            _internalChangingText = false;
        }

        /// <summary>
        /// Adds a new tag at index through Insert, including the TagInserting check; it does not
        /// replace the tag already there.
        /// </summary>
        internal void UpdateCurrentTag(string text, object tag, int index)
        {
            Insert(index, text, tag);
        }

        /// <summary>
        /// Appends each tag's content and a separator, then cuts the final separator. For example,
        /// tags "a" and "bc" with separator ", " build "a, bc, " and return "a, bc". With null or
        /// empty Tags the result is empty.
        /// </summary>
        internal string GetTextFromTags()
        {
            string editText = string.Empty;
            if (Tags != null)
            {
                foreach (C1Tag tag in Tags)
                {
                    editText += tag.Content.ToString() + Separator;
                }
            }

            if (Tags?.Count > 0)
            {
                editText = editText.Substring(0, editText.Length - Separator.Length);
            }
            return editText;
        }

        /// <summary>
        /// Uses string.Equals(object), which is ordinal and case-sensitive and matches only string
        /// content. So "A" and "a" count as different tags, and a tag whose Content is not a string
        /// never matches.
        /// </summary>
        public bool ContainsTag(string text)
        {
            foreach (C1Tag tag in Tags)
            {
                if (text.Equals(tag.Content))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums each entry's length plus the separator length and returns the first entry whose
        /// running end passes the caret. For "ab,cd" with separator ",", caret 2 gives 0 and caret
        /// 3 or 4 gives 1. A trailing empty entry is not counted, so for "ab," with the caret at 3
        /// the result is -1.
        /// </summary>
        private int FindTextEditPosition(string[] inputTags)
        {
            int actualPos = 0;
            int iterator = string.IsNullOrEmpty(inputTags.Last()) ? inputTags.Length - 1 : inputTags.Length;
            for (var i = 0; i < iterator; i++)
            {
                actualPos += inputTags[i].Length + Separator.Length;
                if (actualPos > _elementEditor.SelectionStart)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns empty for -1 or any index outside the array.
        /// </summary>
        private string FindEditText(string[] inputTags, int position)
        {
            if (position >= 0 && position < inputTags.Length)
            {
                return inputTags[position];
            }
            return string.Empty;
        }

        /// <summary>
        /// Commits only once the editor text ends with the separator. For example, typing "red," or
        /// pasting "red,blue," inserts each entry not already present. The first insertion clears
        /// the editor, but if every entry is a duplicate nothing clears it.
        /// </summary>
        private void InsertTagAfterTypeSeparator(string[] inputTags)
        {
            if (_tempEditorText.EndsWith(Separator))
            {
                foreach (var tag in inputTags)
                {
                    if (!ContainsTag(tag))
                    {
                        InsertTag(tag);
                    }
                }
                _alreadyEmptyEditor = true;
            }
        }

        /// <summary>
        /// Compares editor entries with tag texts using set difference, so duplicates inside either
        /// list collapse. It returns null after a full rebuild, which makes the caller skip the
        /// Editing event, true after removing tags, and false otherwise.
        /// </summary>
        private bool? SynchronizationTagInTextMode(string[] inputTags)
        {
            var textArray = ConvertTagsToTextArray();
            var addedTextArr = inputTags.Except(textArray).ToArray();
            var removedTextArr = textArray.Except(inputTags).ToArray();
            // Counts new entries, not counting a trailing empty one. For example, tags [a] and
            // text "a,b," split into ["a","b",""], so the added entries are ["b",""] and the count
            // is 1.
            var textTagSelectedCount = addedTextArr.Length != 0 ?
                string.IsNullOrEmpty(addedTextArr.Last()) ? addedTextArr.Length - 1 : addedTextArr.Length : 0;
            // With StringSplitOptions.None an empty editor splits to [""], which Math.Max turns
            // into a count of 0.
            int inputTagSelectedCount = string.IsNullOrEmpty(inputTags.Last()) ? Math.Max(inputTags.Length - 1, 0) : inputTags.Length;
            // More than one entry added or removed at once, as with a paste or a multi-entry
            // deletion, rebuilds Tags from scratch. Each entry that is a duplicate or rejected by
            // TagInserting pulls the restored caret back by its length plus one separator.
            if (textTagSelectedCount > 1 || removedTextArr.Length > 1)
            {
                int editorCursorPos = _elementEditor.SelectionStart;
                Tags.Clear();
                for (int i = 0; i < inputTagSelectedCount; i++)
                {
                    if (!(ContainsTag(inputTags[i]) || InsertTextInternal(Tags.Count, inputTags[i])))
                    {
                        editorCursorPos -= inputTags[i].Length + Separator.Length;
                    }
                }
                _elementEditor.SelectionStart = editorCursorPos;
                return null;
            }
            // A single new entry is taken only when the caret sits past the last entry.
            // FindEditText then yields an empty _tempEditorText.
            if (inputTagSelectedCount > Tags.Count && _editorPosition == -1 && string.IsNullOrEmpty(_tempEditorText))
            {
                // An entry that repeats an existing tag leaves only the trailing empty entry new,
                // and nothing is inserted for it.
                if (textTagSelectedCount != 0 && !ContainsTag(addedTextArr[0]))
                {
                    bool tempState = _settingAppendText;
                    _settingAppendText = true;
                    int editorCursorPos = _elementEditor.SelectionStart;
                    // On success a separator is appended under _settingAppendText and the caret
                    // moves past it. If TagInserting rejected the entry, the editor text is cut
                    // from the caret minus the entry and separator lengths.
                    if (InsertTextInternal(Tags.Count, addedTextArr[0]))
                    {
                        _elementEditor.Text += Separator;
                        editorCursorPos += Separator.Length;
                    }
                    else
                    {
                        editorCursorPos -= addedTextArr[0].Length + Separator.Length;
                        _elementEditor.Text = _elementEditor.Text.Remove(editorCursorPos);
                    }
                    _elementEditor.SelectionStart = editorCursorPos;
                    _settingAppendText = tempState;
                }
            }
            else if (inputTagSelectedCount < Tags.Count)
            {
                if (removedTextArr.Length != 0)
                {
                    foreach (var tag in removedTextArr)
                    {
                        // The index is recomputed for every removed text, because each earlier
                        // removal shifts later tags down. A text is matched to the first tag that
                        // has it.
                        var tagPos = ConvertTagsToTextArray().ToList().IndexOf(tag);
                        if (tagPos >= 0)
                        {
                            RemoveTagAtInternal(tagPos);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Routes the text to the tag being edited, as recorded by Tag_BeginEdit, or else to the
        /// editor, where the given range is selected. _settingAppendText keeps the editor write
        /// from being parsed.
        /// </summary>
        internal void SetTagAppendText(string text, int start, int length)
        {
            _settingAppendText = true;
            if (_currentEditTag is null)
            {
                _elementEditor.Text = text;
                _elementEditor.Select(start, length);
            }
            else
            {
                _currentEditTag.SetAppendText(text, start, length);
            }

            _settingAppendText = false;
        }

        /// <summary>
        /// Replaces entry postion with text and shifts start by the offset of that entry. For
        /// example, with "ab,cd", separator ",", postion 1, text "cde" and start 2, start becomes 2
        /// + 2 + 1 = 5, which selects from "e". Empty entries are dropped by the split, so "a,,b"
        /// is rejoined as "a,b".
        /// </summary>
        internal void SetTextAppendText(string text, int start, int length, int postion)
        {
            _settingAppendText = true;
            var inputTags = _elementEditor.Text.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            _tempEditorText = text;
            if (inputTags.Length != 0)
            {
                inputTags[postion] = text;
                for (var i = 0; i < postion; i++)
                {
                    start += inputTags[i].Length;
                }
                start += Separator.Length * postion;
                _elementEditor.Text = string.Join(Separator, inputTags);
            }
            else if (!string.IsNullOrEmpty(text))
            {
                start = 0;
                length = text.Length;
                _elementEditor.Text = text;
            }
            _elementEditor.Select(start, length);
            _settingAppendText = false;
        }

        /// <summary>
        /// Defers to the tag being edited. Otherwise it reports deleting when the caret has not
        /// moved forward since the last selection change, so an unchanged caret also counts as
        /// deleting.
        /// </summary>
        internal bool IsDeletingText()
        {
            bool isDeleting = true;
            if (_currentEditTag != null)
            {
                isDeleting = _currentEditTag.IsDeletingText();
            }
            else
            {
                isDeleting = _prevSelectionStart >= _elementEditor.SelectionStart;
            }

            return isDeleting;
        }

        /// <summary>
        /// Unhooking happens before removal. The collection handler calls RemoveBindings again,
        /// which has no further effect because removing an absent handler or clearing an absent
        /// binding does nothing.
        /// </summary>
        private void RemoveTagInternal(C1Tag tag)
        {
            if (tag != null && Tags.Contains(tag))
            {
                RemoveBindings(tag);
                Tags?.Remove(tag);
            }
        }

        /// <summary>
        /// An out-of-range index, including the -1 from a failed IndexOf, is ignored.
        /// </summary>
        private void RemoveTagAtInternal(int index)
        {
            if (index >= 0 && index < Tags.Count)
            {
                C1Tag tag = Tags[index];
                if (tag != null)
                {
                    RemoveBindings(tag);
                    Tags?.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Accepts indexes 0 through Tags.Count inclusive and does no duplicate check. When no tag
        /// object is given, Tag defaults to the text, and the new tag enters Tags only if
        /// TagInserting was not canceled.
        /// </summary>
        private bool Insert(int index, string text, object tag = null)
        {
            bool isInsert = false;
            if (index >= 0 && index <= Tags.Count)
            {
                C1Tag newTag = new C1Tag()
                {
                    Content = text,
                    Tag = tag ?? text
                };
                CancelEventArgs insertingArgs = new CancelEventArgs();
                OnTagInserting(newTag, insertingArgs);
                if (!insertingArgs.Cancel)
                {
                    Tags.Insert(index, newTag);
                    isInsert = true;
                }
            }
            return isInsert;
        }

        private bool InsertTextInternal(int index, string text, object tag = null)
        {
            _internalChangingText = true;
            bool isInsert = Insert(index, text, tag);
            _internalChangingText = false;
            return isInsert;
        }

        /// <summary>
        /// Clears the editor first, because in Tag mode the text being committed becomes a tag
        /// element.
        /// </summary>
        private void InsertTagInternal(int index, string text, object tag)
        {
            _internalChangingText = true;
            if (_elementEditor != null)
            {
                _elementEditor.Text = "";
            }

            Insert(index, text, tag);
            _internalChangingText = false;
        }

        /// <summary>
        /// Called only for Add notifications. It ties the tag's editability and style to this
        /// control and routes its edit, removal and update events here.
        /// </summary>
        private void AddBindings(C1Tag tag)
        {
            BindingEx.SetBinding(tag, C1Tag.IsEditableProperty, this, x => x.IsEditable, null, false);
            BindingEx.SetBinding(tag, C1Tag.IsTagEditableProperty, this, x => x.IsTagEditable, null, false);
            BindingEx.SetBinding(tag, FrameworkElement.StyleProperty, this, x => x.TagStyle, null, false);
            tag.RemoveButtonClicked += Tag_RemoveButtonClicked;
            tag.TagEdited += Tag_TagEdited;
            tag.BeginEdit += Tag_BeginEdit;
            tag.EndEdit += Tag_EndEdit;
            tag.ContentUpdating += Tag_ContentUpdating;
        }


        private void RemoveBindings(C1Tag tag)
        {
            BindingOperations.ClearBinding(tag, C1Tag.IsEditableProperty);
            BindingOperations.ClearBinding(tag, C1Tag.IsTagEditableProperty);
            BindingOperations.ClearBinding(tag, FrameworkElement.StyleProperty);
            tag.RemoveButtonClicked -= Tag_RemoveButtonClicked;
            tag.TagEdited -= Tag_TagEdited;
            tag.BeginEdit -= Tag_BeginEdit;
            tag.EndEdit -= Tag_EndEdit;
            tag.ContentUpdating -= Tag_ContentUpdating;
        }

        /// <summary>
        /// Removes the last tag only when the editor is empty, was already empty before this key
        /// press, and has keyboard focus.
        /// </summary>
        private void RemoveLastTag()
        {
            if (string.IsNullOrEmpty(_elementEditor.Text))
            {
                if (_alreadyEmptyEditor)
                {
                    if (Tags.Count > 0)
                    {
                        if (_elementEditor.IsFocused)
                        {
                            RemoveTagAtInternal(Tags.Count - 1);
                        }
                    }
                }
                else
                {
                    _alreadyEmptyEditor = true;
                }
            }
        }

        /// <summary>
        /// In Tag mode pending editor text is appended after the tags. For example, tags a,b with
        /// editor text "c" give Text "a,b,c". In Text mode Text copies the editor, including any
        /// trailing separator.
        /// </summary>
        private void UpdateText()
        {
            if (_elementEditor is null)
            {
                return;
            }
            if (DisplayMode == DisplayMode.Tag)
            {
                if (string.IsNullOrEmpty(_elementEditor.Text))
                {
                    Text = GetTextFromTags();
                }
                else
                {
                    string editText = _elementEditor.Text;
                    if (Tags.Count == 0)
                    {
                        Text = editText;
                    }
                    else
                    {
                        Text = GetTextFromTags() + Separator + editText;
                    }
                }
            }
            else
            {
                Text = _elementEditor.Text;
            }
        }

        /// <summary>
        /// Hides the placeholder whenever tags exist and shows it when there are none and the
        /// editor is empty. With no tags but typed text, the state is left as it was.
        /// </summary>
        private void UpdatePlaceholder()
        {
            if (_isLoaded && DisplayMode == DisplayMode.Tag)
            {
                if (Tags.Count > 0)
                {
                    VisualStateManagerEx.GoToState(_elementEditor, "HidePlaceholder", true);
                }
                else if (_elementEditor != null && string.IsNullOrEmpty(_elementEditor.Text))
                {
                    VisualStateManagerEx.GoToState(_elementEditor, "ShowPlaceholder", true);
                }
            }
        }

        /// <summary>
        /// Wrapping scrolls vertically and lets the container size its own height. No wrapping
        /// scrolls horizontally and removes the editor's width cap, so tags stay on one line.
        /// </summary>
        private void UpdateTagWrapping()
        {
            if (_isLoaded)
            {
                if (TagWrapping)
                {
                    _elementTagScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    _elementTagScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    _elementContainer.Height = double.NaN;
                }
                else
                {

                    _elementTagScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    _elementTagScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    _elementEditor.MaxWidth = double.PositiveInfinity;
                }
            }
        }

        private string[] ConvertTagsToTextArray()
        {
            List<string> editors = new List<string>();
            foreach (C1Tag tag in Tags)
            {
                editors.Add(tag.Content.ToString());
            }
            return editors.ToArray();
        }

        /// <summary>
        /// Uses the same exact, case-sensitive match as ContainsTag and returns the first matching
        /// tag, or null.
        /// </summary>
        private C1Tag FindTagFromText(string text)
        {
            foreach (C1Tag tag in Tags)
            {
                if (text.Equals(tag.Content))
                {
                    return tag;
                }
            }
            return null;
        }

        private void Tag_BeginEdit(object sender, RoutedEventArgs e)
        {
            // While this is set, SetTagAppendText and IsDeletingText work on the tag instead of
            // the editor.
            _currentEditTag = sender as C1Tag;
        }

        private void Tag_ContentUpdating(object sender, CancelEventArgs e)
        {
            var args = e;
            var updatingText = (sender as C1Tag).Text;
            // Any edit that leaves the text equal to the content of a tag in Tags is canceled.
            // TagUpdating is raised, with this control as sender, only when the edit was not
            // canceled here.
            args.Cancel = ContainsTag(updatingText);
            if (!args.Cancel)
            {
                OnTagUpdating(this, args);
            }
        }

        private void Tag_EndEdit(object sender, RoutedEventArgs e)
        {
            if (_currentEditTag != null)
            {
                _currentEditTag = null;
            }

            OnTagExited(sender, e);
        }

        private void Tag_RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            if (sender is C1Tag)
            {
                // IndexOf returns -1 for a tag not in the collection, and RemoveTagAtInternal
                // ignores that.
                var editedIndex = Tags.IndexOf(sender as C1Tag);
                RemoveTagAtInternal(editedIndex);
            }
        }

        private void Tag_TagEdited(object sender, TagEditedEventArgs e)
        {
            if (sender is C1Tag)
            {
                var editedIndex = Tags.IndexOf(sender as C1Tag);
                // Assigning the tag back to its own slot raises a Replace notification, so the
                // collection handler refreshes Text and the read-only state without a layout pass.
                Tags[editedIndex] = sender as C1Tag;
                UpdateText();
                OnEditing(this, new TagEditorEditingEventArgs(e.Text, editedIndex));
            }
        }

        /// <summary>
        /// Only the first changed item is read, because ObservableCollection raises single-item Add
        /// and Remove notifications. Panel changes happen only in Tag mode, where the tag index
        /// matches the child index.
        /// </summary>
        private void Tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var tag = e.NewItems[0] as C1Tag;
                    AddBindings(tag);

                    if (DisplayMode == DisplayMode.Tag)
                    {
                        _elementContainer?.Children
                            .Insert(e.NewStartingIndex, e.NewItems[0] as C1Tag);
                    }
                    OnTagInserted(e.NewItems[0], new RoutedEventArgs());
                    break;

                case NotifyCollectionChangedAction.Remove:
                    tag = e.OldItems[0] as C1Tag;
                    RemoveBindings(tag);

                    if (DisplayMode == DisplayMode.Tag)
                    {
                        _elementContainer?.Children.RemoveAt(e.OldStartingIndex);
                    }
                    OnTagRemoved(e.OldItems[0], new RoutedEventArgs());
                    break;

                // Reset only raises TagsReset. The panel is not changed here, and in Text mode,
                // where Tags.Clear is called, the panel holds no tags.
                case NotifyCollectionChangedAction.Reset:
                    OnTagsReset(this, new RoutedEventArgs());
                    break;
            }

            if (e.Action != NotifyCollectionChangedAction.Replace)
            {
                _elementContainer?.UpdateLayout();
            }

            UpdateText();
            UpdatePlaceholder();
            UpdateTextReadOnlyStatus();
            UpdateTextVisibleStatus();
        }

        /// <summary>
        /// Registered with handledEventsToo, so keys the editor already handled still arrive here.
        /// </summary>
        private void TagEditor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                case Key.Back:
                    if (DisplayMode == DisplayMode.Tag && IsEditable)
                    {
                        RemoveLastTag();
                    }

                    e.Handled = true;
                    break;

                case Key.Enter:
                    if (DisplayMode == DisplayMode.Tag)
                    {
                        // Enter commits every non-duplicate entry, and the first insertion clears
                        // the editor. If text remains because every entry was a duplicate, it is
                        // selected so it can be replaced.
                        string[] tags = _elementEditor.Text.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var tag in tags)
                        {
                            if (!ContainsTag(tag))
                            {
                                InsertTag(tag);
                            }
                        }
                        if (string.IsNullOrEmpty(_elementEditor.Text))
                        {
                            _alreadyEmptyEditor = true;
                        }
                        else
                        {
                            _elementEditor.SelectAll();
                        }
                        _elementEditor.Focus();
                    }
                    else if (!string.IsNullOrEmpty(_tempEditorText) && _editorPosition <= Tags.Count)
                    {
                        if (!ContainsTag(_tempEditorText))
                        {
                            RemoveTagAtInternal(_editorPosition);
                            InsertTextInternal(_editorPosition, _tempEditorText);
                            _elementEditor.Select(_elementEditor.Text.Length, 0);
                        }
                        else
                        {
                            // A duplicate is selected in place. For example, with tags [ab, cd]
                            // and position 1 the entry starts at 2 + 1 = 3 and
                            // _tempEditorText.Length characters are selected.
                            var tags = ConvertTagsToTextArray();
                            int cursorPos = 0;
                            for (var i = 0; i < _editorPosition; i++)
                            {
                                cursorPos += tags[i].Length;
                            }
                            cursorPos += Separator.Length * _editorPosition;
                            _elementEditor.Select(cursorPos, _tempEditorText.Length);
                        }
                        _elementEditor.Focus();
                    }
                    e.Handled = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Main parser for user typing: splits the editor text, records the caret entry and its
        /// text, then hands Tag mode to InsertTagAfterTypeSeparator and Text mode to
        /// SynchronizationTagInTextMode.
        /// </summary>
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_settingAppendText)
            {
                return;
            }

            if (_preText == _elementEditor.Text)
            {
                return;
            }

            _preText = _elementEditor.Text;

            var inputText = _elementEditor.Text;
            if (!string.IsNullOrEmpty(inputText))
            {
                _alreadyEmptyEditor = false;
            }
            // Tag mode drops empty entries. Text mode keeps them so entry indexes line up with
            // separator positions for the caret arithmetic.
            var inputTags = inputText.Split(new[] { Separator },
                (DisplayMode == DisplayMode.Tag ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None));
            _editorPosition = DisplayMode == DisplayMode.Tag ? -1 : FindTextEditPosition(inputTags);
            _tempEditorText = DisplayMode == DisplayMode.Tag ? _elementEditor.Text : FindEditText(inputTags, _editorPosition);

            if (DisplayMode == DisplayMode.Tag)
            {
                InsertTagAfterTypeSeparator(inputTags);
            }
            else
            {
                // A null result means Tags was rebuilt wholesale, so no Editing event is raised.
                // True means tags were removed, and the event then carries empty text.
                var synchronizeHandleResult = SynchronizationTagInTextMode(inputTags);
                if (synchronizeHandleResult == null)
                {
                    return;
                }

                if (synchronizeHandleResult.Value)
                {
                    _tempEditorText = string.Empty;
                }
            }

            // When a Tag-mode commit cleared the editor, that nested text change has already reset
            // _tempEditorText to empty, so this Editing event carries empty text.
            if (!_internalChangingText)
            {
                OnEditing(this, new TagEditorEditingEventArgs(_tempEditorText, _editorPosition));
                UpdateText();
            }
        }

        private void Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdatePlaceholder();
        }

        private void Editor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            _prevSelectionStart = _elementEditor.SelectionStart;
        }

        /// <summary>
        /// In Text mode a click on the control while the editor is unfocused puts the caret at the
        /// end. Every click then focuses the editor and is marked handled.
        /// </summary>
        private void TagEditor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DisplayMode == DisplayMode.Text)
            {
                if (!_elementEditor.IsFocused)
                {
                    _elementEditor.SelectionStart = _elementEditor.Text.Length;
                }
            }
            _elementEditor.Focus();
            e.Handled = true;
        }

        static C1TagEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1TagEditor), new FrameworkPropertyMetadata(typeof(C1TagEditor)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1TagEditor" /> class.
        /// </summary>
        public C1TagEditor()
        {
            LicenseHelper.Validate(typeof(C1TagEditor), this);

            Loaded += delegate { ChangeVisualStateCommon(false); };
            IsEnabledChanged += (s, a) => this.ChangeVisualStateCommon(true);
            GotFocus += C1Control_GotFocus;
            LostFocus += C1Control_LostFocus;

            // Tags exists from construction, so InsertTag works before the template is applied;
            // InitializeUI later moves those tags into the panel.
            InitializeModel();
        }

        private void InitializeModel()
        {
            Tags = new ObservableCollection<C1Tag>();
            Tags.CollectionChanged += Tags_CollectionChanged;
            AddHandler(KeyDownEvent, new KeyEventHandler(TagEditor_KeyDown), true);
            MouseLeftButtonDown += TagEditor_MouseLeftButtonDown;
        }

        /// <summary>
        /// Hooks the template's editor and binds its read-only state to IsTextReadOnly. In Tag mode
        /// it then moves every tag into the new panel.
        /// </summary>
        private void InitializeUI()
        {
            _elementEditor.LostFocus += Editor_LostFocus;
            _elementEditor.TextChanged += Editor_TextChanged;
            _elementEditor.SelectionChanged += Editor_SelectionChanged;
            _elementEditor.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding() { Path = new PropertyPath("IsTextReadOnly"), Source = this, Mode = BindingMode.OneWay });

            if (_elementContainer != null && DisplayMode == DisplayMode.Tag)
            {
                foreach (C1Tag tag in Tags)
                {
                    // After a template change a tag can still sit in the previous panel, and it
                    // must be detached before it can join this one.
                    if (tag.Parent != null)
                    {
                        tag.RemoveFromParent();
                    }
                    _elementContainer.Children.Insert(_elementContainer.Children.Count - 1, tag);
                }

                _elementContainer.UpdateLayout();
            }
            // UpdateTextFromTags runs before UpdateText, so in Text mode Text copies the rebuilt
            // editor string.
            UpdateTextFromTags();
            UpdateText();
            UpdatePlaceholder();
            UpdateTagWrapping();
            UpdateTextReadOnlyStatus();
        }

        /// <summary>
        /// Unhooks the previous editor's events before a new template replaces it.
        /// </summary>
        private void FinalizeUI()
        {
            _elementEditor.LostFocus -= Editor_LostFocus;
            _elementEditor.TextChanged -= Editor_TextChanged;
            _elementEditor.SelectionChanged -= Editor_SelectionChanged;
        }

        /// <summary>
        /// Builds the visual tree for the <see cref="C1TagEditor"/> control
        /// when a new template is applied.
        /// </summary> 
        public override void OnApplyTemplate()
        {
            // Reapplying a template first unhooks the old editor.
            if (_isLoaded)
            {
                _isLoaded = false;
                FinalizeUI();
            }

            var errors = string.Empty;
            base.OnApplyTemplate();
            _isLoaded = true;

            _elementContainer = GetTemplateChild<C1WrapPanel>(ContainerElementName, true, ref errors);

            _elementEditor = GetTemplateChild<C1TextBoxBase>(EditorElementName, true, ref errors);

            _elementTagScrollViewer = GetTemplateChild<ScrollViewer>(TagScrollViewerElementName, true, ref errors);

            // A missing part leaves the control unloaded. With no template at all it just returns;
            // at run time it throws, and in the designer it is tolerated.
            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;
                if (Template == null)
                    return;

                if (!this.IsDesignTime())
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1TagEditor.\nDetails: {0}", errors));
            }
            else
            {
                ChangeVisualStateCommon(false);
                InitializeUI();
            }
        }

        /// <summary>
        /// The lookups share one errors string by reference, and OnApplyTemplate checks it
        /// afterwards. A child of the wrong type yields null through the as cast.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject child = GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);
            return child as T;
        }

        /// <summary>
        /// Reads from the given element's Resources dictionary, not from the template's named
        /// parts.
        /// </summary>
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            var resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return resource as T;
        }

        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == UIElement.IsMouseOverProperty)
            {
                this.OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private void C1Control_LostFocus(object sender, RoutedEventArgs e)
        {
            // Setting the control's own IsFocused property triggers ChangeVisualStateCommon.
            IsFocused = false;
        }

        private void C1Control_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }
        
    }
}

using C1.Util.Licensing;

namespace C1.WPF.Input
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using C1.WPF.Core;

    /// <summary>
    /// Represents a base class for editable controls that display a content control that can switch to edit control by user action.
    /// </summary>
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Valid", GroupName = "ValidationStatesStates")]
    [TemplateVisualState(Name = "InvalidUnfocused", GroupName = "ValidationStatesStates")]
    [TemplateVisualState(Name = "InvalidFocused", GroupName = "ValidationStatesStates")]
    [StyleTypedProperty(Property = "ValidationDecoratorStyle", StyleTargetType = typeof(C1ValidationDecorator))]
    public abstract class C1EditableContentControl : ContentControl
    {
        // Fields
        internal bool IsDropDownOpen;

        private object _actualContent;
        internal bool SeparateActualContent;

        #region DependencyProperties

        /// <summary>
        /// Identifies the <see cref="IsEditable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, bool>(nameof(IsEditable),
              true,
              onChanged: (c, o, n) => c.OnIsEditablePropertyChanged(o, n));
        /// <summary>
        /// Identifies the <see cref="IsInEditMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, bool>(nameof(IsInEditMode),
              false,
              onChanged: (c, o, n) => c.OnIsInEditModePropertyChanged(o, n));
        /// <summary>
        /// Identifies the <see cref="EditControl"/> dependency property.
        /// </summary>
        protected static readonly DependencyProperty EditControlProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, Control>(nameof(EditControl),
              null,
              onChanged: (c, o, n) => c.OnEditControlPropertyChanged(o, n));
        /// <summary>
        /// Identifies the <see cref="ContentControl"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentControlProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, ContentPresenter>(nameof(ContentControl),
              null,
              onChanged: (c, o, n) => c.OnContentControlPropertyChanged(o, n));
        /// <summary>
        /// Identifies the <see cref="ContentConverter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentConverterProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, TypeConverter>(nameof(ContentConverter),
              null,
              onChanged: (c, o, n) => c.OnContentConverterPropertyChanged(o, n));

        /// <summary>
        /// Identifies the <see cref="IsFocused"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyPropertyEx.Register<C1EditableContentControl, bool>(nameof(IsFocused),
              false,
              onChanged: (c, o, n) => c.OnIsFocusedPropertyChanged(o, n));

        /// <summary>
        /// Identifies the ValidationDecoratorStyle dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:ValidationDecoratorStyle" /> dependency property.</returns>
        public static readonly DependencyProperty ValidationDecoratorStyleProperty =
          DependencyPropertyEx.Register<C1EditableContentControl, Style>(nameof(ValidationDecoratorStyle),
            null,
            onChanged: (c, o, n) => c.OnValidationDecoratorStylePropertyChanged(o, n));

        #endregion DependencyProperties

        // ------------------------------------------------------------
        #region ** properties

        internal abstract void OnActualContentChanged(object old, object @new);

        internal object ActualContent
        {
            get => _actualContent;
            set
            {
                // This is a reference comparison on object. Two boxed values that are equal but
                // separately boxed still count as a change and raise OnActualContentChanged.
                if (value != _actualContent)
                {
                    var old = _actualContent;
                    _actualContent = value;
                    // Derived classes are notified before Content is updated, so a handler still
                    // sees the previous Content.
                    OnActualContentChanged(old, _actualContent);

                    if (!SeparateActualContent)
                    {
                        // Content mirrors ActualContent only when SeparateActualContent is false.
                        // Setting Content re-enters OnContentChanged, but by then ActualContent
                        // already equals the new content, so the guard there stops the round trip.
                        Content = _actualContent;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the content changes; keeps the actual content in sync.
        /// </summary>
        protected sealed override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Without this check, assigning ActualContent here would set Content again and loop
            // back into this method.
            if (ActualContent != newContent)
            {
                ActualContent = newContent;
            }
        }

        private void C1EditableContentControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Handles what happens when the <see cref="IsInEditMode"/> property changes.
        /// </summary>
        protected virtual void OnIsInEditModeChanged()
        {
            // Leaving edit mode raises either EditCompleted or EditCanceled, depending on IsDirty.
            // The base IsDirty always returns false, so unless a derived class overrides it,
            // leaving edit mode always reports a cancel.
            if (!IsInEditMode)
            {
                if (IsDirty)
                {
                    OnEditCompleted();
                }
                else
                {
                    OnEditCanceled();
                }
            }
            else
            {
                OnEditStarted();
            }

            // IsDirty is reset only after the events are raised, so EditCompleted and EditCanceled
            // handlers can still read the dirty state.
            IsDirty = false;
            // Swaps which of EditControl and ContentControl is shown, to match the new mode.
            UpdateVisualState();
        }


        #endregion
        // ------------------------------------------------------------
        #region ** events

        /// <summary>
        /// Occurs when current edit action is completed by any means, such as user hits Enter key, or clicks outside the control and so on.
        /// </summary>
        public event EventHandler EditCompleted;

        /// <summary>
        /// Raises the <see cref="EditCompleted"/> event.
        /// </summary>
        protected virtual void OnEditCompleted()
        {
            EditCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when current edit action ends without changes.
        /// </summary>
        public event EventHandler EditCanceled;

        /// <summary>
        /// Raises the <see cref="EditCanceled"/> event.
        /// </summary>
        protected virtual void OnEditCanceled()
        {
            EditCanceled?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when the control enters edit mode.
        /// </summary>
        public event EventHandler EditStarted;

        /// <summary>
        /// Raises the <see cref="EditStarted"/> event.
        /// </summary>
        protected virtual void OnEditStarted()
        {
            EditStarted?.Invoke(this, new EventArgs());
        }

        #endregion
        #region ** methods

        /// <summary>
        /// Gets/Sets value indicating that current value <see cref="C1Control.Value"/> dosen't equal to <see cref="C1Control.Text"/>.
        /// Concrete control overrides this property.
        /// </summary>
        public virtual bool IsDirty
        {
            get => false;
            set
            {
                // no default implementation
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender == this && IsEditable)
            {
                IsInEditMode = true;

                // The edit control only takes focus when logical focus is nowhere, on this
                // control, or inside it. This avoids stealing focus that has already moved to some
                // element outside.
                var focusedElement = this.C1GetLogicalFocusedElement();
                if (focusedElement == null
                  || focusedElement.GetParents(true).Any(p => p == this)
                  || focusedElement == this)
                {
                    // ensure notification will occur since we need take over next keyDown from ContentControl
                    EditControl.LostFocus -= EditControl_LostFocus;
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many times the control gets focus.
                    EditControl.LostFocus += EditControl_LostFocus;
                    EditControl.Focus();
                    // While editing, the outer control leaves the tab order so that Shift+Tab from
                    // the editor does not stop on it. EditControl_LostFocus puts it back.
                    IsTabStop = false;
                }
            }
        }

        private void EditControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus from the editor ends the edit. OnIsInEditModeChanged then decides
            // whether this counts as completed or canceled.
            IsInEditMode = false;
            IsTabStop = true;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsInEditMode && IsEditable)
            {
                IsInEditMode = true;
                // Focus is given to the editor straight away, so the click that starts editing
                // also places the keyboard there.
                EditControl.Focus();
                // Marking the click handled stops it from reaching other handlers once it has
                // started an edit.
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode && IsEditable && ShouldEnterEditModeOnKeyDown(e.Key))
            {
                // The key is not marked handled, so it keeps routing after the control switches to
                // edit mode.
                IsInEditMode = true;
            }
        }

        /// <summary>
        /// Defines should control switch into edit mode on key down or not.
        /// </summary>
        /// <param name="key">The pressed key.</param>
        /// <returns>true if the control should enter edit mode; otherwise false.</returns>
        protected virtual bool ShouldEnterEditModeOnKeyDown(Key key)
        {
            // By default any key starts editing. Derived controls can return false to leave keys
            // such as navigation keys alone.
            return true;
        }

        // choose between current edit control vs content control
        internal protected void UpdateVisualState()
        {
            // EditControl and ContentControl are template parts and stay null until they are
            // assigned. Until then there is nothing to switch, including the call made from the
            // constructor.
            if (EditControl == null || ContentControl == null)
            {
                return;
            }

            // switch content and edit controls visibility
            if (IsInEditMode || IsDropDownOpen)
            {
                // can't use Visibility here because UpdateLayout will stop working and Focus to not work
                EditControl.Opacity = 1;
                EditControl.IsTabStop = true;
                EditControl.IsHitTestVisible = true;
                ContentControl.Visibility = Visibility.Collapsed;
                // The read-only presenter drops its content while hidden. It gets ActualContent
                // back when edit mode ends.
                ContentControl.Content = null;
            }
            else
            {
                // can't use Visibility here because UpdateLayout will stop working and Focus to not work
                EditControl.Opacity = float.Epsilon;
                EditControl.IsTabStop = false;
                // While not editing, the nearly invisible editor must not catch mouse clicks.
                // Clicks reach this control instead and start an edit.
                EditControl.IsHitTestVisible = false;
                ContentControl.Visibility = Visibility.Visible;
                ContentControl.Content = ActualContent;
            }
            // The I-beam cursor signals that the control can be edited, whichever mode it is
            // currently in.
            Cursor = IsEditable ? Cursors.IBeam : Cursors.Arrow;
        }

        /// <summary>
        /// Moves the control to the visual state that matches its enabled, focus and mouse-over status.
        /// </summary>
        /// <param name="useTransitions">Whether to use transitions when changing state.</param>
        protected void ChangeVisualStateCommon(bool useTransitions)
        {
            // The order sets the priority. Disabled wins over Focused, which wins over MouseOver.
            // For example, a focused control under the mouse shows Focused.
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
        // ------------------------------------------------------------ IsEditable
        #region ** property

        /// <summary>
        /// Gets or sets a value that indicates whether 
        /// a <see cref="C1EditableContentControl"/> can be edited.
        /// </summary>
        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        #endregion
        #region ** callbacks

        private void OnIsEditablePropertyChanged(bool oldValue, bool newValue)
        {
            OnIsEditableChanged(oldValue);
        }

        private void OnIsEditableChanged(bool oldValue)
        {
            // #69852, #193959
            if (IsInEditMode)
            {
                // When IsEditable is turned off during an edit, the edit is ended. This raises
                // EditCompleted or EditCanceled through OnIsInEditModeChanged.
                IsInEditMode = false;
            }
            // The cursor follows IsEditable outside edit mode too.
            UpdateVisualState();
        }

        #endregion
        // ------------------------------------------------------------ IsInEditMode
        #region ** property

        /// <summary>
        /// Gets or sets a value that indicates whether a <see cref="C1EditableContentControl"/> 
        /// should switch to edit mode.
        /// </summary>
        public bool IsInEditMode
        {
            get => (bool)GetValue(IsInEditModeProperty);
            set => SetValue(IsInEditModeProperty, value);
        }

        #endregion
        #region ** callbacks

        private void OnIsInEditModePropertyChanged(bool oldValue, bool newValue)
        {
            // The old value is passed along but not used. The parameterless overload reads the
            // current IsInEditMode instead.
            OnIsInEditModeChanged(oldValue);
        }

        private void OnIsInEditModeChanged(bool oldValue)
        {
            OnIsInEditModeChanged();
        }

        #endregion
        // ------------------------------------------------------------ IsInEditModeProperty
        #region ** property

        /// <summary>
        /// Gets the control which should be used to display value using concrete editing control.
        /// </summary>
        protected Control EditControl
        {
            get => (Control)GetValue(EditControlProperty);
            set => SetValue(EditControlProperty, value);
        }

        #endregion
        #region ** callbacks

        /// <summary>
        /// Handles what happens when the <see cref="EditControl"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void OnEditControlPropertyChanged(Control oldValue, Control newValue)
        {
        }

        #endregion
        // ------------------------------------------------------------ EditControlProperty
        #region ** property

        /// <summary>
        /// Gets the control which should be used to display value without concrete edit control.
        /// </summary>
        public ContentPresenter ContentControl
        {
            get => (ContentPresenter)GetValue(ContentControlProperty);
            set => SetValue(ContentControlProperty, value);
        }

        #endregion
        #region ** callbacks

        /// <summary>
        /// Handles what happens when the <see cref="ContentControl"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void OnContentControlPropertyChanged(ContentPresenter oldValue, ContentPresenter newValue)
        {
            OnContentControlChanged(oldValue);
        }

        private void OnContentControlChanged(ContentPresenter oldValue)
        {
            // if own ContentTemplate is set, pass it on to ContentControl and keep it bound.
            if (ContentControl != null && ContentTemplate != null)
            {
                // The current template is copied first so the presenter has it straight away. The
                // binding then keeps later ContentTemplate changes flowing to the presenter.
                ContentControl.ContentTemplate = ContentTemplate;
                this.Bind(ContentTemplateProperty, ContentControl, nameof(ContentTemplate));
            }
        }
        #endregion
        // ------------------------------------------------------------ContentControlProperty
        #region ** property

        /// <summary>
        /// Gets or sets the <see cref="System.ComponentModel.TypeConverter"/> 
        /// that specifies the logic used to convert values when switching between controls.
        /// </summary>
        public System.ComponentModel.TypeConverter ContentConverter
        {
            get => (TypeConverter)GetValue(ContentConverterProperty);
            set => SetValue(ContentConverterProperty, value);
        }

        #endregion
        #region ** callbacks

        /// <summary>
        /// Handles what happens when the <see cref="ContentConverter"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private void OnContentConverterPropertyChanged(System.ComponentModel.TypeConverter oldValue, System.ComponentModel.TypeConverter newValue)
        {
        }

        #endregion
        // ------------------------------------------------------------ContentConverterProperty
        // ------------------------------------------------------------IsMouseOverProperty
        #region ** callbacks

        private void OnIsMouseOverPropertyChanged(bool oldValue, bool newValue)
        {
            // update visual state with new information about user input
            ChangeVisualStateCommon(true);
        }

        #endregion
        // ------------------------------------------------------------ IsMouseOver
        #region ** property

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="C1EditableContentControl"/> has focus.
        /// </summary>
        public bool IsFocused
        {
            get => (bool)GetValue(IsFocusedProperty);
            set => SetValue(IsFocusedProperty, value);
        }

        #endregion
        #region ** callbacks

        /// <summary>
        /// Focus changes made through GotFocus and LostFocus update the common visual state with
        /// transitions.
        /// </summary>
        private void OnIsFocusedPropertyChanged(bool oldValue, bool newValue)
        {
            // update visual state with new information about user input
            ChangeVisualStateCommon(true);
        }

        #endregion
        // ------------------------------------------------------------ IsFocusedProperty
        #region ** property 

        /// <summary>
        /// Gets or sets the style that <see cref="C1ValidationDecorator"/> will get.
        /// </summary>
        /// <returns>The style to apply to the <see cref="C1ValidationDecorator"/>. The default is null.</returns>
        public Style ValidationDecoratorStyle
        {
            get => (Style)GetValue(ValidationDecoratorStyleProperty);
            set => SetValue(ValidationDecoratorStyleProperty, value);
        }

        #endregion
        #region ** callbacks

        private void OnValidationDecoratorStylePropertyChanged(Style oldValue, Style newValue)
        {
        }

        #endregion
        // ------------------------------------------------------------ ValidationDecorator

        #region internal events

        private void C1Control_LostFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = false;
        }

        private void C1Control_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes the <see cref="C1EditableContentControl"/> class.
        /// </summary>
        static C1EditableContentControl()
        {
            // Makes the control look up its default style under this base type's key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1EditableContentControl), new FrameworkPropertyMetadata(typeof(C1EditableContentControl)));
            InitializeStatic();
        }

        private static void InitializeStatic()
        {
            // IsTabStop defaults to false for the outer control. This avoids the tab being moved to an intermediate
            // control which doesn't really go anywhere.
            IsTabStopProperty.OverrideMetadata(typeof(C1EditableContentControl), new FrameworkPropertyMetadata(false));

            // enabled by default.
            IsEnabledProperty.OverrideMetadata(typeof(C1EditableContentControl), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1EditableContentControl"/> class.
        /// </summary>
        public C1EditableContentControl()
        {
            LicenseHelper.Validate(typeof(C1EditableContentControl), this);

            // On load the state is applied without transitions, so the first appearance does not
            // animate.
            Loaded += (a, c) => ChangeVisualStateCommon(false);
            // Enable changes move to or from the Disabled state with transitions.
            IsEnabledChanged += (s, a) => ChangeVisualStateCommon(true);
            GotFocus += C1Control_GotFocus;
            LostFocus += C1Control_LostFocus;

            // Event wiring here runs after the focus handlers above. On GotFocus, IsFocused is
            // therefore set before OnGotFocus starts edit mode.
            InitializeModel();
        }

        #endregion

        private void InitializeModel()
        {
            UpdateVisualState();
            // These subscriptions are never removed, because the control subscribes to its own
            // events.
            GotFocus += OnGotFocus;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            KeyDown += OnKeyDown;
            // On an enable change, the visual state and the editor/presenter visibility are both
            // refreshed.
            IsEnabledChanged += C1EditableContentControl_IsEnabledChanged;
        }

        #region ** overrides

        internal bool _isLoaded;
        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:FrameworkElement.ApplyTemplate" />.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
            }
            string errorMessage = string.Empty;
            base.OnApplyTemplate(); 
            // _isLoaded becomes true only once the base template has been applied.
            _isLoaded = true;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _isLoaded = false;
                if (Template == null)
                {
                    // In designer, Template will be null and OnApplyTemplate will receive null and string.Empty by default so don't throw exception here
                    return;
                }

                if (this.IsDesignTime())
                {
                    // Don't throw any exceptions in design time
                    return;
                }
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1EditableContentControl.\nDetails: {0}", errorMessage));
            }
            else
            {
                // After a new template is applied, the visual state is set without transitions,
                // since the template's elements are fresh.
                ChangeVisualStateCommon(false);
            }
        }

        /// <summary>
        /// Invoked when the value of any dependency property changes.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty)
            {
                // IsMouseOver has no changed callback of its own here, so its changes are caught
                // in OnPropertyChanged to refresh the visual state.
                OnIsMouseOverPropertyChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        #endregion
    }
}

namespace C1.WPF.Input
{
    /// <summary>
    /// How a drop-down is resized to its content.
    /// </summary>
    public enum AutoSizeMode
    {
        /// <summary>The drop-down grows and shrinks with its content.</summary>
        GrowAndShrink,
        /// <summary>The drop-down grows with its content but does not shrink.</summary>
        GrowOnly,
        /// <summary>The drop-down grows only in width.</summary>
        GrowHorizontally,
    }

    /// <summary>
    /// Where a drop-down opens relative to its control.
    /// </summary>
    public enum DropDownDirection
    {
        /// <summary>Below, or above when there is no room below.</summary>
        BelowOrAbove,
        /// <summary>Above, or below when there is no room above.</summary>
        AboveOrBelow,
        /// <summary>Always below.</summary>
        ForceBelow,
        /// <summary>Always above.</summary>
        ForceAbove,
    }

    /// <summary>
    /// When a text box selects its whole text on getting focus.
    /// </summary>
    public enum SelectOnFocusCondition
    {
        /// <summary>Never.</summary>
        Never,
        /// <summary>Only when the selection is the default one.</summary>
        OnDefaultSelection,
        /// <summary>Always.</summary>
        Always,
    }

    /// <summary>
    /// How C1TagEditor shows its tags.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>As tags.</summary>
        Tag,
        /// <summary>As plain text.</summary>
        Text,
    }

    /// <summary>
    /// The validation state of a control.
    /// </summary>
    public enum ValidationState
    {
        /// <summary>The value is valid.</summary>
        Valid,
        /// <summary>The value is invalid and the control has focus.</summary>
        InvalidFocused,
        /// <summary>The value is invalid and the control has no focus.</summary>
        InvalidUnfocused,
    }

    /// <summary>
    /// When C1NumericBox checks its value against its range.
    /// </summary>
    public enum RangeValidationMode
    {
        /// <summary>When the control loses focus.</summary>
        OnLostFocus,
        /// <summary>At every change.</summary>
        Always,
    }

    /// <summary>
    /// What the text of a masked text box includes besides the typed characters.
    /// </summary>
    public enum MaskFormat
    {
        /// <summary>Neither the prompt characters nor the literals.</summary>
        ExcludePromptAndLiterals = 0,
        /// <summary>The prompt characters of unfilled positions, but not the literals.</summary>
        IncludePromptOnly = 1,
        /// <summary>The literals, but not the prompt characters.</summary>
        IncludeLiterals = 2,
        /// <summary>Both the prompt characters and the literals.</summary>
        IncludePromptAndLiterals = 3,
    }

    /// <summary>
    /// The names of the validation visual states.
    /// </summary>
    internal static class VisualStateMetadata
    {
        public const string GroupValidationStatesStates = "ValidationStatesStates";
        public const string StateValid = "Valid";
        public const string StateInvalidFocused = "InvalidFocused";
        public const string StateInvalidUnfocused = "InvalidUnfocused";
    }
}

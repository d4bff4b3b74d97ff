using System;

namespace C1.WPF.Core
{
    /// <summary>
    /// How a border is drawn relative to the bounds of its element.
    /// </summary>
    public enum BorderAlignment
    {
        /// <summary>The border is drawn inside the bounds.</summary>
        Inner,
        /// <summary>The border is centred on the bounds.</summary>
        Center,
        /// <summary>The border is drawn outside the bounds.</summary>
        Outer,
    }

    /// <summary>
    /// How C1BrushBuilder carries the design brush's colours over to the input colour.
    /// </summary>
    public enum BrushBuilderExtrapolationMethod
    {
        /// <summary>Colours are taken as they are.</summary>
        Absolute,
    }

    /// <summary>
    /// The effect of a drag and drop operation.
    /// </summary>
    public enum DragDropEffect
    {
        /// <summary>No drop; a source registered with it is unregistered.</summary>
        None,
        /// <summary>The data is copied to the target.</summary>
        Copy,
        /// <summary>The data is moved to the target.</summary>
        Move,
    }

    /// <summary>
    /// The kind of pointer that produced an input event.
    /// </summary>
    public enum C1PointerDeviceType
    {
        /// <summary>A mouse.</summary>
        Mouse,
        /// <summary>A finger on a touch screen.</summary>
        Touch,
        /// <summary>A stylus.</summary>
        Pen,
    }

    /// <summary>
    /// Whether a scroll viewer can be zoomed.
    /// </summary>
    public enum ZoomMode
    {
        /// <summary>Zooming is enabled.</summary>
        Enabled,
        /// <summary>Zooming is disabled.</summary>
        Disabled,
    }

    /// <summary>
    /// Where C1WrapPanel breaks the line around an element.
    /// </summary>
    public enum BreakLine
    {
        /// <summary>No forced break.</summary>
        none = 0,
        /// <summary>The line breaks before the element.</summary>
        Before,
        /// <summary>The line breaks after the element.</summary>
        After,
        /// <summary>The line breaks before and after the element.</summary>
        AfterAndBefore,
    }

    internal enum DeviceType
    {
        Desktop,
    }

    internal enum DeviceOrientation
    {
        Landscape,
    }

    /// <summary>
    /// The main direction of a drag, found when it starts.
    /// </summary>
    internal enum C1DragDirection
    {
        Horizontal,
        Vertical,
    }

    internal enum HighLightMode
    {
        HighLightAll,
        HighLightFirst,
        HighLightLast,
    }

    internal enum LineBreakModeEx
    {
        WordWrap,
        TailTruncation,
    }

    internal enum C1SelectionMode
    {
        Single,
        Multiple,
        Extended,
    }

    /// <summary>
    /// The gestures and inputs a C1DragHelper recognises.
    /// </summary>
    [Flags]
    public enum C1DragHelperMode
    {
        /// <summary>The drag moves along X. With neither TranslateX nor TranslateY set, it moves along both.</summary>
        TranslateX = 1,
        /// <summary>The drag moves along Y.</summary>
        TranslateY = 2,
        /// <summary>A drag that starts mostly horizontal stays on the X axis.</summary>
        TranslateRailX = 4,
        /// <summary>A drag that starts mostly vertical stays on the Y axis.</summary>
        TranslateRailY = 8,
        /// <summary>The drag glides on after the pointer is released.</summary>
        Inertia = 16,
        /// <summary>The drag moves freely along both axes.</summary>
        DoAny = TranslateX | TranslateY,
        /// <summary>Only touch input starts a drag.</summary>
        TouchOnly = 32,
        /// <summary>The helper listens to the tunnelling (preview) input events, before the element's children handle them.</summary>
        RawSource = 64,
        /// <summary>With no threshold given, the drag starts at the first move.</summary>
        DirectEvents = 128,
    }
}

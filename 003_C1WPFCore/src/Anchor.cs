namespace C1.WPF.Core
{
    /// <summary>
    /// A point of an element's bounds that another element is aligned to.
    /// </summary>
    public enum Anchor
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center,
    }
}

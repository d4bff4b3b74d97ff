namespace C1.WPF.Core
{
    /// <summary>
    /// Marks the library's controls as dependency objects.
    /// </summary>
    public interface IDependencyObject
    {
    }
}

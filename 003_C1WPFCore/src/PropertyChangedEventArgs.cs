using System;

namespace C1.WPF.Core
{
    /// <summary>
    /// Carries the old and the new value of a changed property.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Gets or sets the value before the change.
        /// </summary>
        public T OldValue { get; set; }

        /// <summary>
        /// Gets or sets the value after the change.
        /// </summary>
        public T NewValue { get; set; }
    }
}

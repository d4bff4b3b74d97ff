namespace C1.WPF.Core
{
    using System;

    /// <summary>
    /// Event arguments that carry the source of the event.
    /// </summary>
    public class SourcedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the source of the event.
        /// </summary>
        public object Source { get; set; }
    }
}

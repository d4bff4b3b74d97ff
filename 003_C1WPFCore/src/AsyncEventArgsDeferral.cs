using System;

namespace C1.WPF.Core
{
    /// <summary>
    /// Allows events to asynchronously wait for a completion handler.
    /// </summary>
    public sealed class AsyncEventArgsDeferral
    {
        /// <summary>
        /// Occurs when the deferral is completed.
        /// </summary>
        internal event EventHandler Completed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncEventArgsDeferral"/> class.
        /// </summary>
        internal AsyncEventArgsDeferral()
        {
        }

        /// <summary>
        /// Complete the deferral on an asynchronous event.
        /// </summary>
        public void Complete()
        {
            // Completing with no subscriber does nothing. Every call raises Completed again,
            // synchronously on the calling thread.
            if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }
    }
}

using System;
using System.Windows.Input;

namespace C1.WPF.Input
{
    /// <summary>
    /// Provides arguments for CalcEditor events.
    /// </summary>
    public class TextEditedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the key that will be added to the existing text on Keydown
        /// </summary>
        public Key LastKey { get; set; }

        /// <summary>
        /// Gets or sets the updated text that will be shown after the keyboard key is pressed.
        /// </summary>
        public String CurrentText { get; set; }

        /// <summary>
        /// Gets or sets the index on which the cursor is placed.
        /// </summary>
        public int CurrentSelectionStart { get; set; }

        /// <summary>
        /// Gets or sets the text that will be shown after the keyboard key is pressed.
        /// </summary>
        public String NewText { get; set; }

        /// <summary>
        /// Gets or sets the index on which the cursor is placed.
        /// </summary>
        public int NewSelectionStart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the applied edit will be cancelled.
        /// The default value is <c>False</c>.
        /// </summary>
        public bool Cancel { get; set; }
    }
}

using System;

namespace C1.WPF.Input
{
    /// <summary>
    /// Represents the method that handles the MaskedTextChanged event.
    /// </summary>
    public delegate void MaskedTextChangedEventHandler(object sender, MaskedTextChangedEventArgs e);

    /// <summary>
    /// Provides data for the MaskedTextChanged event.
    /// </summary>
    public class MaskedTextChangedEventArgs : EventArgs
    {
        public MaskedTextChangedEventArgs(string newText, string previousText)
        {
            NewText = newText;
            PreviousText = previousText;
        }

        /// <summary>
        /// Gets the text after the change.
        /// </summary>
        public string NewText { get; }

        /// <summary>
        /// Gets the text before the change.
        /// </summary>
        public string PreviousText { get; }
    }

    /// <summary>
    /// Provides data for the TagEdited event.
    /// </summary>
    public class TagEditedEventArgs : EventArgs
    {
        public TagEditedEventArgs(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the edited text of the tag.
        /// </summary>
        public string Text { get; }
    }

    /// <summary>
    /// Provides data for the Editing event of C1TagEditor.
    /// </summary>
    public class TagEditorEditingEventArgs : EventArgs
    {
        public TagEditorEditingEventArgs(string text, int index)
        {
            Text = text;
            Index = index;
        }

        /// <summary>
        /// Gets the text being edited.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets the position of the tag being edited.
        /// </summary>
        public int Index { get; }
    }
}

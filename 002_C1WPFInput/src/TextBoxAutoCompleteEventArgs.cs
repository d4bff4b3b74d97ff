using C1.WPF.Core;

#if (WPF || MAUI || WINUI)
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;
#endif

namespace C1.WPF.Input
{
    /// <summary>
    /// Provides information for the <see cref="C1TextBoxBase.AutoCompleteRequested"/> event.
    /// </summary>
    public class TextBoxAutoCompleteEventArgs : AsyncEventArgs
    {
        internal TextBoxAutoCompleteEventArgs(string? text)
        {
            Text = text;
        }

        /// <summary>
        /// Gets the <see cref="C1TextBoxBase"/> text to match to.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// Gets or sets the auto-complete text.
        /// </summary>
        [NotNull]
        public string? AutoComplete { get; set; }
    }
}

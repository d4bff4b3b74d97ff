namespace C1.WPF.Input
{
    /// <summary>
    /// A text box with a placeholder; the base of C1AutoCompleteTextBox.
    /// </summary>
    public class C1TextBox : C1TextBoxBase
    {
    }
}

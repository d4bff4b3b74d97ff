namespace C1.WPF.Input.Resources
{
    /// <summary>
    /// The texts of the input controls.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The placeholder of C1FilePicker.
        /// </summary>
        public static string SelectAFile => "Select a file";

        /// <summary>
        /// The message when C1TagEditor's separator is set to an empty string.
        /// </summary>
        public static string Separator_ArgumentException => "The separator cannot be an empty string.";
    }
}

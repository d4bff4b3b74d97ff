using System;
using System.Diagnostics;
using GrapeCity.Common.Resources;

namespace GrapeCity.Common
{
    /// <summary>
    /// Tells the user that a product is not licensed; subclasses choose how.
    /// </summary>
    internal abstract class GcNetFxLicenseProvider<T>
        where T : Product, new()
    {
        internal const string ActivationUri = "http://www.vendor-site.example/support/portal/";

        /// <summary>
        /// Shows the licence dialog for licenseData's product and state.
        /// </summary>
        internal void ShowLicenseDialog(ILicenseData<T> licenseData, object instance)
        {
            ShowLicenseDialogCore(new T(), licenseData.State, licenseData, instance);
        }

        /// <summary>
        /// Without a window to show, the dialog's text goes to the trace output.
        /// </summary>
        protected virtual void ShowLicenseDialogCore(T product, ActivationState state, ILicenseData<T> licenseData, object instance)
        {
            var contents = BuildDialogContents(product, state, licenseData);
            Trace.TraceWarning(contents.Item1 + ": " + contents.Item3);
        }

        /// <summary>
        /// Gives the caption, the kind and the message of the dialog, the message being its header
        /// and body text.
        /// </summary>
        protected Tuple<string, LicenseDialogKind, string> BuildDialogContents(T product, ActivationState state, ILicenseData<T> licenseData)
        {
            int daysLeft = licenseData.GetLeftDays();
            string header = LicenseResource.GetDialogHeaderText(product, licenseData.IsRuntime, state, daysLeft);
            string body = LicenseResource.GetDialogBodyText(product, licenseData.IsRuntime, state, daysLeft, out _);
            return Tuple.Create(LicenseResource.GetDialogTitle(), LicenseResource.GetDialogKind(state), header + Environment.NewLine + Environment.NewLine + body);
        }

        /// <summary>
        /// Opens the licence activation page in the browser; a failed launch is ignored.
        /// </summary>
        internal static void RunActivateTool()
        {
            try
            {
                Process.Start(new ProcessStartInfo(ActivationUri) { UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}

/*
 * Presents a license notice in WPF: a plain message box in a browser-hosted application, otherwise
 * a WpfLicenseDialog. Runtime licenses and license compilation show the dialog modally at once. In
 * all other cases, ShowDialog is queued on the current dispatcher at Render priority, so it runs
 * after the current call returns. Subclasses supply ShowAboutBox, which the dialog's About button
 * invokes.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using GrapeCity.Common.Resources;
using Threading = System.Windows.Threading;

namespace GrapeCity.Common
{
    internal abstract class WPFLicenseProvider<T> : GcNetFxLicenseProvider<T> where T : Product, new()
    {
        protected abstract void ShowAboutBox();

        protected override void ShowLicenseDialogCore(T product, ActivationState state, ILicenseData<T> licenseData, object instance)
        {
            if (BrowserInteropHelper.IsBrowserHosted)
            {
                this.ShowMessageBox(product, state, licenseData);
            }
            else
            {
                WpfLicenseDialog<T> dialog = new WpfLicenseDialog<T>(product, licenseData, this.ShowAboutBox);
                if (licenseData.IsRuntime || IsLicenseCompiling())
                {
                    dialog.ShowDialog();
                }
                else
                {
                    Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() => { dialog.ShowDialog(); }),
                        Threading.DispatcherPriority.Render);
                }
            }
        }

        /// <summary>
        /// Returns true only when the entry assembly's full name starts with "lc" and ends with the
        /// given public key token text, both compared case-insensitively.
        /// </summary>
        private static bool IsLicenseCompiling()
        {
            Assembly exe = Assembly.GetEntryAssembly();
            if (exe != null)
            {
                string fullName = exe.FullName;
                if (fullName != null
                    && fullName.StartsWith("lc", StringComparison.OrdinalIgnoreCase)
                    && fullName.EndsWith("PublicKeyToken=b03f5f7f11d50a3a", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private void ShowMessageBox(T product, ActivationState state, ILicenseData<T> licenseData)
        {
            // Item1 becomes the caption, Item2 the dialog kind and Item3 the message text; Info or
            // any other kind maps to the information icon.
            var dialogContents = BuildDialogContents(product, state, licenseData);

            MessageBoxImage messageBoxIcon;
            switch (dialogContents.Item2)
            {
                case LicenseDialogKind.Warning:
                    messageBoxIcon = MessageBoxImage.Warning;
                    break;
                case LicenseDialogKind.Error:
                    messageBoxIcon = MessageBoxImage.Error;
                    break;
                default:
                    messageBoxIcon = MessageBoxImage.Information;
                    break;
            }

            MessageBox.Show(dialogContents.Item3, dialogContents.Item1, MessageBoxButton.OK, messageBoxIcon);
        }
    }
}

/*
 * Builds the standard license window for product T from the license's state, remaining days and
 * runtime flag, taking header colors and texts from LicenseResource. The constructor sets the
 * window chrome and calls CreateContent, which fills a LicenseInfoPanel and wires its links and
 * buttons to the handlers below. For a non-runtime license, the panel offers an activation link,
 * an optional web link and an optional About button. For a runtime license, it hides these and
 * shows license details instead. The About button invokes the delegate passed to the constructor,
 * and the activation link calls GcNetFxLicenseProvider.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Common.Resources;

namespace GrapeCity.Common
{
    internal class WpfLicenseDialog<T> : Window
        where T : Product, new()
    {
        private T _product;
        private ILicenseData<T> _license;
        /// <summary>
        /// May be null; then the About button stays hidden and ShowAboutBox does nothing.
        /// </summary>
        private Action _showAboutBox;

        public WpfLicenseDialog(T product, ILicenseData<T> license, Action showAboutBox)
        {
            _product = product;
            _license = license;
            _showAboutBox = showAboutBox;

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = GrapeCity.Common.Resources.LicenseResource.GrapeCityIcon;
            bmp.EndInit();
            this.Icon = bmp;

            this.Title = GrapeCity.Common.Resources.LicenseResource.GetDialogTitle();
            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.SnapsToDevicePixels = true;
            this.Content = CreateContent();
        }

        private LicenseInfoPanel CreateContent()
        {
            T product = _product;
            bool runtime = _license.IsRuntime;
            ActivationState state = _license.State;
            // The remaining days are read once and passed to both the header and body text
            // lookups.
            int daysLeft = _license.GetLeftDays();

            // create controls
            LicenseInfoPanel panel = new LicenseInfoPanel();

            // The kind depends on the state alone; Warning and Error both use an orange header
            // with black text and differ only in the icon.
            LicenseDialogKind kind = LicenseResource.GetDialogKind(state);

            BitmapDecoder iconDecoder;
            Brush headerBackground, headerText;
            switch (kind)
            {
                case LicenseDialogKind.Info:
                    iconDecoder = BitmapDecoder.Create(Common.Resources.LicenseResource.InfoIcon, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    headerBackground = Brushes.Green;
                    headerText = Brushes.White;
                    break;
                case LicenseDialogKind.Warning:
                    iconDecoder = BitmapDecoder.Create(Common.Resources.LicenseResource.WarningIcon, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    headerBackground = Brushes.Orange;
                    headerText = Brushes.Black;
                    break;
                case LicenseDialogKind.Error:
                    iconDecoder = BitmapDecoder.Create(Common.Resources.LicenseResource.ErrorIcon, BitmapCreateOptions.None, BitmapCacheOption.Default);
                    headerBackground = Brushes.Orange;
                    headerText = Brushes.Black;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            panel.headerIcon.Source = iconDecoder.Frames[0];
            panel.headerPanel.Background = headerBackground;
            panel.headerText.Foreground = headerText;
            panel.headerText.Text = Common.Resources.LicenseResource.GetDialogHeaderText(product, runtime, state, daysLeft);
            panel.headerText.FontSize = SystemFonts.MessageFontSize + 2;

            LicenseDialogWebLinkTarget webLinkTarget;
            // Through its out parameter, GetDialogBodyText also picks which page the optional web
            // link below targets.
            panel.bodyText.Text = Common.Resources.LicenseResource.GetDialogBodyText(product, runtime, state, daysLeft, out webLinkTarget);

            // A non-runtime license gets the activation link, web link and About button, with the
            // detail block hidden.
            if (!runtime)
            {
                panel.bodyDetailHeader.Visibility = Visibility.Collapsed;
                panel.bodyDetail.Visibility = Visibility.Collapsed;

                panel.bodyActivateLinkBlock.Visibility = Visibility.Visible;
                panel.bodyActivateLinkText.Text = Common.Resources.LicenseResource.GetDialogActivateLinkText();
                panel.bodyActivateLink.Click += RunActivateTool;

                // Unlicensed and invalid states hide the web link; every other state shows it,
                // with text and address chosen by webLinkTarget.
                switch (state)
                {
                    case ActivationState.UnlicensedVersion:
                    case ActivationState.InvalidLicense:
                        panel.bodyWebLinkBlock.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        panel.bodyWebLinkBlock.Visibility = Visibility.Visible;
                        panel.bodyWebLinkText.Text = Common.Resources.LicenseResource.GetDialogWebLinkText(webLinkTarget);
                        panel.bodyWebLink.Click += bodyWebLink_Click;
                        switch (webLinkTarget)
                        {
                            // The FAQ and activation targets open the same support address.
                            case LicenseDialogWebLinkTarget.GotoWebFAQ:
                                panel.bodyWebLink.NavigateUri = new Uri("http://www.vendor-site.example/support/portal/");
                                break;
                            case LicenseDialogWebLinkTarget.GotoWebActivation:
                                panel.bodyWebLink.NavigateUri = new Uri("http://www.vendor-site.example/support/portal/");
                                break;
                            case LicenseDialogWebLinkTarget.GotoWebShop:
                                panel.bodyWebLink.NavigateUri = new Uri("http://www.vendor-site.example/components/pricing");
                                break;
                        }
                        break;
                }

                panel.aboutButton.Content = CreateAccessText(Common.Resources.LicenseResource.GetDialogAboutButtonText('_'));
                // The About handler is attached only when a delegate was supplied, so the button
                // never appears without an action behind it.
                if (_showAboutBox == null)
                {
                    panel.aboutButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    panel.aboutButton.Visibility = Visibility.Visible;
                    panel.aboutButton.Click += ShowAboutBox;
                }
            }
            else
            {
                // A runtime license hides the links and the About button and lists the license's
                // base date, machine name and serial key in the detail block.
                panel.bodyLinkPanel.Visibility = Visibility.Collapsed;
                panel.aboutButton.Visibility = Visibility.Collapsed;

                panel.bodyWebLinkBlock.Visibility = Visibility.Collapsed;
                panel.bodyDetailHeader.Visibility = Visibility.Visible;
                panel.bodyDetailHeader.Text = Common.Resources.LicenseResource.GetDialogDetailHeaderText();
                panel.bodyDetail.Visibility = Visibility.Visible;
                panel.bodyDetail.Text = Common.Resources.LicenseResource.GetDialogDetailInfo(product, runtime, state, _license.BaseDate, _license.MachineName, _license.SerialKey);
            }

            panel.okButton.Content = CreateAccessText(Common.Resources.LicenseResource.GetDialogOKButtonText());

            return panel;
        }

        private void bodyWebLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute must be true for Process.Start to open an address in the default
                // browser on .NET Core, where it defaults to false; any failure is swallowed so
                // the dialog stays usable.
                Process.Start(new ProcessStartInfo((e.Source as Hyperlink).NavigateUri.ToString()) { UseShellExecute = true });
            }
            catch
            {
                // If failed to lauch webpage, nothing to do.
            }
        }

        private static AccessText CreateAccessText(string content)
        {
            return new AccessText() { Text = content };
        }

        void RunActivateTool(object sender, RoutedEventArgs e)
        {
            // The activation tool is started through a static call, so no dialog state is
            // involved.
            GcNetFxLicenseProvider<T>.RunActivateTool();
        }

        void ShowAboutBox(object sender, RoutedEventArgs e)
        {
            if (_showAboutBox != null)
            {
                _showAboutBox();
            }
        }
    }
}

/*
 * Shows a modal window telling the user how long a beta build of a product still runs, or that it
 * has run out, based on a day count passed in by the caller. The constructor stores the product,
 * license data and day count and sets the window chrome. It then calls CreateContent, which reads
 * those fields to fill a LicenseInfoPanel. The day count alone picks the header icon, colors,
 * state and body text, while the license data supplies the runtime flag and the detail lines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Common.Resources;

namespace GrapeCity.Common
{
    internal class C1BetaLicenseDialog<T> : Window
        where T : Product, new()
    {
        /// <summary>
        /// All three fields are set once in the constructor and must be assigned before
        /// CreateContent runs, because it reads them.
        /// </summary>
        private T _product;
        private ILicenseData<T> _license;
        private int _daysLeft;

        public C1BetaLicenseDialog(T product, ILicenseData<T> license, int daysLeft)
        {
            _product = product;
            _license = license;
            _daysLeft = daysLeft;

            // BitmapImage properties such as StreamSource can only be set between BeginInit and
            // EndInit.
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = Common.Resources.LicenseResource.GrapeCityIcon;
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
            // Zero or negative days maps to ExpiredLicense and any positive count to
            // TrialVersionExpired; this state only feeds the resource text lookups below.
            ActivationState state = _daysLeft <= 0 ? ActivationState.ExpiredLicense : ActivationState.TrialVersionExpired;

            // create controls
            LicenseInfoPanel panel = new LicenseInfoPanel();

            // For example, 10 days gives Info (green header, white text), 3 days gives Warning,
            // and 0 or -2 gives Error; Warning and Error share orange and black and differ only in
            // the icon.
            LicenseDialogKind kind = _daysLeft > 0 ? (_daysLeft > 5 ? LicenseDialogKind.Info : LicenseDialogKind.Warning) : LicenseDialogKind.Error ;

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

            // Only the first frame of the decoded icon is shown.
            panel.headerIcon.Source = iconDecoder.Frames[0];
            panel.headerPanel.Background = headerBackground;
            panel.headerText.Foreground = headerText;
            panel.headerText.Text = GrapeCity.Common.Resources.LicenseResource.GetDialogHeaderText(product, runtime, state, _daysLeft);
            // The header text is two units larger than the system message font.
            panel.headerText.FontSize = SystemFonts.MessageFontSize + 2;

            if (_daysLeft > 0)
            {
                // The expiry date is today plus the remaining days, so with 7 days left the text
                // names the date one week ahead, in the current culture's long date format.
                panel.bodyText.Text =
"This assembly is currently in BETA testing and will expire\r\non " + DateTime.Today.AddDays(_daysLeft).ToLongDateString() + ".";
            }
            else
            {
                panel.bodyText.Text =
"The BETA test period for this assembly has ended.\r\nTo continue using this product, please visit our website or contact us to obtain the latest version.";
            }

            // Both branches hide the link panel, About button and web link, so the dialog offers
            // only the detail block and the OK button.
            panel.bodyLinkPanel.Visibility = Visibility.Collapsed;
            panel.aboutButton.Visibility = Visibility.Collapsed;
            panel.bodyWebLinkBlock.Visibility = Visibility.Collapsed;
            panel.bodyDetailHeader.Visibility = Visibility.Visible;
            panel.bodyDetailHeader.Text = GrapeCity.Common.Resources.LicenseResource.GetDialogDetailHeaderText();
            panel.bodyDetail.Visibility = Visibility.Visible;
            panel.bodyDetail.Text = GrapeCity.Common.Resources.LicenseResource.GetDialogDetailInfo(product, runtime, state, _license.BaseDate, _license.MachineName, _license.SerialKey);

            // Wrapping the OK text in AccessText lets an underscore in it mark an access key.
            panel.okButton.Content = CreateAccessText(GrapeCity.Common.Resources.LicenseResource.GetDialogOKButtonText());

            return panel;
        }

        private static AccessText CreateAccessText(string content)
        {
            return new AccessText() { Text = content };
        }

    }
}

/*
 * Holds the license dialog layout and raises Close when OK is clicked; SkipToThemeNow makes the
 * panel ignore application-level styles and use theme styles instead.
 */
using System;
using System.Windows;
using GrapeCity.Common.Resources;
using System.Windows.Controls;

namespace GrapeCity.Common
{
    internal partial class LicenseInfoPanel : UserControl
    {
        public LicenseInfoPanel()
        {
            this.InheritanceBehavior = InheritanceBehavior.SkipToThemeNow;
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        public event EventHandler Close;
    }
}

/*
 * Checks that the licence state found for a product leads to the expected dialog kind, texts, icon
 * and web link from LicenseResource.
 */
using System;
using C1.Util.Licensing;
using GrapeCity.Common;
using GrapeCity.Common.Resources;
using Xunit;

namespace WpfAppComboTest.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WithoutALicenseResourceTheProductIsUnlicensedAndWarned()
        {
            // With no licence resource present, the run-time licence for CoreProduct is expected
            // to be unlicensed and to have no serial key.
            var license = GcLicenseManager<CoreProduct>.RunTimeLicense;

            Assert.Equal(ActivationState.UnlicensedVersion, license.State);
            Assert.True(license.IsRuntime);
            Assert.Null(license.SerialKey);
            Assert.Equal(LicenseDialogKind.Warning, LicenseResource.GetDialogKind(license.State));
            Assert.Contains("unlicensed", LicenseResource.GetDialogHeaderText(new CoreProduct(), true, license.State, 0));
            Assert.NotEmpty(LicenseResource.GetDialogBodyText(new CoreProduct(), true, license.State, 0, out _));
            Assert.NotNull(LicenseResource.WarningIcon);
        }

        [Fact]
        public void ASerialKeyThatCannotBeVerifiedIsNotALicense()
        {
            // A serial key that fails verification gives InvalidLicense rather than an unlicensed
            // state. The body text then points the link at web activation.
            var license = new LicenseData<InputProduct>("0123-4567;89AB", true, new DateTime(2026, 1, 1));

            Assert.Equal(ActivationState.InvalidLicense, license.State);
            Assert.Equal(LicenseDialogKind.Error, LicenseResource.GetDialogKind(license.State));
            LicenseResource.GetDialogBodyText(new InputProduct(), false, license.State, 0, out var target);
            Assert.Equal(LicenseDialogWebLinkTarget.GotoWebActivation, target);
        }
    }
}

using System;

namespace GrapeCity.Common
{
    /// <summary>
    /// A licensed product; its Guid picks its line in a licence file.
    /// </summary>
    internal abstract class Product
    {
        public abstract Guid Guid { get; }

        /// <summary>
        /// Whether a licence found in an assembly other than the application's own counts.
        /// </summary>
        public virtual bool AllowLicenseInLibrary => false;
    }

    internal enum ActivationState
    {
        UnlicensedVersion,
        InvalidLicense,
        ExpiredLicense,
        TrialVersionExpired,
    }

    internal enum LicenseDialogKind
    {
        Info,
        Warning,
        Error,
    }

    internal enum LicenseDialogWebLinkTarget
    {
        GotoWebFAQ,
        GotoWebActivation,
        GotoWebShop,
    }
}

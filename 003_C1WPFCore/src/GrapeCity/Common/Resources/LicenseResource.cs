/*
 * Supplies the English texts, the dialog kind and the PNG icon streams for a licence dialog,
 * chosen from the activation state, whether the check runs at run time, and the trial days left.
 * The icon properties read embedded resources named after this class's namespace plus the property
 * name. The text methods are plain lookups. GetDialogBodyText also returns, through its out
 * parameter, which web link the dialog should offer, and GetDialogWebLinkText turns that target
 * into the link caption.
 */
using System;
using System.Globalization;
using System.IO;

namespace GrapeCity.Common.Resources
{
    /// <summary>
    /// The texts and icons of the licence dialogs.
    /// </summary>
    internal static class LicenseResource
    {
        /// <summary>
        /// Each access opens a new stream, so the caller owns it and should dispose it.
        /// </summary>
        public static Stream GrapeCityIcon => GetIcon(nameof(GrapeCityIcon));

        public static Stream InfoIcon => GetIcon(nameof(InfoIcon));

        public static Stream WarningIcon => GetIcon(nameof(WarningIcon));

        public static Stream ErrorIcon => GetIcon(nameof(ErrorIcon));

        private static Stream GetIcon(string name)
        {
            // The resource name is the namespace, a dot, the icon name and ".png", e.g.
            // GrapeCity.Common.Resources.InfoIcon.png. GetManifestResourceStream returns null when
            // no resource of that name is embedded.
            return typeof(LicenseResource).Assembly.GetManifestResourceStream(typeof(LicenseResource).Namespace + "." + name + ".png");
        }

        public static string GetDialogTitle()
        {
            return "License Information";
        }

        /// <summary>
        /// An unlicensed copy warns; an invalid or expired licence is an error.
        /// </summary>
        public static LicenseDialogKind GetDialogKind(ActivationState state)
        {
            // Every state other than UnlicensedVersion gives Error, including those handled by the
            // default branches below.
            return state == ActivationState.UnlicensedVersion ? LicenseDialogKind.Warning : LicenseDialogKind.Error;
        }

        public static string GetDialogHeaderText(Product product, bool runtime, ActivationState state, int daysLeft)
        {
            switch (state)
            {
                case ActivationState.UnlicensedVersion:
                    return "This is an unlicensed copy of the component.";
                case ActivationState.InvalidLicense:
                    return "The license of the component is not valid.";
                case ActivationState.ExpiredLicense:
                    return "The license of the component has expired.";
                // Any other state is treated as a trial. A daysLeft of 3 gives "...ends in 3
                // days.", while 0 or a negative count reports the trial as ended.
                default:
                    return daysLeft > 0
                        ? string.Format(CultureInfo.CurrentCulture, "The trial version of the component ends in {0} days.", daysLeft)
                        : "The trial period of the component has ended.";
            }
        }

        public static string GetDialogBodyText(Product product, bool runtime, ActivationState state, int daysLeft, out LicenseDialogWebLinkTarget webLinkTarget)
        {
            // The target is set before the switch so it is always assigned. Only InvalidLicense
            // points to web activation; every other state points to the shop.
            webLinkTarget = state == ActivationState.InvalidLicense ? LicenseDialogWebLinkTarget.GotoWebActivation : LicenseDialogWebLinkTarget.GotoWebShop;
            switch (state)
            {
                case ActivationState.UnlicensedVersion:
                    // At run time the text asks for a rebuild on a licensed machine; at design
                    // time it asks for activation.
                    return runtime
                        ? "The application was built without a license for the component. Rebuild it on a machine with an activated license."
                        : "Activate a license to use the component without this message.";
                case ActivationState.InvalidLicense:
                    return runtime
                        ? "The application was built with a license that cannot be verified. Rebuild it on a machine with an activated license."
                        : "The license on this machine cannot be verified. Activate the license again.";
                case ActivationState.ExpiredLicense:
                    return "Renew the license to go on using the component.";
                default:
                    return "Buy a license to go on using the component.";
            }
        }

        public static string GetDialogActivateLinkText()
        {
            return "Activate a license";
        }

        public static string GetDialogWebLinkText(LicenseDialogWebLinkTarget target)
        {
            switch (target)
            {
                case LicenseDialogWebLinkTarget.GotoWebFAQ:
                    return "Read the licensing questions and answers";
                case LicenseDialogWebLinkTarget.GotoWebActivation:
                    return "Activate a license online";
                default:
                    return "Buy a license";
            }
        }

        /// <summary>
        /// accessKeyMarker goes before the access key, as '_' does for AccessText.
        /// </summary>
        public static string GetDialogAboutButtonText(char accessKeyMarker)
        {
            // With '_' this gives "_About", which AccessText shows as About with A as the access
            // key.
            return accessKeyMarker + "About";
        }

        public static string GetDialogDetailHeaderText()
        {
            return "License details:";
        }

        public static string GetDialogDetailInfo(Product product, bool runtime, ActivationState state, DateTime baseDate, string machineName, string serialKey)
        {
            // A DateTime.MinValue date and a null or empty serial key both print as "-". The date
            // uses the current culture's short date pattern, and the lines are separated by '\n'.
            return string.Format(CultureInfo.CurrentCulture,
                "Product: {0}\nLicense: {1}\nState: {2}\nDate: {3}\nMachine: {4}\nSerial key: {5}",
                product.Guid, runtime ? "runtime" : "design time", state,
                baseDate == DateTime.MinValue ? "-" : baseDate.ToShortDateString(), machineName,
                string.IsNullOrEmpty(serialKey) ? "-" : serialKey);
        }

        public static string GetDialogOKButtonText()
        {
            // The leading '_' makes O the access key, the same marker convention as the About
            // button.
            return "_OK";
        }
    }
}

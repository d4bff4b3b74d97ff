using System;
using System.Globalization;

namespace C1.WPF.Core
{
    internal static class ApplyTemplateHelper
    {
        /// <summary>
        /// Appends a line to errors when a required part is missing, or when a part is present but
        /// is not of the expected type; an optional missing part is no error.
        /// </summary>
        /// <param name="type">The type the part must have.</param>
        /// <param name="kind">What is looked up, such as "template part" or "resource".</param>
        /// <param name="name">The part's name.</param>
        /// <param name="value">The part found, or null.</param>
        /// <param name="required">Whether the part must be present.</param>
        /// <param name="errors">The error text, added to.</param>
        public static void VerifyTemplateChild(Type type, string kind, string name, object value, bool required, ref string errors)
        {
            string error = null;
            if (value == null)
            {
                if (required)
                    error = string.Format(CultureInfo.InvariantCulture, "Missing required {0} '{1}'.", kind, name);
            }
            else if (!type.IsInstanceOfType(value))
            {
                error = string.Format(CultureInfo.InvariantCulture, "The {0} '{1}' must be of type {2}, not {3}.", kind, name, type.Name, value.GetType().Name);
            }
            if (error != null)
                errors = string.IsNullOrEmpty(errors) ? error : errors + "\n" + error;
        }
    }
}

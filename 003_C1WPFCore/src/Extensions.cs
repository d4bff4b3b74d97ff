/*
 * Builds an absolute URI from a string. http and https addresses are used as given. Anything else
 * is resolved against the folder of the browser-hosted page's source, or of the entry assembly's
 * file when the app is not browser-hosted.
 */
using System;
using System.Windows.Interop;

namespace C1.WPF.Core
{
    [SmartAssembly.Attributes.DoNotObfuscateType]
    public static class Extensions
    {
        public static Uri GetAbsoluteUri(string uriString)
        {
            if (!uriString.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !uriString.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                if (uriString.StartsWith("/"))
                {
                    uriString = uriString.Substring(1);
                }
                Uri uri;
                if (BrowserInteropHelper.IsBrowserHosted)
                {
                    uri = BrowserInteropHelper.Source;
                }
                else
                {
                    uri = new Uri(System.Reflection.Assembly.GetEntryAssembly().Location);
                }
                string left = uri.AbsoluteUri.Split('#')[0];
                int lastIndex = left.LastIndexOf('/');
                uriString = left.Substring(0, lastIndex + 1) + uriString;
            }
            return new Uri(uriString, UriKind.Absolute);
        }
    }
}

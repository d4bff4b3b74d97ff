/*
 * Turns a camel-case identifier into space-separated words and lowers the first letter of a
 * Pascal-case name.
 */
using System;
using System.Text;

namespace C1.WPF.Core
{
    static class StringEx
    {
        public static string SplitCamel(this string s, bool capitalizeFirst = true)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(s))
            {
                bool prevLower = false;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    // A space goes in only at a lowercase-to-uppercase step: "firstName" becomes
                    // "First Name", while "HTMLParser" stays whole because no lowercase letter
                    // comes before P; null or whitespace input gives "".
                    if (char.IsUpper(c) && prevLower)
                    {
                        sb.Append(' ');
                    }
                    prevLower = char.IsLower(c);
                    // The builder is empty only before the first character, so only that character
                    // is raised.
                    if (capitalizeFirst && sb.Length == 0)
                    {
                        c = char.ToUpper(c);
                    }
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string ToCamel(this string s)
        {
            // Null or whitespace input comes back unchanged, and only the first character is
            // lowered, so "ABC" becomes "aBC".
            if (string.IsNullOrWhiteSpace(s) || !char.IsUpper(s[0]))
            {
                return s;
            }
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }
    }
}

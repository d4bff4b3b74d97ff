/*
 * Composite-format regex patterns with a {0} slot for a word, plus a check that a set of matches
 * holds that exact word.
 */
using System.Text.RegularExpressions;

namespace C1.WPF.Core
{
    internal static class RegexEx
    {
        public const string REGEX_CONTAINS_PATTERN = @"\b{0}\b";
        public const string REGEX_STARTSWITH_PATTERN = @"^(\b{0}\b)";
        /// <summary>
        /// Allows one further character after the word before the end of input.
        /// </summary>
        public const string REGEX_ENDSWITH_PATTERN = @"(\b{0}(\b|.))$";

        public static bool IsMatchWord(MatchCollection matches, string query)
        {
            bool result = false;
            foreach (Match match in matches)
            {
                // string.Equals(string) is ordinal and case-sensitive; an empty collection returns
                // false.
                if (match.Value.Equals(query))
                {
                    return true;
                }
            }
            return result;
        }
    }
}

/*
 * Extension helpers for TextBlock that set text, wrapping, colour, alignment and font, and
 * highlight search matches. Highlight asks GetHighLightMatches for (part, index) pairs sorted by
 * position. These come from GetMatches or from anchored regexes built by
 * GetPatternFromHighLightMode. Highlight then rebuilds the label's inlines as a FormattedString of
 * alternating plain and highlighted runs, and FormattedString creates one styled Run per AddSpan
 * call.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Core
{
    internal static class LabelEx
    {
        public static string GetText(this TextBlock label) => label.Text;

        public static void SetText(this TextBlock label, string text)
        {
            label.Text = text;
        }

        public static void SetLineBreakMode(this TextBlock label, LineBreakModeEx lineBreakMode)
        {
            // WordWrap wraps without trimming, TailTruncation stays on one line ending in a word
            // ellipsis, and any other mode neither wraps nor trims.
            label.TextWrapping = lineBreakMode == LineBreakModeEx.WordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            label.TextTrimming = lineBreakMode == LineBreakModeEx.TailTruncation ? TextTrimming.WordEllipsis : TextTrimming.None;
        }

        public static void SetForeground(this TextBlock label, System.Windows.Media.Brush color)
        {
            // A null brush clears the local value, so a styled or inherited foreground takes
            // effect again instead of null being assigned.
            if (color == null) label.ClearValue(TextBlock.ForegroundProperty);
            else label.Foreground = color;
        }

        public static void SetTextAlignment(this TextBlock label, System.Windows.TextAlignment alignement)
        {
            label.TextAlignment = alignement;
        }

        public static void SetAlignments(this TextBlock label, System.Windows.HorizontalAlignment horizontalAlignment, System.Windows.VerticalAlignment verticalAlignment)
        {
            label.HorizontalAlignment = horizontalAlignment;
            label.VerticalAlignment = verticalAlignment;
        }

        public static void SetMargin(this TextBlock label, System.Windows.Thickness thickness)
        {
            label.Margin = thickness;
        }

        public static void SetFormattedText(this TextBlock label, FormattedString formattedText)
        {
            // Existing inlines are removed first, so the formatted string replaces the content
            // rather than adding to it.
            label.Inlines.Clear();
            foreach (var item in formattedText)
            {
                label.Inlines.Add(item);
            }
        }

        public static void SetFont(this TextBlock label, C1Font font)
        {
            // A finite size is set; otherwise any local size is cleared so the label falls back to
            // its styled or inherited size. The family follows the same rule for blank names.
            if (DoubleEx.IsFinite(font.FontSize))
            {
                label.FontSize = font.FontSize;
            }
            else if (label.ReadLocalValue(TextBlock.FontSizeProperty) != System.Windows.DependencyProperty.UnsetValue)
            {
                label.ClearValue(TextBlock.FontSizeProperty);
            }

            if (!string.IsNullOrWhiteSpace(font.FontFamily))
            {
                label.FontFamily = new System.Windows.Media.FontFamily(font.FontFamily);
            }
            else if (label.ReadLocalValue(TextBlock.FontFamilyProperty) != System.Windows.DependencyProperty.UnsetValue)
            {
                label.ClearValue(TextBlock.FontFamilyProperty);
            }

            // Weight and style are always assigned, whatever happened to size and family.
            label.FontWeight = font.FontWeight;
            label.FontStyle = font.FontStyle;
        }

        public static void Highlight(
            this TextBlock label,
            string[] highlightingStrings,
            System.Windows.Media.Brush highlightingColor,
            C1Font highlighingtFont,
            HighLightMode highLightMode = HighLightMode.HighLightAll,
            bool isMatchCase = false,
            bool isMatchWholeWord = false)
        {
            var text = label.GetText();

            // ToArray runs the lazy match search once before the result is counted and walked.
            var matches = GetHighLightMatches(text, highlightingStrings, highLightMode, isMatchCase, isMatchWholeWord).ToArray();

            // With no match the label is left as it is, and its inlines are not reset.
            if (matches.Length > 0)
            {
                var formattedString = new FormattedString();
                // previousIndex marks the end of text already emitted; any match starting before
                // it overlaps earlier output.
                var previousIndex = 0;
                int bias;
                foreach (var match in matches)
                {
                    bias = 0;
                    if (match.Item2 > previousIndex)
                    {
                        formattedString.AddSpan(text.Substring(previousIndex, match.Item2 - previousIndex));
                    }
                    else if (match.Item2 < previousIndex)
                    {
                        // The overlap is skipped by starting the highlighted run bias characters
                        // into the match.
                        bias = previousIndex - match.Item2;
                    }

                    // Take "abcdef" with ("bcd",1) and ("cde",2). The first match adds "a" and
                    // highlights "bcd", leaving previousIndex at 4. The second gets bias 2 and
                    // highlights only "e", leaving previousIndex at 5. A match wholly inside
                    // earlier output is skipped and leaves previousIndex unchanged.
                    if (match.Item1.Length > bias)
                    {
                        formattedString.AddSpan(text.Substring(match.Item2 + bias, match.Item1.Length - bias), highlightingColor, highlighingtFont);
                        previousIndex = match.Item2 + match.Item1.Length;
                    }
                }

                // Text after the last highlighted character is appended as one plain run.
                if (previousIndex < text.Length)
                {
                    formattedString.AddSpan(text.Substring(previousIndex));
                }

                label.SetFormattedText(formattedString);
            }
        }

        /// <summary>
        /// HighLightAll searches each part separately and appends its matches; the list is then
        /// sorted by position, which SetHighLight's overlap handling relies on. First and Last give
        /// at most one plain match per part, or whole-word regex matches anchored at the start or
        /// end of the text.
        /// </summary>
        static IEnumerable<(string, int)> GetHighLightMatches(string originalText, string[] queryParts, HighLightMode highLightMode, bool isMatchCase = false, bool isMatchWholeWord = false)
        {
            var result = new List<(string, int)>();
            var highLightFirstAndLast = highLightMode == HighLightMode.HighLightFirst || highLightMode == HighLightMode.HighLightLast;
            // Plain searches use culture-aware comparison that ignores case unless isMatchCase is
            // set; the regex searches use IgnoreCase the same way.
            var comparisonType = isMatchCase ? System.StringComparison.CurrentCulture : System.StringComparison.CurrentCultureIgnoreCase;
            foreach (var queryPart in queryParts)
            {
                if (highLightMode == HighLightMode.HighLightAll)
                {
                    // Each part is searched on its own, so matches of different parts can overlap;
                    // Highlight trims the overlap.
                    result.AddRange(GetMatches(originalText, new[] { queryPart }, isMatchCase, isMatchWholeWord));
                }
                else if (highLightFirstAndLast)
                {
                    if (isMatchWholeWord)
                    {
                        var regex = new Regex(GetPatternFromHighLightMode(highLightMode, queryPart), isMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                        // Results keep the query text as Item1, so the highlighted length is the
                        // query's even when the Last pattern also consumed a trailing non-word
                        // character.
                        if (regex.IsMatch(originalText))
                        {
                            var matches = regex.Matches(originalText);
                            foreach (Match match in matches)
                            {
                                result.Add((queryPart, match.Index));
                            }
                        }
                    }
                    else if (highLightMode == HighLightMode.HighLightFirst)
                    {
                        var index = originalText.IndexOf(queryPart, 0, comparisonType);
                        if (index != -1)
                        {
                            result.Add((queryPart, index));
                        }
                    }
                    else if (highLightMode == HighLightMode.HighLightLast)
                    {
                        // Searching backward from the end of the text finds the last occurrence.
                        var index = originalText.LastIndexOf(queryPart, originalText.Length, comparisonType);
                        if (index != -1)
                        {
                            result.Add((queryPart, index));
                        }
                    }
                }
            }

            // A stable sort, so parts found at the same position keep their listed order.
            return result.OrderBy(match => match.Item2);
        }

        static IEnumerable<(string, int)> GetMatches(string originalText, string[] queryParts, bool isMatchCase = false, bool isMatchWholeWord = false)
        {
            // Each pass of the loop finds the earliest match of any part at or after
            // previousIndex, yields it and moves past it, so plain-search matches never overlap.
            var previousIndex = 0;
            var comparisonType = isMatchCase ? System.StringComparison.CurrentCulture : System.StringComparison.CurrentCultureIgnoreCase;
            while (true)
            {
                var firstIndex = -1;
                var firstQueryPart = "";

                foreach (var queryPart in queryParts)
                {
                    // Blank or whitespace parts are skipped; an empty part would be found at
                    // previousIndex on every pass, and the loop would not advance.
                    if (!string.IsNullOrWhiteSpace(queryPart))
                    {
                        if (isMatchWholeWord)
                        {
                            // isMatchWholeWord applies to every part, so in this mode all regex
                            // matches are yielded at once, firstIndex stays -1, and the loop ends
                            // after this pass.
                            var regex = new Regex(GetPatternFromHighLightMode(HighLightMode.HighLightAll, queryPart), isMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                            if (regex.IsMatch(originalText))
                            {
                                var matches = regex.Matches(originalText);
                                foreach (Match match in matches)
                                {
                                    yield return (queryPart, match.Index);
                                }
                            }
                        }
                        else
                        {
                            var index = originalText.IndexOf(queryPart, previousIndex, comparisonType);
                            if (index >= 0)
                            {
                                // The earliest index wins; on a tie the part listed first is kept.
                                if (firstIndex == -1 || index < firstIndex)
                                {
                                    firstIndex = index;
                                    firstQueryPart = queryPart;
                                }
                            }
                        }
                    }
                }

                if (firstIndex < 0)
                {
                    break;
                }

                yield return (firstQueryPart, firstIndex);

                // For example, "aaaa" with "aa" yields 0 and then 2; the search never restarts
                // inside a found match.
                previousIndex = firstIndex + firstQueryPart.Length;
            }
        }

        /// <summary>
        /// HighLightFirst matches only at the very start of the text. HighLightLast matches only at
        /// the end, allowing one trailing non-word character, so "cat" matches in "a cat." but not
        /// in "the cats".
        /// </summary>
        static string GetPatternFromHighLightMode(HighLightMode mode, string query)
        {
            string pattern = string.Empty;
            switch (mode)
            {
                case HighLightMode.HighLightAll:
                    // Regex.Escape makes characters such as '.' or '+' in the query match
                    // literally, and \b keeps the match to whole words.
                    pattern = $@"\b{Regex.Escape(query)}\b";
                    break;
                case HighLightMode.HighLightFirst:
                    pattern = $@"^(\b{Regex.Escape(query)}\b)";
                    break;
                case HighLightMode.HighLightLast:
                    pattern = $@"(\b{Regex.Escape(query)}\b\W?)$";
                    break;
            }
            return pattern;
        }
    }

    /// <summary>
    /// An ordered list of inlines that SetFormattedText copies into a TextBlock.
    /// </summary>
    internal class FormattedString : List<System.Windows.Documents.Inline>
    {
        public void AddSpan(string text, System.Windows.Media.Brush foreground = null, C1Font font = null)
        {
            var run = new System.Windows.Documents.Run { Text = text };

            // Foreground is set only for a non-null brush, so plain runs take the label's
            // foreground.
            if(foreground != null)
            {
                run.Foreground = foreground;
            }

            // The family is applied only when not blank, and the size only when not NaN; weight
            // and style are always copied. With no font, the run inherits the label's font
            // settings.
            if (font != null)
            {
                if (!string.IsNullOrWhiteSpace(font.FontFamily))
                {
                    run.FontFamily = new System.Windows.Media.FontFamily(font.FontFamily);
                }

                if (!double.IsNaN(font.FontSize))
                {
                    run.FontSize = font.FontSize;
                }

                run.FontWeight = font.FontWeight;
                run.FontStyle = font.FontStyle;
            }

            Add(run);
        }
    }
}

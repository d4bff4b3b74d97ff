/*
 * Compares and rebuilds strings as lists of text elements, so a surrogate pair or a base character
 * with combining marks counts as one symbol. GetTextChange takes an old and a new symbol list and
 * reports where they differ as an offset plus added and removed counts, all in symbols.
 * ConvertSymbolListToString joins a list back into a string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace C1.WPF.Input
{
    internal static class CompositeTextUtils
    {
        public static TextChangeInfo GetTextChange(IList<string> oldTextArr, IList<string> newTextArr, int cursorPosition)
        {
            TextChangeInfo ret = new TextChangeInfo();
            int oldTextLen = oldTextArr.Count;
            int newTextLen = newTextArr.Count;
            int minLen = Math.Min(oldTextLen, newTextLen);
            // Defaults to the shorter length, so when one list is a prefix of the other, the
            // change starts at the end of that prefix.
            int changeStartIndex = minLen;

            //first, we determine the point we start difference
            for (int i = 0; i < minLen; i++)
            {
                if (oldTextArr[i] != newTextArr[i])
                {
                    changeStartIndex = i;
                    break;
                }
            }

            // Equal lists return an offset and lengths of zero.
            if (changeStartIndex == oldTextLen && oldTextLen == newTextLen)
            {
                return ret;
            }


            //next, check entire length matching from the end
            int endMatchLength = 0;
            // Suffix matching is skipped when the old list is a prefix of the new one, which
            // leaves the end match at zero.
            if (changeStartIndex < oldTextLen)
            {
                for (int i1 = oldTextLen - 1, i2 = newTextLen - 1; i1 >= 0 && i2 >= 0; i1--, i2--)
                {
                    if (oldTextArr[i1] != newTextArr[i2])
                    {
                        break;
                    }
                    else
                    {
                        endMatchLength++;
                    }
                }
            }


            //find if the change point has been reached to the end
            bool isCompletelyChanged = false;
            if (oldTextLen <= newTextLen)
            {//insert or replace
                // The prefix and suffix matches can overlap on repeated symbols: old "aba" and new
                // "abba" give start 2 and end match 2, so the end match is clamped to 1, giving
                // removed 0 and added 1.
                if (changeStartIndex + endMatchLength > oldTextLen)
                {
                    isCompletelyChanged = true;
                    endMatchLength = oldTextLen - changeStartIndex;
                }
                var addLenFromUnchangedPart = newTextLen - oldTextLen;
                var removeLenFromUnchangedPart = (oldTextLen - changeStartIndex - endMatchLength);
                ret.Offset = changeStartIndex;
                ret.AddedLength = addLenFromUnchangedPart + removeLenFromUnchangedPart;
                ret.RemovedLength = removeLenFromUnchangedPart;
            }
            else
            {//delete
                if (changeStartIndex + endMatchLength > newTextLen)
                {
                    isCompletelyChanged = true;
                    endMatchLength = newTextLen - changeStartIndex;
                }
                var removeLenFromUnchangedPart = (oldTextLen - newTextLen);
                // For a deletion, old "abXc" and new "abc" give start 2 and end match 1, so
                // removed is 1 and added is 0 at offset 2.
                var addLenFromUnchangedPart = (oldTextLen - changeStartIndex - endMatchLength);
                ret.Offset = changeStartIndex;
                ret.AddedLength = addLenFromUnchangedPart - removeLenFromUnchangedPart;
                ret.RemovedLength = addLenFromUnchangedPart;
            }

            if (isCompletelyChanged)
            {//in case the change point has been reached completely, we need adjust offset
                // When the matches overlap, the position of the change is ambiguous, so the offset
                // is placed just before the cursor. In the "abba" case, a cursor at 2 gives offset
                // 1; a negative result keeps the prefix offset.
                int offsetAjusted = cursorPosition - ret.AddedLength;
                if (offsetAjusted >= 0)
                {
                    ret.Offset = offsetAjusted;
                }
            }

            return ret;

        }

        public static IList<string> ConvertToSymbolList(string str)
        {
            var isNullOrEmpty = string.IsNullOrEmpty(str);
            var symbols = new List<string>(isNullOrEmpty ? 0 : str.Length);
            if (isNullOrEmpty)
            {
                return symbols;
            }

            // Each text element keeps a surrogate pair or a base-plus-combining sequence together
            // as one string.
            var textEnumerator = StringInfo.GetTextElementEnumerator(str);
            while (textEnumerator.MoveNext())
            {
                symbols.Add(textEnumerator.GetTextElement());
            }

            return symbols;
            
        }
        public static string ConvertSymbolListToString(IList<string> symbols)
        {
            var sb = new StringBuilder(symbols.Count);
            foreach (var symbol in symbols)
            {
                sb.Append(symbol);
            }

            return sb.ToString();
        }


    }

    /// <summary>
    /// Offset and both lengths count text elements, not chars.
    /// </summary>
    internal class TextChangeInfo
    {
        public int Offset { get; set; }
        public int AddedLength { get; set; }
        public int RemovedLength { get; set; }
    }

}

/*
 * Tests TokenizedMask, which turns a mask pattern into prompt and literal slots, takes typed
 * symbols through ProcessTextChange, and renders its text in four MaskFormat views. The helpers
 * build a mask under the invariant culture, type text as a pure insert with nothing removed, and
 * turn the symbols back into a string. A theory at the end checks
 * CompositeTextUtils.GetTextChange, which finds the edit between two texts.
 */
using System.Collections.Generic;
using System.Globalization;
using C1.WPF.Input;
using Xunit;

namespace WpfAppComboTest.Tests
{
    public class MaskTests
    {
        private static TokenizedMask Mask(string mask)
        {
            var tokenized = new TokenizedMask { Culture = CultureInfo.InvariantCulture };
            // The pattern goes in as a symbol list through UpdateMask before any text is typed.
            tokenized.UpdateMask(CompositeTextUtils.ConvertToSymbolList(mask), false);
            return tokenized;
        }

        private static bool Type(TokenizedMask mask, int offset, string text)
        {
            // Inserts the text at offset with a removed length of 0; the result is false when the
            // mask rejects the change.
            return mask.ProcessTextChange(offset, null, CompositeTextUtils.ConvertToSymbolList(text), 0, false, out _);
        }

        private static string Text(TokenizedMask mask, MaskFormat format = MaskFormat.IncludePromptAndLiterals)
        {
            return CompositeTextUtils.ConvertSymbolListToString(mask.GetTextSymbols(format));
        }

        [Fact]
        public void TypingFillsThePromptsAndSkipsTheLiterals()
        {
            var mask = Mask("(000) 000-0000");
            // Each 0 is a required digit shown with the default prompt '_', and the mask stays
            // invalid until every one is filled.
            Assert.Equal("(___) ___-____", Text(mask));
            Assert.False(mask.GetIsValid());

            // The ten digits skip over the "(", ") " and "-" literals without being told to.
            Assert.True(Type(mask, 0, "5551234567"));

            Assert.Equal("(555) 123-4567", Text(mask));
            Assert.True(mask.GetIsValid());
        }

        [Fact]
        public void EachFormatKeepsItsPartOfAPartlyFilledMask()
        {
            var mask = Mask("000-000");
            Assert.True(Type(mask, 0, "12"));

            Assert.Equal("12_-___", Text(mask));
            // IncludePromptOnly drops the '-' literal, IncludeLiterals drops the unfilled prompts
            // after the last digit, and ExcludePromptAndLiterals keeps only the typed digits.
            Assert.Equal("12____", Text(mask, MaskFormat.IncludePromptOnly));
            Assert.Equal("12-", Text(mask, MaskFormat.IncludeLiterals));
            Assert.Equal("12", Text(mask, MaskFormat.ExcludePromptAndLiterals));
            Assert.False(mask.GetIsValid());
        }

        [Fact]
        public void ASymbolThatNoPromptTakesIsRejectedAndRolledBack()
        {
            var mask = Mask("00");
            Assert.True(Type(mask, 0, "4"));

            // 'x' isn't a digit, so the change fails and the slot keeps its prompt.
            Assert.False(Type(mask, 1, "x"));
            Assert.Equal("4_", Text(mask));

            var full = Mask("000");
            Assert.True(Type(full, 0, "123"));
            // An insert that finds no blank prompt to shift into is rolled back, even with a
            // deleted range left over.
            Assert.False(full.ProcessTextChange(0, null, CompositeTextUtils.ConvertToSymbolList("4"), 2, false, out _));
            Assert.Equal("123", Text(full));
        }

        [Fact]
        public void CaseRulesCustomPromptEscapesAndOptionalSlots()
        {
            // '>' upper-cases and '<' lower-cases the letters that follow, so "abC" shows as
            // "ABc".
            var upper = Mask(">LL<L");
            Assert.True(Type(upper, 0, "abC"));
            Assert.Equal("ABc", Text(upper));

            // The mask is \000;* where \0 is a literal zero and the part after ';' sets '*' as the
            // prompt.
            var custom = Mask("\\000;*");
            Assert.Equal("0**", Text(custom));
            Assert.True(Type(custom, 0, "12"));
            Assert.Equal("012", Text(custom));

            // '9' slots are optional, so an empty mask made of them is already valid.
            var optional = Mask("99");
            Assert.True(optional.GetIsValid());
        }

        [Fact]
        public void ContextLiteralsFollowTheCulture()
        {
            // '.' is the culture's decimal separator, so under de-DE it shows as ','.
            var mask = Mask("0.0");
            mask.Culture = new CultureInfo("de-DE");
            Assert.True(Type(mask, 0, "12"));

            Assert.Equal("1,2", Text(mask));
        }

        /// <summary>
        /// The cursor is where it sits after the edit and settles ambiguous cases. For "aa" to
        /// "aaa" with the cursor at 3, the insert is taken at offset 2 rather than earlier.
        /// </summary>
        [Theory]
        [InlineData("abc", "axbc", 2, 1, 1, 0)]
        [InlineData("abcd", "ad", 1, 1, 0, 2)]
        [InlineData("abc", "axc", 2, 1, 1, 1)]
        [InlineData("abc", "abc", 0, 0, 0, 0)]
        [InlineData("aa", "aaa", 3, 2, 1, 0)]
        public void GetTextChangeFindsWhereTheTextChanged(string oldText, string newText, int cursor, int offset, int added, int removed)
        {
            var change = CompositeTextUtils.GetTextChange(CompositeTextUtils.ConvertToSymbolList(oldText), CompositeTextUtils.ConvertToSymbolList(newText), cursor);

            Assert.Equal(new[] { offset, added, removed }, new[] { change.Offset, change.AddedLength, change.RemovedLength });
        }
    }
}

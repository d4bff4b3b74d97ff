/*
 * Turns a mask, given as a list of symbols, into prompt and literal tokens and applies user text
 * changes to them position by position. UpdateMask builds the tokens. ProcessTextChange maps
 * replaced, typed and deleted symbols onto prompts inside an edit wrapping every token, pushing
 * values right on insertion or pulling them left on deletion, then commits or rolls back all
 * tokens together. GetTextSymbols and GetIsValid read the committed result. Changing Culture
 * rebuilds the tokens so that culture-dependent literals follow it while entered values carry
 * over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Input
{
    internal class TokenizedMask
    {
        public TokenizedMask() { }

        private const string DefaultPromptPresenter = "_";

        private readonly PromptSymbolToMatchDelegateMap _symbolToMatchDelegateMap = new PromptSymbolToMatchDelegateMap();

        /// <summary>
        /// These mask characters are resolved when UpdateMask runs, so the tokens hold the
        /// separator or currency symbol of the culture at that moment; the Culture setter rebuilds
        /// them through UpdateCulture.
        /// </summary>
        private readonly ContextDependentLiteralToActualSymbolDelegateMap _contextLiteralToValueDelegateMap = new ContextDependentLiteralToActualSymbolDelegateMap()
            {
                {".", (symbol, ownerMask)=>ownerMask.Culture.NumberFormat.CurrencyDecimalSeparator},
                {",", (symbol, ownerMask)=>ownerMask.Culture.NumberFormat.CurrencyGroupSeparator},
                {":", (symbol, ownerMask)=>ownerMask.Culture.DateTimeFormat.TimeSeparator},
                {"/", (symbol, ownerMask)=>ownerMask.Culture.DateTimeFormat.DateSeparator},
                {"$", (symbol, ownerMask)=>ownerMask.Culture.NumberFormat.CurrencySymbol}
            };
        private readonly MaskTokenCollection _tokens = new MaskTokenCollection();
        private string _promptPresenter = DefaultPromptPresenter;
        private CultureInfo _culture;
        private IList<string> _maskSymbols = new List<string>();

        /// <summary>
        /// Filled on first access. The bool marks prompts that GetIsValid requires ("0", "L", "A",
        /// "&amp;"), while "9", "#", "?", "a" and "C" may stay blank. Each delegate tests the first
        /// character of the symbol, and the optional digit and letter kinds also accept a space.
        /// </summary>
        private PromptSymbolToMatchDelegateMap SymbolToMatchDelegateMap
        {
            get
            {
                if (_symbolToMatchDelegateMap.Count == 0)
                {
                    _symbolToMatchDelegateMap.Add("0", new PromptSymbolInfo(s => Char.IsDigit(s, 0), true));
                    _symbolToMatchDelegateMap.Add("9", new PromptSymbolInfo(s => Char.IsDigit(s, 0) || s == " ", false));
                    _symbolToMatchDelegateMap.Add("#", new PromptSymbolInfo(s => Char.IsDigit(s, 0) || s == " " || s == "+" || s == "-", false));
                    _symbolToMatchDelegateMap.Add("L", new PromptSymbolInfo(s => Char.IsLetter(s, 0), true));
                    _symbolToMatchDelegateMap.Add("?", new PromptSymbolInfo(s => Char.IsLetter(s, 0) || s == " ", false));
                    _symbolToMatchDelegateMap.Add("A", new PromptSymbolInfo(s => Char.IsLetterOrDigit(s, 0), true));
                    _symbolToMatchDelegateMap.Add("a", new PromptSymbolInfo(s => Char.IsLetterOrDigit(s, 0) || s == " ", false));
                    _symbolToMatchDelegateMap.Add("&", new PromptSymbolInfo(s => true, true));
                    _symbolToMatchDelegateMap.Add("C", new PromptSymbolInfo(s => true, false));
                }
                return _symbolToMatchDelegateMap;
            }
        }

        public CultureInfo Culture
        {
            get { return _culture ?? CultureInfo.CurrentCulture; }
            set
            {
                if (_culture != value)
                {
                    _culture = value;
                    UpdateCulture();
                }
            }
        }

        public MaskTokenCollection Tokens { get { return _tokens; } }

        public string PromptPresenter
        {
            get { return _promptPresenter; }
            // Keeps only the first symbol of the given text, and null or empty restores "_".
            // Prompts compare typed symbols against this value to detect a clear request.
            set { _promptPresenter = string.IsNullOrEmpty(value) ? DefaultPromptPresenter : CompositeTextUtils.ConvertToSymbolList(value)[0]; }
        }

        public bool IsEmpty
        {
            get { return Tokens.Count == 0; }
        }

        public bool IsPromptSymbol(string symbol)
        {
            return SymbolToMatchDelegateMap.ContainsKey(symbol);
        }

        public bool IsRequiredPromptSymbol(string symbol)
        {
            return SymbolToMatchDelegateMap[symbol].IsRequired;
        }

        public bool IsContextDependentLiteral(string symbol)
        {
            return _contextLiteralToValueDelegateMap.ContainsKey(symbol);
        }

        public string TranslateContextDependentLiteral(string symbol)
        {
            Func<string, TokenizedMask, string> mapping;
            if (_contextLiteralToValueDelegateMap.TryGetValue(symbol, out mapping))
            {
                return mapping(symbol, this);
            }
            return symbol;
        }

        public bool IsControlSymbol(string symbol)
        {
            if (symbol == "<" || symbol == ">" || symbol == "|")
            {
                return true;
            }
            return false;
        }

        public bool IsCustomPromptMarker(string symbol)
        {
            return symbol == ";";
        }

        public bool IsResetSymbol(string symbol)
        {
            return symbol == PromptPresenter;
        }

        /// <summary>
        /// Rebuilds every token from scratch. With tryToKeepContent, the filled prompt values are
        /// first captured without literals or blanks. Afterwards they are re-entered from the start
        /// as one insertion, under ProcessTextChange's usual accept and cancel rules.
        /// </summary>
        public void UpdateMask(IList<string> maskSymbols, bool tryToKeepContent)
        {
            _maskSymbols = maskSymbols;
            IList<string> content = null;
            if (tryToKeepContent)
            {
                content = GetTextSymbols(MaskFormat.ExcludePromptAndLiterals);
            }

            Tokens.Clear();
            // Sets the case rule for prompts created after it: "<" lowers, ">" raises and "|"
            // stops forcing case. For example, ">LL<LL" yields two uppercase and then two
            // lowercase letter prompts.
            bool? nextPromptUppercase = null;
            const string escapeSymbol = "\\";
            bool escapeFound = false;
            // For example, "(000) 000-0000" yields literal "(", three prompts, literals ")" and "
            // ", three prompts, literal "-" and four prompts: 14 tokens.
            for (int i = 0; i < maskSymbols.Count; i++)
            {
                string symbol = maskSymbols[i];
                bool processAsLiteral = true;
                if (!escapeFound)
                {
                    if (IsPromptSymbol(symbol))
                    {
                        var prompt = new PromptToken(this, symbol, nextPromptUppercase);
                        Tokens.Add(prompt);
                        processAsLiteral = false;
                    }
                    else if (IsControlSymbol(symbol))
                    {
                        switch (symbol)
                        {
                            case "<":
                                nextPromptUppercase = false;
                                break;
                            case ">":
                                nextPromptUppercase = true;
                                break;
                            default:
                                nextPromptUppercase = null;
                                break;
                        }
                        processAsLiteral = false;
                    }
                    else if (IsCustomPromptMarker(symbol))
                    {
                        // ";" sets the presenter only when exactly one symbol follows it, and that
                        // symbol is consumed. Anywhere else ";" falls through and becomes an
                        // ordinary literal.
                        if (i == maskSymbols.Count - 2)
                        {
                            PromptPresenter = maskSymbols[i + 1];
                            break;
                        }
                    }
                }
                if (processAsLiteral)
                {
                    // A backslash produces no token. It makes the next symbol a literal exactly as
                    // written, bypassing prompt, control and culture handling, so "\0" shows a
                    // fixed zero; "\\" outputs one backslash.
                    if (!escapeFound && symbol == escapeSymbol)
                    {
                        escapeFound = true;
                    }
                    else
                    {
                        string symbolToRepresent = escapeFound ? symbol : TranslateContextDependentLiteral(symbol);
                        IList<string> symbolsToRepresent = CompositeTextUtils.ConvertToSymbolList(symbolToRepresent);
                        for (int j = 0; j < symbolsToRepresent.Count; j++)
                        {
                            var literal = new LiteralToken(this, symbolsToRepresent[j]);
                            Tokens.Add(literal);
                        }
                        escapeFound = false;
                    }
                }
            }

            if (tryToKeepContent)
            {
                int endPosition;
                ProcessTextChange(0, null, content, 0, false, out endPosition);
            }
        }

        /// <summary>
        /// offset is the token index where the change starts; replaced symbols are applied before
        /// added ones. replacedSymbols.Count plus deletedSymbolsCount tokens from offset count as
        /// removed. On rejection it returns false with cursorPosition -1, and every token keeps its
        /// previous value.
        /// </summary>
        public bool ProcessTextChange(int offset, IList<string> replacedSymbols, IList<string> addedSymbols, int deletedSymbolsCount, bool emulateReplace, out int cursorPosition)
        {
            cursorPosition = -1;
            int addedSymbolsCount = (addedSymbols != null) ? addedSymbols.Count : 0;
            int replacedSymbolsCount = (replacedSymbols != null) ? replacedSymbols.Count : 0;
            int tokensCount = Tokens.Count;
            bool cancelChange = false;
            IList<string> symbolsToProcess = new List<string>(replacedSymbolsCount + addedSymbolsCount);
            if (replacedSymbolsCount > 0)
            {
                ((List<string>)symbolsToProcess).AddRange(replacedSymbols);
            }
            if (addedSymbolsCount > 0)
            {
                ((List<string>)symbolsToProcess).AddRange(addedSymbols);
            }
            int symbolCount = symbolsToProcess.Count;
            // Overtype mode: values are written over existing prompts instead of pushing them
            // right, and leftover removed prompts are blanked instead of closed up.
            bool isAppending = emulateReplace;
            bool success = false;
            BeginEdit();
            try
            {
                int tokenIdx = offset;
                int symbolIdx = 0;
                int finalDeletedSymbolsCount = replacedSymbolsCount + deletedSymbolsCount;
                bool wasValueChanged = false;
                bool failByEmptyTokenSequence = false;
                if (symbolCount > 0)
                {
                    // null means overwrite, used inside a replaced range or when overtyping. true
                    // means insert: the first occupied target prompt triggers one right shift,
                    // after which the value becomes false.
                    bool? shouldShift = (replacedSymbolsCount > 0 || isAppending) ? null : (bool?)true;
                    while (symbolIdx < symbolsToProcess.Count && !cancelChange && tokenIdx < tokensCount)
                    {
                        string symbol = symbolsToProcess[symbolIdx];
                        MaskToken token = Tokens[tokenIdx];
                        int actualTokenIdx;
                        // The skip lets a symbol jump over literals it does not match; typing "5"
                        // at the "(" of "(000)" is tested against the first prompt instead.
                        // InvalidLiteral therefore means no prompt lies to the right, and only the
                        // token index advances.
                        SymbolMatchResult matchResult = CanApplySymbolToTokenWithSkip(symbol, tokenIdx, out actualTokenIdx);
                        switch (matchResult)
                        {
                            case SymbolMatchResult.InvalidLiteral:
                                ++tokenIdx;
                                break;
                            case SymbolMatchResult.InvalidPrompt:
                                tokenIdx = actualTokenIdx; //skip at least a single literal token
                                //if no symbol can be applied then this operation is allowed only when literals only was deleted or inserted comparing to old mask
                                failByEmptyTokenSequence = !wasValueChanged;
                                // The rejected symbol is discarded. The flag tracks only the
                                // latest rejection, so typing "a1" into "000" fails, since "a" was
                                // rejected before anything was accepted, while "1a" stores "1" and
                                // succeeds.
                                ++symbolIdx;
                                break;
                            case SymbolMatchResult.MatchedPrompt:
                                if (shouldShift == null)
                                {
                                    // In overwrite mode, a skip over literals only moves the
                                    // position, and the same symbol is retried at the prompt on
                                    // the next pass.
                                    if (actualTokenIdx != tokenIdx)
                                    {
                                        tokenIdx = actualTokenIdx;
                                        break;
                                    }
                                    else
                                    {
                                        ((PromptToken)token).Value = symbol;
                                        wasValueChanged = true;
                                        ++tokenIdx;
                                        ++symbolIdx;
                                    }
                                }
                                else
                                {
                                    PromptToken actualToken = (PromptToken)Tokens[actualTokenIdx];
                                    // On the first occupied prompt in insert mode, the remaining
                                    // symbols are trimmed to those that fit the blank prompts
                                    // beyond it, and existing values are pushed right by that many
                                    // prompts. The change is cancelled when no blank prompt
                                    // remains or a pushed value is rejected. The list restarts
                                    // with the current symbol, hence symbolIdx 0 and the increment
                                    // below.
                                    if (!actualToken.IsEmpty && shouldShift.Value)
                                    {
                                        shouldShift = false;
                                        int trailingBlankTokensCount = CalcTrailingBlankTokens(actualTokenIdx + 1);
                                        symbolsToProcess = GetApplicableSymbolList(symbolsToProcess, symbolIdx, actualTokenIdx, trailingBlankTokensCount);
                                        symbolIdx = 0;
                                        cancelChange = ((trailingBlankTokensCount == 0) || (!ShiftSymbols(actualTokenIdx, symbolsToProcess.Count)));
                                    }
                                    actualToken.Value = symbol;
                                    wasValueChanged = true;
                                    ++symbolIdx;
                                    tokenIdx = actualTokenIdx + 1;
                                }

                                break;
                            case SymbolMatchResult.MatchedLiteral:
                                ++symbolIdx;
                                ++tokenIdx;
                                break;
                        }
                        // Once the walk passes the removed range, further symbols are inserted,
                        // pushing later content right.
                        if (!isAppending && (tokenIdx - offset >= finalDeletedSymbolsCount) && shouldShift == null)
                        {
                            shouldShift = true;
                        }
                    }
                }
                if (!cancelChange || wasValueChanged)
                {
                    //drop the rest prompts
                    cursorPosition = GetTextLength(tokenIdx);
                    // This is the removed range not covered by new symbols: removing 4 tokens from
                    // offset 2 with the walk stopping at token 3 gives 4 - (3 - 2) = 3.
                    int dropCount = finalDeletedSymbolsCount - (tokenIdx - offset);
                    // A pure deletion, with no replaced symbols, counts as a change even though
                    // nothing was written.
                    wasValueChanged |= replacedSymbolsCount == 0;
                    if ((dropCount > 0) && wasValueChanged)
                    {
                        int end = Math.Min(tokenIdx + dropCount, tokensCount);
                        if (emulateReplace)
                        {
                            for (int i = tokenIdx; i < end; ++i)
                            {
                                if (!Tokens[i].IsLiteral)
                                {
                                    ((PromptToken)Tokens[i]).ClearValue();
                                }
                            }
                        }
                        else
                        {
                            // Literals stay fixed, so only prompts in the leftover range count,
                            // and later prompt values are pulled left by that many prompts.
                            for (int i = tokenIdx; i < end; ++i)
                            {
                                if (Tokens[i].IsLiteral)
                                {
                                    --dropCount;
                                }
                            }
                            // A right shift that already failed keeps the change cancelled.
                            cancelChange |= !ShiftSymbols(tokenIdx, -dropCount);
                        }
                    }
                }
                // The change is rejected when nothing valid was written, or when the latest
                // rejected symbol came before any accepted one.
                cancelChange |= failByEmptyTokenSequence;
                cancelChange |= !wasValueChanged; //do not proceed if nothing was valid
            }
            finally
            {
                if (cancelChange)
                {
                    cursorPosition = -1;
                    // Discards all proposed values, including those written by a partial shift, so
                    // the tokens return to their state before BeginEdit.
                    CancelEdit();
                }
                else
                {
                    EndEdit();
                }
            }

            success = !cancelChange;
            return success;
        }

        public IList<string> GetTextSymbols()
        {
            return GetTextSymbols(MaskFormat.IncludePromptAndLiterals, false);
        }

        public IList<string> GetTextSymbols(MaskFormat maskFormat)
        {
            return GetTextSymbols(maskFormat, false);
        }

        public IList<string> GetTextSymbols(MaskFormat maskFormat, bool promptsAsSpaces)
        {
            // With mask "00-00" and only "1" entered: IncludePromptAndLiterals gives
            // "1","_","-","_","_"; IncludeLiterals gives "1","-"; a format outside both checks
            // gives only "1". Filled prompts are included under every format.
            bool IncludePromptInformation = (maskFormat == MaskFormat.IncludePromptOnly || maskFormat == MaskFormat.IncludePromptAndLiterals);
            bool IncludeLiteralInformation = (maskFormat == MaskFormat.IncludeLiterals || maskFormat == MaskFormat.IncludePromptAndLiterals);

            List<string> symbols = new List<string>(Tokens.Count);

            for (int i = 0; i < Tokens.Count; ++i)
            {
                bool include;
                bool isEmptyPrompt = false;
                MaskToken token = Tokens[i];
                if (token.IsLiteral)
                {
                    include = IncludeLiteralInformation;
                }
                else
                {
                    isEmptyPrompt = ((PromptToken)token).IsEmpty;
                    include = !isEmptyPrompt || IncludePromptInformation;
                }
                if (include)
                {
                    symbols.Add((isEmptyPrompt) && (promptsAsSpaces) ? " " : token.OutputSymbol);
                }
            }

            return symbols;
        }

        /// <summary>
        /// Invalid as soon as one required prompt ("0", "L", "A" or "&amp;") is blank. Optional
        /// prompts and literals never matter, and a mask with no tokens is valid.
        /// </summary>
        public bool GetIsValid()
        {
            for (int i = 0; i < Tokens.Count; ++i)
            {
                PromptToken prompt = Tokens[i] as PromptToken;
                if (prompt != null && prompt.IsEmpty && IsRequiredPromptSymbol(prompt.OriginalSymbol))
                {
                    return false;
                }
            }
            return true;
        }

        internal Func<string, bool> GetMatchPromptDelegate(string promptSymbol)
        {
            return SymbolToMatchDelegateMap[promptSymbol].MatchDelegate;
        }

        /// <summary>
        /// Token edit counters stop at 1, so these edits do not nest; one EndEdit commits however
        /// many BeginEdit calls came before it.
        /// </summary>
        private void BeginEdit()
        {
            foreach (MaskToken token in Tokens)
            {
                token.BeginEdit();
            }
        }

        private void EndEdit()
        {
            foreach (MaskToken token in Tokens)
            {
                token.EndEdit();
            }
        }

        private void CancelEdit()
        {
            foreach (MaskToken token in Tokens)
            {
                token.CancelEdit();
            }
        }

        private SymbolMatchResult CanApplySymbolToToken(string symbol, MaskToken token)
        {
            if (token.MatchSymbol(symbol))
            {
                return token.IsLiteral ? SymbolMatchResult.MatchedLiteral : SymbolMatchResult.MatchedPrompt;
            }
            if (token.IsLiteral)
            {
                return SymbolMatchResult.InvalidLiteral;
            }
            return SymbolMatchResult.InvalidPrompt;
        }

        /// <summary>
        /// Moves prompt values by shift prompts, skipping literals. A positive shift pushes values
        /// at or after offset toward the end; a negative one pulls later values into the prompts
        /// from offset on. It returns false when prompts run out or a moved value is rejected by
        /// its new prompt, leaving earlier moves in proposed slots for the caller to discard.
        /// </summary>
        private bool ShiftSymbols(int offset, int shift)
        {
            if (shift == 0)
            {
                return true;
            }

            if (shift > 0)
            {
                int maxIndexOfRemovedChar = Tokens.Count - 1;
                int indexStart = maxIndexOfRemovedChar + 1;

                // Scans left from the end. The first shift prompts found must be blank and not
                // before offset, and the next one is the last value to move. For example, prompts
                // "1","2","","","" with shift 2 from the first become "1","2","1","2","" before
                // the caller overwrites the first two.
                for (int i = 0; i <= shift; ++i)
                {
                    indexStart = FindNextPrompt(indexStart, false);
                    if (indexStart < 0)
                    {
                        return false;
                    }
                    if (i == 0)
                    {
                        maxIndexOfRemovedChar = indexStart;
                    }

                    PromptToken previousPromptToken = (PromptToken)Tokens[indexStart];
                    if ((i != shift) && (!previousPromptToken.IsEmpty || indexStart < offset))
                    {
                        return false;
                    }
                }

                int currentIndexShiftFrom = indexStart;
                int currentIndexShiftTo = maxIndexOfRemovedChar;
                while (currentIndexShiftFrom >= offset)
                {
                    PromptToken tokenTo = (PromptToken)Tokens[currentIndexShiftTo];
                    PromptToken tokenFrom = (PromptToken)Tokens[currentIndexShiftFrom];
                    if (tokenFrom.IsEmpty)
                    {
                        tokenTo.ClearValue();
                    }
                    else
                    {
                        string symbol = tokenFrom.Value;
                        if (CanApplySymbolToToken(symbol, tokenTo) == SymbolMatchResult.MatchedPrompt)
                        {
                            tokenTo.Value = symbol;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    currentIndexShiftFrom = FindNextPrompt(currentIndexShiftFrom, false);
                    currentIndexShiftTo = FindNextPrompt(currentIndexShiftTo, false);
                }
            }
            else
            {
                shift = -shift;
                int indexStartPositive = offset;
                int indexStartNegative = indexStartPositive - 1;

                // The first prompt at or after offset becomes the first target. The prompt after
                // the next shift prompts is the first source. For example, prompts "1","2","3","4"
                // shifted by -1 at the second become "1","3","4","", since targets beyond the last
                // source are blanked.
                for (int i = 0; i < shift; ++i)
                {
                    indexStartNegative = FindNextPrompt(indexStartNegative, true);
                    if (indexStartNegative < 0)
                    {
                        return false;
                    }
                    if (i == 0)
                    {
                        indexStartPositive = indexStartNegative;
                    }
                }

                indexStartNegative = FindNextPrompt(indexStartNegative, true);
                int currentIndexShiftFrom = indexStartNegative;

                for (int currentIndexShiftTo = indexStartPositive; currentIndexShiftTo >= 0; currentIndexShiftTo = FindNextPrompt(currentIndexShiftTo, true))
                {
                    PromptToken tokenTo = (PromptToken)Tokens[currentIndexShiftTo];
                    if (currentIndexShiftFrom >= 0)
                    {
                        PromptToken tokenFrom = (PromptToken)Tokens[currentIndexShiftFrom];
                        if (tokenFrom.IsEmpty)
                        {
                            tokenTo.ClearValue();
                        }
                        else
                        {
                            string symbol = tokenFrom.Value;
                            if (CanApplySymbolToToken(symbol, tokenTo) == SymbolMatchResult.MatchedPrompt)
                            {
                                tokenTo.Value = symbol;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        currentIndexShiftFrom = FindNextPrompt(currentIndexShiftFrom, true);
                    }
                    else
                    {
                        tokenTo.ClearValue();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the nearest prompt strictly beyond offset (to higher indices when toTheRight is
        /// true, lower otherwise), or -1 if there is none. Clamping offset to -1..Count lets the
        /// ends serve as start points: Count with false finds the last prompt.
        /// </summary>
        private int FindNextPrompt(int offset, bool toTheRight)
        {
            int maxIdx = Tokens.Count;
            if (offset < -1)
            {
                offset = -1;
            }
            else if (offset > maxIdx)
            {
                offset = maxIdx;
            }

            int direction;
            int startIndex;
            int endIndex;

            if (toTheRight)
            {
                direction = 1;
                startIndex = offset + 1;
                endIndex = maxIdx;
            }
            else
            {
                direction = -1;
                startIndex = offset - 1;
                endIndex = -1;
            }
            for (int i = startIndex; i != endIndex; i += direction)
            {
                if (!Tokens[i].IsLiteral)
                {
                    return i;
                }
            }
            return -1;
        }

        private SymbolMatchResult CanApplySymbolToTokenWithSkip(string symbol, int tokenIdx, out int actualTokenIdx)
        {
            MaskToken token = Tokens[tokenIdx];
            SymbolMatchResult result = CanApplySymbolToToken(symbol, token);
            actualTokenIdx = tokenIdx;
            if (result == SymbolMatchResult.InvalidLiteral)
            {
                //find prompt to the right and check if there is availability to apply symbol, if yes then return adjusted index
                int nextPromptIdx = FindNextPrompt(tokenIdx, true);
                if (nextPromptIdx >= 0)
                {
                    result = CanApplySymbolToToken(symbol, Tokens[nextPromptIdx]);
                    actualTokenIdx = nextPromptIdx;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs ProcessTextChange's matching without writing anything. It keeps the symbols that
        /// would match a prompt or literal from tokenIdx on, drops rejected ones, and stops once
        /// promptCount prompts would be filled, giving what fits the blank prompts available for a
        /// right shift.
        /// </summary>
        private IList<string> GetApplicableSymbolList(IList<string> symbols, int symbolIdx, int tokenIdx, int promptCount)
        {
            List<string> result = new List<string>(symbols.Count);
            for (int symbolI = symbolIdx, tokenI = tokenIdx; symbolI < symbols.Count && tokenI < Tokens.Count && promptCount > 0; ++symbolI)
            {
                string symbol = symbols[symbolI];
                int actualTokenI;
                SymbolMatchResult symbolMatchResult = CanApplySymbolToTokenWithSkip(symbol, tokenI, out actualTokenI);
                bool applicable;
                switch (symbolMatchResult)
                {
                    case SymbolMatchResult.MatchedPrompt:
                        --promptCount;
                        applicable = true;
                        break;
                    case SymbolMatchResult.MatchedLiteral:
                        applicable = true;
                        break;
                    default:
                        applicable = false;
                        break;
                }
                if (applicable)
                {
                    result.Add(symbol);
                    tokenI = actualTokenI + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts every blank prompt from mostLeftIdx to the end, not only a contiguous run at the
        /// end.
        /// </summary>
        private int CalcTrailingBlankTokens(int mostLeftIdx)
        {
            int result = 0;
            for (int i = Math.Max(mostLeftIdx, 0), tokensCount = Tokens.Count; i < tokensCount; ++i)
            {
                PromptToken prompt = Tokens[i] as PromptToken;
                if (prompt != null && prompt.IsEmpty)
                {
                    ++result;
                }
            }
            return result;
        }

        private int GetTextLength(int tokenCount)
        {
            int result = 0;
            for (int i = 0; i < tokenCount; ++i)
            {
                result += Tokens[i].OutputSymbol.Length;
            }
            return result;
        }

        /// <summary>
        /// Returns early for an empty mask or one made only of prompts, since no literal could
        /// change. Otherwise it snapshots the prompt tokens and rebuilds from _maskSymbols so
        /// culture literals are translated again. Prompt creation ignores culture, so the i-th old
        /// prompt's non-empty value goes to the i-th new prompt.
        /// </summary>
        private void UpdateCulture()
        {
            if (IsEmpty)
            {
                return;
            }

            List<PromptToken> content = new List<PromptToken>(Tokens.Count);
            for (int i = 0; i < Tokens.Count; ++i)
            {
                PromptToken prompt = Tokens[i] as PromptToken;
                if (prompt != null)
                {
                    content.Add(prompt);
                }
            }

            if (content.Count == Tokens.Count)
            {
                return;
            }

            UpdateMask(_maskSymbols, false);
            for (int ti = 0, ci = 0; ti < Tokens.Count && ci < content.Count; ++ti)
            {
                PromptToken token = Tokens[ti] as PromptToken;
                if (token != null)
                {
                    PromptToken sourceToken = content[ci];
                    if (!sourceToken.IsEmpty)
                    {
                        token.Value = sourceToken.Value;
                    }
                    ++ci;
                }
            }
        }

        private class PromptSymbolInfo
        {
            private readonly Func<string, bool> _matchDelegate;
            private readonly bool _isRequired;

            public PromptSymbolInfo(Func<string, bool> matchDelegate, bool isRequired)
            {
                _matchDelegate = matchDelegate;
                _isRequired = isRequired;
            }

            public Func<string, bool> MatchDelegate { get { return _matchDelegate; } }
            public bool IsRequired { get { return _isRequired; } }
        }

        private class PromptSymbolToMatchDelegateMap : Dictionary<string, PromptSymbolInfo>
        { }

        private class ContextDependentLiteralToActualSymbolDelegateMap : Dictionary<string, Func<string, TokenizedMask, string>>
        { }

        private enum SymbolMatchResult
        {
            MatchedPrompt = 0,
            MatchedLiteral = 1,
            InvalidPrompt = 2,
            InvalidLiteral = 3,
        }
    }
}

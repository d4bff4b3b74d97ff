/*
 * Models the single positions of an edit mask. A prompt position holds one entered symbol, checked
 * by a match delegate that the owning TokenizedMask supplies. A literal position shows a fixed
 * symbol. Each token also supports a one-level edit: BeginEdit copies the committed value into a
 * proposed slot that Value reads and writes, then EndEdit commits it or CancelEdit discards it.
 * The owner can therefore apply a whole text change and keep or roll back every position at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Input
{
    internal abstract class MaskToken
    {
        public MaskToken(TokenizedMask ownerMask, string symbol)
        {
            _ownerMask = ownerMask;
            _originalSymbol = symbol;
        }

        private readonly string _originalSymbol;
        private readonly TokenizedMask _ownerMask;

        /// <summary>
        /// Never exceeds 1, because BeginEdit only increments from 0. A second BeginEdit before
        /// EndEdit or CancelEdit is ignored rather than nested.
        /// </summary>
        private int _editCounter = 0;

        public TokenizedMask OwnerMask { get { return _ownerMask; } }
        public string OriginalSymbol { get { return _originalSymbol; } }
        public abstract bool IsLiteral { get; }
        public abstract bool MatchSymbol(string symbol);
        public abstract string OutputSymbol { get; }
        protected CultureInfo Culture { get { return OwnerMask.Culture; } }

        internal void BeginEdit()
        {
            if (_editCounter == 0)
            {
                ++_editCounter;
                BeginEditInternal();
            }
        }
        internal void EndEdit()
        {
            if (_editCounter > 0)
            {
                --_editCounter;
                if (_editCounter == 0)
                {
                    EndEditInternal();
                }

            }
        }
        internal void CancelEdit()
        {
            if (_editCounter > 0)
            {
                _editCounter = 0;
                CancelEditInternal();
            }
        }
        internal bool IsEdit { get { return (_editCounter > 0); } }

        protected virtual void BeginEditInternal()
        { }

        protected virtual void EndEditInternal()
        { }

        protected virtual void CancelEditInternal()
        { }
    }

    internal class PromptToken : MaskToken
    {
        private string _value = null;
        private bool? _isUppercase = null;
        private readonly Func<string, bool> _matchDelegate = null;
        private string _proposedValue = null;

        public PromptToken(TokenizedMask ownerMask, string symbol, bool? isUppercase)
            : base(ownerMask, symbol)
        {
            _isUppercase = isUppercase;
            _matchDelegate = ownerMask.GetMatchPromptDelegate(symbol);
        }

        public override bool IsLiteral { get { return false; } }

        public bool? IsUppercase { get { return _isUppercase; } }

        public string Value
        {
            get
            {
                // During an edit this reports the proposed value. A blank slot is shown as the
                // owner's PromptPresenter, so use IsEmpty to learn whether anything was entered.
                string returnedValue = IsEdit ? _proposedValue : _value;
                if (string.IsNullOrEmpty(returnedValue))
                {
                    return OwnerMask.PromptPresenter;
                }
                return returnedValue;
            }
            set
            {
                // Writing the presenter symbol clears the prompt. Otherwise case is forced by the
                // owner's culture: after ">" in the mask, typing "a" stores "A"; with IsUppercase
                // null the symbol is kept as typed.
                string newValue = OwnerMask.IsResetSymbol(value) ? null : value;
                bool? isPromptUppercase = IsUppercase;
                if ((newValue != null) && (isPromptUppercase != null))
                {
                    newValue = (isPromptUppercase.Value ? newValue.ToUpper(Culture) : newValue.ToLower(Culture));
                }
                if (IsEdit)
                {
                    _proposedValue = newValue;
                }
                else
                {
                    _value = newValue;
                }
            }
        }

        public override string OutputSymbol
        {
            get { return Value; }
        }

        public bool IsEmpty
        {
            get
            {
                // Reads the raw slot, because Value never returns null or empty.
                string symbol = IsEdit ? _proposedValue : _value;
                return string.IsNullOrEmpty(symbol);
            }
        }

        protected Func<string, bool> MatchDelegate
        {
            get { return _matchDelegate; }
        }

        protected string ProposedValue
        {
            get { return _proposedValue; }
        }

        public void ClearValue()
        {
            // does not actually clear value if IsEdit = true
            this.Value = null;
        }

        public override bool MatchSymbol(string symbol)
        {
            // The presenter symbol is always accepted so that a prompt can be blanked. Any other
            // symbol must pass the delegate chosen for this prompt's mask symbol.
            return OwnerMask.IsResetSymbol(symbol) || MatchDelegate(symbol);
        }

        protected override void BeginEditInternal()
        {
            base.BeginEditInternal();
            // Seeds the proposed slot so that prompts the edit never touches keep their content
            // when EndEditInternal copies it back.
            _proposedValue = _value;
        }

        protected override void EndEditInternal()
        {
            base.EndEditInternal();
            _value = _proposedValue;
        }

        protected override void CancelEditInternal()
        {
            base.CancelEditInternal();
            _proposedValue = null;
        }
    }

    internal class LiteralToken : MaskToken
    {
        public LiteralToken(TokenizedMask ownerMask, string symbol)
            : base(ownerMask, symbol)
        { }

        public override bool IsLiteral
        {
            get { return true; }
        }

        public override string OutputSymbol
        {
            get { return OriginalSymbol; }
        }

        public override bool MatchSymbol(string symbol)
        {
            // Exact match against the output symbol, which may be a culture separator that
            // replaced the character written in the mask.
            return symbol == OutputSymbol;
        }
    }

    internal class MaskTokenCollection : List<MaskToken>
    { }
}

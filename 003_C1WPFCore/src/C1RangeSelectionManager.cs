/*
 * Tracks which integer indices are selected and turns a click at an index, with Ctrl and Shift
 * flags, into sets of added and removed ranges, depending on SelectionMode. HandleSelectionChange
 * sends each click to a single, toggle, range or added-range handler. Each handler builds its two
 * sets and raises SelectionChanging. PerformSelection then applies the sets to SelectedItems and
 * raises SelectionChanged. SelectedItem and _rangeSelectedItem are shared by all handlers as the
 * two anchors for Ctrl+Shift and Shift ranges. Neither event is raised when both sets are empty.
 */
using System;
using System.Collections.Generic;

namespace C1.WPF.Core
{
    internal class C1RangeSelectionManager
    {
        /// <summary>
        /// Guards against re-entry: a nested HandleSelectionChange or HandleSelectionChangeTest
        /// call made while a handler runs returns at once, for example from an event subscriber.
        /// </summary>
        private bool _isProcessing;

        /// <summary>
        /// Anchor for Shift ranges. It is set by a single selection, by a Ctrl toggle that adds,
        /// and by Ctrl+Shift. Shift itself never moves it, so repeated Shift clicks extend from the
        /// same point.
        /// </summary>
        private int _rangeSelectedItem;

        public event EventHandler<SelectionChangedEventArgs<int>> SelectionChanged;

        public event EventHandler<SelectionChangedEventArgs<int>> SelectionChanging;

        public C1SelectionMode SelectionMode { get; set; }

        public C1OrderedSet SelectedItems { get; private set; }

        /// <summary>
        /// Anchor for Ctrl+Shift ranges; it is null when nothing is selected.
        /// </summary>
        public int? SelectedItem { get; private set; }

        public C1RangeSelectionManager()
        {
            SelectionMode = C1SelectionMode.Single;
            SelectedItems = new C1OrderedSet();
        }

        /// <summary>
        /// Replaces the state directly; no events are raised and nothing is checked.
        /// </summary>
        public void SetSelection(C1OrderedSet items, int rangeSelectedItem, int? selectedItem)
        {
            SelectedItems = items;
            _rangeSelectedItem = rangeSelectedItem;
            SelectedItem = selectedItem;
        }

        /// <summary>
        /// isSelected is the requested new state of index. ctrl and shift change the result only in
        /// Extended mode, and ctrl also in Single mode to allow deselecting. Any other mode does
        /// nothing.
        /// </summary>
        public void HandleSelectionChange(int index, bool isSelected, bool ctrl = false, bool shift = false)
        {
            if (_isProcessing) return;
            _isProcessing = true;

            switch (SelectionMode)
            {
                case C1SelectionMode.Single:
                    HandleSingleSelection(index, isSelected, ctrl);
                    break;
                case C1SelectionMode.Multiple:
                    HandleNonConsecutiveSelection(index, isSelected);
                    break;
                case C1SelectionMode.Extended:
                    HandleExtendedSelection(index, isSelected, ctrl, shift);
                    break;
            }
            _isProcessing = false;
        }

        /// <summary>
        /// Resets the anchor to 0, so after a clear a Shift-click at 5 selects 0..5. On an empty
        /// selection no event fires.
        /// </summary>
        public void ClearSelection()
        {
            var removedItems = new C1OrderedSet(SelectedItems);
            var addedItems = new C1OrderedSet();

            _rangeSelectedItem = 0;
            SelectedItem = null;

            OnSelectionChanging(addedItems, removedItems);
            PerformSelection(addedItems, removedItems);
        }

        /// <summary>
        /// A plain click is handled as Single with ctrl true, so a click with isSelected false can
        /// deselect the selected item.
        /// </summary>
        private void HandleExtendedSelection(int index, bool isSelected, bool ctrl, bool shift)
        {
            if (ctrl && shift) HandleMultipleRangeSelection(index);
            else if (ctrl) HandleNonConsecutiveSelection(index, isSelected);
            else if (shift) HandleConsecutiveSelection(index);
            else HandleSingleSelection(index, isSelected, true);
        }

        /// <summary>
        /// Adds the range from SelectedItem to index without removing anything. For example, with
        /// SelectedItem 3 and index 7 it adds 3..7; the Shift anchor becomes 7 and SelectedItem
        /// stays 3. If nothing is selected or index equals SelectedItem, no event fires.
        /// </summary>
        private void HandleMultipleRangeSelection(int index)
        {
            var removedItems = new C1OrderedSet();
            var addedItems = new C1OrderedSet();
            var addedRange = new Range<int>(index, index);

            // Orders the ends so that the range start is not above its end.
            if (SelectedItem != null) addedRange = SelectedItem < index ? new Range<int>((int)SelectedItem, index) : new Range<int>(index, (int)SelectedItem);

            if (SelectedItem != null && SelectedItem != index)
            {
                addedItems.Add(addedRange);
                _rangeSelectedItem = index;
            }

            OnSelectionChanging(addedItems, removedItems);
            PerformSelection(addedItems, removedItems);
        }

        /// <summary>
        /// Removes only a selected index when isSelected is false, and adds only an unselected one
        /// when isSelected is true; other cases do nothing. Removing leaves both anchors unchanged,
        /// but PerformSelection nulls SelectedItem if the set empties.
        /// </summary>
        private void HandleNonConsecutiveSelection(int index, bool isSelected)
        {
            var addedItems = new C1OrderedSet();
            var removedItems = new C1OrderedSet();
            var range = new Range<int>(index, index);

            if (SelectedItems.Contains(index) && !isSelected)
            {
                removedItems.Add(range);
                OnSelectionChanging(addedItems, removedItems);
                PerformSelection(addedItems, removedItems);
            }
            else if (!SelectedItems.Contains(index) && isSelected)
            {
                addedItems.Add(range);
                SelectedItem = index;
                _rangeSelectedItem = (int)SelectedItem;

                OnSelectionChanging(addedItems, removedItems);
                PerformSelection(addedItems, removedItems);
            }
        }

        /// <summary>
        /// Replaces the whole selection with the range from the anchor to index. For example, with
        /// anchor 2 and index 6 it removes everything, adds 2..6 and sets SelectedItem to 6, while
        /// the anchor stays 2.
        /// </summary>
        private void HandleConsecutiveSelection(int index)
        {
            var range = _rangeSelectedItem < index  
                ? new Range<int>(_rangeSelectedItem, index)
                : new Range<int>(index, _rangeSelectedItem);

            // Skips only when the sole selected element equals index.
            if (SelectedItems.Count != 1 || !SelectedItems[0].Equals(index))
            {
                var removedItems = new C1OrderedSet(SelectedItems);
                var addedItems = new C1OrderedSet { range };

                SelectedItem = index;

                OnSelectionChanging(addedItems, removedItems);
                PerformSelection(addedItems, removedItems);
            }
        }

        /// <summary>
        /// When deselecting, it acts only with ctrl and only if the first selected element equals
        /// index, and then it clears the whole selection.
        /// </summary>
        private void HandleSingleSelection(int index, bool isSelected, bool ctrl)
        {
            if (isSelected)
            {
                if (SelectedItems.Count != 1 || !SelectedItems[0].Equals(index))
                {
                    var removedItems = new C1OrderedSet(SelectedItems);
                    var addedItems = new C1OrderedSet { new Range<int>(index, index) };
                    _rangeSelectedItem = index;
                    SelectedItem = index;

                    OnSelectionChanging(addedItems, removedItems);
                    PerformSelection(addedItems, removedItems);
                }
            }
            else if (ctrl)
            {
                if (SelectedItems.Count > 0 && SelectedItems[0].Equals(index))
                {
                    var removedItems = new C1OrderedSet(SelectedItems);
                    var addedItems = new C1OrderedSet();
                    SelectedItem = null;

                    OnSelectionChanging(addedItems, removedItems);
                    PerformSelection(addedItems, removedItems);
                }
            }
        }

        /// <summary>
        /// Removal runs before addition, so items in both sets, as in the Shift and Single
        /// replacements, end up selected. Both sets are emptied after SelectionChanged has been
        /// raised.
        /// </summary>
        private void PerformSelection(C1OrderedSet addedItems, C1OrderedSet removedItems)
        {
            if (addedItems.Count > 0 || removedItems.Count > 0)
            {
                SelectedItems.Remove(removedItems);
                SelectedItems.Add(addedItems);

                if(SelectedItems.Count == 0)
                    SelectedItem = null;

                OnSelectionChanged(addedItems, removedItems);

                addedItems.Clear();
                addedItems = null;
                removedItems.Clear();
                removedItems = null;
            }
        }

        /// <summary>
        /// Raised before SelectedItems changes, so subscribers still see the old selection. It has
        /// no way to cancel the change.
        /// </summary>
        private void OnSelectionChanging(C1OrderedSet addedItems, C1OrderedSet removedItems)
        {
            if (addedItems.Count > 0 || removedItems.Count > 0)
            {
                var args = new SelectionChangedEventArgs<int>(addedItems, removedItems);
                SelectionChanging?.Invoke(this, args);
                args = null;
            }
        }

        private void OnSelectionChanged(C1OrderedSet addedItems, C1OrderedSet removedItems)
        {
            if (addedItems.Count > 0 || removedItems.Count > 0)
            {
                var args = new SelectionChangedEventArgs<int>(addedItems, removedItems);
                SelectionChanged?.Invoke(this, args);
                args = null;
            }
        }

        internal void Shift(int index)
        {
            SelectedItems.Shift(index, index);
        }

        internal void Shrink(int index)
        {
            SelectedItems.Shrink(index, index);
        }

        // TEST use only
        internal void HandleSelectionChangeTest(int index, bool ctl, bool shift)
        {
            if (_isProcessing) return;
            _isProcessing = true;

            switch (SelectionMode)
            {
                case C1SelectionMode.Multiple:
                    HandleMultipleSelectionTest(index, ctl, shift);
                    break;
                case C1SelectionMode.Single:
                    break;
            }
            _isProcessing = false;
        }

        /// <summary>
        /// Unlike Extended mode, a click with no modifier does nothing here, and Ctrl always adds.
        /// </summary>
        private void HandleMultipleSelectionTest(int index, bool ctl, bool shift)
        {
            if (ctl && shift) HandleMultipleRangeSelection(index);
            else if (ctl) HandleNonConsecutiveSelection(index, true);
            else if (shift) HandleConsecutiveSelection(index);
        }

        internal bool Contains(int index)
        {
            return SelectedItems.Contains(index);
        }
    }
}

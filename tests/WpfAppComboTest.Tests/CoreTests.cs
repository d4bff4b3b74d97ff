/*
 * Exercises C1RangeSelectionManager, which keeps the selection as index ranges written "a..b" and
 * updates them from clicks with optional Shift and Ctrl, in the default, Extended and Multiple
 * modes. Each test drives one new manager through HandleSelectionChange and compares the joined
 * ranges, SelectedItem and raised events. Shift and Shrink are checked as moving the ranges when
 * items are inserted or removed. One test also checks that StringToObjectConverter converts only
 * to string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using C1.WPF.Core;
using Xunit;

namespace WpfAppComboTest.Tests
{
    public class CoreTests
    {
        private static string Ranges(C1RangeSelectionManager manager)
        {
            // Joins the ranges with commas, so two ranges read like "3..4,6..7", and an empty
            // selection gives an empty string.
            return string.Join(",", manager.SelectedItems.Select(r => r.ToString()));
        }

        [Fact]
        public void SingleSelectionReplacesThePreviousIndexAndReportsBoth()
        {
            // With no SelectionMode set, a new click replaces the previous index.
            var manager = new C1RangeSelectionManager();
            var changes = new List<string>();
            // Records each event as added/removed, so "5..5/2..2" means 5 was selected and 2
            // dropped.
            manager.SelectionChanged += (s, e) => changes.Add(string.Join(",", e.AddedItems) + "/" + string.Join(",", e.RemovedItems));

            manager.HandleSelectionChange(2, true);
            manager.HandleSelectionChange(5, true);
            // Selecting 5 again changes nothing, so no third event is expected.
            manager.HandleSelectionChange(5, true);

            Assert.Equal("5..5", Ranges(manager));
            Assert.Equal(5, manager.SelectedItem);
            Assert.Equal(new[] { "2..2/", "5..5/2..2" }, changes);
        }

        [Fact]
        public void CtrlDeselectClearsOnlyTheSelectedIndex()
        {
            var manager = new C1RangeSelectionManager();
            // Ctrl-deselecting an index that isn't selected leaves the selection unchanged.
            manager.HandleSelectionChange(3, false, ctrl: true);
            Assert.Equal(0, manager.SelectedItems.Count);

            manager.HandleSelectionChange(2, true);
            manager.HandleSelectionChange(5, false, ctrl: true);
            Assert.Equal("2..2", Ranges(manager));

            // Removing the last selected index also sets SelectedItem to null.
            manager.HandleSelectionChange(2, false, ctrl: true);
            Assert.Equal(0, manager.SelectedItems.Count);
            Assert.Null(manager.SelectedItem);
        }

        [Fact]
        public void StringConvertersConvertOnlyToString()
        {
            var converter = new StringToObjectConverter(true);

            Assert.Equal("5", converter.ConvertTo(null, CultureInfo.InvariantCulture, 5, typeof(string)));
            // Any target type other than string fails with an ArgumentException or a type derived
            // from it.
            Assert.ThrowsAny<ArgumentException>(() => converter.ConvertTo(null, CultureInfo.InvariantCulture, 5, typeof(int)));
        }

        [Fact]
        public void ExtendedSelectionBuildsRangesWithShiftAndCtrl()
        {
            var manager = new C1RangeSelectionManager { SelectionMode = C1SelectionMode.Extended };

            manager.HandleSelectionChange(3, true);
            // Shift extends the range from the previous plain click at 3.
            manager.HandleSelectionChange(6, true, shift: true);
            Assert.Equal("3..6", Ranges(manager));

            manager.HandleSelectionChange(7, true, ctrl: true);
            // 7 is next to 3..6, so the two merge into one range.
            Assert.Equal("3..7", Ranges(manager));
            manager.HandleSelectionChange(5, false, ctrl: true);
            // Deselecting 5 splits the range in two.
            Assert.Equal("3..4,6..7", Ranges(manager));
            Assert.False(manager.Contains(5));

            manager.HandleSelectionChange(10, true, ctrl: true, shift: true);
            // Ctrl+Shift adds a range up to 10 while keeping 3..4 and leaving 5 unselected.
            Assert.Equal("3..4,6..10", Ranges(manager));

            manager.HandleSelectionChange(1, true);
            // A plain click drops every range and starts over.
            Assert.Equal("1..1", Ranges(manager));
        }

        [Fact]
        public void MultipleSelectionTogglesOnlyOnChange()
        {
            var manager = new C1RangeSelectionManager { SelectionMode = C1SelectionMode.Multiple };
            int events = 0;
            manager.SelectionChanged += (s, e) => events++;

            manager.HandleSelectionChange(1, true);
            manager.HandleSelectionChange(2, true);
            // Selecting 2 again and deselecting the unselected 4 change nothing, so only the first
            // two calls raise events.
            manager.HandleSelectionChange(2, true);
            manager.HandleSelectionChange(4, false);

            Assert.Equal("1..2", Ranges(manager));
            Assert.Equal(2, events);

            manager.ClearSelection();
            Assert.Equal(0, manager.SelectedItems.Count);
            Assert.Null(manager.SelectedItem);
        }

        [Fact]
        public void InsertedAndRemovedItemsMoveTheSelection()
        {
            var manager = new C1RangeSelectionManager { SelectionMode = C1SelectionMode.Extended };
            manager.HandleSelectionChange(2, true);
            manager.HandleSelectionChange(5, true, shift: true);

            // Shift(4) makes room for an item inserted at 4. Indexes from 4 up move by one, so
            // 2..5 becomes 2..3 and 5..6, and the new index 4 stays unselected.
            manager.Shift(4);
            Assert.Equal("2..3,5..6", Ranges(manager));
            Assert.False(manager.Contains(4));

            // Shrink(4) removes index 4, so 5..6 moves down to 4..5 and joins 2..3 as 2..5.
            // Shrink(0) then moves everything down by one.
            manager.Shrink(4);
            Assert.Equal("2..5", Ranges(manager));
            manager.Shrink(0);
            Assert.Equal("1..4", Ranges(manager));
        }
    }
}

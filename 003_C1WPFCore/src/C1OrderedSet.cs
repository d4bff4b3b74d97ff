using System;
using System.Collections;
using System.Collections.Generic;

namespace C1.WPF.Core
{
    /// <summary>
    /// A set of integers kept as sorted, disjoint ranges: adding 1..3 and then 4..6 leaves the one
    /// range 1..6, and removing 3 from it leaves 1..2 and 4..6. Count and the indexer are about
    /// ranges, Contains about single values.
    /// </summary>
    internal class C1OrderedSet : IEnumerable<Range<int>>
    {
        private readonly List<Range<int>> _ranges = new List<Range<int>>();

        public C1OrderedSet()
        {
        }

        public C1OrderedSet(C1OrderedSet other)
        {
            _ranges.AddRange(other._ranges);
        }

        public int Count => _ranges.Count;

        public Range<int> this[int index] => _ranges[index];

        public bool Contains(int value)
        {
            return IndexOf(value) >= 0;
        }

        /// <summary>
        /// Adds every value of the range, merging it with the ranges it overlaps or touches. A range
        /// given high to low is taken low to high.
        /// </summary>
        public void Add(Range<int> range)
        {
            int start = Math.Min(range.Start, range.End), end = Math.Max(range.Start, range.End);
            int i = 0;
            while (i < _ranges.Count && _ranges[i].End < start - 1)
                i++;
            while (i < _ranges.Count && _ranges[i].Start <= end + 1)
            {
                start = Math.Min(start, _ranges[i].Start);
                end = Math.Max(end, _ranges[i].End);
                _ranges.RemoveAt(i);
            }
            _ranges.Insert(i, new Range<int>(start, end));
        }

        public void Add(C1OrderedSet other)
        {
            foreach (var range in other._ranges)
                Add(range);
        }

        /// <summary>
        /// Removes every value of the range; a range that held values on both sides is split.
        /// </summary>
        public void Remove(Range<int> range)
        {
            int start = Math.Min(range.Start, range.End), end = Math.Max(range.Start, range.End);
            for (int i = _ranges.Count - 1; i >= 0; i--)
            {
                var r = _ranges[i];
                if (r.End < start || r.Start > end)
                    continue;
                _ranges.RemoveAt(i);
                if (r.End > end)
                    _ranges.Insert(i, new Range<int>(end + 1, r.End));
                if (r.Start < start)
                    _ranges.Insert(i, new Range<int>(r.Start, start - 1));
            }
        }

        public void Remove(C1OrderedSet other)
        {
            foreach (var range in other._ranges.ToArray())
                Remove(range);
        }

        public void Clear()
        {
            _ranges.Clear();
        }

        /// <summary>
        /// Makes room for the values start..end inserted in front of start: every value from start
        /// on moves up by their count, and a range across start is split there.
        /// </summary>
        public void Shift(int start, int end)
        {
            int count = end - start + 1;
            for (int i = _ranges.Count - 1; i >= 0; i--)
            {
                var r = _ranges[i];
                if (r.End < start)
                    break;
                if (r.Start >= start)
                {
                    _ranges[i] = new Range<int>(r.Start + count, r.End + count);
                }
                else
                {
                    _ranges[i] = new Range<int>(r.Start, start - 1);
                    _ranges.Insert(i + 1, new Range<int>(start + count, r.End + count));
                }
            }
        }

        /// <summary>
        /// Undoes Shift: the values start..end are taken out and every value after end moves down
        /// by their count, so the ranges on both sides may join.
        /// </summary>
        public void Shrink(int start, int end)
        {
            int count = end - start + 1;
            Remove(new Range<int>(start, end));
            var moved = new List<Range<int>>();
            for (int i = _ranges.Count - 1; i >= 0 && _ranges[i].Start > end; i--)
            {
                moved.Add(new Range<int>(_ranges[i].Start - count, _ranges[i].End - count));
                _ranges.RemoveAt(i);
            }
            foreach (var range in moved)
                Add(range);
        }

        public IEnumerator<Range<int>> GetEnumerator()
        {
            return _ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(int value)
        {
            int lo = 0, hi = _ranges.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (value < _ranges[mid].Start)
                    hi = mid - 1;
                else if (value > _ranges[mid].End)
                    lo = mid + 1;
                else
                    return mid;
            }
            return -1;
        }
    }
}

using System;
using System.Collections.Generic;

namespace C1.WPF.Core
{
    /// <summary>
    /// A closed range of values, from Start to End, both included.
    /// </summary>
    internal struct Range<T> : IEquatable<Range<T>>
        where T : IComparable<T>
    {
        public Range(T start, T end)
        {
            Start = start;
            End = end;
        }

        public T Start { get; }

        public T End { get; }

        /// <summary>
        /// A range equals a value when it holds that value alone.
        /// </summary>
        public bool Equals(T value)
        {
            return Start.CompareTo(value) == 0 && End.CompareTo(value) == 0;
        }

        public bool Equals(Range<T> other)
        {
            return Start.CompareTo(other.Start) == 0 && End.CompareTo(other.End) == 0;
        }

        public override bool Equals(object obj)
        {
            return obj is Range<T> range ? Equals(range) : obj is T value && Equals(value);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Start, End);
        }

        public override string ToString()
        {
            return Start + ".." + End;
        }
    }

    /// <summary>
    /// Carries the ranges added to and removed from a selection.
    /// </summary>
    internal class SelectionChangedEventArgs<T> : EventArgs
        where T : IComparable<T>
    {
        public SelectionChangedEventArgs(IEnumerable<Range<T>> addedItems, IEnumerable<Range<T>> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IEnumerable<Range<T>> AddedItems { get; }

        public IEnumerable<Range<T>> RemovedItems { get; }
    }
}

/*
 * LINQ-style helpers that run an action per item, take a maximum that yields 0 for an empty
 * sequence, and test whether a collection holds any of several values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.WPF.Core
{
    internal static class IEnumerableEx
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T value in enumeration)
            {
                action(value);
            }
        }

        public static double MaxOrDefault<T>(this IEnumerable<T> enumeration, Func<T, double> selector)
        {
            // Checking Any() first avoids the exception Max throws on an empty sequence; a
            // non-empty sequence is enumerated twice.
            return enumeration.Any() ? enumeration.Max(selector) : 0;
        }

        public static int MaxOrDefault<T>(this IEnumerable<T> enumeration, Func<T, int> selector)
        {
            return enumeration.Any() ? enumeration.Max(selector) : 0;
        }

        public static bool ContainsAny<T>(this ICollection<T> list, params T[] values)
        {
            foreach (T value in values)
            {
                if (list.Contains(value)) return true;
            }
            return false;
        }
    }
}

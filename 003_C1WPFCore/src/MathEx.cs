/*
 * Static helpers for clamping values, picking extremes and taking a non-negative remainder over
 * dates, integers and floating values; each method stands alone and keeps no state.
 */
using System;


namespace C1.WPF.Core
{
    static class MathEx
    {
        /// <summary>
        /// Compares the tick counts and builds a new DateTime from the smaller one, so the result
        /// has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime Min(DateTime date1, DateTime date2)
        {
            return new DateTime(Math.Min(date1.Ticks, date2.Ticks));
        }

        public static DateTime Max(DateTime date1, DateTime date2)
        {
            return new DateTime(Math.Max(date1.Ticks, date2.Ticks));
        }

        public static int AbsMod(int x, int m)
        {
            // C# % keeps the sign of x, so a negative remainder is shifted up by m: x = -7, m = 3
            // gives -1, then 2; m = 0 throws DivideByZeroException.
            var res = x % m;
            return res >= 0 ? res : res + m;
        }

        internal static double Max(params double[] values)
        {
            // An empty array throws; otherwise the MinValue seed is replaced by the first element
            // and then by any larger one.
            if (values.Length < 1)
                throw new ArgumentException("values should have at least one element");

            var res = double.MinValue;

            foreach (var value in values)
                res = Math.Max(res, value);

            return res;
        }

        internal static int Max(params int[] values)
        {
            if (values.Length < 1)
                throw new ArgumentException("values should have at least one element");

            var res = int.MinValue;

            foreach (var value in values)
                res = Math.Max(res, value);

            return res;
        }

        /// <summary>
        /// When min &gt; max the flag decides which bound wins: min = 10, max = 5, value = 7 gives
        /// 5 when maxPriority is true and 10 when it is false.
        /// </summary>
        internal static int Between(int min, int max, int value, bool maxPriority = true)
        {
            if (maxPriority)
                return Math.Min(max, Math.Max(min, value));
            else
                return Math.Max(min, Math.Min(max, value));
        }

        internal static double Between(double min, double max, double value, bool maxPriority = true)
        {
            if (maxPriority)
                return Math.Min(max, Math.Max(min, value));
            else
                return Math.Max(min, Math.Min(max, value));
        }

        internal static float Between(float min, float max, float value, bool maxPriority = true)
        {
            if (maxPriority)
                return Math.Min(max, Math.Max(min, value));
            else
                return Math.Max(min, Math.Min(max, value));
        }
    }
}

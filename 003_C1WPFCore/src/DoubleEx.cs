using System;

namespace C1.WPF.Core
{
    internal static class DoubleEx
    {
        // based on https://dspace.lboro.ac.uk/dspace-jspui/bitstream/2134/16874/1/ApproximateEquals.pdf
        // this is the smallest e, such that 1 + e is different to 1 :
        // 0,000000000000000111022302462516

        const double Epsilon = 1e-15; // smaller than that they would appear equal when drawn on the screen
        // Cannot "just" use <= because of floating-point rounding errors

        /// <summary>
        /// Compares two double floating-point values with respect to the precision.
        /// </summary>
        /// <param name="src">The source value.</param>
        /// <param name="dest">The destination value.</param>
        /// <returns><c>true</c> if <paramref name="src"/> approximate equals <paramref name="dest"/>; otherwise <c>false</c>.</returns>
        public static bool ApproximateEquals(this double src, double dest)
        {
            // The tolerance is absolute, not relative. Near 1e6, adjacent doubles are about
            // 1.2e-10 apart, so only exact equality passes there, while 0.1 + 0.2 still equals
            // 0.3.
            return Math.Abs(src - dest) <= Epsilon;
        }

        /// <summary>
        /// Compares two double floating-point values.
        /// </summary>
        /// <param name="x">The value in left of the expression.</param>
        /// <param name="y">The value in right of the expression.</param>
        /// <returns>true if <paramref name="x"/> is equals to <paramref name="y"/>, or both <paramref name="x"/> and <paramref name="y"/> are NaN or infinity; otherwise, false.</returns>
        public static bool EqualsOrBothNanOrInfinity(double x, double y)
        {
            // Needed because NaN compares unequal to everything and infinity minus infinity is
            // NaN, so ApproximateEquals alone never matches these.
            if (double.IsNaN(x) && double.IsNaN(y))
            {
                return true;
            }

            if (double.IsPositiveInfinity(x) && double.IsPositiveInfinity(y))
            {
                return true;
            }

            if (double.IsNegativeInfinity(x) && double.IsNegativeInfinity(y))
            {
                return true;
            }

            return x.ApproximateEquals(y);
        }

        internal static bool IsFinite(this double value)
        {
            // False for NaN and for both infinities.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}

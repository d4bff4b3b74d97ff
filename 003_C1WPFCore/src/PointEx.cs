/*
 * Computes the straight-line Euclidean distance between two points as the square root of the
 * summed squared differences.
 */
using System;
using System.Windows;

namespace C1.WPF.Core
{
    internal static class PointEx
    {
        public static double Distance(this Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }
    }
}

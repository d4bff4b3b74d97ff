/*
 * Supplies placeholder data for design-time display: each DesignTimeItem fills its properties from
 * one shared Random, picking strings from DESIGN_TIME_DATA and generating the numbers directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Core;

namespace C1.WPF.Core
{
    public static class DesignTimeEx
    {
        public class DesignTimeItem
        {
            public DesignTimeItem()
            {
                Property1 = GetRandomString();
                Property2 = GetRandomString();
                // Next() gives a non-negative int below int.MaxValue, and NextDouble a value from
                // 0 up to but not including 1.
                Property3 = DESIGN_TIME_RANDOM.Next();
                Property4 = DESIGN_TIME_RANDOM.NextDouble();
                Property5 = GetRandomString();
            }

            public string Property1 { get; set; }
            public string Property2 { get; set; }
            public int Property3 { get; set; }
            public double Property4 { get; set; }
            public string Property5 { get; set; }

            /// <summary>
            /// Lists that show items through ToString display the item's first phrase.
            /// </summary>
            public override string ToString()
            {
                return Property1;
            }
        }

        private static string[] DESIGN_TIME_DATA
             = new string[] {
                "Lorem ipsum",
                "Sed ut perspiciatis",
                "Quis autem vel eum",
                "Duis aute irure",
                "Duis aute irure",
                "Ullam corporis suscipit",
                "Nemo enim ipsam voluptatem",
                "Adipisci velit",
                "Molestiae consequatu", };

        private static Random DESIGN_TIME_RANDOM = new Random();

        internal static string GetRandomString()
        {
            // Next's upper bound is exclusive, so every index from 0 to Length − 1 can be drawn.
            return DESIGN_TIME_DATA[DESIGN_TIME_RANDOM.Next(0, DESIGN_TIME_DATA.Length)];
        }
    }
}

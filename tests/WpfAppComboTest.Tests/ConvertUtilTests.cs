/*
 * Pins down how the ConvertUtil singleton turns loose input (null, DBNull, text with symbols,
 * out-of-range numbers, malformed dates, DataRow fields) into strings, booleans, numbers, dates
 * and time spans. Bad input mostly falls back to a default instead of throwing. The tests share
 * only the instance and the current culture, and each one just calls it and asserts the results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using WpfAppComboTest;
using Xunit;

namespace WpfAppComboTest.Tests
{
    public class ConvertUtilTests
    {
        /// <summary>
        /// Every test uses the shared ConvertUtil.Instance rather than a fresh converter.
        /// </summary>
        private readonly ConvertUtil _convert = ConvertUtil.Instance;

        public ConvertUtilTests()
        {
            // xUnit creates a new class instance per test, so this runs before each test. It makes
            // "." the decimal separator and "," the group separator, which the expected strings
            // rely on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void StringsAndBooleans()
        {
            Assert.Equal("", _convert.ToString((object)null));
            Assert.Equal("-", _convert.ToString(DBNull.Value, "-"));
            // Trimming is on by default; passing false keeps the spaces.
            Assert.Equal("a b", _convert.ToString((object)" a b "));
            Assert.Equal(" a ", _convert.ToString((object)" a ", false));
            Assert.Equal("x", _convert.ToStringDefaultValue("", "x"));
            Assert.Equal("'a','b'", _convert.ListStringToStringComma(new List<string> { "a", "b" }));
            Assert.Equal("  abc  ", _convert.CenterString("abc", 8));

            // The number 1 counts as true but the text "true" does not, and false is written as
            // "0".
            Assert.False(_convert.ToBoolean((object)null));
            Assert.False(_convert.ToBoolean((object)DBNull.Value));
            Assert.True(_convert.ToBoolean((object)1));
            Assert.False(_convert.ToBoolean("true"));
            Assert.Equal("0", _convert.ToBoolString(false));
        }

        [Fact]
        public void NumbersFallBackToTheirDefaults()
        {
            // Decoration around a readable number is dropped, so "12.5%" gives 12.5. Unreadable or
            // DBNull input falls back to the given default, or to 0.
            Assert.Equal(12.5m, _convert.ToDecimal("12.5%"));
            Assert.Equal(7m, _convert.ToDecimal((object)"abc", 7m));
            Assert.Equal(0m, _convert.ToDecimal((object)DBNull.Value));
            // Midpoints go to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
            Assert.Equal(2, _convert.ToInt32("2.5"));
            Assert.Equal(4, _convert.ToInt32("3.5"));
            Assert.Equal(-1, _convert.ToInt32("x", -1));
            Assert.Equal(5L, _convert.ToInt64(null, 5L));
            Assert.Equal(0L, _convert.ToInt64((object)null));
            Assert.Equal(1.5, _convert.ToDouble("1.5"));
            // 300 doesn't fit in a byte, so the expected result is the default 0 rather than an
            // overflow.
            Assert.Equal(0, _convert.ToByte(300));
            Assert.Equal(-150m, _convert.ToDecimalNegative("150"));
            // The group separator is accepted. GetNumeric also drops a trailing non-digit suffix
            // while keeping the minus sign and the decimals.
            Assert.True(_convert.IsNumeric("1,234"));
            Assert.Equal(-1234.5m, _convert.GetNumeric("-1,234.5원"));

            // Only the fractional part is kept, with the input's sign: 2.7 gives 0.7 and -2.7
            // gives -0.7.
            Assert.Equal(0.7m, _convert.GetOnlyDecimal("2.7"));
            Assert.Equal(0.3m, _convert.GetOnlyDecimal(2.3m));
            Assert.Equal(-0.7m, _convert.GetOnlyDecimal("-2.7"));
            Assert.Equal(0m, _convert.GetOnlyDecimal(DBNull.Value));
        }

        [Fact]
        public void RoundingAndFormatting()
        {
            // Unlike ToInt32, RoundAmount rounds midpoints away from zero (2.345 to 2.35, -2.345
            // to -2.35) and adds group separators. A negative digit count gives an empty string.
            Assert.Equal("2.35", _convert.RoundAmount(2.345m, 2));
            Assert.Equal("-2.35", _convert.RoundAmount(-2.345m, 2));
            Assert.Equal("1,235", _convert.RoundAmount(1234.5m, 0));
            Assert.Equal("0.5", _convert.RoundAmount(0.5m, 1));
            Assert.Equal("", _convert.RoundAmount(1m, -1));
            Assert.Equal(1234.57m, _convert.RoundAmountDecimal(1234.567m, 2));
            Assert.Equal("-1,234.5", _convert.ToDecimalNegative("1234.5", 1));
            // The point is placed the given number of digits from the right, so 12345 with 2 gives
            // "123.45".
            Assert.Equal("123.45", _convert.MakePointString(12345, 2));
        }

        [Fact]
        public void DatesAndTimeSpans()
        {
            // Null and unparseable text fall back to the fixed date below unless a default is
            // passed.
            Assert.Equal(new DateTime(1900, 1, 1), _convert.ToDateTime(null));
            Assert.Equal(new DateTime(1900, 1, 1), _convert.ToDateTime("not a date"));
            Assert.Equal(new DateTime(2001, 2, 3), _convert.ToDateTime("", new DateTime(2001, 2, 3)));
            // Bill dates are eight-digit year-month-day text, so the six-digit "202001" gives
            // null. The Q variants return null on failure instead of the fixed fallback date.
            Assert.Equal(new DateTime(2020, 1, 29), _convert.FromBillDateToDateTimeQ("20200129"));
            Assert.Null(_convert.FromBillDateToDateTimeQ("202001"));
            Assert.Null(_convert.ToDateTimeQ("x"));
            Assert.Equal(new DateTime(2001, 2, 3), _convert.ToDateTimeQ(null, new DateTime(2001, 2, 3)));

            // Numbers of any type, and numeric text, count as minutes, so 90 means 1 h 30 min.
            Assert.Equal(TimeSpan.FromMinutes(90), _convert.ToTimeSpan((object)90));
            Assert.Equal(TimeSpan.FromMinutes(90), _convert.ToTimeSpan((object)90m));
            Assert.Equal(TimeSpan.FromMinutes(90), _convert.ToTimeSpan((object)90L));
            Assert.Equal(TimeSpan.FromMinutes(90), _convert.ToTimeSpan((object)"90"));
            Assert.Equal(TimeSpan.Zero, _convert.ToTimeSpan((object)DBNull.Value));
            // The parts are written as hours:minutes:seconds without zero padding.
            Assert.Equal("1:0:5", _convert.ToTimeSpanString(new TimeSpan(1, 0, 5)));
            Assert.Equal(new TimeSpan(1, 0, 5), _convert.ToTimeSpan(new TimeSpan(1, 0, 5)));
            Assert.Equal(TimeSpan.FromSeconds(30), _convert.ToTimeSpan(TimeSpan.FromSeconds(30)));
            // 150 seconds is 2.5 minutes, and the expected whole-minute result is 2.
            Assert.Equal(2, _convert.ToIntFromTimeSpan(TimeSpan.FromSeconds(150)));
        }

        [Fact]
        public void DataRowFieldsGiveTrimmedTextOrTheDefault()
        {
            var table = new DataTable();
            table.Columns.Add("STOCK_NAME");
            table.Columns.Add("STOCK_CODE");
            // One field holds padded text and the other holds DBNull.
            var row = table.Rows.Add(" 삼성전자 ", DBNull.Value);

            Assert.Equal("삼성전자", _convert.DataRowFieldValue(row, "STOCK_NAME"));
            Assert.Equal("none", _convert.DataRowFieldValue(row, "STOCK_CODE", "none"));
            // A missing column gives an empty string, but the overload passed false is expected to
            // throw ArgumentException instead.
            Assert.Equal("", _convert.DataRowFieldValue(row, "MISSING"));
            Assert.Throws<ArgumentException>(() => _convert.DataRowFieldValue(row, "MISSING", false));
        }
    }
}

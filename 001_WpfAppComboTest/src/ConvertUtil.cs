using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace WpfAppComboTest
{
    /// <summary>
    /// Stateless conversion helpers reached through Instance; null and DBNull map to a default
    /// value instead of throwing wherever a default is taken.
    /// </summary>
    public class ConvertUtil
    {
        #region Singleton
        static ConvertUtil m_ConvertUtil;
        private ConvertUtil() { }
        public static ConvertUtil Instance
        {
            get
            {
                // Lazy creation without a lock, so two threads arriving first may each build an
                // instance; that is harmless only because the class holds no state.
                if (m_ConvertUtil == null) m_ConvertUtil = new ConvertUtil();
                return m_ConvertUtil;
            }
        }
        #endregion
        /// <summary>
        /// 문자열로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>문자열</returns>
        public string ToString(string obj)
        {
            try
            {
                return ToString(obj, string.Empty);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 문자열로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 null 인경우</param>
        /// <returns>문자열</returns>
        public string ToString(string obj, string defaultvalue)
        {
            try
            {
                string strResult = defaultvalue;
                if (obj == null) return strResult;
                return obj;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 문자열로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>문자열</returns>
        public string ToString(object obj)
        {
            try
            {
                return ToString(obj, string.Empty);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 문자열로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 null 인경우</param>
        /// <returns>문자열</returns>
        public string ToString(object obj, string defaultvalue)
        {
            try
            {
                return ToString(obj, defaultvalue, true);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 문자열로 변경 (defaultvalue 빈값)
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="trim">문자열 앞,뒤의 빈공간 제거</param>
        /// <returns>문자열</returns>
        public string ToString(object obj, bool trim)
        {
            try
            {
                return ToString(obj, string.Empty, trim);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 문자열로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 null 인경우</param>
        /// <param name="trim">문자열 앞,뒤의 빈공간 제거</param>
        /// <returns>문자열</returns>
        public string ToString(object obj, string defaultvalue, bool trim)
        {
            try
            {
                if (obj == null) return defaultvalue;
                // Database reads give DBNull rather than null for empty columns, so both must fall
                // back to the default.
                if (DBNull.Value.Equals(obj)) return defaultvalue;
                return trim ? obj.ToString().Trim() : obj.ToString();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// bool으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>bool</returns>
        public bool ToBoolean(object obj)
        {
            try
            {
                // A null obj reaches the string overload as null, which gives false.
                return ToBoolean(obj?.ToString());
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// bool으로 변경
        /// </summary>
        /// <param name="str">변경할 객체</param>
        /// <returns>bool</returns>
        public bool ToBoolean(string str)
        {
            try
            {
                if (str == null) return false;
                if (str == string.Empty) return false;
                // Only the exact text "1" is true; "true", "Y" or " 1" all give false.
                return (str == "1");
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// bool을 string으로 변경
        /// </summary>
        /// <param name="value">변경할 객체</param>
        /// <returns>string</returns>
        public string ToBoolString(bool value)
        {
            try
            {
                return value ? "1" : "0";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Decimal으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Decimal</returns>
        public decimal ToDecimal(object obj)
        {
            try
            {

                return ToDecimal(obj, decimal.Zero);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Decimal으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 변경되지 않는 경우</param>
        /// <returns>Decimal</returns>
        public decimal ToDecimal(object obj, decimal defaultvalue)
        {
            try
            {

                if (obj == null) return defaultvalue;
                if (DBNull.Value.Equals(obj)) return defaultvalue;
                return ToDecimal(obj.ToString(), defaultvalue);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Decimal으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 변경되지 않는 경우</param>
        /// <returns>Decimal</returns>
        public decimal ToDecimal(string obj, decimal defaultvalue)
        {
            try
            {
                if (string.IsNullOrEmpty( obj)) return defaultvalue;
                decimal v;
                // A percent sign is removed before parsing, so "12.5%" gives 12.5 rather than the
                // default.
                if (!decimal.TryParse(obj.Replace("%", ""), out v))
                    return defaultvalue;
                return v;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Decimal으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Decimal</returns>
        public decimal ToDecimal(string obj)
        {
            try
            {
                return ToDecimal(obj, decimal.Zero);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Decimal으로 변경후 음수 처리
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Decimal</returns>
        public decimal ToDecimalNegative(string obj)
        {
            try
            {
                if (string.IsNullOrEmpty(obj)) return 0m;
                decimal v;
                if (!decimal.TryParse(obj, out v))
                    return 0m;
                // Parses and flips the sign: "150" gives -150 and "-3" gives 3; text that won't
                // parse gives 0.
                return v * (-1);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// string으로 변경후 음수 처리
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>string</returns>
        public string ToDecimalNegative(string obj, int point)
        {
            try
            {
                // Output is a grouped string; "1234.5" with point 1 gives "-1,234.5".
                return RoundAmount(ToDecimalNegative(obj), point);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Decimal으로 변경후 소수점만 반환
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Decimal</returns>
        public decimal GetOnlyDecimal(object obj)
        {
            try
            {

                if (obj == null) return decimal.Zero;
                if (DBNull.Value.Equals(obj)) return decimal.Zero;
                // The remainder of a division by 1 keeps the sign: "2.7" gives 0.7 and "-2.7" gives
                // -0.7.
                decimal calc = ToDecimal(obj.ToString()) % 1;
                return calc;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Int32으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Int32</returns>
        public int ToInt32(object obj)
        {
            try
            {
                return ToInt32(obj, 0);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Int32으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 변경되지 않는 경우</param>
        /// <returns>Int32</returns>
        public int ToInt32(object obj, int defaultvalue)
        {
            try
            {

                if (obj == null) return defaultvalue;
                if (DBNull.Value.Equals(obj)) return defaultvalue;
                decimal v;
                if (!decimal.TryParse(obj.ToString(), out v))
                    return defaultvalue;
                // Rounds half to even: 2.5 gives 2 and 3.5 gives 4; a value outside the Int32
                // range throws OverflowException.
                return Convert.ToInt32(v);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Int64으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 변경되지 않는 경우</param>
        /// <returns>Int64</returns>
        public Int64? ToInt64(object obj, Int64? defaultvalue)
        {
            try
            {
                if (obj == null) return defaultvalue;
                if (DBNull.Value.Equals(obj)) return defaultvalue;
                decimal v;
                if (!decimal.TryParse(obj.ToString(), out v))
                    return defaultvalue;
                // Rounds half to even like ToInt32; a value outside the Int64 range throws.
                return Convert.ToInt64(v);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Int64 으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Int64</returns>
        public Int64 ToInt64(object obj)
        {
            try
            {

                if (obj == null) return 0;
                if (DBNull.Value.Equals(obj)) return 0;
                decimal v;
                if (!decimal.TryParse(obj.ToString(), out v))
                    return 0;
                return Convert.ToInt64(v);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Double으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Double</returns>
        public double ToDouble(object obj)
        {
            try
            {
                return ToDouble(obj, 0);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Double으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultvalue">obj 가 변경되지 않는 경우</param>
        /// <returns>Double</returns>
        public double ToDouble(object obj, double defaultvalue)
        {
            try
            {
                if (obj == null) return defaultvalue;
                if (DBNull.Value.Equals(obj)) return defaultvalue;
                double v;
                if (!double.TryParse(obj.ToString(), out v))
                    return defaultvalue;
                return v;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Byte으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>Byte</returns>
        public byte ToByte(object obj)
        {
            try
            {
                // Any failed conversion, including null-free overflow such as 300, yields 0 rather
                // than throwing.
                return Convert.ToByte(obj);
            }
            catch
            {
                return Convert.ToByte(0);
            }
        }

        /// <summary>
        /// DateTime으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>DateTime</returns>
        public DateTime ToDateTime(object obj)
        {
            try
            {
                // Null, empty text and unparseable input all yield 1900-01-01 as the no-date
                // value.
                if (obj == null || (obj is string && ((string)obj) == string.Empty)) return Convert.ToDateTime("1900-01-01");
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return Convert.ToDateTime("1900-01-01");
            }
        }

        /// <summary>
        /// DateTime으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultdate">obj가 변경되지 않는 경우</param>
        /// <returns>DateTime</returns>
        public DateTime ToDateTime(object obj, DateTime defaultdate)
        {
            try
            {
                if (obj == null || (obj is string && ((string)obj) == string.Empty)) return defaultdate;
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return defaultdate;
            }
        }
        /// <summary>
        /// 분단위 정수를 TimeSpan으로 변경
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns>TimeSpan</returns>
        public TimeSpan ToTimeSpan(object obj)
        {
            try
            {
                // Any number or numeric text converts, as ToInt32 does: 90m, 90L and "90" all give
                // 90 minutes, and DBNull gives 0.
                return new TimeSpan(0, ToInt32(obj), 0);
            }
            catch
            {
                return new TimeSpan();
            }
        }
        /// <summary>
        /// timespan을 문자열로
        /// </summary>
        /// <param name="span"> timespan</param>
        /// <returns>timespan문자열</returns>
        public string ToTimeSpanString(TimeSpan span)
        {
            try
            {
                // Hours, minutes and seconds keep their places, zero or not, so 1h 0m 5s gives
                // "1:0:5" and 30s gives "0:0:30"; days lead only when there are any.
                string str = string.Format("{0}{1}{2}{3}",
                    (span.Days > 0) ? string.Format("{0:0}:", span.Days) : string.Empty,
                    string.Format("{0:0}:", span.Hours),
                    string.Format("{0:0}:", span.Minutes),
                    string.Format("{0:0}", span.Seconds));
                return str;
            }
            catch
            {
                return "0";
            }
        }
        /// <summary>
        /// TimeSpan을 문자열로 변경후 다시 TimeSpan으로 변경
        /// </summary>
        /// <param name="span">변경할 객체</param>
        /// <returns>TimeSpan</returns>
        public TimeSpan ToTimeSpan(TimeSpan span)
        {
            try
            {
                // The text keeps every part in its place, so parsing it gives the span back to the
                // second: 1h 0m 5s gives "1:0:5".
                return TimeSpan.Parse(ToTimeSpanString(span));
            }
            catch
            {
                return new TimeSpan();
            }
        }
        /// <summary>
        /// TimeSpan값을 분단위 정수로 변경
        /// </summary>
        /// <param name="span">변경객체</param>
        /// <returns></returns>
        public int ToIntFromTimeSpan(TimeSpan span)
        {
            try
            {
                // TotalMinutes is a double and rounds half to even, so 90 seconds gives 2 and 150
                // seconds gives 2.
                return Instance.ToInt32(span.TotalMinutes);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Null이 가능한 DateTime
        /// </summary>
        /// <param name="obj">변경값</param>
        /// <returns>DateTime</returns>
        public DateTime? ToDateTimeQ(object obj)
        {
            try
            {
                // Convert.ToDateTime would give DateTime.MinValue for null, so null is returned
                // first; bad input reaches null too.
                if (obj == null) return null;
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null이 가능한 DateTime
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <param name="defaultdate">obj가 변경되지 않는 경우</param>
        /// <returns>DateTime</returns>
        public DateTime? ToDateTimeQ(object obj, DateTime defaultdate)
        {
            try
            {
                if (obj == null) return defaultdate;
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return defaultdate;
            }
        }

        /// <summary>
        /// bill_date 를 DateTime으로 변경함
        /// </summary>
        /// <param name="obj">변경할 객체</param>
        /// <returns></returns>
        public DateTime? FromBillDateToDateTimeQ(object obj)
        {
            if (obj == null) return null;
            // Expects yyyyMMdd in the first eight characters; "20200129" gives 2020-01-29 and
            // anything shorter gives null.
            if (obj.ToString().Length < 8) return null;
            try
            {
                return ToDateTimeQ(string.Format("{0}-{1}-{2}",
                    obj.ToString().Substring(0, 4),
                    obj.ToString().Substring(4, 2),
                    obj.ToString().Substring(6, 2)));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 데이터로우의 필드값으로 변경
        /// </summary>
        /// <param name="datarow">데이터로우</param>
        /// <param name="fieldname">필드명</param>
        /// <returns>필드에 해당하는 값</returns>
        public string DataRowFieldValue(DataRow datarow, string fieldname)
        {
            try
            {
                return DataRowFieldValue(datarow, fieldname, true, string.Empty);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 데이터로우의 필드값으로 변경
        /// </summary>
        /// <param name="datarow">데이터로우</param>
        /// <param name="fieldname">필드명</param>
        /// <param name="defaultvalue">null일 경우 디폴트값</param>
        /// <returns>필드에 해당하는 값</returns>
        public string DataRowFieldValue(DataRow datarow, string fieldname, string defaultvalue)
        {
            try
            {
                return DataRowFieldValue(datarow, fieldname, true, defaultvalue);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 데이터로우의 필드값으로 변경
        /// </summary>
        /// <param name="datarow">데이터로우</param>
        /// <param name="fieldname">필드명</param>
        /// <param name="checkfield">칼럼체크여부</param>
        /// <returns>필드에 해당하는 값</returns>
        public string DataRowFieldValue(DataRow datarow, string fieldname, bool checkfield)
        {
            try
            {
                return DataRowFieldValue(datarow, fieldname, checkfield, string.Empty);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 데이터로우의 필드값으로 변경
        /// </summary>
        /// <param name="datarow">데이터로우</param>
        /// <param name="fieldname">필드명</param>
        /// <param name="checkfield">칼럼체크여부</param>
        /// <param name="defaultvalue">null일 경우 디폴트값</param>
        /// <returns>필드에 해당하는 값</returns>
        public string DataRowFieldValue(DataRow datarow, string fieldname, bool checkfield, string defaultvalue)
        {
            try
            {
                if (datarow == null || string.IsNullOrEmpty(fieldname)) return defaultvalue;
                if (checkfield)
                {
                    // With checkfield false a missing column makes the indexer throw, and the
                    // catch below rethrows it.
                    if (!datarow.Table.Columns.Contains(fieldname)) return defaultvalue;
                }
                // Goes through the object overload, so values are trimmed and DBNull gives
                // defaultvalue.
                return ToString(datarow[fieldname], defaultvalue);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 숫자인지 판단
        /// </summary>
        /// <param name="str">판단할 문자열</param>
        /// <returns></returns>
        public bool IsNumeric(string str)
        {
            try
            {
                decimal v;
                // Uses the current culture, so grouping separators are accepted: "1,234" counts as
                // numeric.
                return decimal.TryParse(str, out v);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 소수점3째짜리 자리 마춤(원이하 버림)
        /// </summary>
        /// <param name="value">mc공장에서 받은 값</param>
        /// <param name="point">소수점자리</param>
        /// <returns>수량문자열</returns>
        public string RoundAmount(object value, int point)
        {
            try
            {

                if (point < 0) return string.Empty;
                decimal val = ToDecimal(value);

                // Midpoints round away from zero: 2.345 with point 2 gives 2.35, and -2.345 gives
                // -2.35.
                val = Math.Round(val, point, MidpointRounding.AwayFromZero);

                // The final 0 keeps a digit before the decimal point, so 0.5 shows as "0.5" rather
                // than ".5".
                string format = "###,###,###,##0"; //0으로 하면 0이 나옴
                if (point > 0)
                {
                    format += ".";
                    for (int i = 0; i < point; i++)
                        format += "0";
                }
                return string.Format("{0:" + format + "}", val);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 소수점3째짜리 자리 마춤(원이하 버림)
        /// </summary>
        /// <param name="value">mc공장에서 받은 값</param>
        /// <param name="point">소수점자리</param>
        /// <returns>수량문자열</returns>
        public decimal RoundAmountDecimal(object value, int point)
        {
            try
            {
                // The grouped text parses back: 1234.567 with point 2 gives "1,234.57" and then
                // 1234.57; negative point gives an empty string, which becomes 0.
                return ToDecimal(RoundAmount(value, point));
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 소수점3째짜리 자리 마춤(원이하 버림)
        /// </summary>
        /// <param name="value">mc공장에서 받은 값</param>
        /// <param name="point">소수점자리</param>
        /// <returns>수량문자열</returns>
        public decimal RoundAmountDecimal(decimal value, int point)
        {
            try
            {
                return ToDecimal(RoundAmount(value, point));
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 숫잣값을 반환함
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public decimal GetNumeric(string str)
        {
            try
            {
                string rtnString = string.Empty;
                char[] charArray = str.ToCharArray();
                Array.ForEach(charArray,
                                c =>
                                {
                                    // Keeps only digits, dots and minus signs, so "-1,234.5원" gives
                                    // -1234.5; text with two dots fails to parse and gives 0.
                                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[0-9.-]");
                                    bool IsMatch = regex.IsMatch(c.ToString());
                                    if (IsMatch)
                                        rtnString += c.ToString();
                                });
                return ToDecimal(rtnString);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 문자열 길이만큼 가운데 정열함
        /// </summary>
        /// <param name="text">변경원본문자</param>
        /// <param name="columns">문자열자리수</param>
        /// <returns>수량문자열</returns>
        public string CenterString(string text, int columns)
        {
            try
            {
                if (columns < 0) columns = 0;
                // The same padding goes on both sides, so an odd gap is one short: "abc" in 8
                // gives start 2 and a 7-character result.
                int start = (columns - text.Length) / 2;//시작위치
                if (start < 0) start = 0;
                text = "".PadRight(start, ' ') + text + "".PadRight(start, ' ');
                return text;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 수량표시
        /// </summary>
        /// <param name="value">mc공장에서 받은 값</param>
        /// <returns>수량문자열</returns>
        public string MakePointString(object value, int point)
        {
            try
            {
                if (point < 0) return string.Empty;
                decimal val = ToDecimal(value);
                for (int i = 0; i < point; i++)
                {
                    // Treats the input as scaled by 10^point: 12345 with point 2 gives 123.45 and
                    // then "123.45".
                    val /= 10;
                }
                val = Math.Round(val, point, MidpointRounding.AwayFromZero);

                string format = "###,###,###,##0"; //0으로 하면 0이 나옴
                if (point > 0)
                {
                    format += ".";
                    for (int i = 0; i < point; i++)
                        format += "0";
                }
                return string.Format("{0:" + format + "}", val);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 문자열이 공백문자열일 경우 특정 문자열로 변경함
        /// </summary>
        /// <param name="value">체크할 문자열</param>
        /// <param name="defaultvalue">문자열이 공백일 경우 변경할 문자열</param>
        /// <returns>변경된값</returns>
        public string ToStringDefaultValue(string value, string defaultvalue)
        {
            // Only null and empty count as blank; a whitespace-only value is returned unchanged.
            if (string.IsNullOrEmpty(value)) return defaultvalue;
            else return value;
        }

        /// <summary>
        /// 리스트의 스트링 값을 , 스트링으로 변경한다
        /// </summary>
        /// <param name="liststring"></param>
        /// <returns></returns>
        public string ListStringToStringComma(List<string> liststring)
        {
            string strvalue = "";
            try
            {
                if (liststring.Count == 0) return "";
                foreach (string str in liststring)
                {
                    // Each item is wrapped in single quotes and followed by a comma, giving
                    // 'a','b' after the last comma is trimmed; quotes inside items are not
                    // escaped.
                    strvalue += $"\'{str}\',";
                }
                //마지막 콤마 지움
                strvalue = strvalue.Substring(0, strvalue.Length - 1);
            }
            catch
            {
            }
            return strvalue;
        }
    }
}

namespace C1.WPF.Core
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// 사용자가 속성 입력 시 string literal을 입력할 수 있도록 TypeConverter를 재정의 해 줍니다.
    /// 이렇게 하면 s:Button Width=“Auto” 라던가 Height=“*”을 입력해도 precompile해서 binary를 만들때 별다른 문제가 생기지 않습니다.
    /// 만약에 Width=“Auto” 대신  Width=“{x:Static sys:String.Empty}” 라고 하면 Preocmpile 과정에서 에러가 나므로
    /// Design Time에 한해서 이렇게 구현을 해줍니다.
    /// </summary>
    internal class StringToObjectConverter : StringTypeConverter
    {
        bool _convertFromStringToString;

        /// <summary>
        /// When true, parsing returns the text unchanged. When false, any text converts to null.
        /// </summary>
        public StringToObjectConverter(bool convertFromStringToString)
        {
            _convertFromStringToString = convertFromStringToString;
        }

        /// <summary>
        /// Converts the given object to the converter's native type.
        /// </summary>
        public override object ConvertFromString(ITypeDescriptorContext context, CultureInfo culture, string text)
        {
            if (_convertFromStringToString)
                return text;

            return null;
        }

        /// <summary>
        /// Converts the given target to the converter's native type.
        /// </summary>
        public override string ConvertToString(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null is written as an empty string, matching ConvertFrom's handling of null input.
            if (value != null)
                return value.ToString();
            else
                return "";
        }
    }
}

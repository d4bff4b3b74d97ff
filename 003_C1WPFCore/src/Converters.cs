using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Media = System.Windows.Media;
using System.Windows.Controls;

namespace C1.WPF.Core
{
    internal class DefaultValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            // Only string targets are formatted; every other target type gets the value back
            // unchanged.
            if (targetType == typeof(string))
            {
                return GetFormattedString(value, parameter as string);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            // The format parameter plays no part when converting back.
            return ObjectEx.Convert(value, targetType);
        }

        private static string GetFormattedString(object value, string format)
        {
            // Applies only for a non-blank format and an IFormattable value. For example, 3.5 with
            // "F2" gives "3.50", using CurrentCulture rather than the culture argument.
            if (!string.IsNullOrWhiteSpace(format) && value is IFormattable formattable)
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }

            // A null value becomes an empty string.
            if (value == null)
            {
                return "";
            }

            return value.ToString();
        }
    }

    /// <summary>
    /// Converter that uses a delegate to perform its conversions
    /// </summary>
    public class DelegateConverter : IValueConverter
    {
        /// <summary>
        /// Either function may be null; the matching method then returns null.
        /// </summary>
        private Func<object, Type, object, CultureInfo, object> _converterFunction;
        private Func<object, Type, object, CultureInfo, object> _converterBackFunction;

        private DelegateConverter(
            Func<object, Type, object, CultureInfo, object> converterFunction,
            Func<object, Type, object, CultureInfo, object> converterBackFunction)
        {
            _converterFunction = converterFunction;
            _converterBackFunction = converterBackFunction;
        }

        /// <summary>
        /// Returns an <see cref="IValueConverter" /> that converts using the provided function
        /// </summary>
        /// <param name="converterFunction">The function to use for converting to and from values.</param>
        public static IValueConverter Create(
            Func<object, Type, object, CultureInfo, object> converterFunction)
        {
            // The single function is used for both directions.
            return new DelegateConverter(converterFunction, converterFunction);
        }

        /// <summary>
        /// Returns an <see cref="IValueConverter" /> that converts using the provided function
        /// </summary>
        /// <param name="converterFunction">The function to use for converting to the target.</param>
        /// <param name="converterBackFunction">The function to use for converting back to the source.</param>
        public static IValueConverter Create(
            Func<object, Type, object, CultureInfo, object> converterFunction,
            Func<object, Type, object, CultureInfo, object> converterBackFunction)
        {
            return new DelegateConverter(converterFunction, converterBackFunction);
        }

        /// <summary>
        /// Returns an <see cref="IValueConverter" /> that converts using the provided function
        /// </summary>
        /// <param name="converterFunction">The function to use for converting to the target.</param>
        public static IValueConverter Create(
            Func<object, object> converterFunction)
        {
            // Ignores target type, parameter and culture, and sets no back function, so
            // ConvertBack returns null.
            return new DelegateConverter((value, type, parameter, culture) => converterFunction(value), null);
        }

        /// <summary>
        /// Converts a value using the conversion function supplied in the constructor
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_converterFunction != null)
            {
                return _converterFunction(value, targetType, parameter, culture);
            }
            return null;
        }

        /// <summary>
        /// Converts a value using the conversion function supplied in the constructor
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_converterBackFunction != null)
            {
                return _converterBackFunction(value, targetType, parameter, culture);
            }
            return null;
        }
    }

    /// <summary>
    /// Converts a <see cref="Orientation"/> to RotateTransform.
    /// </summary>
    public class OrientationConverter : IValueConverter
    {
        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The <see cref="Type"/> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic. This parameter can be typed in XAML for example as a <see cref="Binding.ConverterParameter"/> or a <see cref="TemplateBinding.ConverterParameter"/>.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the target dependency property.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Orientation orientation)
            {
                // Vertical gives a 90° counter-clockwise rotation and Horizontal gives none.
                // Values that are not an Orientation pass through unchanged.
                return new RotateTransform() { Angle = orientation == Orientation.Vertical ? -90 : 0 };
            }

            return value;
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in <see cref="BindingMode.TwoWay"/> bindings.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The <see cref="System.Type"/> of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the source object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Does not turn a transform back into an Orientation; the value is returned as is.
            return value;
        }
    }
}

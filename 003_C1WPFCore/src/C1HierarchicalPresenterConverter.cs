using System;
using System.ComponentModel;
using System.Globalization;

namespace C1.WPF.Core
{
    /// <summary>
    /// Converter used to convert string into C1HierarchicalPresenter.
    /// </summary>
    internal class C1HierarchicalPresenterConverter : StringTypeConverter
    {
        internal C1HierarchicalPresenterConverter()
        {
        }

        /// <summary>
        /// Returns whether this converter can convert an object of 
        /// the given type to the type of this converter.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context. 
        /// You can use this object to get additional information about the environment 
        /// this converter is being invoked from.This may be a null reference(Nothing in Visual Basic).</param>
        /// <param name="sourceType">A Type that represents the type you want to convert from.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepts strings and presenters as sources; only the string path is handled in this
            // class.
            return typeof(C1HierarchicalPresenter).IsAssignableFrom(sourceType) || typeof(System.String).IsAssignableFrom(sourceType);
        }

        /// <summary>
        /// Converts the string representation to an object.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context. 
        /// You can use this object to get additional information about the environment 
        /// this converter is being invoked from.This may be a null reference(Nothing in Visual Basic).</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="text">The string to convert.</param>
        /// <returns>An object that represents the converted text.</returns>
        public override object ConvertFromString(ITypeDescriptorContext context, CultureInfo culture, string text)
        {
            // Any string becomes a new presenter whose header is that text, which lets plain
            // strings be listed as children.
            return new C1HierarchicalPresenter()
            {
                Header = text
            };
        }

        /// <summary>
        /// Converts the given object to a string.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context. 
        /// You can use this object to get additional information about the environment 
        /// this converter is being invoked from.This may be a null reference(Nothing in Visual Basic).</param>
        /// <param name="culture">The CultureInfo to use as the current culture.</param>
        /// <param name="value">The Object to convert.</param>
        /// <returns>If the conversion hasn't succeeded, returns null, otherwise returns a string representation.</returns>
        public override string ConvertToString(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value throws instead of returning null.
            if (value == null) throw new System.ArgumentNullException("value");

            var presenter = value as C1HierarchicalPresenter;

            // A presenter shows its header's text; any other object, or a presenter without a
            // header, falls back to ToString.
            if (presenter != null && presenter.Header != null) 
                return presenter.Header.ToString();
            else
                return value.ToString();
        }
    }
}

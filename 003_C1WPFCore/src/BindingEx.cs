/*
 * Extension helpers that build WPF Bindings and attach them to FrameworkElements, taking either a
 * property path string or a lambda that ExpressionEx.GetPropertyPath turns into a path. When asked
 * not to overwrite, the two SetBinding overloads leave a property alone if it already holds a
 * local value. The exception is a binding that the private overload created and tagged with
 * _bindingMarker in its ConverterParameter, which is replaced. After binding, the private
 * overload, and the public one when not overwriting, clear the property again if the element's
 * Style or any BasedOn style sets it, as checked by StyleContainsDP.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;

namespace C1.WPF.Core
{
    internal static class BindingEx
    {
        /// <summary>
        /// Reads the bound value from source without attaching the binding to any element, passing
        /// its path and converter settings to ObjectEx.GetPropertyValue.
        /// </summary>
        public static object Execute<T>(this Binding binding, object source)
            where T : class 
        {
            return ObjectEx.GetPropertyValue<T>(source, binding.Path.Path, binding.Converter, binding.ConverterParameter, binding.ConverterCulture);
        }

        /// <summary>
        /// Fills in the given binding and returns the same instance for chaining; a null converter
        /// keeps whatever converter the binding already had.
        /// </summary>
        public static Binding From<T>(this Binding binding, T source, Expression<Func<T, object>> expr, IValueConverter converter = null)
        {
            binding.Source = source;
            binding.Path = new PropertyPath(ExpressionEx.GetPropertyPath(expr));

            if (converter != null)
                binding.Converter = converter;

            return binding;
        }

        /// <summary>
        /// Sets only the path, so with no Source set the binding resolves against the target
        /// element's DataContext.
        /// </summary>
        public static Binding From<T>(this Binding binding, Expression<Func<T, object>> expr)
        {
            binding.Path = new PropertyPath(ExpressionEx.GetPropertyPath(expr));

            return binding;
        }

        /// <summary>
        /// Binds sourceDProperty on source two-way to the property at targetPropertyPath on target,
        /// which serves as the binding's Source.
        /// </summary>
        internal static void Bind(this FrameworkElement source, DependencyProperty sourceDProperty, FrameworkElement target, string targetPropertyPath)
        {
            var binding = new Binding
            {
                Path = new PropertyPath(targetPropertyPath),
                Mode = System.Windows.Data.BindingMode.TwoWay,
                Source = target
            };

            source.SetBinding(sourceDProperty, binding);
        }

        public static void SetBinding<T>(this FrameworkElement target, DependencyProperty dp, T source, Expression<Func<T, object>> expr, IValueConverter converter = null, bool overwriteIfAlreadySet = false)
        {
            target.SetBinding(dp, source, ExpressionEx.GetPropertyPath(expr), converter, overwriteIfAlreadySet);
        }

        private static void SetBinding(this FrameworkElement target, DependencyProperty dp, object source, string sourcePropertyName, IValueConverter converter = null, bool overwriteIfAlreadySet = false)
        {
            var regularValue = target.ReadLocalValue(dp);

            // An existing local value or a foreign binding is kept unless overwriteIfAlreadySet is
            // true; only bindings tagged with _bindingMarker count as replaceable.
            if (regularValue != DependencyProperty.UnsetValue && !overwriteIfAlreadySet)
                if (!(regularValue is BindingExpression && (regularValue as BindingExpression).ParentBinding.ConverterParameter == _bindingMarker))
                    return;

            var binding = new Binding
            {
                Path = new PropertyPath(sourcePropertyName),
                Source = source,
                Converter = converter,
                ConverterParameter = _bindingMarker,
            };

            target.SetBinding(dp, binding);

            // When a style sets dp, ClearValue removes the binding just set so that the style's
            // setter provides the value.
            if (StyleContainsDP(target.Style, dp))
                target.ClearValue(dp);
        }

        /// <summary>
        /// A Default mode becomes TwoWay when bindsTwoWayByDefault is true; bindings made here
        /// carry no marker, so a later call with overwriteIfAlreadySet false keeps them.
        /// </summary>
        public static void SetBinding(this FrameworkElement target, DependencyProperty dp, object source, string sourcePropertyName, System.Windows.Data.BindingMode mode = BindingModeEx.Default, IValueConverter converter = null, bool overwriteIfAlreadySet = true, bool bindsTwoWayByDefault = false)
        {
            if (!overwriteIfAlreadySet)
            {
                var regularValue = target.ReadLocalValue(dp);
                if (regularValue != DependencyProperty.UnsetValue && !(regularValue is BindingExpression && (regularValue as BindingExpression).ParentBinding.ConverterParameter == _bindingMarker))
                    return;
            }

            target.SetBinding(dp, new Binding
            {
                Path = new PropertyPath(sourcePropertyName),
                Mode = bindsTwoWayByDefault && mode == System.Windows.Data.BindingMode.Default ? System.Windows.Data.BindingMode.TwoWay : mode,
                BindsDirectlyToSource = true,
                Source = source,
                Converter = converter,
            });

            if (!overwriteIfAlreadySet && StyleContainsDP(target.Style, dp))
                target.ClearValue(dp);
        }

        static bool StyleContainsDP(Style style, DependencyProperty dp)
        {
            return style != null && (StyleEx.Contains(style, dp) || StyleContainsDP(style.BasedOn, dp));
        }

        /// <summary>
        /// Compared by reference, and no other object can match it, so the marker identifies
        /// bindings made by the private SetBinding.
        /// </summary>
        static object _bindingMarker = new object();

        internal static void SetDataContext(this FrameworkElement elem, object dataContext)
        {
            elem.DataContext = dataContext;
        }
    }
}

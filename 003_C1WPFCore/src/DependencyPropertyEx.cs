using System;
using System.Linq.Expressions;
using System.Windows;

namespace C1.WPF.Core
{
    internal static class DependencyPropertyEx
    {
        /// <summary>
        /// The property name is taken from expr.
        /// </summary>
        public static DependencyProperty Register<C, P>(Expression<Func<C, P>> expr, P defaultValue, Action<C, P, P> propertyChanging = null, Action<C, P, P> propertyChanged = null)
            where C : DependencyObject
        {
            return Register<C, P>(ExpressionEx.GetPropertyPath(expr), defaultValue, propertyChanging, propertyChanged);
        }

        /// <summary>
        /// Both callbacks run after the value has changed, propertyChanging first, with old and new
        /// values cast to P. onChanged and onPropertyChangedAction are two names for the second
        /// callback; when both are given, onChanged runs.
        /// </summary>
        public static DependencyProperty Register<C, P>(string propertyName, P defaultValue = default(P), Action<C, P, P> propertyChanging = null, Action<C, P, P> onChanged = null, Action<C, P, P> onPropertyChangedAction = null)
            where C : DependencyObject
        {
            return DependencyProperty.Register(propertyName, typeof(P), typeof(C), new PropertyMetadata(defaultValue, (d, args) =>
            {
                propertyChanging?.Invoke(d as C, (P)args.OldValue, (P)args.NewValue);
                (onChanged ?? onPropertyChangedAction)?.Invoke(d as C, (P)args.OldValue, (P)args.NewValue);
            }));
        }
    }
}

/*
 * Extension methods that read, add and merge setters on a WPF Style. Reads look only at the
 * style's own Setter entries, skipping other SetterBase kinds and not following BasedOn;
 * GetBackground and GetForeground build on GetValue. AddSetter and Merge change the style in
 * place, which WPF allows only before the style is sealed by use.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class StyleEx
    {
        internal static bool Contains(this Style style, DependencyProperty dependencyProperty)
        {
            // The style must be non-null here, unlike in GetValue.
            foreach (Setter setter in style.Setters.OfType<Setter>())
            {
                if (setter.Property == dependencyProperty)
                    return true;
            }

            return false;
        }

        internal static object GetValue(this Style style, DependencyProperty dependencyProperty)
        {
            if (style != null)
            {
                // Searching in reverse returns the last setter for the property; a missing setter
                // and a setter whose value is null both give null.
                foreach (Setter setter in style.Setters.OfType<Setter>().Reverse())
                {
                    if (setter.Property == dependencyProperty)
                        return setter.Value;
                }
            }

            return null;
        }

        internal static void AddSetter(this Style style, DependencyProperty dependencyProperty, object value, bool replaceExisting = true)
        {
            if (replaceExisting)
            {
                // Enumerates a ToList snapshot because removing from Setters while enumerating it
                // directly would throw.
                foreach (Setter setter in style.Setters.OfType<Setter>().ToList())
                {
                    if (setter.Property == dependencyProperty)
                        style.Setters.Remove(setter);
                }
            }

            style.Setters.Add(new Setter(dependencyProperty, value));
        }

        internal static Style Merge(this Style style, Style withStyle)
        {
            if (withStyle is null)
                return style;

            // The target type is narrowed only when withStyle targets the same or a derived type,
            // so a Control style merged with a Button style ends up targeting Button.
            if (style.TargetType.IsAssignableFrom(withStyle.TargetType))
                style.TargetType = withStyle.TargetType;

            // The BasedOn chain is merged first so withStyle's own setters are appended after it
            // and win in GetValue.
            if (withStyle.BasedOn is Style basedOnStyle)
                style.Merge(basedOnStyle);

            foreach (var item in withStyle.Setters)
                style.Setters.Add(item);

            foreach (var item in withStyle.Triggers)
                style.Triggers.Add(item);

            // A resource already present under the same key is overwritten.
            foreach (var resource in withStyle.Resources.Keys)
                style.Resources[resource] = withStyle.Resources[resource];

            return style;
        }

        internal static Brush GetBackground(this Style style)
        {
            // Falls back to Panel.BackgroundProperty when no Control background setter holds a
            // Brush.
            return (style.GetValue(Control.BackgroundProperty) as Brush)
                ?? (style.GetValue(Panel.BackgroundProperty) as Brush);
        }

        internal static Brush GetForeground(this Style style)
        {
            return style.GetValue(Control.ForegroundProperty) as Brush;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class CheckBoxEx
    {
        /// <summary>
        /// Holds each check box strongly until RemoveCheckedListener runs. One wrapper is tracked
        /// per check box and listener.
        /// </summary>
        static Dictionary<(CheckBox, EventHandler), RoutedEventHandler> _handlers = new Dictionary<(CheckBox, EventHandler), RoutedEventHandler>();

        public static bool? GetIsChecked(this CheckBox checkBox)
        {
            return checkBox.IsChecked;
        }

        public static void SetIsChecked(this CheckBox checkBox, bool? isChecked)
        {
            checkBox.IsChecked = isChecked;
        }

        public static void SetIsThreeState(this CheckBox checkBox, bool isThreeState)
        {
            checkBox.IsThreeState = isThreeState;
        }

        /// <summary>
        /// The wrapper fires for all three states. Adding the same listener again replaces the
        /// tracked wrapper.
        /// </summary>
        public static void AddCheckedListener(this CheckBox checkBox, EventHandler handler)
        {
            RoutedEventHandler h = (s, e) => { handler(s, new EventArgs()); };
            _handlers[(checkBox, handler)] = h;
            checkBox.Checked += h;
            checkBox.Unchecked += h;
            checkBox.Indeterminate += h;
        }

        /// <summary>
        /// The tracked wrapper of handler on checkBox is removed.
        /// </summary>
        public static void RemoveCheckedListener(this CheckBox checkBox, EventHandler handler)
        {
            RoutedEventHandler h;
            if (_handlers.TryGetValue((checkBox, handler), out h))
            {
                _handlers.Remove((checkBox, handler));
                checkBox.Checked -= h;
                checkBox.Unchecked -= h;
                checkBox.Indeterminate -= h;
            }
        }

        public static void SetForeground(this CheckBox checkBox, Brush color)
        {
            // Do nothing
        }
    }
}

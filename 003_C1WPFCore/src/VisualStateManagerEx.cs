/*
 * Wraps VisualStateManager.GoToState so that any exception raised while changing a control's
 * visual state is rethrown as an InvalidOperationException that names the state and the control
 * type, keeping the original as the inner exception.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SmartAssembly.Attributes;

namespace C1.WPF.Core
{
    [DoNotObfuscateType]
    internal static class VisualStateManagerEx
    {
        public static void GoToState(Control control, string stateName, bool useTransitions)
        {
            try
            {
                // The boolean result, false when the state is not found, is discarded.
                VisualStateManager.GoToState(control, stateName, useTransitions);
            }
            catch (System.Exception ex)
            {
                throw new System.InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Cannot go to state {0} in {1}.\nPlease verify you have this state in the Style and all the storyboards reference existing elements in the template.", stateName, control.GetType().Name), ex);
            }
        }
    }
}

/*
 * Extension overloads that queue an action on a WPF dispatcher asynchronously; the short form uses
 * Background priority, the other takes the priority from the caller.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace C1.WPF.Core
{
    internal static class DispatcherEx
    {
        internal static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            // Background priority runs the action only after higher-priority work such as input
            // and rendering has been handled.
            return dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }

        internal static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            return dispatcher.BeginInvoke(priority, action);
        }
    }
}

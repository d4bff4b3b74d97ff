/*
 * Event data whose handlers can take deferrals; GetDeferral and WaitDeferralsAsync both go through
 * the single Awaiter each instance creates, so the code raising the event can await the deferrals
 * its handlers took.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace C1.WPF.Core
{
    /// <summary>
    /// Provides data for asynchronous events.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        protected AsyncEventArgsDeferralsAwaiter Awaiter { get; } = new AsyncEventArgsDeferralsAwaiter();

        internal AsyncEventArgs()
        {
        }

        /// <summary>
        /// Returns an <see cref="AsyncEventArgsDeferral"/>.
        /// </summary>
        public AsyncEventArgsDeferral GetDeferral()
        {
            return Awaiter.GetDeferral();
        }

        internal System.Threading.Tasks.Task WaitDeferralsAsync()
        {
            return Awaiter.WaitDeferralsAsync();
        }
    }
}

using System.Threading.Tasks;

namespace C1.WPF.Core
{
    /// <summary>
    /// Hands out deferrals for an event and completes once every deferral handed out is complete.
    /// </summary>
    public class AsyncEventArgsDeferralsAwaiter
    {
        private readonly object _lock = new object();
        private int _pending;
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Returns a new deferral; the wait does not end until it is completed. Completing the same
        /// deferral again counts once.
        /// </summary>
        public AsyncEventArgsDeferral GetDeferral()
        {
            var deferral = new AsyncEventArgsDeferral();
            bool done = false;
            lock (_lock)
            {
                _pending++;
            }
            deferral.Completed += (s, e) =>
            {
                TaskCompletionSource<bool> tcs = null;
                lock (_lock)
                {
                    if (done)
                        return;
                    done = true;
                    _pending--;
                    if (_pending == 0)
                    {
                        tcs = _tcs;
                        _tcs = null;
                    }
                }
                tcs?.TrySetResult(true);
            };
            return deferral;
        }

        /// <summary>
        /// Completes when no deferral is pending; at once when none was taken.
        /// </summary>
        public Task WaitDeferralsAsync()
        {
            lock (_lock)
            {
                if (_pending == 0)
                    return Task.CompletedTask;
                if (_tcs == null)
                    _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _tcs.Task;
            }
        }
    }
}

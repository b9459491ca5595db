using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    /// <summary>
    /// Wraps an Asynctask that will cancel calls to the Asynctask if a new call is made.
    /// </summary>
    public class SelfCancellingAsyncTaskWrapper<TResult> where TResult : Task
    {
        /// <summary>
        /// Replaced on every call, and the previous source is cancelled first.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;
        private Func<CancellationToken, TResult> task;
        object locker = new object();

        public SelfCancellingAsyncTaskWrapper(Func<CancellationToken, TResult> asyncTask)
        {
            this.task = asyncTask;
        }

        /// <summary>
        /// Runs the give task with a cancelation token. Cancels any previus call to the task, so (from the previous calls's perspective) it is self cancelling.
        /// </summary>
        public TResult RunTask()
        {
            CancellationToken token;

            // We use a lock in case this method is called from multiple threads simultaneously for safety sake
            lock (locker)
            {
                // Cancel all previous task calls
                cancelationTokenSource?.Cancel();

                // Create a new cancelation token
                cancelationTokenSource = new CancellationTokenSource();
                token = cancelationTokenSource.Token;
            }

            // Invoked outside the lock, so a slow delegate never blocks other callers.
            // Cancellation only takes effect if the delegate observes the token.
            return task.Invoke(token);

        }
    }
}

/*
 * Runs a delegate in the background without waiting for it, either on a thread-pool thread or
 * queued on the dispatcher thread that owns a given dependency object.
 */
using System;
using System.Threading;
using System.Windows;

namespace GalreTo.Runtime.ServiceModel
{
    public static class AsyncExtensions
    {
        public static void RunAsync(Action action)
        {
            AsyncExtensions.RunAsync(null, action);
        }

        public static void RunAsync(this DependencyObject target, Action action)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                action();
            });
        }

        /// <summary>
        /// BeginInvoke queues the action on the thread owning the target's Dispatcher and returns
        /// at once; target must be non-null because its Dispatcher is needed.
        /// </summary>
        public static void UpdateUI(this DependencyObject target, Action action)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            target.Dispatcher.BeginInvoke((Action)delegate
            {
                action();
            });
        }
    }
}

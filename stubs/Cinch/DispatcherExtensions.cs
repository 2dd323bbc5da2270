// Stand-in for Cinch (WPF MVVM framework): the Dispatcher extension DRADANIX.Common calls.
using System;
using System.Windows.Threading;

namespace Cinch
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the action at Background priority and returns without waiting for it.
        /// </summary>
        public static void InvokeAsynchronouslyInBackground(this Dispatcher dispatcher, Action action)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
    }
}

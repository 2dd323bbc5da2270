// Stand-in for Cinch (WPF MVVM framework): DispatcherNotifiedObservableCollection<T>, the base of
// DRADANIX.Common's MaxItemBindingList.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Cinch
{
    /// <summary>
    /// An ObservableCollection that raises CollectionChanged for a handler whose target is a
    /// DispatcherObject on that object's dispatcher, so a change made on a worker thread reaches a
    /// bound view on its own thread. Other handlers run on the caller's thread.
    /// </summary>
    public class DispatcherNotifiedObservableCollection<T> : ObservableCollection<T>
    {
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handlers = CollectionChanged;
            if (handlers == null) return;

            using (BlockReentrancy())
            {
                foreach (NotifyCollectionChangedEventHandler handler in handlers.GetInvocationList())
                {
                    var dispatcherObject = handler.Target as DispatcherObject;
                    // Invoke waits, so the view has seen this change before the next one is made.
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                    else
                        handler(this, e);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Defines a generic observable collection that supports deferred notification and notification marshalling for updates originating on a thread other than the dispatcher.
    /// By default, a DispatcherNotifiedObservableCollection will notify the dispatcher for all collection change events.
    /// To improve performance and minimize serial dispatcher traffic, you should batch and stage collection updates on a background worker, and invoke RestartNotification only after the collection is updated.
    /// </summary>
    /// <typeparam name="T">the type of item in the collection</typeparam>
    public abstract class DispatcherNotifiedObservableCollection<T> : ObservableCollection<T>
    {
        #region ctor

        public DispatcherNotifiedObservableCollection() {}

        public DispatcherNotifiedObservableCollection(List<T> list) : base(list) {}

        public DispatcherNotifiedObservableCollection(IEnumerable<T> collection) : base(collection) {}

        #endregion

        #region internals

        private bool _suppressedChangeEventOccurred;
        private bool _suppressNotification;
        private bool _blockSuppress=false;
        private readonly List<NotifyCollectionChangedEventArgs> _deferredEvents = new List<NotifyCollectionChangedEventArgs>();
        private NotifyCollectionChangedEventHandler _collectionChangedHandler;
        private bool _dontLog=false;
        #endregion


        /// <summary>
        /// Turning suppression off goes through RestartNotification so pending items are flushed.
        /// Turning it on only sets the flag.
        /// </summary>
        public bool SuppressNotification
        {
            get { lock (this) { return _suppressNotification; }}
            set
            {
                bool restart = false;
                lock (this)
                {
                    
                     if (value != _suppressNotification)
                    { if (!value)
                        restart = true;
                    else
                        _suppressNotification = value;
                    }
                }
                // Outside the lock: from a worker thread RestartNotification waits for the
                // dispatcher, which reads this flag under the same lock.
                if (restart) RestartNotification();
            }
        }
        public bool DontLog
        {
            get { return _dontLog; }
            set { _dontLog = value; }
        }

        protected abstract bool OnRestartNotification();
        public void RestartNotification(bool continueToPoll=false)
        {
            // This does nothing when not suppressed. Without a running application it also
            // returns, and suppression stays on.
            if (!SuppressNotification) return;
            if (Application.Current == null) return;

            var currentDispatcher = Application.Current.Dispatcher;
            // must manage ops on a different thread :)
            if (currentDispatcher != null && !currentDispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the caller waits until the flush has finished on the
                // dispatcher thread.
                currentDispatcher.Invoke((Action)(() => RestartNotification(continueToPoll)));
                return;
            }


            // The flag is cleared before the subclass flush, so the items added during the flush
            // raise their events instead of being deferred again.
            _suppressNotification = false;
            bool hasItemsToAdd = OnRestartNotification();
            
            // Deferred events are never replayed. When items were pending, one Reset replaces them
            // all. When only other changes happened while suppressed, they are discarded and
            // nothing is raised.
            if (hasItemsToAdd)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _deferredEvents.Clear();
                _suppressedChangeEventOccurred = false;
            }
            else if (_suppressedChangeEventOccurred)
            {
                _suppressedChangeEventOccurred = false;
                _deferredEvents.Clear();
            }
        }


        /// <summary>
        /// Occurs whenever an item is added to or removed from the collection
        /// This event is dispatcher safe as the return values are wrapped in a closure that executes on the dispatcher thread.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Handlers are kept in a private field, so subscribers are notified only through the
            // override below, never by the base event.
            add { _collectionChangedHandler = (NotifyCollectionChangedEventHandler)Delegate.Combine(_collectionChangedHandler, value); }
            remove { _collectionChangedHandler = (NotifyCollectionChangedEventHandler)Delegate.Remove(_collectionChangedHandler, value); }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                if (_blockSuppress)
                    return;

                if (SuppressNotification)
                {
                    // While suppressed, the event is queued and the caller returns without
                    // notifying anyone.
                    _deferredEvents.Add(e);
                    _suppressedChangeEventOccurred = true;
                    return;
                }
                var h = _collectionChangedHandler;
                // ReSharper disable once InvertIf
                if (h != null)
                {
                    var targets = h.GetInvocationList();

                    // The dispatcher comes from the first handler whose target is a
                    // DispatcherObject, otherwise from the application. If neither exists,
                    // handlers run on the calling thread.
                    var currentDispatcher =
                        targets
                        .Cast<NotifyCollectionChangedEventHandler>()
                        .Select(nh => new {nh, dispatcherObject = nh.Target as DispatcherObject})
                        .Where (t => t.dispatcherObject != null)
                        .Select(t => t.dispatcherObject.Dispatcher)
                        .FirstOrDefault();

                    if (currentDispatcher == null && Application.Current != null) currentDispatcher = Application.Current.Dispatcher;
                    // must manage ops on a different thread :)
                    if (currentDispatcher != null && !currentDispatcher.CheckAccess())
                    {
                        // Send priority with a synchronous Invoke blocks the caller until the
                        // handlers have run. The re-entered call checks suppression again.
                        currentDispatcher.Invoke(DispatcherPriority.Send, (Action) (() => OnCollectionChanged(e)));
                    }
                    else
                    {
                        // A throwing handler is published and not rethrown, and the remaining
                        // handlers for this event are skipped.
                        try
                        {
                            foreach (NotifyCollectionChangedEventHandler nh in targets)
                                nh(this, e);
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using DRADANIX.Common.Collections;
using DRADANIX.DebugLogging;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogFileViewer.Models
{
    /// <summary>
    /// While suppressed, items are held in _toAdd and moved into the list on RestartNotification.
    /// Count and the indexer treat pending items as if they follow the real items.
    /// </summary>
    public class ObservableBindingList<TBindingItem> : DispatcherNotifiedObservableCollection<TBindingItem>
    {
        #region fields
        /// <summary>
        /// A value of -1 or less means no capacity limit.
        /// </summary>
        private int _maxCapacity = -1;
        private readonly List<TBindingItem> _toAdd = new List<TBindingItem>();
        readonly Dispatcher _dispatcher;
        #endregion

        #region private

        /// <summary>
        /// Oldest items are removed from the front. addOne leaves room for the item about to be
        /// added. Only the real items are counted, since pending ones are trimmed as they are
        /// flushed.
        /// </summary>
        private void RemoveOverMaxCapacity(bool addOne)
        {
            if (_maxCapacity <= -1) return;

            while ((addOne ? base.Count + 1 : base.Count) > _maxCapacity)
                RemoveAt(0);
        }

        /// <summary>
        /// Pending items are added one at a time, each trimmed for capacity.
        /// </summary>
        protected override bool OnRestartNotification()
        {
            bool ret;
            
            lock (this)
            {
                var pendingCount = _toAdd.Count;
                ret = pendingCount > 0;
                for (var i = 0; i < pendingCount; ++i)
                    BaseAdd(_toAdd[i],false);
                _toAdd.Clear();
            }
            return ret;
        }

        #endregion
        public ObservableBindingList(Dispatcher dispatcher, bool suppressNotifications=false)
        {
            SuppressNotification = suppressNotifications;
            // The dispatcher stays null when there is no application, and then adds run on the
            // calling thread.
            _dispatcher = dispatcher ?? (Application.Current != null && Application.Current.Dispatcher != null ? Application.Current.Dispatcher : dispatcher);
        }
        public new int Count
        {
            // Pending items are counted too.
            get { lock(this) { var ret = 0; lock(_toAdd) ret = base.Count+_toAdd.Count; return ret; } }
        }
        /// <summary>
        ///  Clears the items in the ObservableBindingList.
        /// </summary>
        public new void Clear()
        {
            // Off the dispatcher thread while unsuppressed, this marshals the call and clears only
            // the base items.
            if (!SuppressNotification && _dispatcher != null && !_dispatcher.CheckAccess()) _dispatcher.Invoke((Action)(() => base.Clear()));
            else { lock (this) { _toAdd.Clear();  base.Clear(); } }
        }

        /// <summary>
        /// Adds an item to the ObservableBindingList and notifies the UI
        /// </summary>
        /// <param name="newItem"></param>
        /// <param name="dontRemoveExtras"></param>
        private void BaseAdd(TBindingItem newItem, bool dontRemoveExtras=false)
        {
            // Trimming and adding share one lock. ItemAdded is raised outside the lock, on
            // whichever thread ran BaseAdd.
            lock(this)
            {
                if (!dontRemoveExtras) RemoveOverMaxCapacity(true);
                base.Add(newItem);
            }
            if (ItemAdded != null)
                ItemAdded(this, new ListItemAddedEventArgs<TBindingItem>(newItem));
        }


        /// <summary>
        /// Adds an item to the ObservableBindingList and notifies the UI
        /// MUST!!!be executed on the UI thread, use Application.Current.Dispather.Invoke to update the UI.
        /// </summary>
        public new void Add(TBindingItem newItem, bool dontRemoveExtras = false)
        {
            // While suppressed, the item is only buffered, and dontRemoveExtras is ignored.
            // Capacity is applied when the buffer is flushed.
            if (SuppressNotification)
            {
                lock (this) { _toAdd.Add(newItem); }
            }
            else
            if (!SuppressNotification && _dispatcher != null && !_dispatcher.CheckAccess()) _dispatcher.Invoke((Action)(() => BaseAdd(newItem, dontRemoveExtras)));
            else BaseAdd(newItem, dontRemoveExtras);
        }
        /// <summary>
        /// Adds a collection of items to the ObservableBindingList and notifies the UI
        /// </summary>
        public new void Add(ICollection<TBindingItem> items)
        {
            Add(items, false);
        }


        /// <summary>
        /// Adds a collection of items to the ObservableBindingList and notifies the UI
        /// MUST!!!be executed on the UI thread, use Application.Current.Dispather.Invoke to update the UI.
        /// </summary>
        private void BaseAdd(ICollection<TBindingItem> items, bool dontRemoveExtras)
        {
            lock (this)
            {
                if (items.Count > 0)
                {
                    if (!dontRemoveExtras)
                    {
                        // For example, with capacity 5, Count 4 and 3 new items, min(4, 3 + 4 - 5)
                        // = 2 oldest items are removed first. The result is capped at Count.
                        int numToRemove = Math.Min(Count, items.Count + Count - _maxCapacity);

                        if (_maxCapacity > -1 && numToRemove > 0)
                            for (int i = 0; i < numToRemove; ++i)
                                RemoveAt(0);
                    }

                    ((List<TBindingItem>)Items).AddRange(items);
                    // This second trim handles a batch larger than the capacity. For example, 8
                    // items into an empty list with capacity 5 keeps the last 5.
                    if (!dontRemoveExtras) RemoveOverMaxCapacity(false);
                }
            }
            // The batch is added directly to Items without per-item events. One Reset covers it,
            // and it is raised even for an empty batch.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // always tell ppl a reset has occured!
            if (ItemsAdded != null)
                ItemsAdded(this, new ListItemsAddEventArgs<TBindingItem>(items));

        }
        /// <summary>
        /// Adds a collection of items to the ObservableBindingList and notifies the UI
        /// </summary>
        public void Add(ICollection<TBindingItem> items, bool dontRemoveExtras)
        {


            // A suppressed batch is buffered and later flushed item by item through the
            // single-item path.
            if (SuppressNotification)
            {
                lock (this) 
                    _toAdd.AddRange(items); 
            }
            else
                if (!SuppressNotification && _dispatcher != null && !_dispatcher.CheckAccess()) _dispatcher.Invoke((Action)(() => BaseAdd(items, dontRemoveExtras)));
                else
                {
                    BaseAdd(items, dontRemoveExtras);
                }
        }


        public int MaxCapacity
        {
            get { lock (this) { return _maxCapacity; } }
            set
            {
                lock (this)
                {
                    // Lowering the capacity trims the oldest items at once. Raising it restores
                    // nothing.
                    if (_maxCapacity != value)
                    {
                        _maxCapacity = value;
                        RemoveOverMaxCapacity(false);
                    }
                }
            }
        }
        /// <summary>
        /// Indexes past the real items read from or write to the pending buffer. Out-of-range reads
        /// return default, and out-of-range writes are ignored.
        /// </summary>
        public new TBindingItem this[int index]
        {
            
            get
            {
                lock (this)
                {
                    try
                    {
                     if (index > -1)
                     {
                       if (base.Count > index)
                              return base[index];
                      
                       var addIdx = index - base.Count;
                      
                       if (_toAdd.Count > addIdx)
                              return _toAdd[addIdx];                        
                    }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and published, then default is returned instead of
                        // throwing.
                        Log.AddEntry("ObservableBindingList",
                                     "Tried to access index {0} in list containing {1} [{2}] items", index,
                                     base.Count,
                                     _toAdd.Count);
                        ExceptionManager.Publish(ex);
                    }
                    return default(TBindingItem);
                }
            }
            set
            {
                lock (this)
                {
                    if (index > -1)
                    {
                    if (base.Count > index)
                        base[index] = value;
                    else
                    {
                        var addIdx = index - base.Count;
                        if (_toAdd.Count > addIdx)
                            _toAdd[addIdx] = value;
                    }
                    }
                }
            }
        }




        /// <summary>
        /// Called when an item is added to the list. Handles events in a dispatcher safe way.
        /// </summary>
        public event EventHandler<ListItemAddedEventArgs<TBindingItem>> ItemAdded;

        /// <summary>
        /// Called when items are added to the list. Handles events in a dispatcher safe way.
        /// </summary>
        public event EventHandler<ListItemsAddEventArgs<TBindingItem>> ItemsAdded;
    }
}

/*
 * Holds at most MaxCapacity items by dropping the oldest, at index 0, with -1 meaning no limit.
 * The single-item Add overloads queue their work on the dispatcher given to the constructor; they
 * trim to leave room, add the item, then raise ItemAdded. The collection overloads run on the
 * calling thread; they trim before and after the batch and raise ItemsAdded once. Setting
 * MaxCapacity to a new value trims at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Cinch;

namespace DRADANIX.Common.Collections
{
    public class MaxItemBindingList<TBindingItem>:DispatcherNotifiedObservableCollection<TBindingItem>
    {
        public event EventHandler<ListItemAddedEventArgs<TBindingItem>> ItemAdded;
        public event EventHandler<ListItemsAddEventArgs<TBindingItem>> ItemsAdded;

        private Dispatcher _dispatcher;
        /// <summary>
        /// -1 turns trimming off, and any value above -1 is the upper bound on Count.
        /// </summary>
        int _maxCapacity = -1;

        public MaxItemBindingList(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        private void RemoveOverMaxCapacity(bool addOne)
        {
            if (_maxCapacity > -1)
            {
                // With addOne true the loop leaves room for one more item: with capacity 3 and
                // Count 3, one item is removed, leaving 2. The Count > 0 test stops the loop when
                // capacity is 0.
                while (Count > 0 && (addOne ? Count+1 : Count)> _maxCapacity)
                {
                    RemoveAt(0);
                }
            }
        }
        public void Add(TBindingItem newItem)
        {
            // The item is added later on the dispatcher, so Count has not changed when this method
            // returns.
            _dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemoveOverMaxCapacity(true);
                        base.Add(newItem);
                        if (ItemAdded != null) ItemAdded(this, new ListItemAddedEventArgs<TBindingItem>(newItem));
                    }));
        }

        public void Add(TBindingItem newItem, bool dontRemoveExtras)
        {
            _dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Passing dontRemoveExtras as true lets the list grow past capacity.
                        if (!dontRemoveExtras) RemoveOverMaxCapacity(true);
                        base.Add(newItem);
                        if (ItemAdded != null) ItemAdded(this, new ListItemAddedEventArgs<TBindingItem>(newItem));
                    }));
        }

        public void Add(ICollection<TBindingItem> items)
        {
            Add(items, false);
        }

        public void Add(ICollection<TBindingItem> items, bool dontRemoveExtras)
        {
            if (items.Count > 0)
            {
                if (!dontRemoveExtras)
                {
                    // remove existing when adding as one batch
                    int extra = items.Count + Count - _maxCapacity;
                    // extra is computed even when capacity is -1, hence this guard. With capacity
                    // 5, Count 4 and 3 new items, extra is 2, so the two oldest are removed and
                    // the list ends at 5.
                    if (_maxCapacity > -1 && extra > 0)
                    {
                        for (int i = 0; i < extra && Count > 0; i++)
                        {
                            RemoveAt(0);
                        }
                    }
                    
                }

                foreach (TBindingItem item in items) base.Add(item);
                
                // This second trim covers a batch larger than capacity: with capacity 5 and 8 new
                // items, the first pass empties the list and this keeps the last 5 of the batch.
                if (!dontRemoveExtras) RemoveOverMaxCapacity(false);
                if (ItemsAdded != null)
                {
                    ItemsAdded(this, new ListItemsAddEventArgs<TBindingItem>(items));
                }
            }
        }

        public int MaxCapacity
        {
            get { return _maxCapacity; }
            set
            {
                if (_maxCapacity != value)
                {
                    _maxCapacity = value;
                    // Lowering capacity drops the oldest items; raising it removes nothing.
                    RemoveOverMaxCapacity(false);
                }
            }
        }
    }
}

/*
 * Carries the collection of items being added to a list, as event data, holding the reference it
 * was given.
 */
namespace DRADANIX.Common.Collections
{
    using System;
    using System.Collections.Generic;

    public class ListItemsAddEventArgs<TBindingItem> : EventArgs
    {
        public ICollection<TBindingItem> Items { get; private set; }

        public ListItemsAddEventArgs(ICollection<TBindingItem> items)
        {
            this.Items = items;
        }
    }
}

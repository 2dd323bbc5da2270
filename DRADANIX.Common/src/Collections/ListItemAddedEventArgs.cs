/*
 * Carries the single item that was added to a list, as event data.
 */
namespace DRADANIX.Common.Collections
{
    using System;

    public class ListItemAddedEventArgs<TBindingItem> : EventArgs
    {
        public TBindingItem Item { get; private set; }

        public ListItemAddedEventArgs(TBindingItem item)
        {
            this.Item = item;
        }
    }
}

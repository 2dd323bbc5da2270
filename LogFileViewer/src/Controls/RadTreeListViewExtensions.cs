/*
 * Adds extension methods that scroll a Telerik tree list to an item and expand that item once the
 * scroll has completed. The single-item form expands inside the scroll callback and then passes
 * the element to an optional callback. The sequence form walks a list one item at a time: each
 * scroll-and-expand starts only from the previous one's callback, so every item is handled after
 * the one before it has been expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DRADANIX.ParameterModels.Models;
using DRADANIX.ParameterModels;

namespace LogFileViewer.Controls
{
    public static class RadTreeListViewExtensions
    {
        public static void ExpandItemIntoView(this Telerik.Windows.Controls.RadTreeListView treeListView, object item, Action<FrameworkElement> postAction = null)
        {
            treeListView.ScrollIntoViewAsync(item, f =>
            {
                treeListView.ExpandHierarchyItem(item);
                if (postAction != null)
                    postAction(f);
            });
        }

        public static void ExpandItemIntoView(this Telerik.Windows.Controls.RadTreeListView treeListView, System.Collections.IEnumerable itemsToExpand)
        {
            var itemsList = itemsToExpand.OfType<object>();
            // Uses the sequence directly when it is already an IList<object>, otherwise copies it
            // into a new list; the walk removes each item from this list as it goes.
            var items = itemsList as IList<object> ?? itemsList.ToList();
            ExpandAndScrollRecursive(treeListView, items.FirstOrDefault(), items);
        }

        private static void ExpandAndScrollRecursive(Telerik.Windows.Controls.GridView.GridViewDataControl treeListView, object item, IList<object> itemsToExpand)
        {
            // Ends once every item has been expanded.
            if (itemsToExpand.Count == 0) return;
            treeListView.ScrollIntoViewAsync(item, f =>
            {
                treeListView.ExpandHierarchyItem(item);
                // Removing the handled item before recursing brings the next one to the front, and
                // the recursion stops once the list is empty.
                itemsToExpand.Remove(item);
                ExpandAndScrollRecursive(treeListView, itemsToExpand.FirstOrDefault(), itemsToExpand);
            });
        }
    }

}

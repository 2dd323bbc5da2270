/*
 * Keeps a WPF ListView scrolled to a relevant row. That row is the selected item when the
 * selection changes, and otherwise the last item after the item collection changes. A collection
 * change with no selection only sets a flag. The next LayoutUpdated while the list is visible
 * clears that flag and, after a one-second wait on a pool thread, dispatches a scroll to the last
 * item. Handlers are added in OnAttached and removed in OnDetaching, and exceptions in the queued
 * and dispatched work are passed to ExceptionManager.Publish.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace DRADANIX.Common.Behaviours
{
    public class ListViewScrollIntoViewBehaviour : Behavior<ListView>
    {
        /// <summary>
        /// Set by a collection change when nothing is selected and cleared by the first
        /// LayoutUpdated that acts on it, so several changes before one layout pass lead to a
        /// single delayed scroll.
        /// </summary>
        private bool _updateRequired;

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            this.AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged += ListViewScrollIntoViewBehaviour_CollectionChanged;
        }

        void ListViewScrollIntoViewBehaviour_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // While an item is selected, adding items does not pull the view to the end.
            if (AssociatedObject.SelectedItem == null)
                _updateRequired = true;
        }

        void AssociatedObject_LayoutUpdated(object sender, EventArgs e)
        {
            if (_updateRequired && AssociatedObject != null && AssociatedObject.IsVisible)
            {
                // Cleared before queuing because LayoutUpdated fires often and would otherwise
                // queue a scroll on every layout pass.
                _updateRequired = false;

                var dispatcher = AssociatedObject.Dispatcher;
                var lastItem = AssociatedObject.Items.Count > 0
                    ? AssociatedObject.Items[AssociatedObject.Items.Count - 1]
                    : null;
                
                if (lastItem != null)
                    ThreadPool.QueueUserWorkItem(o =>
                                                    {
                                                        try
                                                        {
                                                            // The wait runs on a pool thread, so the UI thread
                                                            // is not blocked, and the Dispatcher captured above
                                                            // brings the scroll back to the UI thread.
                                                            Thread.Sleep(1000);
                                                            dispatcher.BeginInvoke(new Action(() =>
                                                            {
                                                                try
                                                                {
                                                                    // The last item is read again here instead of
                                                                    // reusing lastItem, so items added during the wait
                                                                    // are included and a list emptied meanwhile is
                                                                    // skipped.
                                                                    if (AssociatedObject.Items.Count > 0)
                                                                        AssociatedObject.ScrollIntoView(
                                                                        AssociatedObject.Items[
                                                                            AssociatedObject.Items.Count - 1]);
                                                                }
                                                                catch (Exception ex) { ExceptionManager.Publish(ex); }
                                                            }));
                                                        }
                                                        catch (Exception ex) { ExceptionManager.Publish(ex); }
                                                    });
            }
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView == false)
                return;

            var listView = sender as ListView;

            var item = listView.SelectedItem;
            if (item != null)
            {
                listView.Dispatcher.BeginInvoke(new Action(
                delegate
                {
                    try
                    {
                        // Forces a layout pass first so the list reflects its current items before
                        // ScrollIntoView runs.
                        listView.UpdateLayout();
                        listView.ScrollIntoView(item);
                    }
                    catch (Exception ex) { ExceptionManager.Publish(ex); }
                }));
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            this.AssociatedObject.LayoutUpdated -= AssociatedObject_LayoutUpdated;
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged -= ListViewScrollIntoViewBehaviour_CollectionChanged;
        }
    }
}

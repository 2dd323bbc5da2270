/*
 * Keeps a WPF DataGrid scrolled to its selected row. Once attached, it handles the grid's
 * SelectionChanged event. For each change that leaves a non-null selection, it queues work on the
 * grid's dispatcher that refreshes layout and scrolls to the selected item, and publishes any
 * exception through ExceptionManager. Detaching removes the handler.
 */
using System;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace DRADANIX.Common.Behaviours
{
    public class GridScrollIntoViewBehaviour:Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid != null)
            {
                if (grid.SelectedItem != null)
                {
                    // Background priority runs after layout and render work, so the selection
                    // change and any row generation are done before the scroll.
                    grid.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                             new Action(() =>
                                                                 {
                                                                     try
                                                                     {
                                                                         grid.UpdateLayout();
                                                                         // The selection is checked again because it may have
                                                                         // been cleared between queueing this work and
                                                                         // running it.
                                                                         if (grid.SelectedItem != null) grid.ScrollIntoView(grid.SelectedItem);
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         // Exceptions are published rather than rethrown, so
                                                                         // a failed scroll does not escape into the
                                                                         // dispatcher loop.
                                                                         ExceptionManager.Publish(ex);
                                                                     }
                                                                 }));
                } 
            }
        }
        
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;

        }
    }
}

/*
 * Keeps a GridView-based ListView's last column filling the width left over: attaching subscribes
 * to SizeChanged, every resize recomputes that column's width from the other columns, and
 * detaching unsubscribes.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows;

namespace LogFileViewer.Controls
{
    public class ListViewLastColumnAutoSizeBehaviour : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            ListView view = AssociatedObject;

            if (view != null)
                view.SizeChanged += AssociatedObject_SizeChanged;
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView view = sender as ListView;

            if (view == null)
                return;

            GridView gridView = view.View as GridView;

            if (gridView != null)
            {
                double padding = 0;
                // Width left after reserving the vertical scroll bar and subtracting every column
                // but the last; e.g. width 500, scroll bar 20, columns 100 and 150 leave 230 for
                // the last column.
                padding = view.ActualWidth - SystemParameters.VerticalScrollBarWidth;

                for (int i = 0; i < gridView.Columns.Count - 1; i++)
                    padding -= gridView.Columns[i].Width;

                // A zero or negative remainder leaves the last column's width as it was instead of
                // shrinking it away.
                if (padding > 0)
                    gridView.Columns[gridView.Columns.Count - 1].Width = padding;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
        }
    }
}

/*
 * Attaches a rebuilt-on-demand context menu to a RadGridView once the IsEnabled attached property
 * is set to true. Each time the menu opens, it finds the clicked cell's column and the ProcessView
 * in that column's Tag, asks it how the column can be plotted, and fills the menu with items for
 * graphs 1 to 4. A click reads the graph number from the item's Tag and the axis from its header
 * text, then shows or removes the column's trace inside a deferred grid refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Attached Property which adds a RadContextMenu to the column header
    /// of a RadGridView. The menu will let the user decide if that specific
    /// column's data should be added as a line plot graph. There are up to
    /// 4 different graphs that can be available.
    /// </summary>
    public class GridViewHeaderMenu
    {
        #region Public Properties and Constructor

        /// <summary>
        /// Registering the change callback in the metadata is what makes setting this property in
        /// XAML or code attach a menu.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(GridViewHeaderMenu), new PropertyMetadata(OnIsEnabledPropertyChanged));

        public GridViewHeaderMenu(RadGridView grid)
        {
            _grid = grid;
        }

        public static void SetIsEnabled(DependencyObject dependencyObject, bool enabled)
        {
            dependencyObject.SetValue(IsEnabledProperty, enabled);
        }

        public static bool GetIsEnabled(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsEnabledProperty);
        }

        private static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject,
                                                       DependencyPropertyChangedEventArgs e)
        {
            var grid = dependencyObject as RadGridView;
            if (grid == null)
            {
                return;
            }

            // Only a change to true attaches a menu; a change to false returns here without doing
            // anything.
            if (!(bool)e.NewValue)
            {
                return;
            }
            // The helper stays alive through the menu's Opened and ItemClick handlers, which keep
            // a reference to it.
            var gridViewHelper = new GridViewHeaderMenu(grid);
            gridViewHelper.Attach();
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Grid that receives the menu; its theme is copied to the menu and it is refreshed after
        /// each click.
        /// </summary>
        private readonly RadGridView _grid;

        #endregion

        private void Attach()
        {
            if (_grid == null)
            {
                return;
            }

            var contextMenu = new RadContextMenu();
            // Gives the menu the same theme as the grid it belongs to.
            StyleManager.SetTheme(contextMenu, StyleManager.GetTheme(_grid));

            contextMenu.Opened += OnMenuOpened;
            contextMenu.ItemClick += OnMenuItemClick;
            RadContextMenu.SetContextMenu(_grid, contextMenu);
        }

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            var menu = (RadContextMenu)sender;
            var cellBase = menu.GetClickedElement<GridViewCellBase>();

            // A right-click outside any grid cell yields no cell, so the menu is closed instead of
            // shown empty.
            if (null == cellBase)
            {
                menu.IsOpen = false;
                return;
            }
            // Items are rebuilt on every opening so the check marks match the ProcessView's
            // current graphs.
            menu.Items.Clear();
            var column = cellBase.Column;
            var processView = column.Tag as ProcessView;
            var plotType = (processView == null) ? ProcessView.PlotType.NotPlottable : processView.IsGraphable(column);

            // Columns without a ProcessView, or reported as not plottable, get no menu.
            if (processView == null || plotType == ProcessView.PlotType.NotPlottable)
            {
                menu.IsOpen = false;
                return;
            }
            const int graphCount = 4;
            // Graph numbers run from 1 to 4, and each item keeps its graph number in Tag for the
            // click handler.
            for (int i = 1; i <= graphCount; i++)
            {
                switch (plotType)
                {
                    case ProcessView.PlotType.Annotatable:
                        // Annotatable columns get one item per graph, four in all, with no axis
                        // choice in the header.
                        var menuAnnotationItem = new RadMenuItem
                        {
                            Header = string.Format("Graph {0}", i),
                            Tag = i,
                            IsCheckable = true,
                            IsChecked = processView.IsOnGraph(column, i, false),
                            IsEnabled = !processView.IsOnGraph(column, i, true)
                        };
                        menu.Items.Add(menuAnnotationItem);
                        break;
                    default:
                        // Other plot types get a left-axis and a right-axis item per graph, eight
                        // in all. The third IsOnGraph argument is true for the left axis, matching
                        // the flag passed to Display. Each item is disabled while the column is on
                        // the other axis of the same graph: if it is on Graph 2's left axis,
                        // "Graph 2, Left Axis" is checked and "Graph 2, Right Axis" is disabled.
                        var leftMenuItem = new RadMenuItem
                        {
                            Header = string.Format("Graph {0}, Left Axis", i),
                            Tag = i,
                            IsCheckable = true,
                            IsChecked = processView.IsOnGraph(column, i, true),
                            IsEnabled = !processView.IsOnGraph(column, i, false)
                        };
                        menu.Items.Add(leftMenuItem);

                        var rightMenuItem = new RadMenuItem
                        {
                            Header = string.Format("Graph {0}, Right Axis", i),
                            Tag = i,
                            IsCheckable = true,
                            IsChecked = processView.IsOnGraph(column, i, false),
                            IsEnabled = !processView.IsOnGraph(column, i, true)
                        };
                        menu.Items.Add(rightMenuItem);
                        break;
                }
            }
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            var menu = (RadContextMenu)sender;
            var cellBase = menu.GetClickedElement<GridViewCellBase>();
            var menuItem = e.OriginalSource as RadMenuItem;
            var column = cellBase.Column;

            // Clicks that did not come from a menu item, or that came from an item nested in
            // another item, are ignored.
            if (null == menuItem || menuItem.Parent is RadMenuItem)
            {
                return;
            }
            // The header text carries the axis: a header containing "Left" selects the left axis,
            // and annotatable headers never contain it, so they pass false.
            string headerText = Convert.ToString(menuItem.Header);
            // DeferRefresh postpones the grid's refresh until the using block ends, so the graph
            // change is applied once.
            using (_grid.DeferRefresh())
            {
                var graphId = (int)menuItem.Tag;
                var processView = column.Tag as ProcessView;
                if (null == processView)
                {
                    return;
                }
                // A checked item shows the column on that graph; an unchecked one deletes its
                // trace there.
                if (menuItem.IsChecked)
                {
                    processView.Display(column, graphId, headerText.Contains("Left"));
                }
                else
                {
                    processView.DeleteTrace(column, graphId);
                }
            }
        }
    }
}

/*
 * Shows a ProcessLogs object in a hierarchical grid (days, then recipes, then log events) and
 * keeps the view on the newest entry or on the selected record. Setting Logs moves the
 * load-complete, selection-changed and expand-request handlers from the old object to the new one,
 * then schedules a scroll to the latest entry. That scroll runs through a pool thread that waits a
 * second and then queues ShowLatestEntry on the dispatcher. Column order and widths are written to
 * a per-user file after each reorder or resize and read back on Loaded, with _loading blocking
 * saves during the read.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LogFileViewer.Models;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using DRADANIX.DebugLogging;
#endregion Using Directives

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Interaction logic for ProcessLogView.xaml
    /// </summary>
    public partial class ProcessLogView : UserControl
    {
        /// <summary>
        /// True only while ColumnsLoad is restoring columns, so reorder and width events raised by
        /// the restore do not call ColumnsSave and write the file being read.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Starts true; the first DataViewLoaded or visibility change that finds the control
        /// visible clears it and schedules one scroll. Nothing here sets it back to true, so this
        /// happens once per control.
        /// </summary>
        private bool _reloadRequired = true;

        /// <summary>
        /// No default value is given, so Logs is null until it is assigned.
        /// </summary>
        public static readonly DependencyProperty LogsProperty = 
                DependencyProperty.Register("Logs", 
                typeof(ProcessLogs), 
                typeof(ProcessLogView), 
                new PropertyMetadata(new PropertyChangedCallback(LogsChangedCallback)));


        /// <summary>
        /// The Log file being displayed
        /// </summary>
        public ProcessLogs Logs
        {
            get { return (ProcessLogs)GetValue(LogsProperty); }
            set { SetValue(LogsProperty, value); }
        }

        /// <summary>
        /// Called when the "Logs" DependencyProperty changes
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void LogsChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ProcessLogView target = source as ProcessLogView;
            if (target == null) return;

            // The as casts give null for a missing value, so the blocks below cover first
            // assignment and clearing.
            ProcessLogs old = e.OldValue as ProcessLogs;
            ProcessLogs logs = e.NewValue as ProcessLogs;

            // Unhooking the old object stops it from still driving this view after it is replaced.
            if (old != null)
            {
                old.LoadComplete -= target.dataPanel_DataLoaded;
                old.SelectedItemChanged -= target.SelectedItemChanged;
                old.OnExpandRequested -= target.ExpandRequested;
            }
            if (logs != null)
            {
                logs.LoadComplete += target.dataPanel_DataLoaded;
                logs.SelectedItemChanged += target.SelectedItemChanged;
                logs.OnExpandRequested += target.ExpandRequested;
            }
            // Runs whether or not the new value is null; ShowLatestEntry checks Logs for null
            // before using it.
            target.dataPanel_DataLoaded(target, EventArgs.Empty);

        }


        public ProcessLogView()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Called when the selected log record changes. 
        /// Ensures the tree is expanded so that it can be seen.
        /// </summary>
        private void SelectedItemChanged(object sender, EventArgs e)
        {
            // The event can arrive on a worker thread; Invoke re-runs the handler on the UI thread
            // and blocks the caller until it finishes.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(delegate() { SelectedItemChanged(sender, e); }));
                return;
            }

            // Logs itself is used without a null check here.
            if (Logs.SelectedItem == null) return;

            // We know we have a hierarchy of at most 3 objects
            ProcessLogEntry level3 = Logs.SelectedItem;
            ProcessLogEntry level2 = Logs.SelectedItem;
            ProcessLogEntry level1 = Logs.SelectedItem;

            // Climbs at most two parents. For an event under a recipe under a day: level3 first
            // becomes the recipe, then level2 becomes the recipe and level3 the day. For a
            // selected recipe: level3 becomes the day and level2 stays the recipe itself. For a
            // day, nothing changes.
            if (level3.Parent != null) level3 = level3.Parent;
            if (level3.Parent != null)
            {
                level2 = level3;
                level3 = level3.Parent;
            }

            // Only ancestors of the selection are expanded, outermost first so the inner row
            // exists before it is expanded.
            if (level3 != level1) dataPanel.ExpandHierarchyItem(level3);
            if (level2 != level1) dataPanel.ExpandHierarchyItem(level2);
            dataPanel.ScrollIntoView(level1);

        }

        /// <summary>
        /// Collapses all the nodes to show just the dates.
        /// </summary>
        private void DayLevelButton_Click(object sender, RoutedEventArgs e)
        {
            Log.AddEntry("Process Log", "Day Level button clicked");
            dataPanel.CollapseAllHierarchyItems();
        }

        /// <summary>
        /// Collapses to the recipe level. So everything is shown except the actual log events
        /// </summary>
        private void RecipeLevelButton_Click(object sender, RoutedEventArgs e)
        {
            Log.AddEntry("Process Log", "Recipe Level button clicked");
            // Collapsing first means only the top-level days are expanded below, leaving their
            // recipes closed.
            dataPanel.CollapseAllHierarchyItems();

            foreach (var o in dataPanel.Items)
            {
                dataPanel.ExpandHierarchyItem(o);
            }
        }

        private void ExpandRequested(object sender, EventArgs e)
        {
            // Same thread hand-off as SelectedItemChanged.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(delegate() { ExpandRequested(sender, e); }));
                return;
            }

            Log.AddEntry("Process Log", "Expand Requested");
            dataPanel.ExpandAllHierarchyItems();
        }

        /// <summary>
        /// Populate the dropdown lists for the 4 filter columns.
        /// </summary>
        private void dataPanel_DistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e)
        {
            // Keyed on the column's place in Columns, which moving a column on screen does not
            // change.
            switch (dataPanel.Columns.IndexOf(e.Column))
            {
                // Columns at other positions get no ItemsSource here and keep the grid's own
                // distinct values.
                case 2: e.ItemsSource = Logs.GetBatchNames(); break;
                case 3: e.ItemsSource = Logs.GetLotIDs(); break;
                case 4: e.ItemsSource = Logs.GetSources(); break;
                case 8: e.ItemsSource = Logs.GetRecipeNames(); break;

            }
        }

        /// <summary>
        /// Scrolls the view to the most recent entry
        /// </summary>
        private void ShowLatestEntry()
        {
            try
            {
                // Clearing the selection first stops an old selection from holding the view
                // elsewhere.
                dataPanel.SelectedItem = null;

                if (Logs != null && Logs.LogEntries != null && Logs.LogEntries.Count > 0)
                {
                    // The last day in LogEntries and its last recipe are taken as the newest
                    // entries.
                    var day = Logs.LogEntries[Logs.LogEntries.Count - 1];
                    ProcessLogEntry recipe = null;
                    if (day != null && day.Recipes.Count > 0) recipe = day.Recipes[day.Recipes.Count - 1];

                    // Chained callbacks: the day is expanded into view, then the recipe is
                    // scrolled to, and only then is it made the selected item. A day with no
                    // recipes is just scrolled to.
                    if (recipe != null)
                        dataPanel.ExpandItemIntoView(day, (f) => dataPanel.ScrollIntoViewAsync(recipe, g => Logs.SelectedItem = recipe));
                    else
                        dataPanel.ScrollIntoView(day);
                }
            }

            catch (Exception ex)
            {
                // Failures are published and swallowed, so a failed scroll leaves the view where
                // it was.
                ExceptionManager.Publish(ex);
            }
        }

        private void ShowLatestEntryAsync()
        {
            // The wait happens on the pool thread, not the UI thread; BeginInvoke then queues the
            // scroll without waiting for it.
            Thread.Sleep(1000);
            this.Dispatcher.BeginInvoke(new Action(() => ShowLatestEntry()));
        }

        private void dataPanel_DataLoaded(object sender, EventArgs e)
        {
            // Every load completion, and every assignment of Logs, schedules its own delayed
            // scroll.
            ThreadPool.QueueUserWorkItem((state) => ShowLatestEntryAsync());
        }

        private void dataPanel_DataViewLoaded(object sender, EventArgs e)
        {
            // This handler and UserControl_IsVisibleChanged both test and clear the flag, so
            // whichever first sees the control visible schedules the single scroll.
            if (_reloadRequired && IsVisible)
            {
                _reloadRequired = false;
                ThreadPool.QueueUserWorkItem((state) => ShowLatestEntryAsync());
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && _reloadRequired)
            {
                _reloadRequired = false;
                ThreadPool.QueueUserWorkItem((state) => ShowLatestEntryAsync());
            }
        }

        #region Columns

        /// <summary>
        /// Get the filename to use when saving the column preferences
        /// </summary>
        /// <returns>The location of the local storage file that contains preferences</returns>
        private string GetStorageFilename()
        {
            // Roaming application data folder of the current user.
            string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // build up the path to this apps preference file
            return System.IO.Path.Combine(userDataFolder, "Contoso Scientific", "Log Viewer", "ProcessLogView.dat");
        }

        private void ColumnsSave()
        {
            try
            {
                // Skipped while ColumnsLoad is applying saved columns.
                if (_loading) return;

                Log.AddEntry("Process Log View", "Saving Columns to column file");
                SerialiserFactory.SaveGridColumns(dataPanel, GetStorageFilename());
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                // Saving runs on every reorder and width change, so a lasting write failure shows
                // this box again each time.
                MessageBox.Show(Properties.Resources.StoreColumnsOperationFailedMessage, Properties.Resources.StoreColumnsOperationFailedTitle);
            }
        }

        private void ColumnsLoad()
        {
            try
            {
                Log.AddEntry("Process View", "Loading Columns from column file");
                // Cleared after the try/catch, so a failed load still lets later saves happen.
                _loading = true;
                SerialiserFactory.LoadGridColumns(dataPanel, GetStorageFilename());
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                MessageBox.Show(Properties.Resources.RestoreProcessLogColumnsFailedMessage, Properties.Resources.RestoreOperationFailedTitle);
            }
            _loading = false;
        }

        private void dataPanel_ColumnReordered(object sender, GridViewColumnEventArgs e)
        {
            ColumnsSave();
        }

        private void dataPanel_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            ColumnsSave();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ColumnsLoad();
        }

        #endregion

        private void dataPanel_RowActivated(object sender, RowEventArgs e)
        {
            // Activating a row runs the View command with no parameter; Logs is assumed non-null.
            Logs.View.Execute(null);
        }
    }
}

/*
 * Loads and shows system log entries from files in a log directory that match S*.*, building on
 * BasicLog. Each parsed line longer than four characters becomes a SystemLogEntry kept in
 * _loadedLogs. Only entries whose type is checked in Filters reach the displayed LogEntries, and
 * Filter rebuilds that view from _loadedLogs. Commands export the displayed entries, select the
 * entry nearest a given time, or raise OnRequestLoad for the selected entry's chamber and time.
 * Filter and Save wait on _notLoading and set it again when they finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Threading;
using System.ComponentModel.DataAnnotations;
using System.Windows.Threading;
using System.Windows.Interactivity;
using DRADANIX.Common;
using DRADANIX.DebugLogging;
using Microsoft.ApplicationBlocks.ExceptionManagement;

#region Using Directives

using DRADANIX.Licensing;

#endregion

namespace LogFileViewer.Models
{
    public class SystemLogs : BasicLog<SystemLogEntry.LogEntryType, SystemLogEntry>
    {
        #region Constructors

        /// <summary>
        /// When useTimeForFilter is true, no load starts here, and AddLogEntry later keeps only
        /// entries between StartTime and EndTime; otherwise loading starts at once, passing
        /// findLatest on to Load.
        /// </summary>
        public SystemLogs(Dispatcher dispatcher, int instanceId, string logDir, string uniqueID, DateTime start, DateTime end, bool useTimeForFilter = false, bool findLatest = false)
            : base(dispatcher, string.Format("System Logs - {0}", instanceId), logDir, uniqueID, FileFilter, FileStart, start, end)
        {
            Log.AddEntry("System Logs", "Creating SystemLogs indexer instance {0}", instanceId);

            _useTimeForFilter = useTimeForFilter;

            Export = new RelayCommand("Export", OnExport, CanExport);

            SearchTimeCmd = new RelayCommand("Search", OnSearchTime);

            OpenLogAssociatedWithEntry = new RelayCommand("Open Logs Associated", OnOpenLogs, CanOpenLogs);

            if(!_useTimeForFilter)
                Load(null, findLatest);

            Log.AddEntry("System Logs", "Created SystemLogs indexer instance {0}", instanceId);
        }

        #endregion

        #region Constants

        private const string FileFilter = "S*.*";

        private const string FileStart = "S0";

        #endregion

        #region Fields

        private readonly bool _useTimeForFilter;
        #endregion

        #region Commands

        public RelayCommand Export { get; private set; }

        public RelayCommand SearchTimeCmd { get; private set; }

        public RelayCommand OpenLogAssociatedWithEntry { get; private set; }

        /// <summary>
        /// Export the displayed log entries to a file chosen by the user.
        /// </summary>
        /// <param name="o"></param>
        private void OnExport(Object o)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = Properties.Resources.ExportLogsFilter
            };

            if (saveFileDialog.ShowDialog() != true)
                return;

            Save(saveFileDialog.FileName);
        }

        /// <summary>
        /// Select the latest log entry whose time is not after the provided one.
        /// </summary>
        /// <param name="o"></param>
        private void OnSearchTime(Object o)
        {
            if (o == null)
                return;

            var time = (DateTime)o;
            SystemLogEntry hit = null;

            //find the latest entry that has a time not after the provided time
            foreach (var l in LogEntries)
            {
                // The first entry is always taken as a starting hit, then replaced by any entry
                // not after the time and not earlier than the current hit. If no entry is at or
                // before the time, the first entry stays selected. With entries at 10:00, 10:05
                // and 10:10 and a time of 10:07, the result is 10:05.
                if (hit == null || (l.LogTime <= time && l.LogTime >= hit.LogTime))
                    hit = l;
            }

            if (hit != null)
                SelectedItem = hit;
        }

        /// <summary>
        /// Can the user export the displayed log entries.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private bool CanExport(Object o)
        {
            return true;
        }

        public event EventHandler<SystemLogRequestingFileLoadEventArgs> OnRequestLoad;

        private bool CanOpenLogs(object context)
        {
            // Opening associated logs needs a selected entry with a non-zero Chamber, which is
            // sent together with the entry's time.
            return SelectedItem != null && SelectedItem.Chamber != 0;
        }

        private void OnOpenLogs(object context)
        {
            if (OnRequestLoad != null && SelectedItem != null)
                OnRequestLoad(this, new SystemLogRequestingFileLoadEventArgs(SelectedItem.Chamber, SelectedItem.LogTime));
        }

        #endregion

        #region Load / Search

        /// <summary>
        /// Filter all the entries to only those that are enabled in the settings.
        /// </summary>
        protected override void Filter()
        {
            // Blocks until _notLoading is signalled; the finally block clears IsBusy and signals
            // it again even if filtering throws.
            _notLoading.WaitOne();
            IsBusy.Value = true;

            try
            {
                Log.AddEntry(_name, "Filtering");

                LogEntries.Clear();

                // Notifications are off while the filtered entries are added in one batch, and
                // RestartNotification in finally turns them back on.
                LogEntries.SuppressNotification = true;

                lock (_locker)
                {
                    Log.AddEntry(_name, "Starting Filter");
                    Log.AddEntry(_name, Filters.GetEnabledFilters());

                    var tempEntries = new List<SystemLogEntry>();

                    // The entry type's integer value indexes Filters.Options, so every entry type
                    // needs a matching option at that position.
                    for (var i = 0; i < _loadedLogs.Count; i++)
                        if (Filters.Options[(int)_loadedLogs[i].EntryType].Checked.Value)
                            tempEntries.Add(_loadedLogs[i]);

                    LogEntries.Add(tempEntries);
                }
            }
            finally
            {
                LogEntries.RestartNotification(false);
                Log.AddEntry(_name, "Filtering complete");

                IsBusy.Value = false;

                _notLoading.Set();
            }
        }

        /// <summary>
        /// Create a new log entry and attach it to the list of loaded logs.
        /// </summary>
        /// <param name="now"></param>
        /// <param name="line"></param>
        /// <param name="lineNo"></param>
        /// <param name="position"></param>
        protected override void AddLogEntry(DateTime now, string line, int lineNo, long position)
        {
            // Never add QuickView tag
            if (line.Length > 4)
            {
                var newEntry = new SystemLogEntry(now, line);

                // With time filtering on, entries outside StartTime..EndTime (inclusive) are
                // dropped from both lists; otherwise every parsed entry goes into _loadedLogs and
                // is shown only if its type is checked.
                if (!_useTimeForFilter || (newEntry.LogTime >= StartTime.Value && newEntry.LogTime <= EndTime.Value))
                {
                    lock (_locker)
                    {
                        _loadedLogs.Add(newEntry);
                        if (Filters.Options[(int)newEntry.EntryType].Checked.Value)
                            LogEntries.Add(newEntry, false);
                    }
                }
            }
        }

        /// <summary>
        /// Search through the loaded entries for a piece of text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="postAction"></param>
        /// <param name="failedToFind"></param>
        /// <param name="searchDown"></param>
        protected override void SearchText(string text, Action postAction, Action failedToFind, bool searchDown)
        {
            Log.AddEntry(_name, "Searching loaded entries for '{0}'", text);
            // The search starts one past the index from FindIndex, or one before it when searching
            // up, and wraps at either end. It visits each entry at most once, so the starting
            // selection is checked last.
            int searchedIndex = FindIndex() + (searchDown ? 1 : -1);

            int entriesToLook = LogEntries.Count;
            bool found = false;

            while (entriesToLook > 0)
            {
                if (searchedIndex < 0)
                    searchedIndex = LogEntries.Count - 1;
                if (searchedIndex >= LogEntries.Count)
                    searchedIndex = 0;
                entriesToLook--;

                // Matching is a case-insensitive substring test using the current thread's
                // culture; entries with null Text never match.
                if (LogEntries[searchedIndex].Text != null &&
                    Thread.CurrentThread.CurrentCulture.CompareInfo.IndexOf(LogEntries[searchedIndex].Text, text, CompareOptions.IgnoreCase) >= 0)
                {
                    found = true;
                    SelectedItem = LogEntries[searchedIndex];
                    break;
                }

                if (searchDown)
                    searchedIndex++;
                else
                    searchedIndex--;
            }

            Log.AddEntry(_name, "Search complete");

            // Only one callback runs, chosen by whether a match was found, and only if that
            // callback is non-null.
            if (postAction != null && found)
                postAction();
            else if (failedToFind != null && !found)
                failedToFind();
        }

        #endregion

        #region Saving

        public void Save(string filename)
        {
            _notLoading.WaitOne();
            try
            {
                Log.AddEntry(_name, "Saving log to '{0}'", filename);
                // Each line holds type, time as yyyy:MM:dd HH:mm:ss, and text, separated by
                // commas; the text is written unchanged.
                using (var file = new StreamWriter(filename))
                    foreach (var entry in LogEntries)
                        file.WriteLine("{0},{1:yyyy:MM:dd HH:mm:ss},{2}",
                            entry.EntryType, entry.LogTime, entry.Text);
                Log.AddEntry(_name, "Saved log to '{0}'", filename);
            }
            catch (Exception e)
            {
                // Write failures are published and shown in a message box on the dispatcher thread
                // instead of being rethrown.
                ExceptionManager.Publish(e);
                Dispatcher.Invoke((Action)(() => MessageBox.Show(Properties.Resources.ExportFailedMessage, Properties.Resources.ExportFailedTitle)));
            }

            // Reached after success or a caught failure, so _notLoading is set again in both
            // cases.
            _notLoading.Set();
        }

        #endregion
    }
}

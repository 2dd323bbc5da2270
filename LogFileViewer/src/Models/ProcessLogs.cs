/*
 * Builds a tree of process-log entries for one chamber and runs the user's commands on the
 * selected entry. The tree has days holding recipes and comments, and recipes holding steps; it is
 * built from raw log lines or from rows of an indexer database. Log lines pass through AddLogEntry
 * into CreateEntry, which branches on the character at index 4 and uses the _last* fields as a
 * cursor into the tree being built. Cached files and advanced-search results rebuild the same
 * shape from database rows, and Filter rebuilds the visible LogEntries from the unfiltered
 * _loadedLogs. CustomPreStart opens the database context and PostLoad disposes it, so every
 * database read here only works between those two calls.
 */
namespace LogFileViewer.Models
{
#region Using Statements
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using DRADANIX.ParameterModels.Models;
using System.Linq;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Microsoft.Win32;
using System.Windows;
using LogFileViewer.Properties;
using System.Data.Entity;
using DRADANIX.DebugLogging;

#endregion

    /// <summary>
    /// Fills the generic log base with process-log entry types and adds export, multi-run viewing,
    /// text filtering and advanced search. The base class drives loading through the overridden
    /// hooks in the Model Implementation region.
    /// </summary>
    public class ProcessLogs : BasicLog<ProcessLogEntry.LogEntryType, ProcessLogEntry>
    {
        /// <summary>
        /// File name under which the recent text filters are loaded in the constructor and saved
        /// after each filter command.
        /// </summary>
        private const string RecentFiltersDat = "RecentFilters.dat";
        /// <summary>
        /// File name under which the recent parameter-selection files are loaded in the constructor
        /// and saved after View Batch, View Multiple or a Step Data page selection adds one.
        /// </summary>
        private const string RecentViewBatch = "RecentViewBatch.dat";
        #region Private Members

        /// <summary>
        /// Field layout taken from the most recent 'C' line. It is handed to every entry
        /// CreateEntry builds until the next 'C' line, and CustomLoadStart and ClearLogs reset it
        /// to null.
        /// </summary>
        private ProcessLogFields _currentFields;
        /// <summary>
        /// Day currently receiving recipes and comments. Its notifications stay suppressed while it
        /// fills, and are resumed when a newer day replaces it or in PostLoad.
        /// </summary>
        private ProcessLogEntry _lastDayLogEntry;
        /// <summary>
        /// Recipe currently receiving steps. After a 'D' line with no recipe open, this holds the
        /// day itself, which makes a following step line create a placeholder recipe.
        /// </summary>
        private ProcessLogEntry _lastProcessLogEntry;
        /// <summary>
        /// Last 'M' or 'S' step; the 'R', 'r' and 'p' end markers set its end time.
        /// </summary>
        private ProcessStepDataEntry _lastProcessStepEntry;
        /// <summary>
        /// Last 'E' step, which the 'N' and 'n' end markers close. It is cleared by a new recipe or
        /// a new 'M'/'S' step, so an end marker cannot reach an endpoint step from an earlier step
        /// or recipe.
        /// </summary>
        private ProcessStepDataEntry _lastEPDProcessStepEntry;
        /// <summary>
        /// True only while Load(start, end, chamber) assigns Chamber, so Chamber_ValueChanged skips
        /// its own reload and the single load requested by the caller runs instead.
        /// </summary>
        private bool _dontLoadOnChamberChange;
        /// <summary>
        /// True while CustomLoad runs. CustomLoad may force ViewGeneralLogs to false, and this flag
        /// stops that change from starting a nested load.
        /// </summary>
        private bool _alreadyLoading;
        /// <summary>
        /// Wildcard pattern using * and ?; null, empty or whitespace means no text filter in
        /// Filter.
        /// </summary>
        private string _filterString = string.Empty;
        private MRUCollection _recentViewBatchFiles = new MRUCollection(10);
        private MRUCollection _recentFilters = new MRUCollection(10);
        /// <summary>
        /// Exists only between CustomPreStart and PostLoad; IsCached, LoadCachedFile and the
        /// advanced-search loader all read through it.
        /// </summary>
        private ProcessLogIndexerDatabaseAccess _dbContext;
        /// <summary>
        /// Non-null only while the advanced-search window is open; advancedSearchView_Closed clears
        /// both fields.
        /// </summary>
        private AdvancedSearchModel _advancedSearch;
        /// <summary>
        /// CanAdvancedSearch tests this field, so only one advanced-search window can be open at a
        /// time.
        /// </summary>
        private LogFileViewer.Controls.AdvancedSearchView _advancedSearchView;

        #endregion
        #region Events

        /// <summary>
        /// Asks the host to switch to a page such as the graph, data or statistics page. Requests
        /// raised by DisplayLog are forwarded through this event with this instance as sender.
        /// </summary>
        public event EventHandler<PageRequestEventArgs> OnDisplayRequested;

        /// <summary>
        /// Raised at the end of a Filter pass that used a text pattern, so the host can expand the
        /// tree to show the matches.
        /// </summary>
        public event EventHandler OnExpandRequested;

        #endregion
        #region Protected Methods

        /// <summary>
        /// Drops the tree cursors before the base clears the entries, so the next load starts a
        /// fresh tree instead of attaching to days of the previous one.
        /// </summary>
        protected override void ClearLogs()
        {
            _currentFields = null;
            _lastDayLogEntry = null;
            _lastProcessLogEntry = null;
            _lastProcessStepEntry = null;
            _lastEPDProcessStepEntry = null;
            base.ClearLogs();
        }

        /// <summary>
        /// Runs on a pool thread queued by Display. The step text is logged only for a single-step
        /// load; otherwise "multistep" is logged. The flags passed here differ from the multi-run
        /// path in Display(items, ...), which passes false, true and a selection file.
        /// </summary>
        private void LoadData(ProcessLogEntry recipe, ProcessStepDataEntry step, bool continuousLoad)
        {
            Log.AddEntry(_name, "Loading data from recipe '{0}', step '{1}'", recipe.Text, step != null && !continuousLoad ? step.Text : "multistep");

            DisplayLog.Load(recipe, step, continuousLoad, true, false, null);
        }

        /// <summary>
        /// Handles a change of chamber by loading the newest logs for it.
        /// </summary>
        private void Chamber_ValueChanged(object sender, EventArgs e)
        {
            Log.AddEntry(_name, "Chamber changed to '{0}'", Chamber.Value);

            // Load logs from the new chamber but only if we're loading
            if (!_dontLoadOnChamberChange)
                Load(findLatest: true);

            // The chamber is saved even when the load is skipped, so the next start opens the same
            // chamber; an instance that is not the user's, such as the indexer's, saves nothing.
            if (!DontSaveChamber)
                SerialiserFactory.SaveProcessLogOptions(Chamber.Value);
        }

        /// <summary>
        /// Switching between general and process logs reloads, because CustomLoad chooses 'G' or
        /// 'P' files from this value. The _alreadyLoading check keeps CustomLoad's own reset of the
        /// value from starting a second load.
        /// </summary>
        private void ViewGeneralLogs_ValueChanged(object sender, EventArgs e)
        {
            Log.AddEntry(_name, "View General Logs changed to '{0}'", ViewGeneralLogs.Value);
            if (!_dontLoadOnChamberChange && !_alreadyLoading)
                Load(findLatest: true);
        }

        #endregion
        #region Command Overrides

        /// <summary>
        /// Writes one recipe, or one step of it, as comma-separated text: header rows for recipe,
        /// chamber, time and batch, then for each step a heading row, a Parameter row, a Demands
        /// row and MaxReadbacks rows of readback values. It runs on a pool thread, so a failure is
        /// published and shown through the dispatcher, and it is not thrown.
        /// </summary>
        private void SaveRun(string filename, ProcessLogEntry recipe, ProcessStepDataEntry step)
        {
            IsIdle.Value = false;
            IsBusy.Value = true;
            Log.AddEntry(_name, "Saving run to '{0}'", filename);
            IEnumerable<ProcessStepDataEntry> steps = recipe.Steps;
            // A given step replaces the recipe's full step list with a one-item list, so only that
            // step is exported.
            if (step != null)
                steps = new ObservableBindingList<ProcessStepDataEntry>(null, false) { { step, false } };
            try
            {
                // Get a stream writer to write the entries to the file.
                using (StreamWriter stream = new StreamWriter(filename))
                {
                    // Write recipe details
                    stream.WriteLine("Recipe, {0}", recipe.Text);
                    string chamberName;
                    // Chamber names come from the command-line options. A chamber missing from the
                    // map is written by number, for example "Chamber 3".
                    if (!CommandLineOptions.Options.ChamberNames.TryGetValue(recipe.Chamber, out chamberName))
                        chamberName = string.Format("Chamber {0}", recipe.Chamber);
                    stream.WriteLine("Chamber, {0}", chamberName);
                    stream.WriteLine("Time, {0}", recipe.LogTime);
                    stream.WriteLine("Batch, {0}", recipe.Batch);
                    stream.WriteLine();
                    foreach (var s in steps)
                    {
                        // Write step details
                        stream.WriteLine("{0}, {1}, {2}", s.EntryType, s.StepNumber, s.Text);

                        // Create a process run and load the step into it
                        ProcessRun run = new ProcessRun(Dispatcher, UniqueID);
                        run.Load(recipe, s, false, false, false, null);
                        // Write out parameter names
                        stream.Write("Parameter");
                        foreach (ProcessParameter p in run.Parameters)
                            stream.Write(",{0}", p.Field.Name);
                        stream.WriteLine();
                        // Write out setpoints
                        stream.Write("Demands");
                        foreach (ProcessParameter p in run.Parameters)
                            stream.Write(",{0}", p.SetValue);
                        stream.WriteLine();

                        // One row per readback index up to the longest parameter. With
                        // MaxReadbacks 2 and a parameter holding one value, that parameter's cell
                        // in the second row is left empty.
                        for (int i = 0; i < run.MaxReadbacks; ++i)
                        {
                            stream.Write("Readbacks");
                            foreach (ProcessParameter p in run.Parameters)
                            {
                                if (i < p.Values.Count)
                                    stream.Write(",{0}", p.Values[i].Replace(',', ' '));
                                else
                                    stream.Write(",");
                            }
                            stream.WriteLine();
                        }
                        stream.WriteLine();
                    }
                }
                Log.AddEntry(_name, "Saved run to '{0}'", filename);
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                // SaveRun runs off the UI thread, so the message box is shown through the
                // dispatcher.
                Dispatcher.Invoke(new Action(() => MessageBox.Show(LogFileViewer.Properties.Resources.ExportFailedMessage,
                                                                           LogFileViewer.Properties.Resources.ExportFailedTitle)));
            }
            // The catch does not rethrow, so the busy flags are reset after both a successful save
            // and a failed one.
            IsBusy.Value = false;
            IsIdle.Value = true;
        }

        /// <summary>
        /// Splits a selection into recipe and step. A step gives its parent recipe and itself; any
        /// other entry gives itself with a null step; null gives null for both.
        /// </summary>
        private ProcessLogEntry GetRecipe(ProcessLogEntry entry, out ProcessStepDataEntry step)
        {
            if (entry != null)
            {
                step = entry as ProcessStepDataEntry;
                if (step != null)
                    return step.Parent;
            }
            else
                step = null;
            return entry;
        }

        /// <summary>
        /// Shared body of View Batch and View Multiple. It resolves the selection, gets a
        /// parameter-selection file and records it in the recent list, builds the entry list with
        /// actionToPerform, asks for the graph page and loads the list on a pool thread. Day and
        /// comment selections do nothing.
        /// </summary>
        private void OnView(object o, Func<ProcessLogEntry, ProcessLogEntry, List<ProcessLogEntry>> actionToPerform)
        {

            ProcessLogEntry entry = SelectedItem;
            if (entry != null)
            {
                ProcessStepDataEntry step;
                entry = GetRecipe(entry, out step);
                switch (entry.EntryType)
                {
                    case ProcessLogEntry.LogEntryType.DayLogFile:
                    case ProcessLogEntry.LogEntryType.Comment:
                        // No option
                        break;
                    default:
                        // Get the filename to load from
                        string filename = string.Empty;
                        bool valid = false;
                        // A string parameter is a file picked from the recent list. Any other
                        // parameter opens a file dialog, and cancelling the dialog leaves valid
                        // false, so nothing is loaded.
                        if (o is string)
                        {
                            filename = o as string;
                            valid = true;
                        }
                        else
                        {
                            OpenFileDialog ofd = new OpenFileDialog { Filter = Resources.ParameterSelectionFilter };
                            bool? result = ofd.ShowDialog();
                            if (result.HasValue && result.Value)
                            {
                                valid = true;
                                filename = ofd.FileName;
                            }
                        }
                        if (valid)
                        {
                            RecentViewBatchFiles.Add(filename);
                            RecentViewBatchFiles.Save(RecentViewBatch);
                            // The list is built here on the calling thread, and the queued lambda
                            // only reads the finished list.
                            var entries = actionToPerform(entry, step);
                            // Request graph page
                            if (OnDisplayRequested != null)
                                OnDisplayRequested(this, new PageRequestEventArgs(PageRequestEventArgs.PageRequest.GraphPage, null));
                            // Load recipes
                            ThreadPool.QueueUserWorkItem((state) => Display(entries, ContinuousLoad.Value, filename));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Collects entries sharing the selected recipe's batch, compared without case. With a
        /// recipe selected, same-typed recipes are collected. With a step selected, the first step
        /// of the same type and text is taken from each batch recipe. For example, step "Etch" in
        /// batch "B12" collects the first "etch" step of every recipe whose batch is "b12".
        /// </summary>
        private void OnViewBatch(object o)
        {
            OnView(o, (selectedItem, step) =>
            {
                // After GetRecipe, selectedItem is the recipe even when a step was chosen, so the
                // batch comes from the recipe.
                string batch = selectedItem.Batch;
                List<ProcessLogEntry> entries = new List<ProcessLogEntry>();
                foreach (ProcessLogEntry day in LogEntries)
                {
                    if (day.Recipes != null)
                    {
                        foreach (ProcessLogEntry recipe in day.Recipes)
                        {
                            if (string.Compare(recipe.Batch, batch, true) == 0)
                            {
                                if (recipe.EntryType == selectedItem.EntryType && step == null)
                                    entries.Add(recipe);
                                else if (recipe.Steps != null && step != null) // Not a day - we've already checked for this
                                {
                                    foreach (ProcessStepDataEntry s in recipe.Steps)
                                    {
                                        if (s.EntryType == step.EntryType && string.Compare(s.Text, step.Text, true) == 0)
                                        {
                                            entries.Add(s);
                                            // Only the first matching step of each recipe is
                                            // taken, so a recipe that repeats the step contributes
                                            // once.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return entries;
            });
        }

        /// <summary>
        /// Enabled for any non-day selection that has either its own batch or a parent batch.
        /// </summary>
        private bool CanViewBatch(object o)
        {
            ProcessLogEntry entry = SelectedItem;
            if (entry != null && entry.EntryType != ProcessLogEntry.LogEntryType.DayLogFile && (!string.IsNullOrEmpty(entry.Batch) || !string.IsNullOrEmpty(entry.ParentBatch)))
                return true;
            return false;
        }

        /// <summary>
        /// Collects recipes or steps with the selected name from every loaded day, regardless of
        /// batch, plus any whose text matches the current wildcard filter. Unlike View Batch, every
        /// matching step in a recipe is added, not just the first.
        /// </summary>
        private void OnViewMultiple(object o)
        {
            OnView(o, (selectedItem, step) =>
            {
                List<ProcessLogEntry> entries = new List<ProcessLogEntry>();

                var hasFilterString = !string.IsNullOrEmpty(_filterString);
                Regex r = null;
                if (hasFilterString)
                    r = new Regex(WildCardToRegular(_filterString));
                foreach (ProcessLogEntry day in LogEntries)
                {
                    if (day.Recipes != null)
                    {
                        foreach (ProcessLogEntry recipe in day.Recipes)
                        {
                            // For recipes, the type must match for both the name test and the
                            // pattern test. For steps, the pattern test alone is enough, whatever
                            // the step type.
                            if (recipe.EntryType == selectedItem.EntryType && step == null && (string.Compare(recipe.Text, selectedItem.Text, true) == 0 || (r != null && r.IsMatch(recipe.Text))))
                                entries.Add(recipe);
                            else if (recipe.Steps != null && step != null) // Not a day - we've already checked for this
                            {
                                foreach (ProcessStepDataEntry s in recipe.Steps)
                                {
                                    if ((s.EntryType == step.EntryType && string.Compare(s.Text, step.Text, true) == 0) || (r != null && r.IsMatch(s.Text)))
                                        entries.Add(s);
                                }
                            }
                        }
                    }
                }
                return entries;
            });
        }

        /// <summary>
        /// Comments pass this test, but OnView's switch takes no action for them.
        /// </summary>
        private bool CanViewMultiple(object o)
        {
            ProcessLogEntry entry = SelectedItem;
            if (entry != null && entry.EntryType != ProcessLogEntry.LogEntryType.DayLogFile)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the single selected recipe, or the recipe of the selected step, using the current
        /// ContinuousLoad setting.
        /// </summary>
        private void OnView(object o)
        {
            ProcessLogEntry entry = SelectedItem;
            if (entry != null)
            {
                ProcessStepDataEntry step;
                entry = GetRecipe(entry, out step);
                switch (entry.EntryType)
                {
                    case ProcessLogEntry.LogEntryType.DayLogFile:
                    case ProcessLogEntry.LogEntryType.Comment:
                        // No option
                        break;
                    default:
                        Display(entry, step, ContinuousLoad.Value);
                        break;
                }
            }
        }

        private bool CanView(object o)
        {
            ProcessLogEntry entry = SelectedItem;
            if (entry != null && entry.EntryType != ProcessLogEntry.LogEntryType.DayLogFile)
                return true;
            return false;
        }

        /// <summary>
        /// A day selection exports every recipe of that day, one file each, through SaveLogs. A
        /// recipe or step selection exports through Save. The catch here covers the dialog and
        /// queuing; write errors happen later on pool threads and are handled in SaveRun.
        /// </summary>
        private void OnExport(object o)
        {
            try
            {
                ProcessLogEntry entry = SelectedItem;
                if (entry != null)
                {
                    ProcessStepDataEntry step;
                    entry = GetRecipe(entry, out step);
                    SaveFileDialog ofd;
                    bool? result;
                    switch (entry.EntryType)
                    {
                        case ProcessLogEntry.LogEntryType.Comment:
                            // No option
                            break;
                        case ProcessLogEntry.LogEntryType.DayLogFile:
                            ofd = new SaveFileDialog
                            {
                                Filter = LogFileViewer.Properties.Resources.ExportLogsFilter
                            };
                            result = ofd.ShowDialog();
                            if (result.HasValue && result.Value)
                                SaveLogs(ofd.FileName, entry);
                            break;
                        default:
                            ofd = new SaveFileDialog
                            {
                                Filter = LogFileViewer.Properties.Resources.ExportLogsFilter
                            };
                            result = ofd.ShowDialog();
                            if (result.HasValue && result.Value)
                                Save(ofd.FileName, entry, step);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(LogFileViewer.Properties.Resources.ExportFailedMessage,
                                LogFileViewer.Properties.Resources.ExportFailedTitle);
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Only comments are excluded. For a step, the step's own type is tested, not its recipe's.
        /// </summary>
        private bool CanExport(object o)
        {
            ProcessLogEntry entry = SelectedItem;
            if (entry != null)
            {
                switch (entry.EntryType)
                {
                    case ProcessLogEntry.LogEntryType.Comment:
                        // No option
                        break;
                    default:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a step selection has an action; the step itself is sent with the statistics page
        /// request.
        /// </summary>
        private void OnAnalyse(object o)
        {
            try
            {
                ProcessLogEntry entry = SelectedItem;
                if (entry != null)
                {
                    switch (entry.EntryType)
                    {
                        case ProcessLogEntry.LogEntryType.ProcessStep:
                            if (OnDisplayRequested != null)
                                OnDisplayRequested(this, new PageRequestEventArgs(PageRequestEventArgs.PageRequest.StatisticsPage, entry));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(LogFileViewer.Properties.Resources.FailedToAnalyseMessage, LogFileViewer.Properties.Resources.FailedToAnalyseTitle);
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Needs full capability, process logs rather than general logs, and a step selection.
        /// </summary>
        private bool CanAnalyse(object o)
        {
            if (CommandLineOptions.Options.Capabilities == CommandLineOptions.CapabilityLevels.Full && !ViewGeneralLogs.Value)
            {
                ProcessLogEntry entry = SelectedItem;
                if (entry != null)
                {
                    switch (entry.EntryType)
                    {
                        case ProcessLogEntry.LogEntryType.ProcessStep:
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The command parameter becomes the pattern, is added to the recent filters and saved,
        /// then Filter rebuilds the list. A non-string parameter leaves the pattern null, which
        /// Filter treats as no text filter.
        /// </summary>
        private void OnFilterCmd(object o)
        {
            _filterString = o as string;
            _recentFilters.Add(_filterString);
            _recentFilters.Save(RecentFiltersDat);
            Filter();
        }

        /// <summary>
        /// Enabled with typed text, or when recent filters exist to choose from.
        /// </summary>
        private bool CanFilterCmd(object o)
        {
            return !string.IsNullOrEmpty(o as string) || _recentFilters.Count > 0;
        }

        private void OnClearFilterCmd(object o)
        {
            _filterString = string.Empty;
            Filter();
        }

        /// <summary>
        /// Whitespace-only patterns count as no filter here, as they do in Filter.
        /// </summary>
        private bool CanClearFilterCmd(object o)
        {
            return !string.IsNullOrWhiteSpace(_filterString);
        }

        /// <summary>
        /// Opens a modeless search window for the current log directory and chamber. Its load
        /// requests come back through OnAdvancedSearchRecipeLoadRequest.
        /// </summary>
        private void OnAdvancedSearch(object o)
        {
            if (_advancedSearchView == null)
            {
                _advancedSearch = new AdvancedSearchModel(LogDirectory, Chamber.Value);
                _advancedSearch.OnRecipeLoadRequest += OnAdvancedSearchRecipeLoadRequest;
                _advancedSearchView = new LogFileViewer.Controls.AdvancedSearchView(_advancedSearch);
                _advancedSearchView.Closed += advancedSearchView_Closed;
                _advancedSearchView.Show();
            }
        }

        /// <summary>
        /// Unhooks the model's event and drops both references, which re-enables the
        /// advanced-search command.
        /// </summary>
        private void advancedSearchView_Closed(object sender, EventArgs e)
        {
            _advancedSearch.OnRecipeLoadRequest -= OnAdvancedSearchRecipeLoadRequest;
            _advancedSearch = null;
            _advancedSearchView = null;
        }

        /// <summary>
        /// Replaces the loaded tree with the recipes whose database keys the search returned. It
        /// stops any running load and resets _notLoading so Filter blocks until the finally block
        /// sets it. It opens the database through CustomPreStart, and PostLoad in the finally block
        /// disposes it, even on failure.
        /// </summary>
        private void OnAdvancedSearchRecipeLoadRequest(object sender, AdvancedSearchRecipeLoadRequestEventArgs e)
        {
            try
            {
                Log.AddEntry(_name, "Starting load of files from advanced search");

                StopLoading();

                lock (_locker)
                {
                    _notLoading.Reset();
                    ClearLogs();
                    this.Invoke(() =>
                    {
                        IsBusy.Value = true;
                        IsIdle.Value = false;
                    });
                    LogEntries.SuppressNotification = true;
                    CustomPreStart();

                    // Reset last day
                    _lastDayLogEntry = null;

                    // A new day entry starts whenever a record's date differs from the previous
                    // record's. Keys dated 1st, 1st, 2nd, 1st therefore produce days 1st, 2nd and
                    // a second 1st.
                    if (e.Recipes.Count() > 0)
                    {
                        ProcessLogConfiguration configuration = null;
                        DateTime day = DateTime.MinValue;
                        int configID = -1;
                        foreach (int key in e.Recipes)
                        {
                            ProcessLogRecipe rec = _dbContext.Recipes.Where(x => x.Key == key).FirstOrDefault();
                            // A key with no matching recipe row is skipped.
                            if (rec == null)
                                continue;
                            int configurationID = rec.Configuration;
                            // The configuration is fetched again only when the ID changes between
                            // consecutive recipes, so a run sharing one layout needs one query.
                            if (configuration == null || configID != configurationID)
                                configuration = _dbContext.Configurations.Where(c => c.Key == configurationID).FirstOrDefault();
                            configID = configurationID;
                            var steps = _dbContext.Steps.Where(y => y.Parent == key);

                            var newDay = rec.LogTime.Date;
                            if (_lastDayLogEntry == null || newDay != day)
                            {
                                // The day takes the filename of the first recipe found for that
                                // date.
                                ProcessLogEntry entry = ProcessLogEntry.CreateDay(newDay, 0, rec.Filename);
                                if (_lastDayLogEntry != null)
                                    _lastDayLogEntry.ResumeNotification();
                                _lastDayLogEntry = entry;
                                _lastDayLogEntry.SuppressNotification();
                                AddEntry(entry);
                                day = newDay;
                            }
                            // A recipe whose configuration row is missing is built with null
                            // fields.
                            var fields = configuration == null ? null : new ProcessLogFields(0, configuration.Configuration, configuration.Position, true);
                            if (rec.EntryType == (int)ProcessLogEntry.LogEntryType.Comment)
                            {
                                ProcessLogEntry recipe = ProcessLogEntry.CreateComment(rec, fields, _lastDayLogEntry);
                                _lastDayLogEntry.Recipes.Add(recipe, false);
                            }
                            else
                            {
                                ProcessLogEntry recipe = ProcessLogEntry.CreateRecipe(rec, fields, _lastDayLogEntry);
                                _lastDayLogEntry.Recipes.Add(recipe, false);

                                if (_lastProcessLogEntry != null)
                                    _lastProcessLogEntry.ResumeNotification();
                                _lastProcessLogEntry = recipe;
                                _lastProcessLogEntry.SuppressNotification();
                                foreach (ProcessLogStep s in steps)
                                {
                                    ProcessStepDataEntry step = ProcessStepDataEntry.CreateStep(s, fields, recipe);
                                    if (_lastProcessStepEntry != null)
                                        _lastProcessStepEntry.ResumeNotification();
                                    _lastProcessStepEntry = step;
                                    _lastProcessLogEntry.SuppressNotification();
                                    _lastProcessLogEntry.Steps.Add(step, false);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Log.AddEntry(_name, "Generating events associated with completion of load");


                PostLoad();

                LogEntries.RestartNotification(false);

                _notLoading.Set();

                SignalLoadComplete();

                this.Invoke(() =>
                {
                    IsBusy.Value = false;
                    IsIdle.Value = true;
                });
            }
        }

        private bool CanAdvancedSearch(object o)
        {
            return _advancedSearchView == null;
        }

        #endregion
        /// <summary>
        /// Sets things up in order: recent lists, option parameters, alert-only system logs,
        /// chamber choices, display-log forwarding, the saved chamber, change handlers, commands,
        /// and finally an optional load. The chamber handler is attached after Chamber is created
        /// with the saved value, so restoring it does not trigger Chamber_ValueChanged.
        /// </summary>
        public ProcessLogs(Dispatcher dispatcher, int instanceId, string logDir, string uniqueID, DateTime start, DateTime end, bool performLoad = true, bool findLatest = false)
            : base(dispatcher, string.Format("Process Logs - {0}", instanceId), logDir, uniqueID, string.Empty, string.Empty, start, end)
        {
            Log.AddEntry("Process Logs", "Creating ProcessLogs indexer instance {0}", instanceId);

            RecentViewBatchFiles.Load(RecentViewBatch);
            RecentFilters.Load(RecentFiltersDat);

            CanViewGeneralLogs = new BooleanParameterModel(false, false);
            ViewGeneralLogs = new BooleanParameterModel(false, false);
            ContinuousLoad = new BooleanParameterModel(false, false);
            UseCache = new BooleanParameterModel(true, false);

            // Setup the associated system logs
            AssociatedSystemLogs = new SystemLogs(dispatcher, instanceId, logDir, uniqueID, start, end, true, false);
            // The associated system log shows only the three alert types.
            AssociatedSystemLogs.Filters.SetFilters(SystemLogEntry.LogEntryType.BlueAlert, SystemLogEntry.LogEntryType.YellowAlert, SystemLogEntry.LogEntryType.RedAlert);

            ProcessOrStepSelected = new BooleanParameterModel();

            // Populate the possible chambers
            Log.AddEntry(string.Format("Process Logs {0}", instanceId), "Creating Chamber Selections");
            Chambers = new List<int>();
            // Chamber choices run from 1 to ChamberCount; a count of 4 gives 1, 2, 3, 4.
            for (int i = 1; i <= CommandLineOptions.Options.ChamberCount; ++i)
            {
                Log.AddEntry(string.Format("Process Logs {0}", instanceId), "Creating Chamber Selection {0}", i);
                Chambers.Add(i);
            }

            // Setup the display log
            DisplayLog = new ProcessRun(dispatcher, uniqueID);
            DisplayLog.OnDisplayRequested += (sender, e) =>
            {
                if (OnDisplayRequested != null)
                    OnDisplayRequested(this, e);
            };
            // A selection file chosen on the Step Data page joins those of View Batch and View
            // Multiple.
            DisplayLog.SelectionFileChosen += (sender, filename) =>
            {
                RecentViewBatchFiles.Add(filename);
                RecentViewBatchFiles.Save(RecentViewBatch);
            };

            // Settings from previous run
            int chamber = 1;
            // Starts at 1 and is passed by reference so the saved setting can replace it.
            SerialiserFactory.LoadProcessLogOptions(ref chamber);

            // Add parameters
            Chamber = new IntParameterModel(chamber);
            Chamber.ValueChanged += new EventHandler(Chamber_ValueChanged);
            ViewGeneralLogs.ValueChanged += new EventHandler(ViewGeneralLogs_ValueChanged);

            // Add the commands
            View = new RelayCommand("View", (o) =>
                {
                    OnView(o);
                },
                (o) =>
                {
                    return CanView(o);
                });

            ViewBatch = new RelayCommand("View Batch", (o) =>
                {
                    OnViewBatch(o);
                },
                (o) =>
                {
                    return CanViewBatch(o);
                });

            ViewMultiple = new RelayCommand("View Multiple", (o) =>
                {
                    OnViewMultiple(o);
                },
                (o) =>
                {
                    return CanViewMultiple(o);
                });

            Export = new RelayCommand("Export", (o) =>
                {
                    OnExport(o);
                },
                (o) =>
                {
                    return CanExport(o);
                });

            Analyse = new RelayCommand("Analyse", (o) =>
                {
                    OnAnalyse(o);
                },
                (o) =>
                {
                    return CanAnalyse(o);
                });

            FilterCmd = new RelayCommand("Filter Cmd", (o) =>
                {
                    OnFilterCmd(o);
                },
                (o) =>
                {
                    return CanFilterCmd(o);
                });

            ClearFilterCmd = new RelayCommand("Clear Filter", (o) =>
                {
                    OnClearFilterCmd(o);
                },
                (o) =>
                {
                    return CanClearFilterCmd(o);
                });

            AdvancedSearchCmd = new RelayCommand("Advanced Search", (o) =>
                {
                    OnAdvancedSearch(o);
                },
                (o) =>
                {
                    return CanAdvancedSearch(o);
                });

            // Load entries
            if (performLoad)
                Load(findLatest: findLatest);

            // Instances built with performLoad false skip the load above and only log their
            // creation.
            Log.AddEntry("Process Logs", "Created ProcessLogs indexer instance {0}", instanceId);
        }

        #region public properties

        public List<int> Chambers { get; private set; }

        public IntParameterModel Chamber { get; private set; }

        /// <summary>
        /// Set on instances whose chamber changes must not be written to the saved options.
        /// </summary>
        public bool DontSaveChamber { get; set; }

        public ProcessRun DisplayLog { get; private set; }

        public BooleanParameterModel ContinuousLoad { get; private set; }

        public BooleanParameterModel ProcessOrStepSelected { get; private set; }

        public SystemLogs AssociatedSystemLogs { get; private set; }

        #region Commands

        public RelayCommand View { get; private set; }

        public RelayCommand ViewBatch { get; private set; }

        public RelayCommand ViewMultiple { get; private set; }

        public RelayCommand Export { get; private set; }

        public RelayCommand Analyse { get; private set; }

        public RelayCommand FilterCmd { get; private set; }

        public RelayCommand ClearFilterCmd { get; private set; }

        public RelayCommand AdvancedSearchCmd { get; private set; }

        #endregion

        #region Level Based Properties

        /// <summary>
        /// Is view general logs enabled
        /// </summary>
        public BooleanParameterModel ViewGeneralLogs { get; private set; }

        /// <summary>
        /// Can we view general logs
        /// </summary>
        public BooleanParameterModel CanViewGeneralLogs { get; private set; }

        /// <summary>
        /// Indicates if we should use the cache
        /// </summary>
        public BooleanParameterModel UseCache { get; private set; }

        #endregion

        public MRUCollection RecentViewBatchFiles
        {
            get
            {
                return _recentViewBatchFiles;
            }
        }
        public MRUCollection RecentFilters
        {
            get
            {
                return _recentFilters;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Loads a two-day window centred on the requested time for the requested chamber. After
        /// the load it displays the first step, in tree order, whose span widened by 5 seconds on
        /// each side contains that time. For example, a time of 10:00:03 matches a step ending at
        /// 10:00:00, because the widened end is 10:00:05.
        /// </summary>
        public void Load(SystemLogRequestingFileLoadEventArgs request)
        {
            Load(request.Time.AddDays(-1), request.Time.AddDays(1), request.Chamber, () =>
            {
                // Search for the process being run at the time
                foreach (ProcessLogEntry logEntry in LogEntries)
                {
                    if (logEntry.Recipes != null)
                    {
                        foreach (ProcessLogEntry recipe in logEntry.Recipes)
                        {
                            foreach (ProcessStepDataEntry step in recipe.Steps)
                            {
                                if (step.LogTime.AddSeconds(-5) <= request.Time && request.Time <= step.EndTime.AddSeconds(+5))
                                {
                                    // Found the recipe
                                    Display(recipe, step, ContinuousLoad.Value);
                                    return;
                                }
                            }
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Loads only the request's start time for its chamber. It then displays the step whose
        /// start time and text, and whose recipe text, match the request exactly, with case counted
        /// and continuous load off.
        /// </summary>
        public void Load(RecipeLoadRequest request)
        {
            Load(request.StartTime, request.StartTime, request.Chamber, () =>
            {
                foreach (ProcessLogEntry logEntry in LogEntries)
                {
                    if (logEntry.Recipes != null)
                    {
                        foreach (ProcessLogEntry recipe in logEntry.Recipes)
                        {
                            if (recipe.Text == request.Recipe)
                            {
                                if (recipe.Steps != null)
                                {
                                    foreach (ProcessStepDataEntry step in recipe.Steps)
                                    {
                                        if (step.LogTime == request.StartTime && step.Text == request.Step)
                                        {
                                            // Found the recipe
                                            Display(recipe, step, false);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Exports every entry of a day to its own file, one after another on a single pool thread.
        /// Each name is the chosen name plus the entry's log time as yyyyMMdd HHmmss and a counter
        /// starting at 1, so "run.csv" becomes "run &lt;time&gt; 1.csv", "run &lt;time&gt; 2.csv"
        /// and so on. The path is joined with a backslash.
        /// </summary>
        public void SaveLogs(string filename, ProcessLogEntry dayEntry)
        {
            if (dayEntry == null)
                return;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // Suffix
                int i = 0;
                string path = Path.GetDirectoryName(filename);
                string name = Path.GetFileNameWithoutExtension(filename);
                string extn = Path.GetExtension(filename);
                foreach (ProcessLogEntry recipe in dayEntry.Recipes)
                {
                    string newFilename = string.Format(@"{0}\{1} {2:yyyyMMdd HHmmss} {3}{4}", path, name, recipe.LogTime, ++i, extn);
                    SaveRun(newFilename, recipe, null);
                }
            });
        }

        /// <summary>
        /// A null recipe is ignored; otherwise the export runs on a pool thread.
        /// </summary>
        public void Save(string filename, ProcessLogEntry recipe, ProcessStepDataEntry step)
        {
            if (recipe == null)
                return;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                SaveRun(filename, recipe, step);
            });
        }

        /// <summary>
        /// Recipes without steps are ignored. Mass-flow and leak-check recipes, and endpoint steps,
        /// open the graph page; anything else opens the data page. The page is requested before the
        /// data is queued on a pool thread, so the page switch does not wait for the load.
        /// </summary>
        public void Display(ProcessLogEntry recipe, ProcessStepDataEntry step, bool continuousLoad)
        {
            // Only load valid recipe - ie it actually has some steps
            if (recipe != null && recipe.Steps != null && recipe.Steps.Count > 0)
            {
                PageRequestEventArgs.PageRequest view = PageRequestEventArgs.PageRequest.DataPage;
                if (recipe.EntryType == ProcessLogEntry.LogEntryType.MassFlow || recipe.EntryType == ProcessLogEntry.LogEntryType.LeakCheck)
                    view = PageRequestEventArgs.PageRequest.GraphPage;
                else if (step != null && step.EntryType == ProcessLogEntry.LogEntryType.Endpoint)
                    view = PageRequestEventArgs.PageRequest.GraphPage;

                // Request page to view the data
                if (OnDisplayRequested != null)
                    OnDisplayRequested(this, new PageRequestEventArgs(view, step == null ? recipe : step));

                // Start the actual loading of the data
                ThreadPool.QueueUserWorkItem((o) => LoadData(recipe, step, continuousLoad));
            }
        }

        /// <summary>
        /// Loads every item into the same display run, with the multi-run flag and a parameter
        /// selection file; the first item starts the batch.
        /// </summary>
        public void Display(IEnumerable<ProcessLogEntry> items, bool continuousLoad, string filename)
        {
            // Only the first item is loaded with first set, so it starts the batch and later items
            // join it.
            bool first = true;
            foreach (ProcessLogEntry item in items)
            {
                ProcessLogEntry recipe;
                ProcessStepDataEntry step;
                // An item whose parent is not a day is a step, so its parent is the recipe.
                // Top-level recipes have a day as parent and are loaded whole.
                if (item.Parent != null && item.Parent.EntryType != ProcessLogEntry.LogEntryType.DayLogFile)
                {
                    recipe = item.Parent;
                    step = item as ProcessStepDataEntry;
                }
                else
                {
                    recipe = item;
                    step = null;
                }
                // This will actually be for a specific run/record...
                DisplayLog.Load(recipe, step, continuousLoad, false, true, filename, first);
                first = false;
            }
        }

        /// <summary>
        /// For a step selection, looks up the step's parent in LogEntries instead of the step.
        /// Other selections use the base lookup.
        /// </summary>
        public override int FindIndex()
        {
            ProcessStepDataEntry step = SelectedItem as ProcessStepDataEntry;
            if (step != null && step.Parent != null)
                return LogEntries.IndexOf(step.Parent);
            return base.FindIndex();
        }

        /// <summary>
        /// Walks an entry and all its recipes and steps depth-first, adding each non-blank value
        /// returned by additional. The set compares with case, so "B1" and "b1" are both kept.
        /// </summary>
        private void GetUniqueItems(HashSet<string> items, ProcessLogEntry parentItem, Func<ProcessLogEntry, string> additional)
        {
            string additionalItem = additional(parentItem);
            if (!string.IsNullOrWhiteSpace(additionalItem) && !items.Contains(additionalItem))
                items.Add(additionalItem);
            if (parentItem != null)
            {
                if (parentItem.Recipes != null)
                {
                    foreach (ProcessLogEntry item in parentItem.Recipes)
                        GetUniqueItems(items, item, additional);
                }
                if (parentItem.Steps != null)
                {
                    foreach (ProcessStepDataEntry item in parentItem.Steps)
                        GetUniqueItems(items, item, additional);
                }
            }
        }

        /// <summary>
        /// Gathers values across every visible day. The returned list keeps whatever order the set
        /// yields; it is not sorted.
        /// </summary>
        private List<string> GetUniqueItems(Func<ProcessLogEntry, string> additional)
        {
            HashSet<string> items = new HashSet<string>();
            foreach (ProcessLogEntry item in LogEntries)
                GetUniqueItems(items, item, additional);
            return items.ToList();
        }

        public List<string> GetBatchNames()
        {
            return GetUniqueItems((item) => item.Batch);
        }

        public List<string> GetLotIDs()
        {
            return GetUniqueItems((item) => item.ID);
        }

        public List<string> GetSources()
        {
            return GetUniqueItems((item) => item.Source);
        }

        public List<string> GetRecipeNames()
        {
            return GetUniqueItems((item) => item.Text);
        }

        /// <summary>
        /// Switches chamber without the change handler starting its own latest-file load, then
        /// loads the given window once. The finally block clears the flag even if the setter
        /// throws. Chamber_ValueChanged still saves the new chamber.
        /// </summary>
        public void Load(DateTime start, DateTime end, int chamber, Action onLoadComplete = null)
        {
            _dontLoadOnChamberChange = true;
            try
            {
                Chamber.Value = chamber;
            }
            finally
            {
                _dontLoadOnChamberChange = false;
            }
            Load(start, end, onLoadComplete);
        }

        #region Model Implementation

        /// <summary>
        /// With the cache turned off every file is read from disk. A CachedFiles row for the file
        /// name marks it cached; otherwise the base decides. The check reads _dbContext, so it only
        /// works during a load.
        /// </summary>
        protected override bool IsCached(FileEntry file)
        {
            if (!UseCache.Value)
                return false;
            CachedFile cache = _dbContext.CachedFiles.Where(x => x.File == file.Filename).FirstOrDefault();
            if (cache != null)
            {
                return true;
            }
            return base.IsCached(file);
        }

        /// <summary>
        /// Every entry goes to _loadedLogs, the unfiltered list that Filter rebuilds from. Only
        /// entries whose type box is ticked also appear in LogEntries; the options are indexed by
        /// the entry type's integer value.
        /// </summary>
        private void AddEntry(ProcessLogEntry entry)
        {
            lock (_locker)
            {
                _loadedLogs.Add(entry);
                if (Filters.Options[(int)entry.EntryType].Checked.Value)
                    LogEntries.Add(entry, false);
            }
        }

        /// <summary>
        /// Rebuilds one file's day from indexed rows instead of parsing it. A file with no rows
        /// adds nothing, and one with rows gets a single day dated by the file. Recipes, comments
        /// and steps are attached the same way as in the advanced-search path.
        /// </summary>
        protected override void LoadCachedFile(FileEntry file)
        {
            var recipes = _dbContext.Recipes.Where(x => x.Filename == file.Filename);
            if (recipes.Count() > 0)
            {
                ProcessLogEntry cachedDay = ProcessLogEntry.CreateDay(file.Date, 0, file.Filename);
                if (_lastDayLogEntry != null)
                    _lastDayLogEntry.ResumeNotification();
                _lastDayLogEntry = cachedDay;
                _lastDayLogEntry.SuppressNotification();
                AddEntry(cachedDay);

                ProcessLogConfiguration configuration = null;
                int configID = -1;
                foreach (ProcessLogRecipe rec in recipes)
                {
                    int key = rec.Key;
                    int configurationID = rec.Configuration;
                    if (configuration == null || configID != configurationID)
                        configuration = _dbContext.Configurations.Where(c => c.Key == configurationID).FirstOrDefault();
                    configID = configurationID;
                    var steps = _dbContext.Steps.Where(y => y.Parent == key);

                    var fields = configuration == null ? null : new ProcessLogFields(0, configuration.Configuration, configuration.Position, true);
                    if (rec.EntryType == (int) ProcessLogEntry.LogEntryType.Comment)
                    {
                        ProcessLogEntry entry = ProcessLogEntry.CreateComment(rec, fields, cachedDay);
                        _lastDayLogEntry.Recipes.Add(entry, false);
                    }
                    else
                    {
                        ProcessLogEntry entry = ProcessLogEntry.CreateRecipe(rec, fields, cachedDay);
                        _lastDayLogEntry.Recipes.Add(entry, false);

                        if (_lastProcessLogEntry != null)
                            _lastProcessLogEntry.ResumeNotification();
                        _lastProcessLogEntry = entry;
                        _lastProcessLogEntry.SuppressNotification();
                        foreach (ProcessLogStep s in steps)
                        {
                            ProcessStepDataEntry step = ProcessStepDataEntry.CreateStep(s, fields, entry);
                            if (_lastProcessStepEntry != null)
                                _lastProcessStepEntry.ResumeNotification();
                            _lastProcessStepEntry = step;
                            _lastProcessLogEntry.SuppressNotification();
                            _lastProcessLogEntry.Steps.Add(step, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Escapes the pattern, then turns the escaped ? and * back into . and .*, anchored at both
        /// ends. For example, "Etch*" becomes "^Etch.*$", which matches "Etch 2" but not "Pre
        /// Etch", and the match counts case.
        /// </summary>
        private static string WildCardToRegular(string value)
        {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// Rebuilds LogEntries from copies of _loadedLogs. Recipes of an unticked type are skipped
        /// with all their steps. A recipe whose text matches brings all its ticked steps; otherwise
        /// only matching steps appear, pulling in copies of their recipe and day. For example,
        /// pattern "*Clean*" over recipe "Main" with steps "Clean" and "Etch" shows day, Main and
        /// Clean only.
        /// </summary>
        protected override void Filter()
        {
            // Block until all loading is complete
            _notLoading.WaitOne();

            IsBusy.Value = true;

            bool hasFilterString = false;
            try
            {
                Log.AddEntry(_name, "Filtering");

                LogEntries.Clear();
                LogEntries.SuppressNotification = true;

                lock (_locker)
                {
                    Log.AddEntry(_name, "Starting Filter");
                    Log.AddEntry(_name, Filters.GetEnabledFilters());
                    hasFilterString = !string.IsNullOrWhiteSpace(_filterString);
                    Regex r = null;
                    if (hasFilterString)
                        r = new Regex(WildCardToRegular(_filterString));
                    foreach (ProcessLogEntry dayEntry in _loadedLogs)
                    {
                        ProcessLogEntry day = null;
                        // With a text pattern, a day appears only when something inside it
                        // matches, never on its own.
                        if (Filters.Options[(int)dayEntry.EntryType].Checked.Value && !hasFilterString)
                            day = new ProcessLogEntry(dayEntry);
                        if (dayEntry.Recipes != null)
                        {
                            foreach (ProcessLogEntry recipeEntry in dayEntry.Recipes)
                            {
                                ProcessLogEntry recipe = null;
                                // Marks a recipe that matched on its own text, so all its ticked
                                // steps are kept without testing them.
                                bool combinedInclude = false;
                                if (Filters.Options[(int)recipeEntry.EntryType].Checked.Value)
                                {
                                    bool recipeMatches = !hasFilterString || (r != null && r.IsMatch(recipeEntry.Text));
                                    if (recipeMatches)
                                    {
                                        combinedInclude = true;
                                        recipe = new ProcessLogEntry(recipeEntry);
                                        if (day == null)
                                            day = new ProcessLogEntry(dayEntry);
                                        day.Recipes.Add(recipe, false);
                                    }
                                }
                                else
                                    continue;

                                if (recipeEntry.Steps != null)
                                {
                                    foreach (ProcessStepDataEntry stepEntry in recipeEntry.Steps)
                                    {
                                        // Determine whether to skip based on filter

                                        if (Filters.Options[(int)stepEntry.EntryType].Checked.Value)
                                        {
                                            bool hasStepMatches = combinedInclude || !hasFilterString || (r != null && r.IsMatch(stepEntry.Text));
                                            if (hasStepMatches)
                                            {
                                                // Day and recipe copies are created lazily, so a
                                                // matching step brings in its ancestors even when
                                                // their own text did not match.
                                                if (day == null)
                                                    day = new ProcessLogEntry(dayEntry);
                                                if (recipe == null)
                                                {
                                                    recipe = new ProcessLogEntry(recipeEntry);
                                                    day.Recipes.Add(recipe, false);
                                                }
                                                recipe.Steps.Add(new ProcessStepDataEntry(stepEntry), false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (day != null)
                            LogEntries.Add(day, false);
                    }
                }
            }
            finally
            {
                Log.AddEntry(_name, "Filtering complete");

                LogEntries.RestartNotification(false);

                IsBusy.Value = false;

                // Expansion is requested only after a text-filtered pass, when matches may be deep
                // in the tree.
                if (hasFilterString && OnExpandRequested != null)
                    OnExpandRequested(this, System.EventArgs.Empty);

                _notLoading.Set();
            }
        }

        /// <summary>
        /// Ends a load. It closes and disposes the database context, then resumes notifications on
        /// the day and recipe the builders left suppressed.
        /// </summary>
        protected override void PostLoad()
        {
            if (_dbContext != null)
            {
                _dbContext.Database.Connection.Close();
                _dbContext.Dispose();
                _dbContext = null;
            }
            if (_lastDayLogEntry != null)
                _lastDayLogEntry.ResumeNotification();
            if (_lastProcessLogEntry != null)
                _lastProcessLogEntry.ResumeNotification();
        }

        /// <summary>
        /// A resume followed straight away by a suppress lets the changes gathered so far on the
        /// still-filling day and recipe reach the display, while later additions stay suppressed.
        /// </summary>
        protected override void UpdateDataDisplay()
        {
            if (_lastDayLogEntry != null && _lastDayLogEntry.Suppressed)
            {
                _lastDayLogEntry.ResumeNotification();
                _lastDayLogEntry.SuppressNotification();
            }
            if (_lastProcessLogEntry != null && _lastProcessLogEntry.Suppressed)
            {
                _lastProcessLogEntry.ResumeNotification();
                _lastProcessLogEntry.SuppressNotification();
            }
        }

        #region Log File Manipulation

        /// <summary>
        /// Turns one log line into tree changes, branching on the record character at index 4;
        /// AddLogEntry only passes lines longer than 5. It returns an entry only when it belongs at
        /// the top level: days, and comments or recipes with no day to hold them. Everything else
        /// is attached to the open day or recipe and returns null.
        /// </summary>
        private ProcessLogEntry CreateEntry(int line, long position, string data, bool addToLastProcess = true)
        {
            switch (data[4])
            {
                case 'D':
                    ProcessLogEntry dayEntry = new ProcessLogEntry(_currentFields, _file.Date, _file.Filename, line, position, data, null);
                    if (_lastDayLogEntry != null)
                        _lastDayLogEntry.ResumeNotification();
                    _lastDayLogEntry = dayEntry;
                    _lastDayLogEntry.SuppressNotification();
                    // The day becomes the recipe cursor only when no real recipe is open, so steps
                    // before the first 'P' line get a placeholder recipe.
                    if (_lastProcessLogEntry == null || _lastProcessLogEntry.EntryType == ProcessLogEntry.LogEntryType.DayLogFile)
                    {
                        if (_lastProcessLogEntry != null)
                            _lastProcessLogEntry.ResumeNotification();
                        _lastProcessLogEntry = dayEntry;
                    }
                    return dayEntry;
                case 'T':
                    // Comments
                    ProcessLogEntry comment = new ProcessLogEntry(_currentFields, _file.Date, _file.Filename, line, position, data, null);
                    if (_lastDayLogEntry != null && _lastDayLogEntry.Recipes != null)
                    {
                        _lastDayLogEntry.Recipes.Add(comment, false);
                    }
                    else
                        return comment;
                    return null;
                case 'P':
                    // The previous recipe's notifications are resumed unless the cursor is the
                    // day, whose notifications the day cursor handles.
                    if (_lastProcessLogEntry != null && _lastProcessLogEntry != _lastDayLogEntry)
                        _lastProcessLogEntry.ResumeNotification();
                    _lastProcessLogEntry = new ProcessLogEntry(_currentFields, _file.Date, _file.Filename, line, position, data, _lastDayLogEntry);
                    _lastProcessLogEntry.SuppressNotification();
                    if (_lastDayLogEntry != null && _lastDayLogEntry.Recipes != null)
                    {
                        _lastDayLogEntry.Recipes.Add(_lastProcessLogEntry, false);
                        // The step cursors are cleared so end markers after this line cannot reach
                        // steps of the previous recipe.
                        _lastProcessStepEntry = null;
                        _lastEPDProcessStepEntry = null;
                    }
                    else
                    {
                        _lastProcessStepEntry = null;
                        _lastEPDProcessStepEntry = null;
                        return _lastProcessLogEntry;
                    }
                    return null;
                case 'E':
                case 'M':
                case 'S':
                    // A step arriving with no real recipe open gets a "No data available"
                    // placeholder recipe under the current day.
                    if (_lastProcessLogEntry == null || _lastProcessLogEntry.EntryType == ProcessLogEntry.LogEntryType.DayLogFile)
                    {
                        _lastProcessLogEntry = new ProcessLogEntry(_currentFields, _file.Date, _file.Filename, line, position, "No data available", _lastDayLogEntry);
                        _lastProcessLogEntry.InitialiseNullRecipe();
                        if (_lastDayLogEntry != null && _lastDayLogEntry.Recipes != null)
                            _lastDayLogEntry.Recipes.Add(_lastProcessLogEntry, false);
                    }
                    ProcessStepDataEntry step = new ProcessStepDataEntry(_lastProcessLogEntry, _currentFields, _file.Date, _file.Filename, line, position, data);
                    // Endpoint steps are tracked apart from ordinary steps because they are closed
                    // by different markers. A new ordinary step ends the current endpoint step's
                    // chance of being closed.
                    if (data[4] == 'E')
                        _lastEPDProcessStepEntry = step;
                    else
                    {
                        _lastProcessStepEntry = step;
                        _lastEPDProcessStepEntry = null;
                    }
                    // Steps attach only to a real recipe. Callers in this class always use the
                    // default true.
                    if (addToLastProcess && _lastProcessLogEntry != null && _lastProcessLogEntry.EntryType != ProcessLogEntry.LogEntryType.DayLogFile)
                        _lastProcessLogEntry.Steps.Add(step, false);
                    return null;
                // Each end marker sets the end time of the last ordinary step, so several markers
                // in a row overwrite one another.
                case 'R': // End message
                case 'r':
                    if (_lastProcessStepEntry != null)
                        _lastProcessStepEntry.SetEndTime(data); // Only update the last step entry- don't want to accidentally lose data
                    return null; // Don't need to return anything as we're updating existing entry
                case 'N':
                case 'n':
                    if (_lastEPDProcessStepEntry != null)
                        _lastEPDProcessStepEntry.SetEndTime(data); // Only update the last step entry- don't want to accidentally lose data
                    return null; // Don't need to return anything as we're updating existing entry
                case 'p':
                    if (_lastProcessStepEntry != null)
                        _lastProcessStepEntry.SetEndTime(data); // Only update the last step entry- don't want to accidentally lose data
                    return null; // Don't need to return anything as we're updating existing entry
                // These record types are known and ignored. Any other character also returns null.
                case 'O':
                case 'Q':
                case 'o':
                case 'q':
                    break;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Lines of 5 characters or fewer are ignored. A 'C' line replaces the field layout for the
        /// lines that follow; it is not an entry. Top-level entries returned by CreateEntry are
        /// added under the lock, and entries attached inside the tree are not.
        /// </summary>
        protected override void AddLogEntry(DateTime now, string line, int lineNo, long position)
        {
            if (line.Length > 5)
            {
                if (line[4] == 'C')
                    _currentFields = new ProcessLogFields(lineNo, line, position, false);
                else
                {
                    ProcessLogEntry entry = CreateEntry(lineNo, position, line);
                    if (entry != null)
                    {
                        // Only lock when we add to the collection
                        lock (_locker)
                        {
                            _loadedLogs.Add(entry);
                            if (Filters.Options[(int)entry.EntryType].Checked.Value)
                                LogEntries.Add(entry, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether general logs exist for the chamber and forces ViewGeneralLogs off when
        /// they do not, then sets the file patterns. For chamber 2 with process logs the patterns
        /// are "P2*.*" and "P2"; with general logs they are "G2*.*" and "G2".
        /// </summary>
        protected override void CustomLoad()
        {
            _alreadyLoading = true;
            try
            {
                // Check for general logs
                if (Directory.Exists(_logDir))
                {
                    var logDir = new DirectoryInfo(_logDir);
                    var files = logDir.EnumerateFiles(string.Format("G{0}*.*", Chamber.Value));
                    CanViewGeneralLogs.Value = files.Count() > 0;
                    if (!CanViewGeneralLogs.Value)
                        ViewGeneralLogs.Value = false;
                }

                char logChar = ViewGeneralLogs.Value ? 'G' : 'P';

                SetFilters(string.Format("{0}{1}*.*", logChar, Chamber.Value),
                    string.Format("{0}{1}", logChar, Chamber.Value));
            }
            finally
            {
                _alreadyLoading = false;
            }
        }

        /// <summary>
        /// Opens the database context and its connection for the load; PostLoad closes them. SQL
        /// text goes to the debug output only while a debugger is attached.
        /// </summary>
        protected override void CustomPreStart()
        {
            _dbContext = new ProcessLogIndexerDatabaseAccess();
            _dbContext.Database.Connection.Open();
            if (System.Diagnostics.Debugger.IsAttached)
                _dbContext.Database.Log = new System.Action<string>((s) => System.Diagnostics.Debug.WriteLine(s));
            _lastProcessLogEntry = null;
            _lastDayLogEntry = null;
        }

        /// <summary>
        /// Clears the field layout, so lines read before the next 'C' line get null fields rather
        /// than the layout left over from earlier input.
        /// </summary>
        protected override void CustomLoadStart()
        {
            _currentFields = null;
        }

        /// <summary>
        /// Walks the days from the last backwards and selects the final recipe of the first day
        /// that has any.
        /// </summary>
        protected override void SelectLast()
        {
            // Select the last recipe
            if (LogEntries.Count > 0)
            {
                for (int i = LogEntries.Count - 1; i >= 0; --i)
                {
                    ProcessLogEntry logEntry = LogEntries[i];
                    if (logEntry.Recipes.Count > 0)
                    {
                        SelectedItem = logEntry.Recipes[logEntry.Recipes.Count - 1];
                        break;
                    }
                }
            }
        }

        #region  Search Logs

        /// <summary>
        /// Searches from the selection, skipping the selection and what came before it, or from the
        /// first day when nothing is selected. Each entry searches its own subtree. On a miss the
        /// search climbs to the parent, ignoring the child just searched, and at the top it moves
        /// to the next or previous day. It stops at either end of the list or when it returns to
        /// where it started.
        /// </summary>
        protected override void SearchText(string text, Action postAction, Action failedToFind, bool searchDown)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            Log.AddEntry(_name, "Searching loaded entries for '{0}'", text);

            // Start the search at the selected item
            bool found = false;
            ProcessLogEntry current = SelectedItem;
            ProcessLogEntry ignore = current;
            IgnoreMode mode = IgnoreMode.IgnoreThisIgnoreToStart;
            if (current == null)
            {
                // With nothing selected the search starts at the first day; on an empty list the
                // indexer gives null, and the search reports no match.
                current = LogEntries[0];
                mode = IgnoreMode.DontIgnore;
            }
            if (current != null)
            {
                ProcessLogEntry startAt = current;
                while (!found)
                {
                    ProcessLogEntry foundEntry = current.Search(text, searchDown, ref mode, ignore);
                    if (foundEntry != null)
                    {
                        // Found the item! :-)
                        found = true;
                        SelectedItem = foundEntry;
                    }
                    else
                    {
                        // Otherwise move through the list
                        if (current.Parent != null)
                        {
                            // Climbing with the child as the ignored entry keeps the parent's
                            // search from returning into the subtree already covered.
                            mode = IgnoreMode.IgnoreThisIgnoreToStart; // This is to avoid getting caught in an infinite loop
                            ignore = current;
                            current = current.Parent;
                        }
                        else
                        {
                            // Locate the next day
                            int index = LogEntries.IndexOf(current);
                            if (index != -1)
                            {
                                if (searchDown)
                                    index++;
                                else
                                    index--;
                                // We've worked our way through all of the logs...
                                if (index < 0)
                                    break;
                                if (LogEntries.Count > index)
                                    current = LogEntries[index];
                                else
                                    break;
                            }
                            else
                                break;
                        }
                    }

                    // Returning to the starting entry means the whole reachable list has been
                    // covered without a match.
                    if (startAt == current)
                    {
                        // Searched everything...
                        break;
                    }
                }
            }

            Log.AddEntry(_name, "Search complete");

            // Perform action on completing search
            if (postAction != null && found)
                postAction();
            if (failedToFind != null && !found)
                failedToFind();
        }

        #endregion

        /// <summary>
        /// Loads the system logs covering the selected entry's time span. For an entry with steps,
        /// the span ends at its last step's end time. Nothing loads unless the end is later than
        /// the start.
        /// </summary>
        protected override void CustomSelectedItemChanged()
        {
            if (SelectedItem != null)
            {
                var start = SelectedItem.LogTime;
                var end = SelectedItem.EndTime;
                if (SelectedItem.Steps != null)
                {
                    var stepCount = SelectedItem.Steps.Count;
                    if (stepCount > 0)
                        end = SelectedItem.Steps[stepCount - 1].EndTime; // use last step end time
                }
                if (end > start)
                    AssociatedSystemLogs.Load(start, end);
            }
        }

        /// <summary>
        /// Keeps the associated system logs and the display run pointed at the same directory and
        /// ID as this instance.
        /// </summary>
        protected override void CustomChangeLogDirectory()
        {
            if (AssociatedSystemLogs != null)
                AssociatedSystemLogs.ChangeLogDirectory(LogDirectory, UniqueID, false);
            if (DisplayLog != null)
                DisplayLog.UniqueID = UniqueID;
        }

        #endregion
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DRADANIX.DebugLogging;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Fills the index database with every tool's process logs on a background thread, so that
    /// ProcessLogs can load days from the cache and the advanced search can query them. The files
    /// are parsed by a ProcessLogs of the indexer's own, so the cache holds what a parse gives.
    /// Today's file, which is still being written, and files already indexed at their current
    /// size are skipped.
    /// </summary>
    public class ProcessLogIndexer : INotifyPropertyChanged
    {
        private const string Name = "Process Log Indexer";
        private const int InstanceId = 2;

        private readonly Dispatcher _dispatcher;
        private readonly ToolSelector _tools;
        private readonly object _locker = new object();
        private readonly AutoResetEvent _toolsChanged = new AutoResetEvent(false);
        private List<ToolEntry> _pending;
        private volatile bool _terminate;
        private bool _busy;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProcessLogIndexer(Dispatcher dispatcher, ToolSelector tools)
        {
            _dispatcher = dispatcher;
            _tools = tools;
            _pending = tools.Tools.ToList();
            tools.ToolsChanged += Tools_ToolsChanged;
            // Started from the dispatcher, so the creator has subscribed to PropertyChanged before
            // Busy first changes.
            var thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = Name };
            dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)thread.Start);
        }

        public bool Busy
        {
            get { return _busy; }
            private set
            {
                if (_busy != value)
                {
                    _busy = value;
                    PropertyChanged.NotifyPropertyChanged(this, "Busy");
                }
            }
        }

        /// <summary>
        /// Stops the indexing after the file in hand; it does not wait for that file.
        /// </summary>
        public void Terminate()
        {
            _terminate = true;
            _toolsChanged.Set();
        }

        /// <summary>
        /// The tools are copied on the thread that owns the collection; a pass that is running
        /// takes the new list up when it ends.
        /// </summary>
        private void Tools_ToolsChanged(object sender, EventArgs e)
        {
            lock (_locker)
                _pending = _tools.Tools.ToList();
            _toolsChanged.Set();
        }

        private void Run()
        {
            while (!_terminate)
            {
                List<ToolEntry> tools;
                lock (_locker)
                {
                    tools = _pending;
                    _pending = null;
                }
                if (tools == null)
                {
                    _toolsChanged.WaitOne();
                    continue;
                }

                Busy = true;
                // Every tool's row is written before any is parsed, so the advanced search finds
                // its folder's row from the start of the pass.
                foreach (ToolEntry tool in tools)
                {
                    try
                    {
                        WriteSystem(tool.ToolName.Value, tool.DirectoryName.Value);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                }
                foreach (ToolEntry tool in tools)
                {
                    if (_terminate)
                        break;
                    try
                    {
                        IndexTool(tool.ToolName.Value, tool.DirectoryName.Value);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                }
                Busy = false;
            }
        }

        private void IndexTool(string toolName, string directory)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return;
            Log.AddEntry(Name, "Indexing the process logs of '{0}' in '{1}'", toolName, directory);

            var logs = new ProcessLogs(_dispatcher, InstanceId, directory, toolName, DateTime.Today, DateTime.Today, false)
            {
                SingleThread = true,
                DontContinuouslyScanTodaysFile = true,
                DontSaveChamber = true
            };
            logs.UseCache.Value = false;

            int systemKey = WriteSystem(toolName, logs.LogDirectory);
            HashSet<string> cached;
            using (var db = new ProcessLogIndexerDatabaseAccess())
                cached = new HashSet<string>(db.CachedFiles.AsNoTracking().ToList().Select(c => c.File + "|" + c.FileSize));

            for (int chamber = 1; chamber <= CommandLineOptions.Options.ChamberCount && !_terminate; ++chamber)
            {
                var sizes = new Dictionary<string, long>();
                var files = new List<FileEntry>();
                // Enumerated as ProcessLogs.GetFiles does, so the names are the strings IsCached
                // and LoadCachedFile look for.
                foreach (string path in Directory.EnumerateFiles(logs.LogDirectory, string.Format("P{0}*.*", chamber)))
                {
                    string name = Path.GetFileName(path);
                    if (name.Length != 7 && name.Length != 8)
                        continue;
                    FileEntry file;
                    try
                    {
                        file = new FileEntry(path);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    long size = new FileInfo(path).Length;
                    if (file.Date != DateTime.MinValue && file.Date != DateTime.Today && !cached.Contains(path + "|" + size))
                    {
                        files.Add(file);
                        sizes[path] = size;
                    }
                }

                // A day is loaded as a whole with the days either side, so a run over midnight is
                // cached as a load across the days gives it; AddRecipe keeps the file's own recipes.
                foreach (var day in files.GroupBy(f => f.Date).OrderBy(g => g.Key))
                {
                    if (_terminate)
                        break;
                    try
                    {
                        logs.Load(day.Key.AddDays(-1), day.Key.AddDays(1), chamber);
                        foreach (FileEntry file in day)
                            IndexFile(logs, file.Filename, sizes[file.Filename], systemKey, chamber);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                }
            }
        }

        /// <summary>
        /// The system is found again by the directory string that ProcessLogs and the advanced
        /// search hold.
        /// </summary>
        private static int WriteSystem(string toolName, string directory)
        {
            using (var db = new ProcessLogIndexerDatabaseAccess())
            {
                ProcessLogSystem system = db.Systems.Where(s => s.Directory == directory).FirstOrDefault();
                if (system == null)
                    system = db.Systems.Add(new ProcessLogSystem { Directory = directory });
                system.SystemName = toolName;
                system.LastDateChecked = DateTime.Now;
                db.SaveChanges();
                return system.Key;
            }
        }

        /// <summary>
        /// Writes the recipes and comments of one file with their steps in one transaction, which
        /// is dropped with the context if anything fails. A file indexed before at another size
        /// loses its old rows first.
        /// </summary>
        private void IndexFile(ProcessLogs logs, string filename, long size, int systemKey, int chamber)
        {
            Log.AddEntry(Name, "Indexing '{0}'", filename);
            using (var db = new ProcessLogIndexerDatabaseAccess())
            {
                db.OpenTransaction();
                db.Database.ExecuteSqlCommand("DELETE FROM [Steps] WHERE [Parent] IN (SELECT [Key] FROM [Recipes] WHERE [Filename] = @p0)", filename);
                db.Database.ExecuteSqlCommand("DELETE FROM [Recipes] WHERE [Filename] = @p0", filename);
                db.Database.ExecuteSqlCommand("DELETE FROM [FilesCached] WHERE [File] = @p0", filename);

                var configurations = new Dictionary<ProcessLogFields, int>();
                for (int i = 0; i < logs.LogEntries.Count; ++i)
                {
                    ProcessLogEntry entry = logs.LogEntries[i];
                    if (entry.EntryType != ProcessLogEntry.LogEntryType.DayLogFile)
                        AddRecipe(db, entry, filename, systemKey, chamber, configurations);
                    else
                        for (int j = 0; j < entry.Recipes.Count; ++j)
                            AddRecipe(db, entry.Recipes[j], filename, systemKey, chamber, configurations);
                }

                db.CachedFiles.Add(new CachedFile { File = filename, FileSize = size });
                db.SaveChanges();
                db.CloseTransaction();
            }
        }

        private void AddRecipe(ProcessLogIndexerDatabaseAccess db, ProcessLogEntry entry, string filename, int systemKey, int chamber, Dictionary<ProcessLogFields, int> configurations)
        {
            if (entry.Filename != filename)
                return;
            int key = db.AddRecipe(new ProcessLogRecipe
            {
                Configuration = AddConfiguration(db, entry.Fields, systemKey, chamber, configurations),
                EntryType = (int)entry.EntryType,
                LogTime = entry.LogTime,
                Text = entry.Text,
                Batch = entry.Batch,
                LotID = entry.ID,
                Source = entry.Source,
                SearchText = entry.SearchText,
                Position = entry.Position,
                Line = entry.StartLine,
                Filename = entry.Filename,
                Chamber = chamber,
                SystemID = systemKey
            });

            for (int i = 0; i < entry.Steps.Count; ++i)
            {
                ProcessStepDataEntry step = entry.Steps[i];
                db.AddStep(new ProcessLogStep
                {
                    Parent = key,
                    Configuration = AddConfiguration(db, step.Fields, systemKey, chamber, configurations),
                    EntryType = (int)step.EntryType,
                    LogTime = step.LogTime,
                    Text = step.Text,
                    StepNumber = step.GetStepNumber(),
                    StepSeconds = (int)step.GetStepSeconds(),
                    Position = step.Position,
                    Line = step.StartLine,
                    Filename = step.Filename,
                    ActualLength = (int)step.ActualLength.TotalSeconds,
                    MD5 = step.MD5
                });
            }
        }

        /// <summary>
        /// Each layout of the file is stored once; entries without one refer to key 0, which no
        /// row has, and so are read back without fields.
        /// </summary>
        private static int AddConfiguration(ProcessLogIndexerDatabaseAccess db, ProcessLogFields fields, int systemKey, int chamber, Dictionary<ProcessLogFields, int> configurations)
        {
            if (fields == null)
                return 0;
            int key;
            if (!configurations.TryGetValue(fields, out key))
            {
                key = db.AddConfiguration(new ProcessLogConfiguration { SystemKey = systemKey, Configuration = fields.Text, Position = fields.Position, Chamber = chamber });
                configurations[fields] = key;
            }
            return key;
        }
    }
}

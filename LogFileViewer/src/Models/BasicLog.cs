/*
 * Reads the log files in a directory that fall within a date range and turns each text line into
 * an entry of a type that subclasses define, and it can keep following the current day's file as
 * it grows. Load clears the selection and runs LoadFiles, on a pool thread unless SingleThread is
 * set. LoadFiles stops any earlier reader through StopLoading and reads each past file once. It
 * then hands the current day's file to StartLoadingTodaysFile, which polls that file for new
 * lines. _locker, _stopLoading and _stoppedLoading coordinate these threads: a new load or filter
 * sets _stopLoading and waits until the running reader sets _stoppedLoading. Changes to StartTime,
 * EndTime or the filter options trigger a reload or a refilter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LogFileViewer.Properties;
using DRADANIX.Common;
using DRADANIX.DebugLogging;
using DRADANIX.ParameterModels.Models;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Subclasses supply AddLogEntry, which turns one line into an entry, and also Filter and
    /// SearchText; this base class finds the files, reads them and handles the threading around
    /// those calls.
    /// </summary>
    public abstract class BasicLog<TFilterType, TLogEntryType> : INotifyPropertyChanged where TFilterType : struct
    {
        /// <summary>
        /// Number of bytes taken per FileStream.Read in both readers; the char buffers are sized
        /// with GetMaxCharCount of this value, so one decoded block always fits in them.
        /// </summary>
        private const int BufferSize = 4096;
        protected string _logDir;
        /// <summary>
        /// _filter is the search pattern passed to EnumerateFiles; _start is the prefix that
        /// GetTodaysLogFilename puts in front of the year letter and the date.
        /// </summary>
        private string _filter;
        private string _start;
        /// <summary>
        /// While true, Time_ValueChanged returns at once, so code can set both dates without each
        /// set starting its own reload.
        /// </summary>
        private bool _loadingDates;
        public event PropertyChangedEventHandler PropertyChanged;
        protected string _name;
        /// <summary>
        /// A request for the running reader to quit; readers check it between blocks and between
        /// files.
        /// </summary>
        protected volatile bool _stopLoading;
        protected FileEntry _file;
        private long _usedSpace;

        private TLogEntryType _selectedItem;
        public event EventHandler SelectedItemChanged;
        public event EventHandler LoadComplete;

        protected abstract void AddLogEntry(DateTime now, String line, int lineNo, long position);
        protected abstract void Filter();
        /// <summary>
        /// Set while Time_ValueChanged corrects the other bound, so a change event raised by that
        /// correction returns without reloading again.
        /// </summary>
        private bool _changingDate;
        protected abstract void SearchText(String text, Action postAction, Action failedToFind, bool searchDown);
        /// <summary>
        /// Starts true because no reader is running yet; StopLoading waits until this is true
        /// again, and each reader sets it in its finally block.
        /// </summary>
        protected volatile bool _stoppedLoading = true;
        /// <summary>
        /// Reset when LoadFiles takes the lock and set again in its finally block, so it is
        /// signalled whenever no historic pass is in progress.
        /// </summary>
        protected AutoResetEvent _notLoading = new AutoResetEvent(true);
        /// <summary>
        /// Cleared together with LogEntries in ClearLogs.
        /// </summary>
        protected List<TLogEntryType> _loadedLogs = new List<TLogEntryType>();

        /// <summary>
        /// Parameter models and commands are created before their handlers are attached. UsedSpace
        /// is the directory size in whole megabytes, capped at 1000; for example 1,572,864 bytes
        /// becomes 1536 KB and then 1 MB after integer division, and 3 GB becomes 1000.
        /// </summary>
        protected BasicLog(Dispatcher dispatcher, string name, string logDir, string uniqueID, string filter, String startFileName, DateTime start, DateTime end)
        {
           Log.AddEntry(name, "Creating Log Model");

            Dispatcher = dispatcher;

            IsBusy = new BooleanParameterModel(false);
            IsIdle = new BooleanParameterModel(true);
            SynchroniseTimes = new BooleanParameterModel(true);

            _name = name;
            _filter = filter;
            _start = startFileName;
            _logDir = logDir;
            UniqueID = uniqueID;

            SearchCmd = new RelayCommand("Search", PerformSearchNext);
            PreviousCmd = new RelayCommand("Previous", PerformSearchPrevious);
            SelectLastEntryCmd = new RelayCommand("Last", PerformSelectLastEntryCmd);
            LogEntries = new ObservableBindingList<TLogEntryType>(dispatcher);
            StartTime = new DateTimeParameterModel(start);
            StartTime.ValueChanged += Time_ValueChanged;
            EndTime = new DateTimeParameterModel(end);
            EndTime.ValueChanged += Time_ValueChanged;
            Filters = new FilterOptions<TFilterType>();
            Filters.OptionsChanged += Filters_OptionsChanged;
            UsedSpace = Math.Min(1000, DirSize(_logDir) / 1024 / 1024);
        }

        /// <summary>
        /// Keeps StartTime no later than EndTime. Moving the start past the end pulls the end up to
        /// it, and moving the end before the start pulls the start back. Either way one reload of
        /// the new range follows.
        /// </summary>
        private void Time_ValueChanged(object sender, EventArgs e)
        {
            if (_loadingDates || _changingDate)
                return;

            if (sender == StartTime && EndTime.Value < StartTime.Value)
            {
                _changingDate = true;
                try
                {
                    EndTime.Value = StartTime.Value;
                }
                finally { _changingDate = false;  }
            }
            if (sender == EndTime && StartTime.Value > EndTime.Value)
            {
                _changingDate = true;
                try
                {
                    StartTime.Value = EndTime.Value;
                }
                finally { _changingDate = false;  }
            }

           Log.AddEntry(_name, "Time Filter Changed - reloading log between {0} and {1}", StartTime.Value, EndTime.Value);
            Load();
        }

        /// <summary>
        /// Total size in bytes of every file under the folder and its subfolders, or 0 if the
        /// folder does not exist.
        /// </summary>
        private static long DirSize(String folder)
        {
            DirectoryInfo dir = new DirectoryInfo(folder);
            if (!Directory.Exists(folder))
                return 0;

            return dir.GetFiles("*.*", SearchOption.AllDirectories).Sum(fi => fi.Length);
        }

        protected virtual void UpdateDataDisplay()
        {
            
        }

        protected virtual void PostLoad()
        {
        }

        /// <summary>
        /// Raises the stop request, then polls every 10 ms under _locker until the reader reports
        /// _stoppedLoading. Once it does, the request is cleared so the next reader does not stop
        /// at once. If nothing is running, the first check succeeds. This blocks its caller for as
        /// long as a historic pass holds the lock.
        /// </summary>
        protected void StopLoading()
        {
           Log.AddEntry(_name, "Stop previous loading of file [if any]");

            // Set without the lock, which a load holds until it ends; the flag is volatile.
            _stopLoading = true;

            bool stopped;
            do
            {
                lock (_locker)
                {
                    stopped = _stoppedLoading;
                    if (stopped)
                        _stopLoading = false;
                }
                if (!stopped) Thread.Sleep(10);
            } while (!stopped);
        }

        private void Filters_OptionsChanged(object sender, EventArgs e)
        {
            Log.AddEntry(_name, "Log Filters Changed");

            // Filtering runs in the background only after any running load has stopped, so it
            // works on a stable entry list. The wait is on the pool thread too, since a load
            // waits on the UI thread while it holds the lock.
            ThreadPool.QueueUserWorkItem(o => { StopLoading(); Filter(); });
        }

        /// <summary>
        /// Only stores the values; they take effect at the next GetFiles or GetTodaysLogFilename,
        /// and no reload is started here.
        /// </summary>
        protected void SetFilters(String filter, String start)
        {
           Log.AddEntry(_name, "Setting File Filters to '{0}', '{1}'", filter, start);
            _filter = filter;
            _start = start;
        }

        protected void NotifyPropertyChanged(String name)
        {
            PropertyChanged.NotifyPropertyChanged(this, name);
        }

        /// <summary>
        /// With reload true, _loadingDates holds off date-change reloads until FindLatest, run
        /// inside the load, sets the range from the newest file and clears the flag. With reload
        /// false, the current range is still reloaded from the new directory, because Load is
        /// called either way.
        /// </summary>
        public void ChangeLogDirectory(String newLogDirectory, String uniqueID, bool reload = true)
        {
           Log.AddEntry(_name, "Changing log directory to '{0}' and reloading", newLogDirectory);
            if (reload) _loadingDates = true;
            _logDir = newLogDirectory;
            UsedSpace = Math.Min(1000, DirSize(_logDir) / 1024 / 1024);
            UniqueID = uniqueID;
            CustomChangeLogDirectory();
            Load(null, reload);
        }


        /// <summary>
        /// Builds _start, then a year letter, then MMdd. From the lowercase base year the letter is
        /// 'a' plus the years since, so three years later gives 'd'. Earlier years count up from
        /// 'A'. A day in month 03 numbered 05 formats as "0305".
        /// </summary>
        protected string GetTodaysLogFilename()
        {
            var date = DateTime.Now;
            var ch = date.Year >= 2023 ? Convert.ToChar(((int)'a') + (date.Year - 2023)) : Convert.ToChar(((int)'A') + (date.Year - 1997));
            return Path.Combine(_logDir, String.Format("{0}{1}{2:MMdd}", _start, ch, date));
        }

        /// <summary>
        /// Takes the matching file with a 7 or 8 character name that was written most recently, and
        /// sets the range from the date in that file's name to now, or to the file's date if that
        /// is later. _loadingDates keeps these two sets from starting reloads, since this runs
        /// inside a load.
        /// </summary>
        protected void FindLatest()
        {
            if (Directory.Exists(_logDir))
            {
                DirectoryInfo info = new DirectoryInfo(_logDir);
                List<FileInfo> logFiles = info.EnumerateFiles(_filter)
                            .Where(f => f.Name.Length == 7 || f.Name.Length == 8)
                            .OrderBy(f => f.LastWriteTime)
                            .ToList<FileInfo>();
                if (logFiles.Count > 0)
                {
                    FileInfo latestFile = logFiles[logFiles.Count - 1];
                    _loadingDates = true;
                    FileEntry fileEntry = new FileEntry(latestFile.FullName);
                    StartTime.Value = fileEntry.Date;
                    EndTime.Value = (DateTime.Now > fileEntry.Date) ? DateTime.Now : fileEntry.Date;
                }
            }
            // Cleared also when no file is found, so the hold ChangeLogDirectory set is released.
            _loadingDates = false;
        }

        /// <summary>
        /// The range covers whole days: it runs from midnight of StartTime's day to the last second
        /// of EndTime's day. For a range from the 10th to the 12th, files dated from the 10th at
        /// 00:00 up to the 12th at 23:59:59 are taken. Files are sorted by their date so that
        /// entries arrive in time order.
        /// </summary>
        protected List<FileEntry> GetFiles()
        {
           Log.AddEntry(_name, "Getting files from log directory matching filter");
            List<FileEntry> files = new List<FileEntry>();
            DateTime endSeconds = EndTime.Value.Date.AddDays(1).AddSeconds(-1);
            DateTime startDay = StartTime.Value.Date;

            if (Directory.Exists(_logDir))
            {
                foreach (String file in Directory.EnumerateFiles(_logDir, _filter))
                {
                    var fe = new FileEntry(file);
                    String fn = Path.GetFileName(file);
                    bool isLogFileInRange = fe.Date >= startDay && fe.Date <= endSeconds && (fn.Length == 7 || fn.Length == 8);
                    if (isLogFileInRange)
                        files.Add(fe);
                }
            }

            files = files.OrderBy(r => r.Date).ToList();
            return files;
        }

        public void Load(Action onLoadComplete = null, Boolean findLatest = false)
        {
            SelectedItem = default(TLogEntryType);
            // CustomLoad runs on the caller's thread, before any threading decision is made.
            CustomLoad();
            if (SingleThread)
                LoadFiles(onLoadComplete, findLatest);
            else
                ThreadPool.QueueUserWorkItem(o => LoadFiles(onLoadComplete, findLatest));
        }

        protected void StartLoadingTodaysFile(FileEntry file, Action onLoadComplete)
        {
           Log.AddEntry(_name, "Attempting to load '{0}' in real-time mode", file.Filename);

            // The reader is marked as running under the lock before it is queued, so a StopLoading
            // issued right after this call waits for it.
            lock (_locker)
            {
                _stopLoading = false;
                _stoppedLoading = false;
            }

            ThreadPool.QueueUserWorkItem(o =>
            {
                byte[] buffer = new byte[BufferSize];
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(BufferSize)];
                String todaysLogFile = file.Filename;
                // Start the file date with the date in the file name - that way in the event of
                // overnight roll-over we know exactly what date the log entries should be applied with.
                DateTime fileDate = file.Date;
                StringBuilder line = new StringBuilder();
                bool processedSomething = false;

                try
                {
                    // The outer loop reopens the file after each inner break that was not a stop.
                    // On a change of day the inner loop breaks once the new day's file exists, and
                    // that file is opened here.
                    while (!_stopLoading)
                    {
                        // Each time the file is reopened, line numbers and positions start again
                        // from zero and the whole file is read from its start.
                        int lineNo = 0;
                        using (FileStream fs = new FileStream(todaysLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                           Log.AddEntry(_name, "Reading file '{0}'", todaysLogFile);
                            Decoder decoder = Encoding.UTF8.GetDecoder();
                            line.Clear();
                            // Change notifications stay suppressed while entries are added; they
                            // are released only at an end of file where new lines arrived.
                            LogEntries.SuppressNotification = true;
                            CustomLoadStart();

                            long pos = 0;
                            while (true)
                            {
                                int lengthRead = fs.Read(buffer, 0, BufferSize);
                                if (lengthRead == 0)
                                {
                                    var now = DateTime.Now;
                                    // Only the day of the month is compared, so a change to the
                                    // same day number in another month is not seen. When the day
                                    // changes and the tool has created the new day's file, new
                                    // entries take its date and the next open reads it.
                                    if (fileDate.Day != now.Day && File.Exists(GetTodaysLogFilename()))
                                    {
                                       Log.AddEntry(_name, "Date has changed - try reading new days log file");
                                        fileDate = now.Date;
                                        todaysLogFile = GetTodaysLogFilename();
                                        _file = new FileEntry(todaysLogFile);
                                        break;
                                    }

                                    // when we reach the end clear induce a selection change notification.
                                    if (processedSomething)
                                    {
                                        // _locker is the lock that LoadFiles and ClearLogs take,
                                        // so this flush cannot overlap a clear or a historic pass.
                                        lock (_locker)
                                        {
                                            UpdateDataDisplay();
                                            LogEntries.RestartNotification(false);
                                            LogEntries.SuppressNotification = true;
                                        }
                                        processedSomething = false;
                                    }

                                    // The load's callback runs once, when today's file has first
                                    // been read to its end.
                                    if (onLoadComplete != null)
                                    {
                                        onLoadComplete();
                                        onLoadComplete = null;
                                    }

                                    // Polling interval while waiting at the end of the file for
                                    // more data.
                                    Thread.Sleep(10);
                                }
                                else
                                {
                                    // The decoder keeps the bytes of a multi-byte UTF-8 character
                                    // split across two blocks until the rest arrives.
                                    String str = new String(chars, 0, decoder.GetChars(buffer, 0, lengthRead, chars, 0));
                                    if (line.Length > 0)
                                    {
                                        str = String.Concat(line.ToString(), str);
                                        line.Clear();
                                    }

                                    // Splits on the platform line break. If that leaves a single
                                    // piece that still contains '\n', the file uses bare LF
                                    // endings; for example, "a\nb\n" read on Windows splits into
                                    // "a", "b" and "". The last piece is always a tail that may
                                    // still be incomplete.
                                    String[] lines = str.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                                    if (lines.Length == 1 && lines[0].Contains('\n'))
                                        lines = str.Split(new[] { '\n' }, StringSplitOptions.None);
                                    // Every piece but the last is a complete line. In this live
                                    // reader CustomLoadEnd runs after each entry, whereas the
                                    // historic pass runs it once per file.
                                    for (int i = 0; i < lines.Length - 1; i++)
                                    {
                                        processedSomething = true;
                                        AddLogEntry(fileDate, lines[i], lineNo, pos);
                                        CustomLoadEnd();
                                        lineNo++;
                                        pos += lines[i].Length + 2;  // 2 bytes for the line end characters
                                    }

                                    // An empty tail means the block ended exactly on a line break;
                                    // otherwise the tail is carried over and put in front of the
                                    // next block.
                                    if (!String.IsNullOrEmpty(lines[lines.Length - 1]))
                                        line.Append(lines[lines.Length - 1]);
                                }

                                // The stop request is checked once per block, so a stop takes
                                // effect after at most one block and one pause.
                                lock (_locker)
                                {
                                    if (_stopLoading)
                                        break;
                                }

                                Thread.Sleep(1);
                            }

                            fs.Close();
                        }
                    }
                }
                finally
                {
                   // Logs the name of the file first given to this reader, even after a change of
                   // day. Setting _stoppedLoading here is what releases StopLoading.
                   Log.AddEntry(_name, "Finished reading file '{0}'", file.Filename);
                    lock (_locker)
                    {
                        _stopLoading = false;
                        _stoppedLoading = true;
                    }

                    PostLoad();
                    LogEntries.RestartNotification(false);
                    LogEntries.SuppressNotification = true;
                }
            });
        }

        /// <summary>
        /// By default nothing counts as cached, so every file goes through LoadRawFile.
        /// </summary>
        protected virtual bool IsCached(FileEntry file)
        {
            return false;
        }

        protected virtual void LoadCachedFile(FileEntry file)
        {
        }

        /// <summary>
        /// The historic pass runs with _locker held throughout. ClearLogs takes the same lock
        /// again, which works because C# locks are re-entrant.
        /// </summary>
        protected virtual void LoadFiles(Action onLoadComplete, bool findLatest)
        {
            FileEntry realTimeFile = null;

            try
            {
               Log.AddEntry(_name, "Starting load of files");
                // This ensures us that nothing will actively be doing any work.
                StopLoading();

                lock (_locker)
                {
                    // Until the finally block, StopLoading waits for this load.
                    _stoppedLoading = false;
                    _notLoading.Reset();

                    ClearLogs();
                    if (findLatest)
                        FindLatest();

                    this.Invoke(() => { IsBusy.Value = true; IsIdle.Value = false; } );

                    // Computed once, after FindLatest may have moved the range, and compared
                    // against each file's full path.
                    String todaysLog = GetTodaysLogFilename();

                    LogEntries.SuppressNotification = true;
                    CustomPreStart();

                    byte[] buffer = new byte[BufferSize];
                    StringBuilder line = new StringBuilder();

                    foreach (FileEntry file in GetFiles())
                    {
                        _file = file;
                        line.Clear();
                        // The comparison ignores case. When today's file is in the range and
                        // continuous scanning is on, it is put aside for the live reader instead
                        // of being read here.
                        if (String.Compare(todaysLog, file.Filename, StringComparison.OrdinalIgnoreCase) == 0 && !DontContinuouslyScanTodaysFile)
                            realTimeFile = file; // Don't process today's file
                        else
                        {
                           Log.AddEntry(_name, "Attempting to load '{0}' in non-real time mode", file.Filename);
                            CustomLoadStart();

                            // check to see if the file is cached
                            if (IsCached(file))
                            {
                                LoadCachedFile(file);
                            }
                            else
                            {
                                LoadRawFile(buffer, line, file);
                            }

                            CustomLoadEnd();
                        }

                        // A stop ends the file loop after the current file; LoadRawFile also
                        // checks for a stop between blocks.
                        if (_stopLoading)
                        {
                            break;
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
                // When a live reader follows, the callback is not run here; it is passed on to
                // that reader instead.
                if (onLoadComplete != null && realTimeFile == null)
                    onLoadComplete();
                SignalLoadComplete();
                this.Invoke(() => { IsBusy.Value = false; IsIdle.Value = true; });

                // Live reading of today's file starts only after the load-complete events, so its
                // first entries follow the historic ones. The load's callback then waits for it. A
                // stopped load does not start it, and reports itself stopped.
                if (realTimeFile != null && !_stopLoading)
                   StartLoadingTodaysFile(realTimeFile, onLoadComplete);
                else
                    lock (_locker) { _stoppedLoading = true; }
            }
        }

        /// <summary>
        /// Reads one file once from start to end, using the caller's buffer and StringBuilder; the
        /// caller clears the StringBuilder before each file. Every entry gets the date from the
        /// file's name. Unlike the live reader, a tail left at the end of the file becomes the last
        /// entry.
        /// </summary>
        private void LoadRawFile(byte[] buffer, StringBuilder line, FileEntry file)
        {
            int lineNo = 0;
            using (FileStream fs = new FileStream(file.Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bool moreToRead = true;
                long pos = 0;
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                // A stop ends the loop mid-file, and any partial line is dropped.
                while (moreToRead && !_stopLoading)
                {
                    int lengthRead = fs.Read(buffer, 0, BufferSize);
                    if (lengthRead == 0)
                    {
                        // A last line without a line break ends with the file.
                        if (line.Length > 0)
                            AddLogEntry(file.Date, line.ToString(), lineNo, pos);
                        moreToRead = false;
                        break;
                    }

                    String str = new String(chars, 0, decoder.GetChars(buffer, 0, lengthRead, chars, 0));
                    if (line.Length > 0)
                    {
                        str = String.Concat(line.ToString(), str);
                        line.Clear();
                    }

                    String[] lines = str.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    if (lines.Length == 1 && lines[0].Contains('\n'))
                        lines = str.Split(new[] {'\n'}, StringSplitOptions.None);
                    for (int i = 0; i < lines.Length-1; i++)
                   {
                        AddLogEntry(file.Date, lines[i], lineNo, pos);
                        lineNo++;
                        pos += lines[i].Length + 2;  // 2 bytes for the line end characters
                    }

                    if (!String.IsNullOrEmpty(lines[lines.Length-1]))
                        line.Append(lines[lines.Length-1]);
                }

               Log.AddEntry(_name, "Finished loading '{0}'", file.Filename);
                fs.Close();
            }
        }

        protected virtual void CustomLoad()
        {
        }

        protected virtual void CustomPreStart()
        {
        }

        protected virtual void CustomLoadStart()
        {
        }

        protected virtual void CustomSelectedItemChanged()
        {
        }

        protected virtual void CustomLoadEnd()
        {
        }

        protected virtual void CustomChangeLogDirectory()
        {
        }

        /// <summary>
        /// Does nothing when the list is empty.
        /// </summary>
        protected virtual void SelectLast()
        {
            if (LogEntries.Count > 0)
                SelectedItem = LogEntries[LogEntries.Count - 1];
        }

        protected virtual void ClearLogs()
        {
           Log.AddEntry(_name, "Clearing loaded log files and entries");
            // Runs the clearing under _locker, so it cannot happen while a live reader is flushing
            // its notifications.
            lock (_locker)
            {
               Log.AddEntry(_name, "Clearing selected entry");
                SelectedItem = default(TLogEntryType);
               Log.AddEntry(_name, "Clearing loaded entries");
                LogEntries.Clear();
               Log.AddEntry(_name, "Clearing non-filtered entries");
                _loadedLogs.Clear();
            }
        }

        /// <summary>
        /// Sets both bounds with date-change handling switched off, then runs a single Load. The
        /// correction of the start and end order is skipped as well, so the pair is used as given.
        /// </summary>
        public void Load(DateTime start, DateTime end, Action onLoadComplete = null)
        {
           Log.AddEntry(_name, "Specifically loading records between {0} and {1}", start, end);
            _loadingDates = true;
            try
            {
                StartTime.Value = start;
                EndTime.Value = end;
                Load(onLoadComplete);
            }
            finally
            {
                _loadingDates = false;
            }
        }

        protected void SignalLoadComplete()
        {
            // Raised on whichever thread ran LoadFiles, which is a pool thread unless SingleThread
            // is set.
            if (LoadComplete != null) LoadComplete(this, EventArgs.Empty);
        }

        public void Search(string text, Action postAction, Action failedToFind, bool searchDown)
        {
           Log.AddEntry(_name, "Starting search for '{0}' within loaded entries, direction {1}", text, searchDown? "down": "up");
            // The search runs on a pool thread, so its callbacks run there too unless they move to
            // the UI thread themselves, as OnFailedToFind does.
            ThreadPool.QueueUserWorkItem(o => SearchText(text, postAction, failedToFind, searchDown));
        }

        public virtual int FindIndex()
        {
            return LogEntries.IndexOf(SelectedItem);
        }

        protected Dispatcher Dispatcher { get; private set; }

        protected object _locker = new object();

        private void OnFailedToFind()
        {
            // When called from a pool thread it calls itself again through the dispatcher, so the
            // message box is shown on the UI thread.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new Action(OnFailedToFind));
            else
                MessageBox.Show(Resources.SearchReturnedNoMatchesMessage);
        }

        private void PerformSearchNext(Object o)
        {
            // The command parameter's text is used as the search term, and the search goes
            // forward.
            Search(o.ToString(), null, OnFailedToFind, true);
        }

        private void PerformSearchPrevious(Object o)
        {
            Search(o.ToString(), null, OnFailedToFind, false);
        }

        private void PerformSelectLastEntryCmd(Object o)
        {
            SelectLast();
        }

        /// <summary>
        /// Megabytes taken by the log directory, capped at 1000; the setter raises a change notice
        /// only when the value differs.
        /// </summary>
        public long UsedSpace
        {
            get { return _usedSpace; }
            private set { if (_usedSpace != value) { _usedSpace = value; NotifyPropertyChanged("UsedSpace"); } }
        }

        public DateTimeParameterModel StartTime { get; private set; }
        public DateTimeParameterModel EndTime { get; private set; }

        public BooleanParameterModel IsBusy { get; private set; }
        public BooleanParameterModel IsIdle { get; private set; }
        public BooleanParameterModel SynchroniseTimes { get; private set; }

        public TLogEntryType SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Compared with Equals. While the current value is null, any assignment, null
                // included, counts as a change and raises every notification again.
                if (_selectedItem == null || !_selectedItem.Equals(value))
                {
                    _selectedItem = value;
                    CustomSelectedItemChanged();
                    NotifyPropertyChanged("SelectedItem");
                    if (SelectedItemChanged != null)
                        SelectedItemChanged(this, EventArgs.Empty);
                }
            }
        }

        public FilterOptions<TFilterType> Filters { get; private set; }

        public ObservableBindingList<TLogEntryType> LogEntries { get; private set; }

        public RelayCommand SearchCmd { get; private set; }
        public RelayCommand PreviousCmd { get; private set; }
        public RelayCommand SelectLastEntryCmd { get; private set; }

        public string LogDirectory
        {
            get { return _logDir; }
        }

        public String UniqueID { get; private set; }

        /// <summary>
        /// When true, today's file is read once like the other files and no live reader is started.
        /// </summary>
        public bool DontContinuouslyScanTodaysFile { get; set; }
        /// <summary>
        /// When true, LoadFiles runs on the thread that called Load, and Load returns only after
        /// the historic pass.
        /// </summary>
        public bool SingleThread { get; set; }

    }
}

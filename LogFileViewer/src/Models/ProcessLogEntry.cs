using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace LogFileViewer.Models
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the application's UI thread and waits until it finishes. If there is
        /// no current Application or no action, nothing runs.
        /// </summary>
        public static void Invoke(this object sender, Action perform)
        {
            if (System.Windows.Application.Current == null || perform == null)
            {
                return;
            }

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            // When already on the UI thread, the action runs directly, because a blocking Invoke
            // is not needed there.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(perform);
                return;
            }
            perform();
        }

        /// <summary>
        /// Raises the event on the UI thread, so bindings are updated from the thread that owns
        /// them.
        /// </summary>
        public static void NotifyPropertyChanged(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (System.Windows.Application.Current == null || handler == null)
            {
                return;
            }

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => handler(sender, new PropertyChangedEventArgs(propertyName))));
                return;
            }
            handler(sender, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One request to load a recipe step, with its read options.
    /// </summary>
    public class LoadRecord
    {
        public ProcessLogEntry Recipe { get; private set; }

        public ProcessStepDataEntry Step { get; private set; }

        public bool MultiStep { get; private set;}

        public bool ContinuousRead { get; private set;  }

        public LoadRecord(ProcessLogEntry recipe, ProcessStepDataEntry step, bool multiStep, bool continuousRead)
        {
            Recipe = recipe;
            Step = step;
            MultiStep = multiStep;
            ContinuousRead = continuousRead;
        }

        /// <summary>
        /// Recipe and Step are compared by reference, not by content. Two records are equal only if
        /// they point to the same objects and both flags match.
        /// </summary>
        public override bool Equals(object obj)
        {
            LoadRecord record = obj as LoadRecord;

            if (record == null ||
                record.Recipe != this.Recipe ||
                record.Step != this.Step ||
                record.MultiStep     != this.MultiStep ||
                record.ContinuousRead != this.ContinuousRead)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// One entry of the process log tree: a day, a comment, a recipe, or (through
    /// ProcessStepDataEntry) a step. Every record shares a fixed-position head: index 4 is the record
    /// letter, 5 the kind, 6–10 the seconds after startDate (the file's date) and 11 onward the
    /// text, with '_' for spaces. For example, "0000Pa03600Etch_A B12 L7 Lab" in a file dated
    /// 2024-03-05 gives an Automatic recipe "Etch A" at 01:00:00, batch "B12", lot "L7", source
    /// "Lab".
    /// </summary>
    public class ProcessLogEntry
    {
        public enum LogEntryType
        {
            // The values index FilterOptions and are stored in the index database, so the order
            // must not change.
            [Description("Day")]
            DayLogFile,
            [Description("Comment")]
            Comment,
            [Description("Process step")]
            ProcessStep,
            [Description("Mass flow")]
            MassFlow,
            [Description("Leak check")]
            LeakCheck,
            [Description("Endpoint")]
            Endpoint,
            [Description("Automatic")]
            Automatic,
            [Description("Clean")]
            Clean,
            [Description("General step")]
            GeneralStep,
            [Description("Pump test")]
            PumpTest,
            [Description("MFV test")]
            MFVTest
        }

        private const string DayText = "Day Data Log File";

        private ObservableBindingList<ProcessLogEntry> _recipes;
        private ObservableBindingList<ProcessStepDataEntry> _steps;
        private string _batch;

        protected ProcessLogEntry() { }

        /// <summary>
        /// Reads the common head of a line: 'D' day (text fixed, the rest not read), 'T' comment
        /// (text from 11), 'P' recipe (kind at 5 as in step lines; from 11 the space-separated
        /// name, batch, lot ID and source, '_' for spaces, a lone '_' being empty). Step lines
        /// ('E', 'M', 'S') only get their time here, because ProcessStepDataEntry decodes the rest.
        /// Any other text, such as "No data available", is kept whole as the text. Unparsable
        /// seconds stamp the entry at startDate itself.
        /// </summary>
        public ProcessLogEntry(ProcessLogFields fields, DateTime startDate, string filename, int line, long position, string data, ProcessLogEntry parent)
        {
            Fields = fields;
            StartDate = startDate;
            Filename = filename;
            StartLine = line;
            Position = position;
            Parent = parent;
            LogTime = EndTime = startDate.AddSeconds(Seconds(data));
            Text = data;

            switch (data.Length > 5 ? data[4] : ' ')
            {
                case 'D':
                    EntryType = LogEntryType.DayLogFile;
                    Text = DayText;
                    break;
                case 'T':
                    EntryType = LogEntryType.Comment;
                    Text = SearchText = data.Length > 11 ? data.Substring(11).Replace('_', ' ').Trim() : string.Empty;
                    break;
                case 'P':
                    EntryType = KindOf(data[5]);
                    string[] parts = Tokens(data);
                    Text = Token(parts, 0);
                    _batch = Token(parts, 1);
                    ID = Token(parts, 2);
                    Source = Token(parts, 3);
                    SearchText = string.Join(" ", Text, _batch, ID, Source).Trim();
                    break;
            }
        }

        /// <summary>
        /// The copy gets its own empty child lists, so filtering can fill it without changing the
        /// loaded tree. It keeps the parent of the original until it is added to a copied parent.
        /// </summary>
        public ProcessLogEntry(ProcessLogEntry toCopy)
        {
            EntryType = toCopy.EntryType;
            Text = toCopy.Text;
            SearchText = toCopy.SearchText;
            LogTime = toCopy.LogTime;
            EndTime = toCopy.EndTime;
            ActualLength = toCopy.ActualLength;
            StartDate = toCopy.StartDate;
            StartLine = toCopy.StartLine;
            Position = toCopy.Position;
            Filename = toCopy.Filename;
            Fields = toCopy.Fields;
            Parent = toCopy.Parent;
            _batch = toCopy._batch;
            ID = toCopy.ID;
            Source = toCopy.Source;
        }

        #region Factories for cached entries

        public static ProcessLogEntry CreateDay(DateTime date, int line, string filename)
        {
            return new ProcessLogEntry
            {
                EntryType = LogEntryType.DayLogFile,
                Text = DayText,
                LogTime = date,
                EndTime = date,
                StartDate = date,
                StartLine = line,
                Filename = filename
            };
        }

        public static ProcessLogEntry CreateComment(ProcessLogRecipe rec, ProcessLogFields fields, ProcessLogEntry parent)
        {
            ProcessLogEntry entry = CreateRecipe(rec, fields, parent);
            entry.EntryType = LogEntryType.Comment;
            return entry;
        }

        public static ProcessLogEntry CreateRecipe(ProcessLogRecipe rec, ProcessLogFields fields, ProcessLogEntry parent)
        {
            return new ProcessLogEntry
            {
                EntryType = (LogEntryType)rec.EntryType,
                Text = rec.Text,
                SearchText = rec.SearchText,
                LogTime = rec.LogTime,
                EndTime = rec.LogTime,
                StartDate = rec.LogTime.Date,
                StartLine = (int)rec.Line,
                Position = rec.Position,
                Filename = rec.Filename,
                Fields = fields,
                Parent = parent,
                _batch = rec.Batch,
                ID = rec.LotID,
                Source = rec.Source
            };
        }

        #endregion

        #region Public properties

        public LogEntryType EntryType { get; protected set; }
        public string Text { get; protected set; }
        /// <summary>
        /// What Search matches. Days have none, so a search never stops on a day.
        /// </summary>
        public string SearchText { get; protected set; }
        public DateTime LogTime { get; protected set; }
        public DateTime EndTime { get; protected set; }
        public TimeSpan ActualLength { get; protected set; }
        public DateTime StartDate { get; protected set; }
        public int StartLine { get; protected set; }
        public long Position { get; protected set; }
        public string Filename { get; protected set; }
        public ProcessLogFields Fields { get; protected set; }
        public ProcessLogEntry Parent { get; private set; }

        /// <summary>
        /// A step has no batch of its own and reports its recipe's.
        /// </summary>
        public string Batch { get { return _batch ?? ParentBatch; } }
        public string ParentBatch { get { return Parent == null ? null : Parent.Batch; } }
        public string ID { get; private set; }
        public string Source { get; private set; }

        /// <summary>
        /// The chamber is the digit after the log letter in the file name, e.g. "P3b0305" gives 3;
        /// any other name gives 0.
        /// </summary>
        public int Chamber
        {
            get
            {
                string name = Path.GetFileName(Filename ?? string.Empty);
                return name.Length > 1 && char.IsDigit(name[1]) ? name[1] - '0' : 0;
            }
        }

        public bool Suppressed { get; private set; }

        public virtual string StepNumber { get { return string.Empty; } }
        public virtual string StepSeconds { get { return string.Empty; } }

        /// <summary>
        /// A day's recipes and comments. Steps have no children, so both lists are null for them;
        /// every other entry gets its lists when they are first asked for. An entry added to a
        /// list takes its owner as parent, so the copies that filtering builds hang together.
        /// </summary>
        public ObservableBindingList<ProcessLogEntry> Recipes
        {
            get
            {
                if (_recipes == null && !(this is ProcessStepDataEntry))
                {
                    _recipes = new ObservableBindingList<ProcessLogEntry>(null);
                    _recipes.ItemAdded += (sender, e) => e.Item.Parent = this;
                }
                return _recipes;
            }
        }

        public ObservableBindingList<ProcessStepDataEntry> Steps
        {
            get
            {
                if (_steps == null && !(this is ProcessStepDataEntry))
                {
                    _steps = new ObservableBindingList<ProcessStepDataEntry>(null);
                    _steps.ItemAdded += (sender, e) => e.Item.Parent = this;
                }
                return _steps;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Children added while suppressed are only buffered until ResumeNotification.
        /// </summary>
        public void SuppressNotification()
        {
            Suppressed = true;
            if (Recipes != null) Recipes.SuppressNotification = true;
            if (Steps != null) Steps.SuppressNotification = true;
        }

        public void ResumeNotification()
        {
            Suppressed = false;
            if (Recipes != null) Recipes.RestartNotification();
            if (Steps != null) Steps.RestartNotification();
        }

        /// <summary>
        /// Turns the "No data available" placeholder into a recipe that steps can hang from.
        /// </summary>
        public void InitialiseNullRecipe()
        {
            EntryType = LogEntryType.ProcessStep;
            SearchText = Text;
        }

        /// <summary>
        /// An end record ('R', 'r', 'p', 'N', 'n') holds the end time at 6–10, in seconds after the
        /// step's file date. An end before the start belongs to the next day's file.
        /// </summary>
        public void SetEndTime(string data)
        {
            DateTime end = StartDate.AddSeconds(Seconds(data));
            if (end < LogTime)
                end = end.AddDays(1);
            EndTime = end;
            ActualLength = end - LogTime;
        }

        /// <summary>
        /// Walks this entry and its children in display order (upwards in reverse) and returns the
        /// first whose SearchText contains the text, ignoring case. Unless mode is DontIgnore, the
        /// ignored entry and everything before it in the walk are skipped; an ignored child is
        /// skipped with its own children, because they have been searched already, while an
        /// ignored entry that is this entry skips only itself. The mode is DontIgnore afterwards,
        /// so the next entry searched is searched whole.
        /// </summary>
        public ProcessLogEntry Search(string text, bool searchDown, ref IgnoreMode mode, ProcessLogEntry ignore)
        {
            List<ProcessLogEntry> walk = new List<ProcessLogEntry>();
            AddToWalk(walk);
            int start = 0;
            int index = mode != IgnoreMode.DontIgnore && ignore != null ? walk.IndexOf(ignore) : -1;
            if (index >= 0)
            {
                List<ProcessLogEntry> skipped = new List<ProcessLogEntry>();
                if (ignore != this)
                    ignore.AddToWalk(skipped);
                else
                    skipped.Add(this);
                start = searchDown ? index + skipped.Count : walk.Count - index;
            }
            if (!searchDown)
                walk.Reverse();
            mode = IgnoreMode.DontIgnore;

            for (int i = start; i < walk.Count; i++)
                if (walk[i].SearchText != null && walk[i].SearchText.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return walk[i];
            return null;
        }

        #endregion

        protected void SetParent(ProcessLogEntry parent)
        {
            Parent = parent;
        }

        private void AddToWalk(List<ProcessLogEntry> walk)
        {
            walk.Add(this);
            if (_recipes != null)
                foreach (ProcessLogEntry recipe in _recipes)
                    recipe.AddToWalk(walk);
            if (_steps != null)
                foreach (ProcessStepDataEntry step in _steps)
                    step.AddToWalk(walk);
        }

        /// <summary>
        /// The seconds after the file date at 6–10; 0 when the line is too short or they do not
        /// parse.
        /// </summary>
        internal static int Seconds(string data)
        {
            int seconds;
            if (data.Length < 11 || !int.TryParse(data.Substring(6, 5), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
                seconds = 0;
            return seconds;
        }

        /// <summary>
        /// The kind letters of recipe and step lines: l leak check, f mass flow, a automatic, m
        /// manual (a process step), c clean, g general step, z pump test, v MFV test.
        /// </summary>
        private static LogEntryType KindOf(char kind)
        {
            switch (kind)
            {
                case 'l': return LogEntryType.LeakCheck;
                case 'f': return LogEntryType.MassFlow;
                case 'a': return LogEntryType.Automatic;
                case 'c': return LogEntryType.Clean;
                case 'g': return LogEntryType.GeneralStep;
                case 'z': return LogEntryType.PumpTest;
                case 'v': return LogEntryType.MFVTest;
                default: return LogEntryType.ProcessStep;
            }
        }

        /// <summary>
        /// The space-separated tokens from 11 on; none when the line is shorter.
        /// </summary>
        internal static string[] Tokens(string data)
        {
            return data.Length > 11 ? data.Substring(11).Split(' ') : new string[0];
        }

        /// <summary>
        /// The token at index with '_' read as a space, or "" past the last token.
        /// </summary>
        internal static string Token(string[] parts, int index)
        {
            return parts.Length > index ? parts[index].Replace('_', ' ').Trim() : string.Empty;
        }
    }
}

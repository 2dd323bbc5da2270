using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using DRADANIX.DebugLogging;
using DRADANIX.ParameterModels.Models;
using LogFileViewer.Properties;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Microsoft.Win32;

namespace LogFileViewer.Models
{
    /// <summary>
    /// The data of one step, of a whole recipe, or of a recipe from a step on, read from the log
    /// file at the entry's Filename and Position (counted as BasicLog counts it, each line's length
    /// plus two) with the field layout of the last 'C' line before it. Besides the lines that
    /// ProcessLogEntry, ProcessStepDataEntry and ProcessLogFields read, it uses:
    /// - step lines ('M', 'S', or 'E' for an endpoint step): from 11 the space-separated name, step
    ///   number, duration, two tokens not read here, then one set value per configured field in
    ///   field order, and a last token that the MD5 leaves out; '_' stands for a space and a lone
    ///   '_' for an empty value.
    /// - data lines, one sample of the measured values: index 4 'O' or 'o' for the ordinary step
    ///   and 'Q' or 'q' for the endpoint step, 5 not read, 6–10 the seconds after the file date,
    ///   and from 11 one space-separated value per configured field in field order, '_' for
    ///   spaces. For example, with the fields "RF Power" and "Pressure",
    ///   "0000O003605150.2 0.51" samples 150.2 and 0.51 at 01:00:05.
    /// - end records: 'R', 'r' or 'p' end the ordinary step, 'N' or 'n' the endpoint step, and the
    ///   next 'P' line ends the recipe.
    /// </summary>
    public class ProcessRun : INotifyPropertyChanged
    {
        private const string StepTimeName = "Step Time";
        private const int FollowInterval = 500;

        private readonly Dispatcher _dispatcher;
        private readonly object _locker = new object();
        private ObservableBindingList<ProcessRow> _rows;
        private ObservableBindingList<GraphAnnotation> _annotations;
        private int _generation;

        // Read state of the current load; a continuous load carries on from here.
        private StreamReader _reader;
        private readonly StringBuilder _pending = new StringBuilder();
        private ProcessLogFields _fields;
        private ProcessStepDataEntry _step;
        private ProcessStepDataEntry _currentStep;
        private ProcessRow _lastSetRow;
        private string _filename;
        private DateTime _fileDate;
        private long _startPosition;
        private long _position;
        private int _lineNo;
        private bool _started;
        private bool _ended;
        private bool _inStep;
        private bool _endpoint;
        private bool _display;

        public ProcessRun(Dispatcher dispatcher, string uniqueID)
        {
            _dispatcher = dispatcher;
            UniqueID = uniqueID;
            Parameters = new ProcessParameterList();
            IsBusy = new BooleanParameterModel(false);
            ActiveParameter = new BaseParameterModel<ProcessParameter>();
            // A list box shows -1 while its items are replaced; the index stays on a parameter.
            SelectedParameter = new IntParameterModel(0) { Min = 0 };
            SelectedParameter.ValueChanged += (sender, e) => UpdateActiveParameter();
            UpdateGraphsOnLoad = new BooleanParameterModel(true);
            AddGraphsOnLoad = new BooleanParameterModel(false);
            CopyGraphOnLoad = new BooleanParameterModel(false);
            CopySourceGraph = new IntParameterModel(1) { Min = 1, Max = 4 };
            CopyDestinationGraph = new IntParameterModel(1) { Min = 1, Max = 4 };
            LoadParameterGraphSelection = new RelayCommand("Load Parameter Graph Selection", o =>
            {
                string filename = o as string ?? AskForSelectionFile();
                if (filename == null)
                    return;
                ApplySelection(filename);
                if (SelectionFileChosen != null)
                    SelectionFileChosen(this, filename);
                if (OnDisplayRequested != null)
                    OnDisplayRequested(this, new PageRequestEventArgs(PageRequestEventArgs.PageRequest.GraphPage, null));
            });
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<PageRequestEventArgs> OnDisplayRequested;
        public event EventHandler DataLoadStarted;
        public event EventHandler DataLoaded;
        public event EventHandler BeforeDataUpdate;
        public event EventHandler AfterDataUpdate;
        /// <summary>
        /// The sender is the ProcessRow to select.
        /// </summary>
        public event EventHandler RowSelected;
        public event EventHandler<PlotRequest> PlotRequested;
        public event EventHandler<ProcessParameterSelectedForRemovalEventArgs> ParameterRemoved;
        /// <summary>
        /// Load Parameter Graph Selection applied this file, to be kept in the recent list.
        /// </summary>
        public event EventHandler<string> SelectionFileChosen;

        #endregion

        #region Public properties

        public string UniqueID { get; set; }

        /// <summary>
        /// The computed step time first, then one parameter per configured field.
        /// </summary>
        public ProcessParameterList Parameters { get; private set; }

        /// <summary>
        /// The set-value and measured-value rows of a displayed load. Made on first use, so runs
        /// that are only exported or analysed never build one.
        /// </summary>
        public ObservableBindingList<ProcessRow> Rows
        {
            get { return _rows ?? (_rows = new ObservableBindingList<ProcessRow>(_dispatcher)); }
        }

        public ObservableBindingList<GraphAnnotation> Annotations
        {
            get { return _annotations ?? (_annotations = new ObservableBindingList<GraphAnnotation>(_dispatcher)); }
        }

        public int MaxReadbacks { get; private set; }

        /// <summary>
        /// Its set value is the step duration as a TimeSpan text and its values the seconds since
        /// the step started.
        /// </summary>
        public ProcessParameter StepTime { get; private set; }

        /// <summary>
        /// A step with a duration counts down; one without runs until it is ended.
        /// </summary>
        public bool StepTimeCountsDown { get; private set; }

        public RunMode RunMode { get; private set; }
        public ProcessLogEntry Recipe { get; private set; }
        public LoadRecord LoadRecord { get; private set; }
        public bool MultiStepLoad { get; private set; }
        /// <summary>
        /// The last load was one of several runs shown together, so the graphs keep the traces
        /// of the earlier runs.
        /// </summary>
        public bool MultiRun { get; private set; }
        /// <summary>
        /// The last load was the first run of a batch, so the graphs start from its own traces.
        /// </summary>
        public bool FirstRun { get; private set; }

        /// <summary>
        /// The Step Data options for the graphs on a load that is not multi-run: refill them with
        /// the new data, add the new data as further traces, and first copy the source graph's
        /// traces onto the destination graph (1 to 4).
        /// </summary>
        public BooleanParameterModel UpdateGraphsOnLoad { get; private set; }
        public BooleanParameterModel AddGraphsOnLoad { get; private set; }
        public BooleanParameterModel CopyGraphOnLoad { get; private set; }
        public IntParameterModel CopySourceGraph { get; private set; }
        public IntParameterModel CopyDestinationGraph { get; private set; }

        /// <summary>
        /// The index into Parameters of the parameter the view works on.
        /// </summary>
        public IntParameterModel SelectedParameter { get; private set; }
        public BaseParameterModel<ProcessParameter> ActiveParameter { get; private set; }
        public BooleanParameterModel IsBusy { get; private set; }
        public RelayCommand LoadParameterGraphSelection { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads synchronously on the calling thread. A null step loads the whole recipe, and a
        /// continuous load reads from the step to the recipe's end and then follows the file as
        /// it grows, until the next load. Rows are built only for a displayed or multi-run load,
        /// and a displayed continuous load selects each new step's row. A load that is not
        /// multi-run keeps each parameter's graph selection by name. A parameter selection file
        /// is applied once the data are in.
        /// </summary>
        public void Load(ProcessLogEntry recipe, ProcessStepDataEntry step, bool continuousLoad, bool display, bool multiRun, string parameterSelectionFile, bool firstRun = false)
        {
            // A new generation stops the following of the previous load.
            int generation = Interlocked.Increment(ref _generation);
            lock (_locker)
            {
                IsBusy.Value = true;

                ProcessLogEntry start = step ?? recipe;
                Recipe = recipe;
                MultiStepLoad = step == null || continuousLoad;
                MultiRun = multiRun;
                FirstRun = firstRun;
                Raise(DataLoadStarted);
                ProcessParameterList previous = Parameters;
                LoadRecord = new LoadRecord(recipe, step, MultiStepLoad, continuousLoad);
                RunMode = ModeOf(recipe.EntryType);
                Parameters = new ProcessParameterList();
                StepTime = null;
                MaxReadbacks = 0;
                StepTimeCountsDown = false;

                CloseReader();
                _step = step;
                _fields = start.Fields;
                _filename = start.Filename;
                _fileDate = new FileEntry(start.Filename).Date;
                _startPosition = start.Position;
                _position = 0;
                _lineNo = 0;
                _started = _ended = _inStep = _endpoint = false;
                _currentStep = null;
                _lastSetRow = null;
                _display = display;

                List<ProcessRow> rows = new List<ProcessRow>();
                try
                {
                    Log.AddEntry("Process Run", "Loading '{0}' from '{1}' at {2}", start.Text, _filename, _startPosition);
                    // A byte-order mark is kept as a character, as BasicLog counts it.
                    _reader = new StreamReader(new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), new UTF8Encoding(false), false);
                    Read(rows);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                if (!multiRun)
                    foreach (ProcessParameter p in Parameters)
                    {
                        ProcessParameter old = previous.GetParameter(p.Field.Name);
                        if (old != null)
                            p.Selected.Value = old.Selected.Value;
                    }

                if (_annotations != null)
                    _annotations.Clear();
                UpdateActiveParameter();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
                // Adding the rows as one batch raises the Reset that rebuilds the view.
                if (BuildRows)
                {
                    Rows.Clear();
                    Rows.Add(rows, true);
                }
                IsBusy.Value = false;
                Raise(DataLoaded);

                if (parameterSelectionFile != null)
                    ApplySelection(parameterSelectionFile);

                if (continuousLoad && !multiRun && !_ended && _reader != null)
                    ThreadPool.QueueUserWorkItem(o => Follow(generation));
                else
                    CloseReader();
            }
        }

        public void First()
        {
            Move((index, count) => 0);
        }

        public void Previous()
        {
            Move((index, count) => index - 1);
        }

        public void Next()
        {
            Move((index, count) => index + 1);
        }

        public void Last()
        {
            Move((index, count) => count - 1);
        }

        /// <summary>
        /// Plots the active parameter on the graph's left (1) or right (2) axis, with the mode and
        /// derivative window for that graph only.
        /// </summary>
        public void GraphParameter(int graph, int axis, GraphModeEnum mode, int derivativeWindow)
        {
            ProcessParameter p = ActiveParameter.Value;
            if (p == null)
                return;
            int shift = 2 * (graph - 1);
            int code = (axis == 2 ? 3 : 1) << shift;
            p.Selected.Value = (p.Selected.Value & ~(3 << shift)) | code;

            // One entry per graph: the given value for this graph, the other for the rest.
            Func<string, string, string> perGraph = (value, other) => string.Join(",", Enumerable.Range(1, 4).Select(g => g == graph ? value : other));
            string noTolerances = GraphToleranceEnum.NoTolerances.ToString();
            RaisePlot(new PlotRequest(p.Field.Name, code, perGraph(mode.ToString(), GraphModeEnum.OnlyMV.ToString()),
                perGraph(noTolerances, noTolerances), perGraph(derivativeWindow.ToString(CultureInfo.InvariantCulture), "0")));
        }

        public void RemoveGraphParameter(int graph, ProcessParameter p)
        {
            p.Selected.Value &= ~(3 << 2 * (graph - 1));
            if (ParameterRemoved != null)
                ParameterRemoved(this, new ProcessParameterSelectedForRemovalEventArgs(graph, p));
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the complete lines now in the file from where the last read stopped. A last piece
        /// without its line end waits for the next read, as in BasicLog.
        /// </summary>
        private void Read(List<ProcessRow> rows)
        {
            _pending.Append(_reader.ReadToEnd());
            string text = _pending.ToString();
            int from = 0;
            int end;
            while (!_ended && (end = text.IndexOf('\n', from)) >= 0)
            {
                string line = text.Substring(from, end - from).TrimEnd('\r');
                from = end + 1;
                if (_position >= _startPosition)
                    ReadLine(line, rows);
                else if (line.Length > 5 && line[4] == 'C')
                    _fields = new ProcessLogFields(_lineNo, line, _position, false);
                _position += line.Length + 2;
                _lineNo++;
            }
            _pending.Remove(0, from);
        }

        /// <summary>
        /// The first line read is the recipe or step line of the entry loaded. A load that began
        /// on an endpoint step reads only endpoint steps and their 'Q' data, and a single one ends
        /// at the next ordinary step; any other load reads only ordinary steps and their 'O' data.
        /// Layout lines after the start are not applied, so every row keeps the columns it
        /// started with.
        /// </summary>
        private void ReadLine(string line, List<ProcessRow> rows)
        {
            if (line.Length <= 5)
                return;
            char letter = line[4];
            bool isStep = letter == 'E' || letter == 'M' || letter == 'S';
            if (!_started)
            {
                _started = true;
                _endpoint = letter == 'E';
                if (isStep)
                    StartStep(line, rows);
                return;
            }

            if (letter == 'P' || (_endpoint && isStep && letter != 'E' && !MultiStepLoad))
                _ended = true;
            else if (isStep && (letter == 'E') == _endpoint)
            {
                if (MultiStepLoad)
                    StartStep(line, rows);
                else
                    _ended = true;
            }
            else if ("Rrp".IndexOf(letter) >= 0 && !_endpoint || "Nn".IndexOf(letter) >= 0 && _endpoint)
            {
                _inStep = false;
                _ended = !MultiStepLoad;
            }
            else if (_inStep && ("Oo".IndexOf(letter) >= 0 && !_endpoint || "Qq".IndexOf(letter) >= 0 && _endpoint))
                AddSample(line, rows);
        }

        /// <summary>
        /// The parameters are made at the first step; every step then adds its set values, and a
        /// displayed load gets a set-value row.
        /// </summary>
        private void StartStep(string line, List<ProcessRow> rows)
        {
            ProcessStepDataEntry step = _step != null && _step.Position == _position ? _step : new ProcessStepDataEntry(Recipe, _fields, _fileDate, _filename, _lineNo, _position, line);
            string[] parts = ProcessLogEntry.Tokens(line);
            int stepNo = step.GetStepNumber();

            if (Parameters.Count == 0)
            {
                Parameters.Add(StepTime = new ComputedParameter(_dispatcher, StepTimeName, RunMode, stepNo));
                if (_fields != null)
                    foreach (ProcessLogField field in _fields.Fields)
                        Parameters.Add(new ProcessParameter(_dispatcher, field, string.Empty, stepNo));
                // The default columns are those read in the run's mode, as the view's Default
                // button sets them.
                foreach (ProcessParameter p in Parameters)
                    p.VisibilityOption.Value = RunMode == RunMode.None || (p.Field.ReadParType & RunMode) != 0 ? VisibilityOptions.Show : VisibilityOptions.Hide;
            }

            // Configured field i is token 5 + i, after the name, number, duration and two more.
            SetStepValue(StepTime, stepNo, step.StepSeconds);
            for (int i = 1; i < Parameters.Count; i++)
                SetStepValue(Parameters[i], stepNo, Parameters[i].Field.FormatValue(ProcessLogEntry.Token(parts, 4 + i)));

            _currentStep = step;
            _inStep = true;
            StepTimeCountsDown = step.GetStepSeconds() > 0;

            if (BuildRows)
            {
                _lastSetRow = new ProcessRow(Resources.SetValueName, step.LogTime, step);
                _lastSetRow.Values.AddRange(Parameters.Select(p => (object)p.SetValue));
                _lastSetRow.AddSetpoints(Parameters);
                rows.Add(_lastSetRow);
            }
        }

        private void AddSample(string line, List<ProcessRow> rows)
        {
            DateTime time = _fileDate.AddSeconds(ProcessLogEntry.Seconds(line));
            string[] parts = ProcessLogEntry.Tokens(line);

            StepTime.Values.Add(StepTime.Field.FormatValue((time - _currentStep.LogTime).TotalSeconds.ToString(CultureInfo.InvariantCulture)));
            for (int i = 1; i < Parameters.Count; i++)
                Parameters[i].Values.Add(Parameters[i].Field.FormatValue(ProcessLogEntry.Token(parts, i - 1)));
            MaxReadbacks = StepTime.Values.Count;

            if (BuildRows)
            {
                ProcessRow row = new ProcessRow(Resources.MeasuredValueName, time, _currentStep) { PreviousSetpoints = _lastSetRow };
                row.Values.AddRange(Parameters.Select(p => (object)p.Values[p.Values.Count - 1]));
                rows.Add(row);
            }
        }

        /// <summary>
        /// Rows that arrive while following are added one at a time, so the view keeps its place,
        /// between BeforeDataUpdate and AfterDataUpdate.
        /// </summary>
        private void Follow(int generation)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(FollowInterval);
                    lock (_locker)
                    {
                        if (generation != _generation)
                            break;
                        if (_ended)
                        {
                            CloseReader();
                            break;
                        }
                        List<ProcessRow> rows = new List<ProcessRow>();
                        Read(rows);
                        if (rows.Count == 0)
                            continue;
                        Raise(BeforeDataUpdate);
                        foreach (ProcessRow row in rows)
                        {
                            Rows.Add(row, true);
                            if (_display && row == _lastSetRow && RowSelected != null)
                                RowSelected(row, EventArgs.Empty);
                        }
                        Raise(AfterDataUpdate);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void CloseReader()
        {
            if (_reader != null)
                _reader.Dispose();
            _reader = null;
            _pending.Clear();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Loads a neighbouring step of the recipe on a worker thread. The step loaded last is
        /// found by its position, because the view may hold a filtered copy of it.
        /// </summary>
        private void Move(Func<int, int, int> target)
        {
            ProcessLogEntry recipe = Recipe;
            if (recipe == null || recipe.Steps == null || recipe.Steps.Count == 0)
                return;
            int count = recipe.Steps.Count;
            int index = 0;
            while (index < count && !(_step != null && recipe.Steps[index].Position == _step.Position && recipe.Steps[index].Filename == _step.Filename))
                index++;
            ProcessStepDataEntry step = recipe.Steps[Math.Max(0, Math.Min(count - 1, target(index == count ? -1 : index, count)))];
            ThreadPool.QueueUserWorkItem(o => Load(recipe, step, false, true, false, null));
        }

        /// <summary>
        /// Each line of a parameter selection file is one PlotRequest,
        /// "Name;Code;Modes;Tolerances;Windows", with the code as PlotRequest reads it and four
        /// comma-separated entries per list, one per graph. For example,
        /// "RF Power;13;OnlyMV,OnlyMV,OnlyMV,OnlyMV;NoTolerances,NoTolerances,NoTolerances,NoTolerances;1,1,1,1"
        /// plots RF Power on the left axis of graph 1 and the right axis of graph 2. Lines with
        /// fewer parts or an unreadable code are skipped.
        /// </summary>
        private void ApplySelection(string filename)
        {
            try
            {
                foreach (string line in File.ReadAllLines(filename))
                {
                    string[] parts = line.Split(';');
                    int code;
                    if (parts.Length < 5 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                        continue;
                    ProcessParameter p = Parameters.GetParameter(parts[0].Trim());
                    if (p != null)
                        p.Selected.Value = code;
                    RaisePlot(new PlotRequest(parts[0].Trim(), code, parts[2], parts[3], parts[4]));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private static string AskForSelectionFile()
        {
            OpenFileDialog ofd = new OpenFileDialog { Filter = Resources.ParameterSelectionFilter };
            bool? result = ofd.ShowDialog();
            return result.HasValue && result.Value ? ofd.FileName : null;
        }

        private void UpdateActiveParameter()
        {
            int index = SelectedParameter.Value;
            ActiveParameter.Value = index >= 0 && index < Parameters.Count ? Parameters[index] : null;
        }

        /// <summary>
        /// A repeated step number replaces the set value it gave before.
        /// </summary>
        private static void SetStepValue(ProcessParameter p, int stepNo, string value)
        {
            if (p.SetValues.Count > 0 && p.SetValues[p.SetValues.Count - 1].Key == stepNo)
                p.SetValues.RemoveAt(p.SetValues.Count - 1);
            p.SetValues.Add(new KeyValuePair<int, string>(stepNo, value));
        }

        /// <summary>
        /// The run mode follows the recipe's kind.
        /// </summary>
        private static RunMode ModeOf(ProcessLogEntry.LogEntryType type)
        {
            switch (type)
            {
                case ProcessLogEntry.LogEntryType.Automatic: return RunMode.Automatic;
                case ProcessLogEntry.LogEntryType.ProcessStep: return RunMode.Manual;
                case ProcessLogEntry.LogEntryType.Clean: return RunMode.Clean;
                case ProcessLogEntry.LogEntryType.MassFlow:
                case ProcessLogEntry.LogEntryType.MFVTest: return RunMode.MassFlow;
                case ProcessLogEntry.LogEntryType.LeakCheck: return RunMode.Leak;
                case ProcessLogEntry.LogEntryType.PumpTest: return RunMode.PumpToBase;
                case ProcessLogEntry.LogEntryType.Endpoint: return RunMode.Signal;
                default: return RunMode.None;
            }
        }

        private bool BuildRows
        {
            get { return _display || MultiRun; }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void RaisePlot(PlotRequest request)
        {
            if (PlotRequested != null)
                PlotRequested(this, request);
        }

        #endregion
    }
}

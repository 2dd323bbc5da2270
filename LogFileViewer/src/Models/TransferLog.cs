/*
 * Loads transfer log entries from CSV files for a chosen time range and shows them as a bindable
 * list and two OxyPlot charts for a WPF view. TransferLog holds the shared state: the start and
 * end time models, the entry list, and the scatter and trace plot models. A time change or the
 * Refresh command queues a reload on the thread pool that runs ChangeDirectory under a lock.
 * ChangeDirectory refills the list and, when filters are reset, passes the entries to PlotPoints,
 * whose points carry their entry so a double-click can select it. RelayCommand wires the save and
 * refresh actions, and FileEntry derives a date from a file name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Win32;

using DRADANIX.Common;
using DRADANIX.ParameterModels.Models;
using DRADANIX.DebugLogging;

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Threading;

using LogFileViewer.Models;
using LogFileViewer.Properties;

namespace LogFileViewer.Models
{
    public class TransferLog : INotifyPropertyChanged
    {
        /// <summary>
        /// Directory from the last non-empty argument to ChangeDirectory; time-driven reloads,
        /// Refresh and AnyRecords reuse it.
        /// </summary>
        private string _lastDirectory;
        /// <summary>
        /// Set while one time bound is clamped to the other, so the change handler does not clamp
        /// or reload a second time.
        /// </summary>
        private bool _changingDate;
        private TransferLogEntry _selectedItem;
        // Reloads queued from the time range and Refresh run one at a time, since each clears and
        // refills the shared list and plots.
        private readonly object _loadLocker = new object();

        /// <summary>
        /// Raises PropertyChanged only when something is subscribed.
        /// </summary>
        private void OnNotifyPropertyChanged(string field)
        { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(field)); }

        /// <summary>
        /// Keeps StartTime no later than EndTime by moving the other bound, then queues a reload
        /// for the new range.
        /// </summary>
        private void Time_ValueChanged(object sender, EventArgs e)
        {
            // If setting a bound raises ValueChanged, this nested call returns here before it
            // queues a reload; the outer call queues it.
            if(_changingDate) return;

            if(sender == StartTime)
            {
                // Moving the start past the end drags the end along, e.g. start 10:00 against end
                // 09:00 sets the end to 10:00.
                if(EndTime.Value < StartTime.Value)
                {
                    _changingDate = true;
                    try { EndTime.Value = StartTime.Value; }
                    finally { _changingDate = false; }
                }
            }
            if(sender == EndTime)
            {
                if(StartTime.Value > EndTime.Value)
                {
                    _changingDate = true;
                    try { StartTime.Value = EndTime.Value; }
                    finally { _changingDate = false; }
                }
            }

            Log.AddEntry("Transfer Log",
                "Time Filter Changed - reloading log between {0} and {1}",
                StartTime.Value, EndTime.Value);

            // The reload runs off the UI thread with resetFilters true, so the plots are rebuilt
            // for the new range.
            ThreadPool.QueueUserWorkItem((o) => { lock (_loadLocker) ChangeDirectory(true); });
        }

        /// <summary>
        /// Refresh passes false, so the list is reloaded and DataLoaded raised, but PlotPoints is
        /// not called and the plots keep their previous points.
        /// </summary>
        private void OnRefresh(object o)
        { ThreadPool.QueueUserWorkItem((o1) => { lock (_loadLocker) ChangeDirectory(false); }); }

        private void OnSaveScatterPlot(object o)
        {
            /* Save Picture */
            SaveFileDialog dlg = new SaveFileDialog() { Filter = LogFileViewer.Properties.Resources.ExportGraphFilter };

            // FilterIndex is 1-based: the first filter exports the series as CSV, and any later
            // one exports a picture, with the index passed to select the format.
            if(dlg != null && ((bool)dlg.ShowDialog()))
                if(dlg.FilterIndex > 1)
                    ProcessGraphStreamer.ExportToPicture(dlg.FileName, ScatterModel, dlg.FilterIndex);
                else
                    ProcessGraphStreamer.ExportScatterToCSV(dlg.FileName, ScatterModel.Series);
        }

        /// <summary>
        /// Same export flow as the scatter plot, applied to the magnitude and angle trace series.
        /// </summary>
        private void OnSaveTrendPlot(object o)
        {
            /* Save Picture */
            SaveFileDialog dlg = new SaveFileDialog() { Filter = LogFileViewer.Properties.Resources.ExportGraphFilter };

            if(dlg != null && ((bool)dlg.ShowDialog()))
                if(dlg.FilterIndex > 1)
                    ProcessGraphStreamer.ExportToPicture(dlg.FileName, TraceModel, dlg.FilterIndex);
                else
                    ProcessGraphStreamer.ExportScatterToCSV(dlg.FileName, TraceModel.Series);
        }

        /// <summary>
        /// Builds the models and commands first, then loads the default directory synchronously,
        /// because ChangeDirectory needs IsBusy, both time models, LogEntries and the plots.
        /// </summary>
        public TransferLog(Dispatcher dispatcher, DateTime start, DateTime end, string logDirectory=@"c:\optsyslg")
        {
            IsBusy = new BooleanParameterModel(false, false);          
            StartTime = new DateTimeParameterModel(start, false);
            StartTime.ValueChanged += Time_ValueChanged;
            EndTime = new DateTimeParameterModel(end, false);
            EndTime.ValueChanged += Time_ValueChanged;

            SelectedItem = null;

            SaveScatterPlot = new RelayCommand("Save Scatter", OnSaveScatterPlot);
            SaveTrendPlot = new RelayCommand("Save Trend", OnSaveTrendPlot);
            Refresh = new RelayCommand("Refresh", OnRefresh);

            // Legend sits outside the plot area at the top right, with a mostly opaque white
            // background.
            ScatterModel = new PlotModel()
            {
                LegendTitle = "Legend",
                LegendOrientation = LegendOrientation.Horizontal,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.TopRight,
                LegendBackground = OxyColor.FromAColor(200, OxyColors.White),
                LegendBorder = OxyColors.Black,
                IsLegendVisible = true,
                LegendBorderThickness = 0.0,
                PlotAreaBorderThickness = new OxyThickness(1, 0, 1, 1)
            };

            // Fixed -5 to 5 ranges for the X and Y offsets; the series created in PlotPoints bind
            // to these axes.
            ScatterModel.Axes.Add(new ExtLinearAxis()
            {
                Title = "Y",
                Position = AxisPosition.Left,
                Key = "1",
                Minimum = -5,
                Maximum = 5,
            });
            ScatterModel.Axes.Add(new ExtLinearAxis()
            {
                Title = "X",
                Position = AxisPosition.Top,
                Key = "2",
                Minimum = -5,
                Maximum = 5,
            });

            // Vertical and horizontal lines through zero mark where an entry has no offset.
            ScatterModel.Annotations.Add(new LineAnnotation()
            {
                Text = "No offset",
                X = 0,
                Type = LineAnnotationType.Vertical
            });
            ScatterModel.Annotations.Add(new LineAnnotation()
            {
                Text = "No offset",
                Y = 0,
                Type = LineAnnotationType.Horizontal
            });

            TraceModel = new PlotModel()
            {
                LegendTitle = "Legend",
                LegendOrientation = LegendOrientation.Horizontal,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.TopRight,
                LegendBackground = OxyColor.FromAColor(200, OxyColors.White),
                LegendBorder = OxyColors.Black,
                IsLegendVisible = true,
                LegendBorderThickness = 0.0,
                PlotAreaBorderThickness = new OxyThickness(1, 0, 1, 1)
            };

            // Axis keys link series to axes: magnitude uses "1", angle uses "3", and both share
            // the time axis "2".
            TraceModel.Axes.Add(new ExtLinearAxis()
            {
                Title = "Magnitude",
                Position = AxisPosition.Left,
                Key = "1",
            });

            TraceModel.Axes.Add(new ExtLinearAxis()
            {
                Title = "Angle",
                Position = AxisPosition.Right,
                Key = "3",
            });

            TraceModel.Axes.Add(new DateTimeAxis()
            {
                Title = "Time",
                Position = AxisPosition.Bottom,
                Key = "2",
                StringFormat = "yyyy-MM-dd\nHH:mm:ss",
            });


            // PlotPoints finds the magnitude series at index 0 and the angle series at index 1, so
            // this order must be kept.
            TraceModel.Series.Add(new ExtScatterSeries()
            {
                Title = "Magnitude",
                MarkerSize = 3,
                Tag = this,
                YAxisKey = "1",
                XAxisKey = "2"
            });

            ((ExtScatterSeries)TraceModel.Series[0]).MouseDown += series_MouseDown;

            TraceModel.Series.Add(new ExtScatterSeries()
            {
                Title = "Angle",
                MarkerSize = 3,               
                Tag = this,
                YAxisKey = "3",
                XAxisKey = "2"
            });

            ((ExtScatterSeries)TraceModel.Series[1]).MouseDown += series_MouseDown;

            // Must exist before the ChangeDirectory call below, which clears and fills it.
            LogEntries = new ObservableBindingList<TransferLogEntry>(dispatcher, false);
            // This first load runs on the constructing thread without taking _loadLocker.
            ChangeDirectory(true, logDirectory);
        }

        /// <summary>
        /// Rebuilds both charts from the entries: one scatter series per distinct Source, plus
        /// magnitude and angle points against each entry's start time.
        /// </summary>
        public void PlotPoints(IEnumerable<TransferLogEntry> items)
        {
            ExtScatterSeries spSeriesTraceMag = (TraceModel.Series[0] as ExtScatterSeries);
            ExtScatterSeries spSeriesTraceAng = (TraceModel.Series[1] as ExtScatterSeries);

            // Returns without plotting if either trace series is not an ExtScatterSeries.
            if(spSeriesTraceMag == null || spSeriesTraceAng == null) return;

            // Unhooks the old series before they are cleared so they are not kept alive by this
            // handler.
            foreach(Series s in ScatterModel.Series)
                s.MouseDown -= series_MouseDown;

            /* Clear existing data */
            ScatterModel.Series.Clear();
            spSeriesTraceMag.Points.Clear();
            spSeriesTraceAng.Points.Clear();

            Dictionary<string, ExtScatterSeries> series = new Dictionary<string, ExtScatterSeries>();
            ExtScatterSeries spSeries;
            double time;

            foreach(TransferLogEntry logEntry in items)
            {
                spSeries = null;
                // The first entry of each Source creates its series and hooks its double-click;
                // later entries with that Source reuse it.
                if(!series.TryGetValue(logEntry.Source, out spSeries))
                {
                    spSeries = new ExtScatterSeries()
                    {
                        Title = logEntry.Source,
                        MarkerSize = 3,
                    };

                    series[logEntry.Source] = spSeries;
                    ScatterModel.Series.Add(spSeries);
                    spSeries.MouseDown += series_MouseDown;
                }

                // Each point's tag is its log entry, which series_MouseDown reads back to set
                // SelectedItem.
                spSeries.Points.Add(new ScatterPoint(logEntry.XOffset, logEntry.YOffset, Double.NaN, Double.NaN, logEntry));
                // Converts the start time into the numeric scale the DateTimeAxis plots against.
                time = DateTimeAxis.ToDouble(logEntry.StartTime);
                spSeriesTraceMag.Points.Add(new ScatterPoint(time, logEntry.EccentricityMagnitude, Double.NaN, Double.NaN, logEntry));
                spSeriesTraceAng.Points.Add(new ScatterPoint(time, logEntry.EccentricityAngle, Double.NaN, Double.NaN, logEntry));
            }

            // Resetting the axes drops any zoom or pan before the plot is redrawn with the new
            // data.
            ScatterModel.ResetAllAxes();
            ScatterModel.InvalidatePlot(true);

            TraceModel.ResetAllAxes();
            TraceModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Selects the entry behind a point on a left-button double-click; single clicks and other
        /// buttons are ignored.
        /// </summary>
        private void series_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if(e.ChangedButton != OxyMouseButton.Left) return;

            switch(e.ClickCount)
            {
                case 2:
                
                    ScatterPoint highLightPoint = e.HitTestResult.Item as ScatterPoint;
                    // The hit may not be a ScatterPoint, in which case nothing is selected.
                    if(highLightPoint == null) return;

                    /* This tag is the original data row (so far) */
                    TransferLogEntry entry = highLightPoint.Tag as TransferLogEntry;
                    if(entry != null)
                        SelectedItem = entry;
                break;
            }
        }

        /// <summary>
        /// Reloads LogEntries from the CSV loader for the current time range, keeping only aligner
        /// entries, and sets IsBusy to true at the start and false at the end.
        /// </summary>
        public void ChangeDirectory(bool resetFilters, string logDirectory=null)
        {
            ObjectExtensions.Invoke(this, new Action(() => IsBusy.Value = true));

            // A null or empty argument keeps the previously used directory.
            if(!String.IsNullOrEmpty(logDirectory))
                _lastDirectory = logDirectory;

            // Reads from a fixed directory and from the remembered one.
            TransferLogCSVLoader csvLoader = new TransferLogCSVLoader(new string[] { @"c:\oxford", _lastDirectory });
            // The list is cleared before notifications are suppressed, so an empty range still
            // empties bound views; the refill then gives one refresh rather than one per entry.
            LogEntries.Clear();
            LogEntries.SuppressNotification = true;

            foreach(TransferLogEntry entry in csvLoader.Load(StartTime.Value, EndTime.Value))
            {
                // Entries that are null or have AlignerUsed false are skipped and never reach the
                // list or the plots.
                if(entry == null) continue;
                if(!entry.AlignerUsed) continue;
                LogEntries.Add(entry, false);
            }

            LogEntries.RestartNotification(false);

            if(resetFilters)
                PlotPoints(LogEntries);

            // The event carries resetFilters so listeners can tell whether the plots were rebuilt.
            if(DataLoaded != null)
                DataLoaded(this, new TransferLogLoadedEventArgs(resetFilters));

            ObjectExtensions.Invoke(this, new Action(() => IsBusy.Value = false));
        }

        /// <summary>
        /// Asks the loader about the same two directories without touching LogEntries.
        /// </summary>
        public Boolean AnyRecords()
        {
            TransferLogCSVLoader csvLoader = new TransferLogCSVLoader(new string[] { @"c:\oxford", _lastDirectory });
            return csvLoader.AnyRecords();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<TransferLogLoadedEventArgs> DataLoaded;
        public BooleanParameterModel IsBusy { get; private set; }
        public ObservableBindingList<TransferLogEntry> LogEntries { get; private set; }
        public DateTimeParameterModel StartTime { get; private set; }
        public DateTimeParameterModel EndTime { get; private set; }
        public PlotModel ScatterModel { get; private set; }
        public PlotModel TraceModel { get; private set; }

        public RelayCommand SaveScatterPlot { get; private set; }
        public RelayCommand SaveTrendPlot { get; private set; }
        public RelayCommand Refresh { get; private set; }

        public TransferLogEntry SelectedItem
        {
            get { return _selectedItem; }
            // Notifies only when a different entry is assigned, so re-selecting the same entry
            // raises no event.
            set { if(_selectedItem != value) { _selectedItem = value; OnNotifyPropertyChanged("SelectedItem"); } } 
        }
    }

    /// <summary>
    /// Settings for a Savitzky-Golay filter: window size, fitted polynomial order and derivative
    /// order.
    /// </summary>
    public class SavitzkyGolayParameters
    {
        public Int32 NumberOfPoints;
        public Int32 PolynomialOrder;
        public Int32 DerivativeOrder;

        public SavitzkyGolayParameters()
        {
            // Defaults to a 7-point window with a quadratic fit; derivative order 0 gives smoothed
            // values rather than a slope.
            NumberOfPoints = 7;
            PolynomialOrder = 2;
            DerivativeOrder = 0;
        }
    }

    /// <summary>
    /// ICommand that forwards to the given delegates; the two-argument form is always executable.
    /// </summary>
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private Action<object> _execute;
        private Predicate<object> _canExecute;

        public string Name { get; private set; }

        public RelayCommand(string name, Action<object> execute) : this(name, execute, DefaultCanExecute) { }
        public RelayCommand(string name, Action<object> execute, Predicate<object> canExecute)
        {
            Name = name;
            // Both delegates are required; null throws ArgumentNullException.
            if(execute == null) throw new ArgumentNullException("execute");
            if(canExecute == null) throw new ArgumentNullException("canExecute");
            _execute = execute;
            _canExecute = canExecute;
        }

        private event EventHandler CanExecuteChangedInternal;

        #region ICommand Members

        /// <summary>
        /// Handlers join both CommandManager.RequerySuggested and a private event, so WPF requery
        /// passes and OnCanExecuteChanged both reach them.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                System.Windows.Input.CommandManager.RequerySuggested += value;
                
                this.CanExecuteChangedInternal += value;
            }

            remove
            {
                System.Windows.Input.CommandManager.RequerySuggested -= value;
                
                this.CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Returns false if the predicate is null.
        /// </summary>
        public bool CanExecute(object parameter)
        { return _canExecute != null && _canExecute(parameter); }

        public void Execute(object parameter)
        { _execute(parameter); }

        /// <summary>
        /// Raises only the private event, so this command's subscribers re-query CanExecute at once
        /// without a global requery.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            EventHandler handler = this.CanExecuteChangedInternal;
            if(handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// After this call the command reports false from CanExecute and Execute does nothing.
        /// </summary>
        public void Destroy()
        {
            _canExecute = _ => false;
            _execute = _ => { return; };
        }

        private static bool DefaultCanExecute(object parameter)
        { return true; }

        #endregion
    }

    /// <summary>
    /// Holds a file path and a date parsed from characters of its file name.
    /// </summary>
    public class FileEntry
    {
        public FileEntry(string item)
        {
            Filename = item;

            string name = System.IO.Path.GetFileName(item);
            // Date stays DateTime.MinValue when the name is empty, has fewer than seven characters,
            // or its month and day digits do not parse.
            Date = new DateTime();
            if(String.IsNullOrEmpty(name))
                return;

            if(name.Length > 6)
            {
                // Characters from index 3 onward hold the month and day as two digits each.
                String sMonthDay = name.Substring(3);

                Int32 day,
                    year = ((((int)name[2]) - 65) + 1997);
                if(Char.IsLower(name[2]))
                    year = ((((int)name[2]) - 97) + 2023);

                Int32 month;

                // For a name such as "abC0415.csv" this parses month 04 and day 15, giving 15
                // April 1999.
                if(Int32.TryParse(sMonthDay.Substring(0, 2), out month) && Int32.TryParse(sMonthDay.Substring(2, 2), out day))
                    Date = new DateTime(year, month, day);
            }
        }

        public String Filename { get; private set; }
        public DateTime Date { get; private set; }
    }
}

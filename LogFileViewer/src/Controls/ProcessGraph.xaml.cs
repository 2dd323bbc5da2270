using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LogFileViewer.Models;
using Microsoft.Win32;
using DRADANIX.ParameterModels.Models;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// One of the four graphs. It plots the parameters its run asks graph GraphNumber to show, on
    /// the left and right value axes against the time of day in seconds (Axes[2]), and redraws
    /// them whenever the run's data changes.
    /// </summary>
    public partial class ProcessGraph : UserControl
    {
        public static readonly DependencyProperty LogProperty
            = DependencyProperty.Register("Log", typeof(ProcessRun), typeof(ProcessGraph),
            new FrameworkPropertyMetadata(null, OnLogPropertyChanged));

        public ProcessRun Log
        {
            get { return (ProcessRun)GetValue(LogProperty); }
            set { SetValue(LogProperty, value); }
        }

        /// <summary>
        /// 1 to 4; only plot requests for this graph are handled.
        /// </summary>
        public int GraphNumber { get; set; }

        public BooleanParameterModel HasPlots { get; private set; }

        /// <summary>
        /// How tolerances are drawn with each new plot whose request gives no tolerance mode;
        /// chosen on the process view.
        /// </summary>
        public static GraphToleranceEnum ToleranceLogType { get; set; }

        public event EventHandler<PageRequestEventArgs> OnDisplayRequested;

        public ProcessGraph()
        {
            HasPlots = new BooleanParameterModel(false);
            InitializeComponent();

            // The axis order is fixed: the main window and the CSV export index Axes[0] to Axes[2].
            var model = new PlotModel();
            model.Axes.Add(new ExtLinearAxis { Position = AxisPosition.Left, Key = "Left" });
            model.Axes.Add(new ExtLinearAxis { Position = AxisPosition.Right, Key = "Right" });
            model.Axes.Add(new ExtLinearAxis { Position = AxisPosition.Bottom, Key = "Time", LabelFormatter = s => TimeSpan.FromSeconds(s).ToString(@"hh\:mm\:ss") });
            Plotter.Model = model;
        }

        private static void OnLogPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var graph = sender as ProcessGraph;
            if (graph == null) return;

            var old = e.OldValue as ProcessRun;
            if (old != null)
            {
                old.PlotRequested -= graph.PlotRequested;
                old.ParameterRemoved -= graph.ParameterRemoved;
                old.DataLoadStarted -= graph.DataLoadStarted;
                old.DataLoaded -= graph.DataLoaded;
                old.AfterDataUpdate -= graph.DataChanged;
            }

            var run = e.NewValue as ProcessRun;
            if (run != null)
            {
                run.PlotRequested += graph.PlotRequested;
                run.ParameterRemoved += graph.ParameterRemoved;
                run.DataLoadStarted += graph.DataLoadStarted;
                run.DataLoaded += graph.DataLoaded;
                run.AfterDataUpdate += graph.DataChanged;
            }
        }

        #region Plotting

        /// <summary>
        /// The run raises its events on the loading thread, so the work is moved to the UI thread.
        /// The loading thread waits for it, so the plot reads the data of the load that asked.
        /// </summary>
        private void PlotRequested(object sender, PlotRequest request)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var parameter = Log.Parameters.GetParameter(request.Parameter);
                if (parameter == null) return;
                foreach (var selection in request.Selections().Where(s => s.Graph == GraphNumber))
                    Plot(parameter, selection);
                Redraw();
            }));
        }

        /// <summary>
        /// Traces that no load has refilled still hold an earlier load's parameter of the name.
        /// </summary>
        private void ParameterRemoved(object sender, ProcessParameterSelectedForRemovalEventArgs e)
        {
            if (e.Graph != GraphNumber) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var parameter in Plotted().Where(p => p.Field.Name == e.Parameter.Field.Name))
                    Remove(parameter);
                Redraw();
            }));
        }

        /// <summary>
        /// Before a load that updates the graphs, the destination graph takes copies of the
        /// source graph's traces, so the previous run stays in view.
        /// </summary>
        private void DataLoadStarted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var run = Log;
                if (run.MultiRun || !run.CopyGraphOnLoad.Value || run.CopyDestinationGraph.Value != GraphNumber || !Updates(run)) return;
                foreach (var source in ((Panel)Parent).Children.OfType<ProcessGraph>().Where(g => g.GraphNumber == run.CopySourceGraph.Value))
                    foreach (var series in source.Plotter.Model.Series.OfType<ExtLineSeries>().ToList())
                        AddTrace(series, series.Title.Substring(0, series.Title.LastIndexOf(',')), null);
                Redraw();
            }));
        }

        /// <summary>
        /// The first run of a batch starts from its own traces. A load that updates the graphs
        /// keeps one trace tied to the run per parameter, axis and value type; the others, left by
        /// a batch's earlier runs, go. With Add graphs on load they all keep their points instead,
        /// and a new trace, named as a multi-run view names them, takes the new data.
        /// </summary>
        private void DataLoaded(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var run = Log;
                if (run.MultiRun && run.FirstRun)
                {
                    Plotter.Model.Series.Clear();
                    Plotter.Model.Annotations.Clear();
                    Redraw();
                }
                if (run.MultiRun || !Updates(run)) return;
                var add = run.AddGraphsOnLoad.Value;
                var tied = Plotter.Model.Series.OfType<LineSeries>().Where(s => PlottedParameter(s) != null).GroupBy(Shows).ToList();
                foreach (var series in tied.SelectMany(g => g.Skip(1)))
                    if (add) Tie(series, null); else Plotter.Model.Series.Remove(series);
                if (add)
                    foreach (var series in tied.Select(g => g.First()).OfType<ExtLineSeries>())
                    {
                        AddTrace(series, string.Format("{0},{1},{2}", GraphNumber, series.YAxisKey, series.Parameter.Field.Name), series.Parameter);
                        series.Parameter = null;
                    }
            }));
            DataChanged(sender, e);
        }

        /// <summary>
        /// A load of several runs keeps the traces of the runs before it, and a load that does not
        /// update the graphs keeps what they show.
        /// </summary>
        private void DataChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (Log.MultiRun || !Updates(Log)) return;
                foreach (var series in Plotter.Model.Series.OfType<LineSeries>())
                    Fill(series);
                foreach (var parameter in Plotter.Model.Annotations.Select(a => a.Tag as ProcessParameter).Where(p => p != null).Distinct().ToList())
                {
                    Remove(parameter);
                    Annotate(Current(parameter));
                }
                Redraw();
            }));
        }

        /// <summary>
        /// A text parameter is shown as a vertical line at each change of its text. A numeric one
        /// gets a series per value the mode asks for, on the right axis for a right-axis selection,
        /// and the tolerance lines or band around its set value, as the selection asks or else as
        /// chosen on the process view.
        /// </summary>
        private void Plot(ProcessParameter parameter, PlotRequest.GraphSelection selection)
        {
            Remove(parameter);
            if (parameter.TextField)
            {
                Annotate(parameter);
                return;
            }

            var tolerances = selection.TolMode != GraphToleranceEnum.NoTolerances ? selection.TolMode : ToleranceLogType;
            var axis = selection.Axis ? "Right" : "Left";
            var types = new List<string>();
            switch (selection.Mode)
            {
                case GraphModeEnum.OnlyMV: types.Add("MV"); break;
                case GraphModeEnum.MVAndSV: types.Add("MV"); types.Add("SV"); break;
                case GraphModeEnum.DiffSVMV: types.Add("Diff"); break;
                case GraphModeEnum.Derivative: types.Add("Derivative"); break;
            }
            if (tolerances == GraphToleranceEnum.ToleranceLines)
            {
                types.Add("Upper");
                types.Add("Lower");
            }

            // Titles read "graph,axis,name,type", the form ProcessGraphStreamer.Load splits.
            var title = string.Format("{0},{1},{2}", GraphNumber, axis, parameter.Field.Name);
            foreach (var type in types)
            {
                var series = ProcessGraphStreamer.CreateNewSeries(title, type, Plotter.Model.Series, type == "Upper" || type == "Lower", true, 3, selection.DerivativeWindow);
                series.Parameter = parameter;
                series.YAxisKey = axis;
                if (series.IsTolerance) series.LineStyle = LineStyle.Dash;
                Plotter.Model.Series.Add(series);
                Fill(series);
            }
            if (tolerances == GraphToleranceEnum.ToleranceBand)
            {
                var band = new AreaSeries { Title = title + ",Band", YAxisKey = axis, Tag = parameter };
                Plotter.Model.Series.Add(band);
                Fill(band);
            }
        }

        private void Annotate(ProcessParameter parameter)
        {
            string last = null;
            foreach (var point in Values(parameter))
            {
                if (point.Item3 == last) continue;
                last = point.Item3;
                Plotter.Model.Annotations.Add(new LineAnnotation { Type = LineAnnotationType.Vertical, X = point.Item1, Text = last, Tag = parameter });
            }
        }

        private void Remove(ProcessParameter parameter)
        {
            foreach (var series in Plotter.Model.Series.Where(s => PlottedParameter(s) == parameter).ToList())
                Plotter.Model.Series.Remove(series);
            foreach (var annotation in Plotter.Model.Annotations.Where(a => a.Tag == parameter).ToList())
                Plotter.Model.Annotations.Remove(annotation);
        }

        private static ProcessParameter PlottedParameter(Series series)
        {
            var line = series as ExtLineSeries;
            return line != null ? line.Parameter : series.Tag as ProcessParameter;
        }

        /// <summary>
        /// A series without a parameter keeps its points.
        /// </summary>
        private static void Tie(Series series, ProcessParameter parameter)
        {
            var line = series as ExtLineSeries;
            if (line != null) line.Parameter = parameter; else series.Tag = parameter;
        }

        /// <summary>
        /// What a series tied to the run shows: its parameter, axis and value type.
        /// </summary>
        private static string Shows(LineSeries series)
        {
            return string.Join(",", PlottedParameter(series).Field.Name, series.YAxisKey, series.Title.Substring(series.Title.LastIndexOf(',') + 1));
        }

        /// <summary>
        /// The parameters plotted on this graph, as series or annotations.
        /// </summary>
        private List<ProcessParameter> Plotted()
        {
            return Plotter.Model.Series.Select(PlottedParameter)
                .Concat(Plotter.Model.Annotations.Select(a => a.Tag as ProcessParameter))
                .Where(p => p != null).Distinct().ToList();
        }

        /// <summary>
        /// A trace of the same values, axis and style, with the points the given one has now; with
        /// a parameter it follows the run, without one it keeps them.
        /// </summary>
        private void AddTrace(ExtLineSeries series, string title, ProcessParameter parameter)
        {
            var trace = ProcessGraphStreamer.CreateNewSeries(title, series.Title.Substring(series.Title.LastIndexOf(',') + 1), Plotter.Model.Series, series.IsTolerance, true, 3, series.DerivativeWindow);
            trace.Parameter = parameter;
            trace.YAxisKey = series.YAxisKey;
            trace.LineStyle = series.LineStyle;
            trace.Points.AddRange(series.Points);
            Plotter.Model.Series.Add(trace);
        }

        /// <summary>
        /// Whether a load that is not multi-run refills or adds to the graphs.
        /// </summary>
        private static bool Updates(ProcessRun run)
        {
            return run.UpdateGraphsOnLoad.Value || run.AddGraphsOnLoad.Value;
        }

        /// <summary>
        /// Recomputes a series' points from the run. The type after the title's last comma says
        /// which values it shows. Loaded traces have no parameter and keep their stored points.
        /// </summary>
        private void Fill(LineSeries series)
        {
            var parameter = PlottedParameter(series);
            if (parameter == null || Log == null) return;

            var line = series as ExtLineSeries;
            parameter = Current(parameter);
            Tie(series, parameter);
            var type = series.Title.Substring(series.Title.LastIndexOf(',') + 1);
            var points = Values(parameter).Where(v => !double.IsNaN(v.Item2)).ToList();
            float upper = parameter.Tolerance.UpperBand.Value, lower = parameter.Tolerance.LowerBand.Value;

            series.Points.Clear();
            if (type == "Band") ((AreaSeries)series).Points2.Clear();
            for (var k = 0; k < points.Count; k++)
            {
                double x = points[k].Item1, mv = points[k].Item2, sv = points[k].Item4;
                switch (type)
                {
                    case "MV": series.Points.Add(new DataPoint(x, mv)); break;
                    case "SV": series.Points.Add(new DataPoint(x, sv)); break;
                    case "Diff": series.Points.Add(new DataPoint(x, sv - mv)); break;
                    case "Upper": series.Points.Add(new DataPoint(x, sv + upper)); break;
                    case "Lower": series.Points.Add(new DataPoint(x, sv - lower)); break;
                    case "Band":
                        series.Points.Add(new DataPoint(x, sv + upper));
                        ((AreaSeries)series).Points2.Add(new DataPoint(x, sv - lower));
                        break;
                    case "Derivative":
                        // The slope of a straight-line fit over the window either side of the point.
                        var window = Math.Max(1, line.DerivativeWindow);
                        var trend = new TrendCalculator();
                        for (var j = Math.Max(0, k - window); j <= Math.Min(points.Count - 1, k + window); j++)
                            trend.AddData(points[j].Item1, points[j].Item2);
                        if (!double.IsNaN(trend.Slope)) series.Points.Add(new DataPoint(x, trend.Slope));
                        break;
                }
            }
        }

        /// <summary>
        /// Each load makes new parameters, so a plot follows the parameter of the same name.
        /// </summary>
        private ProcessParameter Current(ProcessParameter parameter)
        {
            return Log.Parameters.GetParameter(parameter.Field.Name) ?? parameter;
        }

        /// <summary>
        /// One entry per measured row: time of day in seconds, measured value (NaN if it is not a
        /// number), its text, and the set value of the last set-value row before it (0 before any).
        /// </summary>
        private IEnumerable<Tuple<double, double, string, double>> Values(ProcessParameter parameter)
        {
            var run = Log;
            var index = run.Parameters.IndexOf(parameter);
            if (run.Rows.Count == 0 || index < 0) yield break;

            var origin = run.Rows[0].Time.Date;
            double setValue = 0;
            foreach (var row in run.Rows.ToList())
            {
                if (row.Values.Count <= index) continue;
                var text = Convert.ToString(row.Values[index], CultureInfo.InvariantCulture);
                double value;
                if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) value = double.NaN;
                if (row.Type == Properties.Resources.SetValueName)
                    setValue = double.IsNaN(value) ? 0 : value;
                else
                    yield return Tuple.Create((row.Time - origin).TotalSeconds, value, text, setValue);
            }
        }

        private void Redraw()
        {
            HasPlots.Value = Plotter.Model.Series.Count > 0 || Plotter.Model.Annotations.Count > 0;
            Plotter.InvalidatePlot(true);
        }

        /// <summary>
        /// Takes every plotted parameter off this graph through the run, so their selections are
        /// cleared too, then drops what remains, such as loaded traces.
        /// </summary>
        public void ClearPlots()
        {
            if (Log != null)
            {
                foreach (var parameter in Plotted())
                    Log.RemoveGraphParameter(GraphNumber, Current(parameter));
            }
            Plotter.Model.Series.Clear();
            Plotter.Model.Annotations.Clear();
            Redraw();
        }

        #endregion

        #region Export and traces

        public BitmapSource GetImage(int exportFilterType, int graphCount)
        {
            return ProcessGraphStreamer.ExportToBitmap(Plotter.Model, exportFilterType, graphCount);
        }

        private void SaveTraces_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = Properties.Resources.TraceFilter };
            if (dialog.ShowDialog() == true)
                ProcessGraphStreamer.Save(dialog.FileName, true, Log, Plotter.Model.Series, Plotter.Model.Annotations);
        }

        /// <summary>
        /// Loaded traces are drawn from their stored points and are not tied to the run.
        /// </summary>
        private void LoadTraces_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = Properties.Resources.TraceFilter };
            if (dialog.ShowDialog() != true) return;
            ProcessGraphStreamer.Load(string.Format("{0}", GraphNumber), dialog.FileName, true, Log, Plotter.Model.Series,
                new ObservableCollection<Series>(), Plotter.Model.Annotations, null, null, true, 3);
            Redraw();
        }

        /// <summary>
        /// The first filter writes the series as CSV; the later ones pick the picture format.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = Properties.Resources.ExportGraphFilter };
            if (dialog.ShowDialog() != true) return;
            if (dialog.FilterIndex > 1)
                ProcessGraphStreamer.ExportToPicture(dialog.FileName, Plotter.Model, dialog.FilterIndex);
            else
                ProcessGraphStreamer.ExportToCSV(dialog.FileName, Plotter.Model.Series);
        }

        private void Axis_Click(object sender, RoutedEventArgs e)
        {
            var index = Convert.ToInt32(((Button)sender).Tag);
            var editor = new OxyplotAxisEditor { Owner = Window.GetWindow(this) };
            editor.Update(Plotter.Model.Axes[index], index == 2);
            editor.Show();
        }

        private void Data_Click(object sender, RoutedEventArgs e)
        {
            if (OnDisplayRequested != null)
                OnDisplayRequested(this, new PageRequestEventArgs(PageRequestEventArgs.PageRequest.DataPage, null));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Statistics of one step over its runs. Select makes or finds the analysis task of a step;
    /// the analysis loads every matching step of the chamber that the index database holds, keeps
    /// the min, max, mean and standard deviation of each parameter for each run and raises the
    /// task's alarm, and stores all of it in the index database.
    /// </summary>
    public class StatisticalAnalyser : INotifyPropertyChanged
    {
        private readonly Dispatcher _dispatcher;
        private readonly object _locker = new object();
        private string _logDirectory;
        private string _toolName;
        private Dictionary<string, StatisticalAnalysisParameter> _results = new Dictionary<string, StatisticalAnalysisParameter>();
        private string _selectedParameter;
        private bool _busy;

        public event EventHandler<RecipeLoadRequest> OnRecipeRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        public StatisticalAnalyser(Dispatcher dispatcher, string logDirectory)
        {
            _dispatcher = dispatcher;
            _logDirectory = logDirectory;
        }

        #region Properties

        /// <summary>
        /// The task shown; its settings are edited in place and used by the next Analyse.
        /// </summary>
        public AnalysisTask Task { get; private set; }

        public List<string> Parameters
        {
            get { return _results.Keys.OrderBy(k => k).ToList(); }
        }

        /// <summary>
        /// Selecting a parameter shows its statistics for every run and plots their trend.
        /// </summary>
        public string SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                _selectedParameter = value;
                StatisticalAnalysisParameter instances;
                Instances = value != null && _results.TryGetValue(value, out instances) ? instances : null;
                TrendModel = Instances == null ? null : CreateTrend(value, Instances);
                NotifyPropertyChanged("SelectedParameter");
                NotifyPropertyChanged("Instances");
                NotifyPropertyChanged("TrendModel");
            }
        }

        public StatisticalAnalysisParameter Instances { get; private set; }

        public PlotModel TrendModel { get; private set; }

        public List<string> Alarms { get; private set; }

        public bool Busy
        {
            get { return _busy; }
            private set
            {
                _busy = value;
                NotifyPropertyChanged("Busy");
            }
        }

        #endregion

        #region Public methods

        public void ChangeDirectory(string directory, string toolName)
        {
            _logDirectory = directory;
            _toolName = toolName;
            Show(null);
        }

        /// <summary>
        /// A new task matches the recipe and the step name; the MD5 of the step's settings
        /// identifies it but is only matched once MatchMD5 is set.
        /// </summary>
        public void Select(ProcessStepDataEntry step)
        {
            if (step == null || step.Parent == null)
                return;
            string directory = _logDirectory;
            int chamber = step.Chamber;
            string recipe = step.Parent.Text;
            string name = step.Text;
            string md5 = step.MD5;
            Start(db =>
            {
                AnalysisTask task = WithInstances(db).Where(t => t.Config == directory && t.Chamber == chamber && t.Recipe == recipe && t.Step == name && t.MD5 == md5).FirstOrDefault();
                if (task == null)
                {
                    task = db.AnalysisTasks.Add(new AnalysisTask { Config = directory, Chamber = chamber, Recipe = recipe, MatchRecipe = true, Step = name, MatchStepName = true, MD5 = md5 });
                    db.SaveChanges();
                }
                return task;
            });
        }

        /// <summary>
        /// Analyses the shown task again with its edited settings.
        /// </summary>
        public void Analyse()
        {
            AnalysisTask settings = Task;
            if (settings == null)
                return;
            Start(db =>
            {
                AnalysisTask task = WithInstances(db).Where(t => t.ID == settings.ID).First();
                db.Entry(task).CurrentValues.SetValues(settings);
                return task;
            });
        }

        public void Export(string filename)
        {
            ProcessGraphStreamer.ExportToCSV(filename, _results);
        }

        public void Open(StatisticalAnalysisInstance instance)
        {
            if (instance != null && Task != null && OnRecipeRequested != null)
                OnRecipeRequested(this, new RecipeLoadRequest(instance.StartTime, Task.Chamber, instance.Recipe, instance.Step));
        }

        #endregion

        #region Analysis

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged.NotifyPropertyChanged(this, name);
        }

        /// <summary>
        /// Entities are plain objects, so the task stays readable once its context is gone. The
        /// SQLite provider cannot join a second included collection (APPLY), so Start loads the
        /// alarms apart.
        /// </summary>
        private static IQueryable<AnalysisTask> WithInstances(ProcessLogIndexerDatabaseAccess db)
        {
            db.Configuration.ProxyCreationEnabled = false;
            return db.AnalysisTasks.Include("Instances.Results.Parameter");
        }

        /// <summary>
        /// Analyses run one at a time on a pool thread.
        /// </summary>
        private void Start(Func<ProcessLogIndexerDatabaseAccess, AnalysisTask> findTask)
        {
            string directory = _logDirectory;
            ThreadPool.QueueUserWorkItem(o =>
            {
                lock (_locker)
                {
                    Busy = true;
                    try
                    {
                        using (var db = new ProcessLogIndexerDatabaseAccess())
                        {
                            AnalysisTask task = findTask(db);
                            db.InstanceAlarms.Where(a => a.Instance.TaskID == task.ID).Load();
                            Analyse(db, task, directory);
                            db.SaveChanges();
                            Show(task);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                    }
                    finally
                    {
                        Busy = false;
                    }
                }
            });
        }

        /// <summary>
        /// Runs are identified by their step's start time, so a run analysed before keeps its
        /// instance and has its results replaced; instances that no longer match are removed.
        /// </summary>
        private void Analyse(ProcessLogIndexerDatabaseAccess db, AnalysisTask task, string directory)
        {
            ProcessLogSystem system = db.Systems.Where(s => s.Directory == directory).FirstOrDefault();
            if (system == null)
                return;

            int systemKey = system.Key, chamber = task.Chamber, processStep = (int)ProcessLogEntry.LogEntryType.ProcessStep;
            string recipe = task.Recipe, step = task.Step, md5 = task.MD5;
            var matches = from s in db.Steps.AsNoTracking()
                          join r in db.Recipes.AsNoTracking() on s.Parent equals r.Key
                          where r.SystemID == systemKey && r.Chamber == chamber && s.EntryType == processStep
                          select new { Step = s, Recipe = r };
            if (task.MatchRecipe)
                matches = matches.Where(m => m.Recipe.Text == recipe);
            // A task without a MatchStepName setting matches the step name too.
            if (task.MatchStepName != false)
                matches = matches.Where(m => m.Step.Text == step);
            if (task.MatchMD5)
                matches = matches.Where(m => m.Step.MD5 == md5);

            List<AnalysisParameter> parameters = db.AnalysisParameters.ToList();
            var analysed = new HashSet<AnalysisInstance>();
            foreach (var match in matches.OrderBy(m => m.Step.LogTime).ToList())
            {
                AnalysisInstance instance = task.GetOrCreateInstance(match.Step.LogTime, match.Recipe.Text, match.Step.Text, match.Recipe.Batch, match.Recipe.LotID, match.Recipe.Source, match.Step.ActualLength, false, match.Step.MD5, null);
                analysed.Add(instance);
                try
                {
                    AnalyseRun(db, task, instance, match.Recipe, match.Step, parameters, _toolName ?? system.SystemName);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
            }

            foreach (AnalysisInstance instance in task.Instances.Where(i => !analysed.Contains(i)).ToList())
            {
                db.InstanceAlarms.RemoveRange(instance.Alarms.ToList());
                db.AnalysisResults.RemoveRange(instance.Results.ToList());
                db.AnalysisInstances.Remove(instance);
            }
        }

        /// <summary>
        /// The step is rebuilt from the index as ProcessLogs rebuilds a cached day, and loaded
        /// through a ProcessRun. The statistics leave out the first SkipFirst seconds of the step.
        /// The alarm follows ParameterConditionType: 0 when the parameter goes above GoesAbove,
        /// with the time into the step; 2 the same with the time into the recipe; 1 when the
        /// parameter comes (goes above zero) after, or with AfterParameter unset before, GoesAbove
        /// seconds into the step.
        /// </summary>
        private void AnalyseRun(ProcessLogIndexerDatabaseAccess db, AnalysisTask task, AnalysisInstance instance, ProcessLogRecipe rec, ProcessLogStep stepRecord, List<AnalysisParameter> parameters, string toolName)
        {
            int configurationKey = rec.Configuration, recipeKey = rec.Key;
            ProcessLogConfiguration configuration = db.Configurations.Where(c => c.Key == configurationKey).FirstOrDefault();
            var fields = configuration == null ? null : new ProcessLogFields(0, configuration.Configuration, configuration.Position, true);
            ProcessLogEntry recipe = ProcessLogEntry.CreateRecipe(rec, fields, ProcessLogEntry.CreateDay(rec.LogTime.Date, 0, rec.Filename));
            ProcessStepDataEntry step = null;
            // Suppressed, the steps are only buffered and need no dispatcher.
            recipe.SuppressNotification();
            foreach (ProcessLogStep s in db.Steps.AsNoTracking().Where(y => y.Parent == recipeKey).ToList())
            {
                ProcessStepDataEntry entry = ProcessStepDataEntry.CreateStep(s, fields, recipe);
                recipe.Steps.Add(entry, false);
                if (s.Key == stepRecord.Key)
                    step = entry;
            }

            var run = new ProcessRun(_dispatcher, toolName);
            run.Load(recipe, step, false, false, false, null);

            // The step time holds the seconds into the step of each sample of every parameter.
            ProcessParameter stepTime = run.StepTime;
            ProcessParameter alarmParameter = string.IsNullOrEmpty(task.Parameter) ? null : run.Parameters.GetParameter(task.Parameter);
            double recipeOffset = (step.LogTime - recipe.LogTime).TotalSeconds;
            double threshold = task.ParameterConditionType == 1 ? 0 : task.GoesAbove;
            double? crossed = null;
            foreach (ProcessParameter p in run.Parameters)
            {
                if (p == stepTime)
                    continue;
                var statistics = new StatisticsCalculator();
                double value, seconds;
                for (int k = 0; k < p.Values.Count; ++k)
                {
                    if (!TryParse(p.Values[k], out value))
                        continue;
                    if (stepTime == null || k >= stepTime.Values.Count || !TryParse(stepTime.Values[k], out seconds))
                        seconds = 0;
                    if (seconds >= task.SkipFirst)
                        statistics.AddData(value);
                    if (p == alarmParameter && crossed == null && value > threshold)
                        crossed = task.ParameterConditionType == 2 ? seconds + recipeOffset : seconds;
                }
                if (statistics.Count == 0)
                    continue;

                string name = p.Field.Name;
                AnalysisParameter parameter = parameters.FirstOrDefault(x => x.Name == name);
                if (parameter == null)
                {
                    parameter = db.AnalysisParameters.Add(new AnalysisParameter { Name = name });
                    parameters.Add(parameter);
                }
                instance.GetOrCreateResult(parameter, statistics.Min, statistics.Max, statistics.Mean, statistics.StandardDeviation);
            }

            db.InstanceAlarms.RemoveRange(instance.Alarms.ToList());
            if (crossed != null)
            {
                if (task.ParameterConditionType != 1)
                    instance.CreateAlarm(string.Format("{0} went above {1} {2:0.#} s into the {3}", task.Parameter, task.GoesAbove, crossed, task.ParameterConditionType == 2 ? "recipe" : "step"));
                else if (task.AfterParameter ? crossed > task.GoesAbove : crossed < task.GoesAbove)
                    instance.CreateAlarm(string.Format("{0} came {1:0.#} s into the step, {2} {3} s", task.Parameter, crossed, task.AfterParameter ? "after" : "before", task.GoesAbove));
            }
        }

        private static bool TryParse(object text, out double value)
        {
            return double.TryParse(Convert.ToString(text, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Lists each parameter's statistics run by run, and the alarms, of the task.
        /// </summary>
        private void Show(AnalysisTask task)
        {
            var results = new Dictionary<string, StatisticalAnalysisParameter>();
            var alarms = new List<string>();
            if (task != null)
            {
                // Every parameter gets an entry for every run, so the lists line up run by run; a
                // run without the parameter's values has no statistics in its entry.
                foreach (string name in task.Instances.SelectMany(i => i.Results).Select(r => r.Parameter.Name).Distinct())
                    results[name] = new StatisticalAnalysisParameter();
                foreach (AnalysisInstance instance in task.Instances.OrderBy(i => i.Time))
                {
                    foreach (var list in results)
                    {
                        AnalysisResult result = instance.Results.FirstOrDefault(r => r.Parameter.Name == list.Key);
                        list.Value.Add(new StatisticalAnalysisInstance
                        {
                            StartTime = instance.Time,
                            Recipe = instance.Recipe,
                            Step = instance.Step,
                            StepLength = instance.StepLength,
                            Batch = instance.Batch,
                            Lot = instance.LotID,
                            Source = instance.Source,
                            Comment = instance.Comment,
                            Min = result?.Min,
                            Max = result?.Max,
                            Mean = result?.Average,
                            StdDev = result?.StandardDeviation
                        });
                    }
                    alarms.AddRange(instance.Alarms.Select(a => string.Format("{0}: {1}", instance.Time, a.Description)));
                }
            }

            _results = results;
            Alarms = alarms;
            Task = task;
            NotifyPropertyChanged("Task");
            NotifyPropertyChanged("Parameters");
            NotifyPropertyChanged("Alarms");
            SelectedParameter = _selectedParameter != null && results.ContainsKey(_selectedParameter) ? _selectedParameter : Parameters.FirstOrDefault();
        }

        /// <summary>
        /// The mean of each run against its time, with the least-squares line through them.
        /// </summary>
        private static PlotModel CreateTrend(string name, StatisticalAnalysisParameter instances)
        {
            var model = new PlotModel { Title = name };
            model.Axes.Add(new DateTimeAxis { Position = AxisPosition.Bottom });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            var means = new LineSeries { Title = "Mean", MarkerType = MarkerType.Circle };
            var trend = new TrendCalculator();
            foreach (StatisticalAnalysisInstance instance in instances.Where(i => i.Mean != null))
            {
                double x = DateTimeAxis.ToDouble(instance.StartTime);
                means.Points.Add(new DataPoint(x, instance.Mean.Value));
                trend.AddData(x, instance.Mean.Value);
            }
            model.Series.Add(means);
            // One run, or runs at one time, give no slope.
            if (!double.IsNaN(trend.Slope))
                model.Series.Add(new LineSeries { Title = "Trend", Points = { new DataPoint(trend.MinX, trend.Start), new DataPoint(trend.MaxX, trend.End) } });
            return model;
        }

        #endregion
    }
}

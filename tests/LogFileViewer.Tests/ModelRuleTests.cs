/*
 * Pins model rules that show best on small inputs: how PlotRequest decodes a graph code and comma
 * lists into selections, when a ProcessParameter counts as text, how FilterOptions, AnalysisTask
 * and AnalysisInstance merge repeated input, how AdvancedSearchModel builds filter expressions,
 * how ProcessGraphStreamer reads colours, series names and saved series, and how MRUCollection
 * orders items. Private members are reached by reflection: CreateFilter runs on an
 * AdvancedSearchModel made without its constructor, and AddData is invoked statically under a
 * German culture.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using LogFileViewer.Models;
using OxyPlot;
using OxyPlot.Series;
using Telerik.Windows.Controls.Data.DataFilter;
using Telerik.Windows.Data;
using Xunit;
using SystemType = LogFileViewer.Models.SystemLogEntry.LogEntryType;

namespace LogFileViewer.Tests
{
    public class ModelRuleTests
    {
        // 0x1D is binary 01 11 01: graph 1 left axis, graph 2 right axis, graph 3 left axis.
        [Fact]
        public void PlotRequest_SelectsGraphsByTwoBitsEach()
        {
            // The comma lists match graphs by position; graph 4 has no code bits, so DiffSVMV, the
            // fourth tolerance and 6 are never used. Mode names match regardless of case, as
            // mvandsv comes back as MVAndSV, and the unparsable window x becomes 0.
            var request = new PlotRequest("RF Power", 0x1D, "OnlyMV,mvandsv,Derivative,DiffSVMV", "NoTolerances,ToleranceLines,ToleranceBand,ToleranceLines", "4,x,5,6");

            var selections = request.Selections().ToList();

            Assert.Equal(new[] { 1, 2, 3 }, selections.Select(s => s.Graph));
            Assert.Equal(new[] { false, true, false }, selections.Select(s => s.Axis));
            Assert.Equal("OnlyMV,MVAndSV,Derivative", string.Join(",", selections.Select(s => s.Mode)));
            Assert.Equal("NoTolerances,ToleranceLines,ToleranceBand", string.Join(",", selections.Select(s => s.TolMode)));
            Assert.Equal(new[] { 4, 0, 5 }, selections.Select(s => s.DerivativeWindow));
        }

        [Theory]
        [InlineData(0x00)]
        [InlineData(0x02)]
        [InlineData(0xAA)]
        public void PlotRequest_CodesZeroAndTwoSelectNothing(int code)
        {
            // 0x02 is code 2 for the first graph and 0xAA is code 2 for each of four graphs; like
            // 0, these add no selection, and empty lists are accepted.
            Assert.Empty(new PlotRequest("RF Power", code, "", "", "").Selections());
        }

        // Text when neither the first nor the last value is a number and one is not blank.
        [Theory]
        [InlineData(",Open,Closed", true)]
        [InlineData(",Open,1.5", false)]
        public void ProcessParameter_IsTextFromItsValues(string values, bool text)
        {
            // The first field is the empty string, so the last value decides: Closed makes the
            // parameter text, 1.5 makes it numeric.
            var parameter = new ProcessParameter(null, null, "", 1);
            parameter.Values.AddRange(values.Split(','));

            Assert.Equal(text, parameter.TextField);
        }

        [Fact]
        public void FilterOptions_SetFiltersChecksOnlyTheGivenValuesAndReportsOnce()
        {
            var filters = new FilterOptions<SystemType>();
            int changes = 0;
            filters.OptionsChanged += (s, e) => changes++;

            // SetFilters raises OptionsChanged once for the whole call, not once per option, and
            // GetEnabledFilters lists checked options by their labels, such as Red alert for
            // RedAlert. Checking an option directly afterwards raises the event again.
            filters.SetFilters(SystemType.RedAlert, SystemType.Note);

            Assert.Equal(1, changes);
            Assert.Equal("Enabled Filters : Red alert,Note", filters.GetEnabledFilters());
            filters.Options[0].Checked.Value = true;
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AnalysisTask_KeepsOneInstancePerTime()
        {
            var task = new AnalysisTask();
            var time = new DateTime(2024, 3, 5, 1, 0, 0);

            // The same time with different details returns the existing instance unchanged, so
            // Recipe stays Etch. Instances are keyed by exact time: one second later makes a new
            // one, and GetInstance gives null for a time never created.
            var first = task.GetOrCreateInstance(time, "Etch", "Step 1", "B1", "L1", "Lab", 60, false, "AA", "");
            var again = task.GetOrCreateInstance(time, "Other", "Step 2", "B2", "L2", "Fab", 30, true, "BB", "");
            var later = task.GetOrCreateInstance(time.AddSeconds(1), "Etch", "Step 1", "B1", "L1", "Lab", 60, false, "AA", "");

            Assert.Same(first, again);
            Assert.Equal("Etch", again.Recipe);
            Assert.NotSame(first, later);
            Assert.Equal(2, task.Instances.Count);
            Assert.Same(later, task.GetInstance(time.AddSeconds(1)));
            Assert.Null(task.GetInstance(time.AddSeconds(2)));
        }

        [Theory]
        [InlineData(60, 60)]
        [InlineData(0, 0.1)]
        [InlineData(-5, 0.1)]
        public void AnalysisTask_StepLengthNotAboveZeroIsStoredAsATenth(double length, double stored)
        {
            // Zero or a negative length is stored as 0.1; a positive length is kept as given.
            var instance = new AnalysisTask().GetOrCreateInstance(DateTime.Today, "Etch", "Step 1", "", "", "", length, false, "", "");

            Assert.Equal(stored, instance.StepLength);
        }

        [Fact]
        public void AnalysisInstance_KeepsOneResultPerParameterAndEveryAlarm()
        {
            var instance = new AnalysisInstance();
            var power = new AnalysisParameter { Name = "RF Power" };

            // Results are keyed by the parameter object: the same object updates the first
            // result's statistics, while a new object with the same name adds a second result.
            // Alarms are never merged, so two identical messages give two alarms.
            var first = instance.GetOrCreateResult(power, 1, 2, 1.5, 0.1);
            var updated = instance.GetOrCreateResult(power, 3, 4, 3.5, 0.2);
            instance.GetOrCreateResult(new AnalysisParameter { Name = "RF Power" }, 0, 0, 0, 0);
            instance.CreateAlarm("High");
            instance.CreateAlarm("High");

            Assert.Same(first, updated);
            Assert.Equal(new[] { 3, 4, 3.5, 0.2 }, new[] { updated.Min, updated.Max, updated.Average, updated.StandardDeviation });
            Assert.Equal(2, instance.Results.Count);
            Assert.Equal(2, instance.Alarms.Count);
        }

        /// <summary>
        /// Binds the private generic CreateFilter to ProcessLogRecipe and invokes it with a
        /// parameter expression and a FilterViewModel wrapping the simple filter, then compiles the
        /// returned body into a predicate. The model is uninitialized, so these cases run
        /// CreateFilter with no constructor state.
        /// </summary>
        private static Func<ProcessLogRecipe, bool> RecipeFilter(SimpleFilterViewModel simple)
        {
            var recipe = Expression.Parameter(typeof(ProcessLogRecipe));
            var create = typeof(AdvancedSearchModel).GetMethod("CreateFilter", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(typeof(ProcessLogRecipe));

            var body = (Expression)create.Invoke(FormatterServices.GetUninitializedObject(typeof(AdvancedSearchModel)), new object[] { recipe, new FilterViewModel { SimpleFilter = simple } });
            return Expression.Lambda<Func<ProcessLogRecipe, bool>>(body, recipe).Compile();
        }

        [Fact]
        public void AdvancedSearch_IsNullTestsTheMember()
        {
            var isNull = RecipeFilter(new SimpleFilterViewModel { Member = "Batch", Operator = FilterOperator.IsNull });

            // A recipe with no Batch matches IsNull; one with Batch set does not.
            Assert.True(isNull(new ProcessLogRecipe()));
            Assert.False(isNull(new ProcessLogRecipe { Batch = "B1" }));
        }

        // Equal takes the whole day; a second date narrows the range from the first.
        [Theory]
        [InlineData(FilterOperator.IsEqualTo, null, "2024-03-05 12:00", true)]
        [InlineData(FilterOperator.IsEqualTo, "2024-03-06", "2024-03-05 12:00", true)]
        [InlineData(FilterOperator.IsNotEqualTo, "2024-03-06", "2024-03-07 12:00", true)]
        public void AdvancedSearch_DateFilters(FilterOperator op, string second, string logTime, bool matches)
        {
            // Value is midnight of one day. Without a second date, IsEqualTo matches noon that
            // day; with the next day as the second date it still matches, and IsNotEqualTo matches
            // noon two days later.
            var filter = RecipeFilter(new SimpleFilterViewModel
                                          {
                                              Member = "LogTime",
                                              Operator = op,
                                              Value = new DateTime(2024, 3, 5),
                                              SecondValue = second == null ? null : (object)DateTime.Parse(second)
                                          });

            Assert.Equal(matches, filter(new ProcessLogRecipe { LogTime = DateTime.Parse(logTime) }));
        }

        [Theory]
        [InlineData("255,10,20,30", true)]
        [InlineData("0,10,20,30", true)]
        [InlineData("10,20,30", false)]
        [InlineData("255,10,20,30,40", false)]
        [InlineData("255,10,20,256", false)]
        [InlineData("255,10,x,30", false)]
        public void GraphFile_ColourIsTheLastThreeOfFourFields(string text, bool parses)
        {
            // Exactly four numeric fields, each within a byte, are accepted and the colour comes
            // from the last three, whatever the first; three or five fields, 256 or a non-number
            // give null.
            OxyColor? colour = ProcessGraphStreamer.GetColourFromString(text);

            Assert.Equal(parses ? OxyColor.FromRgb(10, 20, 30) : (OxyColor?)null, colour);
        }

        [Fact]
        public void GraphFile_SeriesNamesAreMadeUnique()
        {
            var series = new PlotModel().Series;

            // Each title is checked against the series already added: a repeated name and type
            // gets #1, then #2, before the comma, while the same name with type SV stays plain.
            foreach (string type in new[] { "MV", "MV", "SV", "MV" })
                series.Add(ProcessGraphStreamer.CreateNewSeries<LineSeries>("Temp", type, series));

            Assert.Equal(new[] { "Temp,MV", "Temp #1,MV", "Temp,SV", "Temp #2,MV" }, series.Select(s => s.Title));
        }

        // A saved series: title, colour, axis line, count-down flag, step time, then points.
        [Fact]
        public void GraphFile_SeriesReadsBackItsNameAndPointsInAnyCulture()
        {
            var series = new PlotModel().Series;
            var stored = new ObservableCollection<Series>();
            var file = new MemoryStream(Encoding.UTF8.GetBytes("1;0;0;False;0\nFalse\n00:00:00\n1.5,2.25\n@\n"));
            var addData = typeof(ProcessGraphStreamer).GetMethod("AddData", BindingFlags.NonPublic | BindingFlags.Static);
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so reading back 1.5 and 2.25 shows
            // the parse ignores the current culture; the finally restores the culture for other
            // tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                addData.Invoke(null, new object[] { new StreamReader(file), "Temp,MV", "255,1,2,3", series, stored, false, 3 });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var line = (LineSeries)series.Single();
            Assert.Equal("Temp,MV", line.Title);
            Assert.Equal(new[] { new DataPoint(1.5, 2.25) }, line.Points);
        }

        [Fact]
        public void MRU_NewestFirstWithoutRepeatsWithinCapacity()
        {
            // Capacity 3 keeps the newest three; re-adding an item moves it to the front, and null
            // and empty strings are not added. So a, b, c, a gives a, c, b; d pushes out b; the
            // second d changes nothing.
            var mru = new MRUCollection(3);

            foreach (string item in new[] { "a", "b", "c", "a", null, "", "d", "d" })
                mru.Add(item);

            Assert.Equal(new[] { "d", "a", "c" }, mru);
        }
    }
}

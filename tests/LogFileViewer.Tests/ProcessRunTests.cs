/*
 * Loads a small process log from a temporary folder and checks what ProcessRun reads: parameter
 * names, set values, measured values per entry and the readback count. xUnit makes a new instance
 * per test, so each test gets its own folder, created in the constructor and deleted with its
 * contents in Dispose. Load rewrites the same file each time and builds the recipe entry and an
 * optional step entry from line numbers, each with its byte offset in the file.
 */
using System;
using System.IO;
using System.Linq;
using LogFileViewer.Models;
using Xunit;

namespace LogFileViewer.Tests
{
    public class ProcessRunTests : IDisposable
    {
        // A recipe of two ordinary steps ('M' lines with 'O' samples), inside each an endpoint
        // step ('E' with 'Q' samples), then the next recipe.
        private static readonly string[] Lines =
        {
            "0000D000000",
            "0000Cs00000RF_Power,%.1f,3,3 Pressure,%.2f,3,0",
            "0000Pa03600Etch_A B12 L7 Lab",
            "0000Ma03600Etch 1 60 x y 150 0.5 end",
            "0000O003605150.24 0.512",
            "0000E003606Endpoint 1 0 x y 10 0.1 end",
            "0000Q00360711 0.2",
            "0000O003610151 0.49",
            "0000N003612",
            "0000R003663",
            "0000Ma03663Dep 2 30 x y 100 0.3 end",
            "0000O003665100 0.3",
            "0000E003666Endpoint 2 0 x y 12 0.1 end",
            "0000Q00366713 0.25",
            "0000N003668",
            "0000R003693",
            "0000Pa03700Etch_B B13 L8 Lab",
        };

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N"));

        public ProcessRunTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private void Load(ProcessRun run, int line, bool continuousLoad)
        {
            string file = Path.Combine(_dir, "P1b0305");
            // Lines end in CRLF, including the last, so each takes its length plus 2 bytes, which
            // position relies on.
            File.WriteAllText(file, string.Join("\r\n", Lines) + "\r\n");
            var date = new DateTime(2024, 3, 5);
            // Offset where line n starts; position(2) is (11 + 2) + (46 + 2) = 61.
            Func<int, long> position = n => Lines.Take(n).Sum(l => l.Length + 2);
            var recipe = new ProcessLogEntry(null, date, file, 2, position(2), Lines[2], null);
            var step = line == 2 ? null : new ProcessStepDataEntry(recipe, null, date, file, line, position(line), Lines[line]);
            run.Load(recipe, step, continuousLoad, false, false, null);
        }

        // Line 2 loads the whole recipe, line 3 the first step, line 5 the endpoint step.
        [Theory]
        [InlineData(2, "00:00:30", "5.0,10.0,2.0", "100.0", "150.2,151.0,100.0", "0.51,0.49,0.30")]
        [InlineData(3, "00:01:00", "5.0,10.0", "150.0", "150.2,151.0", "0.51,0.49")]
        [InlineData(5, "00:00:00", "1.0", "10.0", "11.0", "0.20")]
        public void Load_ReadsTheSetAndMeasuredValuesOfTheEntry(int line, string stepTimeSet, string stepTimes, string powerSet, string power, string pressure)
        {
            var run = new ProcessRun(null, "tool");
            int loaded = 0;
            run.DataLoaded += (s, e) => loaded++;

            Load(run, line, false);

            Assert.Equal(1, loaded);
            // Step Time comes first, ahead of the header's two parameters, and RF_Power is named
            // with a space.
            Assert.Equal(new[] { "Step Time", "RF Power", "Pressure" }, run.Parameters.Select(p => p.Field.Name));
            Assert.Equal(stepTimeSet, run.StepTime.SetValue);
            Assert.Equal(stepTimes, string.Join(",", run.StepTime.Values));
            // GetParameter finds rf power despite the different case.
            Assert.Equal(powerSet, run.Parameters.GetParameter("rf power").SetValue);
            Assert.Equal(power, string.Join(",", run.Parameters[1].Values));
            Assert.Equal(pressure, string.Join(",", run.Parameters[2].Values));
            // MaxReadbacks is the count of measured values: three for the recipe, two for the
            // first step, one for the endpoint step.
            Assert.Equal(power.Split(',').Length, run.MaxReadbacks);
        }

        // It reads on to the recipe's end, past the ordinary step between its endpoint steps.
        [Fact]
        public void Load_ContinuousFromAnEndpointStepReadsItsLaterEndpointSteps()
        {
            var run = new ProcessRun(null, "tool");

            Load(run, 5, true);

            // Only endpoint samples appear; the ordinary step's 100 is not added.
            Assert.Equal("11.0,13.0", string.Join(",", run.Parameters[1].Values));
        }

        [Fact]
        public void Load_KeepsEachParametersGraphSelectionByName()
        {
            var run = new ProcessRun(null, "tool");
            Load(run, 3, false);
            run.Parameters.GetParameter("Pressure").Selected.Value = 0x0D;

            Load(run, 10, false);

            Assert.Equal(0x0D, run.Parameters.GetParameter("Pressure").Selected.Value);
        }
    }
}

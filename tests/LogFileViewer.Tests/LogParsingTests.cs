/*
 * Tests the parsers for the log lines: system lines, process step lines with their end records,
 * layout lines that give a step's fields and time unit, and the date encoded in a log file name.
 * Each line starts with fixed columns: four leading characters, a type letter, one character for
 * chamber or kind, and five digits of seconds since midnight of FileDate. Text follows, with
 * underscores standing for spaces. Layout and Step fill the parsers' other inputs with shared
 * defaults, so each case varies only the line and the time unit.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LogFileViewer.Models;
using Xunit;
using SystemType = LogFileViewer.Models.SystemLogEntry.LogEntryType;
using StepType = LogFileViewer.Models.ProcessLogEntry.LogEntryType;

namespace LogFileViewer.Tests
{
    public class LogParsingTests
    {
        private static readonly DateTime FileDate = new DateTime(2024, 3, 5);

        /// <summary>
        /// Column 5 of a layout line carries the step time unit letter, for example 'h' for
        /// hundredths; fields is a space-separated list of name,format,read type,set type.
        /// </summary>
        private static ProcessLogFields Layout(char unit, string fields = "RF_Power,%.1f,3,3")
        {
            return new ProcessLogFields(1, "0000C" + unit + "00000" + fields, 13, false);
        }

        private static ProcessStepDataEntry Step(string line, ProcessLogFields fields = null)
        {
            return new ProcessStepDataEntry(null, fields, FileDate, "P1b0305", 3, 100, line);
        }

        [Fact]
        public void SystemLine_GivesTypeChamberTimeAndText()
        {
            // Letter 'a' in column 4 gives Access, '3' in column 5 gives chamber 3, and 00120
            // gives 00:02:00 on FileDate.
            var entry = new SystemLogEntry(FileDate, "xxxxa300120Door_open");

            Assert.Equal(SystemType.Access, entry.EntryType);
            Assert.Equal(3, entry.Chamber);
            Assert.Equal(FileDate.AddSeconds(120), entry.LogTime);
            Assert.Equal("Door open", entry.Text);
        }

        /// <summary>
        /// 'w' shares BlueAlert with 'b', the unknown 'x' falls back to Note like 'T', and a 'D'
        /// line replaces its text with a fixed label.
        /// </summary>
        [Theory]
        [InlineData('D', SystemType.DayLogFile, "Day Data Log File")]
        [InlineData('r', SystemType.RedAlert, "a b")]
        [InlineData('y', SystemType.YellowAlert, "a b")]
        [InlineData('b', SystemType.BlueAlert, "a b")]
        [InlineData('w', SystemType.BlueAlert, "a b")]
        [InlineData('T', SystemType.Note, "a b")]
        [InlineData('d', SystemType.Click, "a b")]
        [InlineData('a', SystemType.Access, "a b")]
        [InlineData('k', SystemType.Keyboard, "a b")]
        [InlineData('s', SystemType.Display, "a b")]
        [InlineData('f', SystemType.Function, "a b")]
        [InlineData('e', SystemType.Event, "a b")]
        [InlineData('x', SystemType.Note, "a b")]
        public void SystemLine_TypeLetter(char letter, SystemType expected, string text)
        {
            var entry = new SystemLogEntry(FileDate, "0000" + letter + "000000a_b");

            Assert.Equal(expected, entry.EntryType);
            Assert.Equal(text, entry.Text);
        }

        /// <summary>
        /// The chamber is the character's distance from '0', so ':' gives 10 and '@' gives 16. 'A'
        /// (17) and '/' (-1) are out of range and give 0.
        /// </summary>
        [Theory]
        [InlineData('0', 0)]
        [InlineData('9', 9)]
        [InlineData(':', 10)]
        [InlineData('@', 16)]
        [InlineData('A', 0)]
        [InlineData('/', 0)]
        public void SystemLine_KeepsChambersZeroToSixteen(char chamber, int expected)
        {
            Assert.Equal(expected, new SystemLogEntry(FileDate, "0000a" + chamber + "00000x").Chamber);
        }

        /// <summary>
        /// Underscores become spaces without trimming. Seconds that do not parse give midnight but
        /// keep the text, and a line that ends after the seconds has null text.
        /// </summary>
        [Theory]
        [InlineData("0000a086399_x_y_", 86399, " x y ")]
        [InlineData("0000a0ab123x", 0, "x")]
        [InlineData("0000a000005", 5, null)]
        public void SystemLine_TimeAndText(string line, int seconds, string text)
        {
            var entry = new SystemLogEntry(FileDate, line);

            Assert.Equal(FileDate.AddSeconds(seconds), entry.LogTime);
            Assert.Equal(text, entry.Text);
        }

        /// <summary>
        /// Lines that end before all five seconds digits keep the whole line as text, a default
        /// time and chamber 0.
        /// </summary>
        [Theory]
        [InlineData("0000r00012")]
        [InlineData("0000r")]
        public void SystemLine_ShortLineKeepsItsTextAsDayLog(string line)
        {
            var entry = new SystemLogEntry(FileDate, line);

            Assert.Equal(SystemType.DayLogFile, entry.EntryType);
            Assert.Equal(line, entry.Text);
            Assert.Equal(default(DateTime), entry.LogTime);
            Assert.Equal(0, entry.Chamber);
        }

        [Fact]
        public void StepLine_GivesTypeNameNumberTimeAndDuration()
        {
            // Time 03600 is one hour after FileDate, 2 is the step number, and 90 is the duration;
            // with no layout it is read as seconds and shown as 00:01:30.
            var step = Step("0000Ma03600Etch_A 2 90 x y 150 end");

            Assert.Equal(StepType.ProcessStep, step.EntryType);
            Assert.Equal("Etch A", step.Text);
            Assert.Equal(2, step.GetStepNumber());
            Assert.Equal(FileDate.AddHours(1), step.LogTime);
            Assert.Equal(TimeSpan.FromSeconds(90).ToString(), step.StepSeconds);
        }

        // Multi-step kinds (a, m, c, g and 'E' lines) keep the raw name; single-step kinds trim it.
        [Theory]
        [InlineData("0000Ma", StepType.ProcessStep, "Etch_A_", "Etch A ")]
        [InlineData("0000Mm", StepType.ProcessStep, "Etch_A_", "Etch A ")]
        [InlineData("0000Mc", StepType.ProcessStep, "Etch_A_", "Etch A ")]
        [InlineData("0000Mg", StepType.GeneralStep, "Etch_A_", "Etch A ")]
        [InlineData("0000E0", StepType.Endpoint, "Etch_A_", "Etch A ")]
        [InlineData("0000Sl", StepType.ProcessStep, "Etch A", "Etch A")]
        [InlineData("0000Sf", StepType.ProcessStep, "Etch A", "Etch A")]
        [InlineData("0000Sv", StepType.ProcessStep, "Etch A", "Etch A")]
        [InlineData("0000Sz", StepType.PumpTest, "Etch A", "Etch A")]
        public void StepLine_Forms(string head, StepType type, string name, string text)
        {
            // 'M' with a, m or c is a process step and with g a general step, and 'E0' is an
            // endpoint. 'S' with l, f or v is a process step and with z a pump test.
            var step = Step(head + "03600Etch_A_ 4 10 x y end", Layout('s'));

            Assert.Equal(type, step.EntryType);
            Assert.Equal(name, step.StepName);
            Assert.Equal(text, step.Text);
            Assert.Equal(4, step.GetStepNumber());
        }

        /// <summary>
        /// The unit letter scales a plain number: 'm' reads thousandths (4523 is 4.523 s) and 'h'
        /// hundredths (45.23 s). 's', or no layout, reads whole seconds, so 4523 is 1:15:23 and
        /// 100000 is 1 day 3:46:40. Text with colons is read as a clock time whatever the unit, and
        /// a clock time that does not parse gives zero.
        /// </summary>
        [Theory]
        [InlineData("0000Ma", 'm', "4523", "00:00:04.5230000")]
        [InlineData("0000Ma", 'h', "4523", "00:00:45.2300000")]
        [InlineData("0000Sl", 'h', "4523", "00:00:45.2300000")]
        [InlineData("0000Ma", 's', "4523", "01:15:23")]
        [InlineData("0000Ma", 's', "100000", "1.03:46:40")]
        [InlineData("0000Ma", null, "4523", "01:15:23")]
        [InlineData("0000Ma", 'h', "1:02:03", "01:02:03")]
        [InlineData("0000Sl", 'm', "1:02:03", "01:02:03")]
        [InlineData("0000Ma", 's', "1:xx:03", "00:00:00")]
        public void StepLine_DurationInTheLayoutsUnitOrAsClockTime(string head, char? unit, string duration, string expected)
        {
            var step = Step(head + "03600Etch 1 " + duration + " x y end", unit == null ? null : Layout(unit.Value));

            Assert.Equal(expected, step.StepSeconds);
        }

        /// <summary>
        /// Only single-step kinds replace a name of Manual, in any letter case, with their own
        /// label; the multi-step kind 'a' keeps the name.
        /// </summary>
        [Theory]
        [InlineData("0000Sl", "Manual", "Leak check")]
        [InlineData("0000Sv", "manual", "MFV test")]
        [InlineData("0000Ma", "Manual", "Manual")]
        public void StepLine_SingleStepNamedManualShowsItsKind(string head, string name, string text)
        {
            Assert.Equal(text, Step(head + "03600" + name + " 1 10 x y end").Text);
        }

        [Fact]
        public void StepLine_PumpTestAppendsTheProcessMode()
        {
            // The Process_Mode value, with its underscores turned to spaces, follows the step name
            // after a dash, and SearchText carries the same combined text.
            var step = Step("0000Sz03600Pump_down 1 60 x y 5 Base_only end", Layout('s', "Step_Time,%d,7FFF,0 Process_Mode,%s,80,80"));

            Assert.Equal(StepType.PumpTest, step.EntryType);
            Assert.Equal("Pump down - Base only", step.Text);
            Assert.Equal(step.Text, step.SearchText);
        }

        // The fingerprint leaves out the name, the step number and the last field.
        [Theory]
        [InlineData("0000Ma03600Etch 2 90 x y 150 0.5 end")]
        [InlineData("0000Sl00000Other_name 7 90 x y 150 0.5 other")]
        public void StepLine_MD5CoversTheDetailsBetweenNumberAndLastField(string line)
        {
            string expected;
            using (var md5 = MD5.Create())
                expected = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes("90 x y 150 0.5")));

            // The two lines differ in head, time, name, step number and last field, yet both hash
            // to the MD5 of "90 x y 150 0.5", written as uppercase hex pairs joined by dashes.
            Assert.Equal(expected, Step(line).MD5);
        }

        // The process log list shows filtered copies, and the analyser reads the MD5 of the one
        // selected.
        [Fact]
        public void StepLine_CopyKeepsNumberDurationAndMD5()
        {
            var step = Step("0000Ma03600Etch 2 90 x y 150 end");

            var copy = new ProcessStepDataEntry(step);

            Assert.Equal(step.StepNumber, copy.StepNumber);
            Assert.Equal(step.StepSeconds, copy.StepSeconds);
            Assert.NotNull(copy.MD5);
            Assert.Equal(step.MD5, copy.MD5);
        }

        /// <summary>
        /// A line too short for the fields, with nothing after the name, or with a non-numeric step
        /// number still constructs, giving step number 0 and no MD5.
        /// </summary>
        [Theory]
        [InlineData("0000M")]
        [InlineData("0000Ma03600Etch")]
        [InlineData("0000Ma03600Etch x 90 y end")]
        public void StepLine_UnreadableLineIsPublishedNotThrown(string line)
        {
            var step = Step(line);

            Assert.Equal(0, step.GetStepNumber());
            Assert.Null(step.MD5);
        }

        [Fact]
        public void LayoutLine_GivesTimeUnitNamesAndRunModes()
        {
            // Read and set types are hex, so 7FFF is 32767. A field without them, like Gas, gets 0
            // for both, and underscores in names become spaces.
            var layout = new ProcessLogFields(4, "0000Ch00000Step_Time,%d,7FFF,0 RF_Power,%.1f,3,3 Gas", 200, false);

            Assert.Equal(StepTimeUnit.HundredthsSec, layout.TimeUnit);
            Assert.Equal(new[] { "Step Time", "RF Power", "Gas" }, layout.Fields.Select(f => f.Name));
            Assert.Equal(new[] { 0x7FFF, 3, 0 }, layout.Fields.Select(f => (int)f.ReadParType));
            Assert.Equal(new[] { 0, 3, 0 }, layout.Fields.Select(f => (int)f.SetParType));
        }

        // An end before the start is in the next day's file.
        [Theory]
        [InlineData(3600, "0000R003900", 300)]
        [InlineData(86000, "0000N000100", 500)]
        public void EndRecord_SetsEndTimeAndLength(int start, string end, int seconds)
        {
            // Start and end are seconds since midnight: 3600 to 3900 gives 300 s, while 86000 to
            // 100 passes midnight and gives 86400 − 86000 + 100 = 500 s.
            var step = Step("0000Ma" + start.ToString("D5") + "Etch 1 0 x y end");

            step.SetEndTime(end);

            Assert.Equal(TimeSpan.FromSeconds(seconds), step.ActualLength);
            Assert.Equal(step.LogTime.AddSeconds(seconds), step.EndTime);
        }

        [Fact]
        public void EndRecord_CountsFromACachedStepsDate()
        {
            // The cached step starts at 23:50, and an end at 600 s (00:10) falls before that, so
            // it lands on the next day, twenty minutes later.
            var cached = new ProcessLogStep { LogTime = FileDate.AddMinutes(23 * 60 + 50), Text = "Etch" };
            var step = ProcessStepDataEntry.CreateStep(cached, null, null);

            step.SetEndTime("0000R000600");

            Assert.Equal(FileDate.AddDays(1).AddMinutes(10), step.EndTime);
        }

        /// <summary>
        /// In these cases the third character of the file name gives the year, 'A' to 'Z' for 1997
        /// to 2022 and lowercase from 2023, followed by month and day digits. Extensions and
        /// folders are ignored, and a name too short or with non-digit month or day gives
        /// DateTime.MinValue.
        /// </summary>
        [Theory]
        [InlineData("P3b0305", "2024-03-05")]
        [InlineData("abC0412.log", "1999-04-12")]
        [InlineData("logs/S0A0101", "1997-01-01")]
        [InlineData("G2Z1231", "2022-12-31")]
        [InlineData("P1a0101", "2023-01-01")]
        [InlineData("", null)]
        [InlineData("P3b", null)]
        [InlineData("P3b03", null)]
        [InlineData("P3bxx05", null)]
        [InlineData("P3b03yy", null)]
        public void FileEntry_DateFromName(string name, string expected)
        {
            var date = new FileEntry(name).Date;

            Assert.Equal(expected == null ? DateTime.MinValue : DateTime.Parse(expected), date);
        }
    }
}

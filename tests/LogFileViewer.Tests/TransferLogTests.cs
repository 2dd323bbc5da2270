/*
 * Writes transfer-log CSV files, each with a header row, into a fresh temporary folder and checks
 * how TransferLogCSVLoader finds them, filters them by date and turns records into entries. Record
 * fills a row in header order with fixed values except start time, substrate, aligner, angle and
 * magnitude, using the start time for both Start and End. Each test's folder is created in the
 * constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using LogFileViewer.Models;
using Xunit;

namespace LogFileViewer.Tests
{
    public class TransferLogTests : IDisposable
    {
        private const string Header = "Start,End,Substrate,Source,Slot,Destination,Slot,Error,Job,Aligner,RawAngle,Angle,RawMagnitude,Magnitude,CCD,Rescan";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tl-" + Guid.NewGuid().ToString("N"));

        public TransferLogTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string Record(string start, string substrate, string aligner = "1", string angle = "90", string magnitude = "2")
        {
            return string.Join(",", start, start, substrate, "LL1", "1", "PM1", "2", "", "7", aligner, "10", angle, "20", magnitude, "300", "0");
        }

        private void Write(string name, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(_dir, name), new[] { Header }.Concat(lines));
        }

        private TransferLogCSVLoader Loader()
        {
            // The same folder twice and a missing one: each file is read once.
            return new TransferLogCSVLoader(new[] { _dir, _dir, Path.Combine(_dir, "missing") });
        }

        [Fact]
        public void Load_ReadsTheDaysInRangeOldestFirst()
        {
            // Files are named TLc with month and day; the file for the day after the range is
            // never read.
            Write("TLc0413.csv", Record("2025-04-13 08:00:00", "W3"), Record("2025-04-14 00:30:00", "late"));
            Write("TLc0412.csv", Record("2025-04-12 09:00:00", "W1", "0", "0", "0"), Record("2025-04-12 23:00:00", "W2", "true", "0", "2"));
            Write("TLc0415.csv", Record("2025-04-15 08:00:00", "W5"));

            // W1 at 09:00 is returned although the range starts at 10:00, so the start counts by
            // its day, while the record after midnight in the second day's file is dropped. Index
            // counts across files, oldest first.
            var entries = Loader().Load(new DateTime(2025, 4, 12, 10, 0, 0), new DateTime(2025, 4, 13)).ToList();

            Assert.Equal(new[] { "W1", "W2", "W3" }, entries.Select(e => e.SubstrateID));
            Assert.Equal(new long[] { 0, 1, 2 }, entries.Select(e => e.Index));
            // AlignerUsed reads 0 as false and both true and 1 as true.
            Assert.Equal(new[] { false, true, true }, entries.Select(e => e.AlignerUsed));
            Assert.Equal(new DateTime(2025, 4, 12, 9, 0, 0), entries[0].StartTime);
        }

        // The angle is measured from the Y axis towards the X axis.
        [Theory]
        [InlineData("90", "2", 2, 0)]
        [InlineData("0", "2", 0, 2)]
        [InlineData("180", "1.5", 0, -1.5)]
        public void Load_GivesTheOffsetsFromAngleAndMagnitude(string angle, string magnitude, double x, double y)
        {
            Write("TLc0412.csv", Record("2025-04-12 09:00:00", "W1", "1", angle, magnitude));

            var entry = Loader().Load(new DateTime(2025, 4, 12), new DateTime(2025, 4, 12)).Single();

            // XOffset is magnitude times sin(angle) and YOffset magnitude times cos(angle): 180
            // with 1.5 gives (0, -1.5).
            Assert.Equal(x, entry.XOffset, 5);
            Assert.Equal(y, entry.YOffset, 5);
        }

        [Fact]
        public void Load_GivesNullForAnUnreadableRecord()
        {
            // The blank line yields no entry, while the three-field line and the record with
            // aligner maybe each yield a null in place, so later records keep their positions.
            Write("TLc0412.csv", "", "2025-04-12 09:00:00,2025-04-12 09:01:00,W1", Record("2025-04-12 10:00:00", "W2", "maybe"), Record("2025-04-12 11:00:00", "W3"));

            var entries = Loader().Load(new DateTime(2025, 4, 12), new DateTime(2025, 4, 12)).ToList();

            Assert.Equal(3, entries.Count);
            Assert.Null(entries[0]);
            Assert.Null(entries[1]);
            Assert.Equal("W3", entries[2].SubstrateID);
        }

        [Theory]
        [InlineData("TLc0412.csv", true, true)]
        [InlineData("TLc0412.csv", false, false)]
        [InlineData("TLc0412.txt", true, false)]
        [InlineData("TLc04121.csv", true, false)]
        public void AnyRecords_NeedsAReadableRecordInATransferLog(string name, bool readable, bool expected)
        {
            // AnyRecords needs a file named like TLc0412.csv holding at least one record that
            // parses; a .txt extension, an extra digit or only an unreadable record gives false.
            Write(name, Record("2025-04-12 09:00:00", "W1", readable ? "1" : "maybe"));

            Assert.Equal(expected, Loader().AnyRecords());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Reads the wafer-transfer logs of the given folders. Each day has one file named
    /// "TL" + year letter + MMdd + ".csv", read as FileEntry reads it, e.g. "TLc0412.csv" for
    /// 2025-04-12. Folders that do not exist are skipped.
    ///
    /// Each file holds a header line and then one transfer a line, comma-separated, with no
    /// commas inside fields and numbers in the invariant culture:
    ///   [0] start time "yyyy-MM-dd HH:mm:ss"   [1] end time "yyyy-MM-dd HH:mm:ss"
    ///   [2] substrate ID   [3] source   [4] source slot   [5] destination   [6] destination slot
    ///   [7] error code, empty if none   [8] job ID   [9] aligner used (1/0 or true/false)
    ///   [10] raw angle   [11] eccentricity angle in degrees   [12] raw magnitude
    ///   [13] eccentricity magnitude   [14] average CCD reading   [15] rescan required (1/0)
    /// A line whose first field is not a time (the header, blank lines) is skipped. A line that
    /// starts with a time but has too few fields or a field that does not parse gives a null
    /// entry.
    /// </summary>
    public class TransferLogCSVLoader : ITransferLogLoader
    {
        private const int FieldCount = 16;
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly string[] _directories;

        public TransferLogCSVLoader(string[] directories)
        {
            _directories = directories;
        }

        /// <summary>
        /// The transfers that started on the days from start to end, both included, oldest file
        /// first, numbered in Index from 0 in the order given.
        /// </summary>
        public IEnumerable<TransferLogEntry> Load(DateTime start, DateTime end)
        {
            long index = 0;
            DateTime from = start.Date, to = end.Date.AddDays(1);

            foreach (FileEntry file in GetFiles().Where(f => f.Date >= from && f.Date < to).OrderBy(f => f.Date))
                foreach (TransferLogEntry entry in ReadFile(file.Filename))
                {
                    if (entry == null) yield return null;
                    else if (entry.StartTime >= from && entry.StartTime < to)
                    {
                        entry.Index = index++;
                        yield return entry;
                    }
                }
        }

        public bool AnyRecords()
        {
            return GetFiles().Any(f => ReadFile(f.Filename).Any(e => e != null));
        }

        private IEnumerable<FileEntry> GetFiles()
        {
            return _directories.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d))
                .Select(d => Path.GetFullPath(d)).Distinct(StringComparer.OrdinalIgnoreCase)
                .SelectMany(d => Directory.GetFiles(d, "TL*.csv"))
                .Where(f => Path.GetFileName(f).Length == 11)
                .Select(f => new FileEntry(f));
        }

        /// <summary>
        /// The tool may still be writing today's file, so it is opened with write sharing, as
        /// BasicLog opens the logs.
        /// </summary>
        private static IEnumerable<TransferLogEntry> ReadFile(string filename)
        {
            using (var reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                for (string line; (line = reader.ReadLine()) != null; )
                {
                    string[] f = line.Split(',').Select(s => s.Trim().Trim('"')).ToArray();
                    DateTime startTime;
                    if (!DateTime.TryParseExact(f[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out startTime))
                        continue;

                    yield return Parse(f, startTime);
                }
        }

        private static TransferLogEntry Parse(string[] f, DateTime startTime)
        {
            DateTime endTime;
            int sourceSlot, destinationSlot, jobID, rawAngle, rawMagnitude, ccd;
            float angle, magnitude;
            bool alignerUsed, rescan;
            const NumberStyles number = NumberStyles.Float;
            var c = CultureInfo.InvariantCulture;

            if (f.Length < FieldCount
                || !DateTime.TryParseExact(f[1], TimeFormat, c, DateTimeStyles.None, out endTime)
                || !int.TryParse(f[4], NumberStyles.Integer, c, out sourceSlot)
                || !int.TryParse(f[6], NumberStyles.Integer, c, out destinationSlot)
                || !int.TryParse(f[8], NumberStyles.Integer, c, out jobID)
                || !TryParseFlag(f[9], out alignerUsed)
                || !int.TryParse(f[10], NumberStyles.Integer, c, out rawAngle)
                || !float.TryParse(f[11], number, c, out angle)
                || !int.TryParse(f[12], NumberStyles.Integer, c, out rawMagnitude)
                || !float.TryParse(f[13], number, c, out magnitude)
                || !int.TryParse(f[14], NumberStyles.Integer, c, out ccd)
                || !TryParseFlag(f[15], out rescan))
                return null;

            var entry = new TransferLogEntry()
            {
                StartTime = startTime,
                EndTime = endTime,
                Duration = endTime - startTime,
                SubstrateID = f[2],
                Source = f[3],
                SourceSlot = sourceSlot,
                Destination = f[5],
                DestinationSlot = destinationSlot,
                ErrorCode = f[7],
                JobID = jobID,
                AlignerUsed = alignerUsed,
                RawAngle = rawAngle,
                EccentricityAngle = angle,
                RawMagnitude = rawMagnitude,
                EccentricityMagnitude = magnitude,
                AverageCCDReading = ccd,
                RescanRequired = rescan
            };
            entry.CalculateXYOffset();
            return entry;
        }

        private static bool TryParseFlag(string text, out bool value)
        {
            value = text == "1";
            return value || text == "0" || bool.TryParse(text, out value);
        }
    }
}

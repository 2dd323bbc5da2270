using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Reads and writes the user's settings files: grid column layouts, tolerance bands, the
    /// tolerance colours and the process-log options. All are tab-separated text, one record a
    /// line, with numbers in the invariant culture. A missing file loads nothing.
    /// Only the string helpers use lambdas: a lambda over a WPF or grid type would stop the options
    /// methods from loading where WPF is absent.
    /// </summary>
    public static class SerialiserFactory
    {
        private const string ProcessLogOptionsFile = "ProcessLogOptions.dat";

        /// <summary>
        /// A bare file name is placed in the per-user folder that the process view keeps its files
        /// in, e.g. "RecentFilters.dat" gives "%AppData%\Contoso Labs\Log Viewer\RecentFilters.dat".
        /// </summary>
        internal static string GetUserFilename(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Contoso Labs", "Log Viewer", fileName);
        }

        internal static void WriteLines(string file, IEnumerable<string> lines)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Splits each non-empty line into at most count fields, the last taking the rest of the
        /// line.
        /// </summary>
        internal static IEnumerable<string[]> ReadRecords(string file, int count)
        {
            if (!File.Exists(file)) return Enumerable.Empty<string[]>();
            return File.ReadAllLines(file).Where(l => l.Length > 0).Select(l => l.Split(new[] { '\t' }, count)).Where(f => f.Length == count);
        }

        #region Grid Columns

        /// <summary>
        /// One line a column: "displayIndex, width, isVisible, header".
        /// </summary>
        public static void SaveGridColumns(GridViewDataControl grid, string file)
        {
            var lines = new List<string>();
            foreach (GridViewColumn c in grid.Columns)
                lines.Add(string.Join("\t", c.DisplayIndex.ToString(CultureInfo.InvariantCulture),
                    c.Width.ToString("R", CultureInfo.InvariantCulture), c.IsVisible, c.Header));
            WriteLines(file, lines);
        }

        /// <summary>
        /// Columns are found by header, so stored columns the grid lacks are skipped and columns
        /// the file lacks keep their layout. Display indexes are applied in ascending order so
        /// that each later move leaves the earlier ones in place.
        /// </summary>
        public static void LoadGridColumns(GridViewDataControl grid, string file)
        {
            var columns = new List<GridViewColumn>();
            foreach (GridViewColumn c in grid.Columns)
                columns.Add(c);
            var order = new SortedList<int, GridViewColumn>();

            foreach (string[] f in ReadRecords(file, 4))
            {
                GridViewColumn column = null;
                foreach (GridViewColumn c in columns)
                    if (Convert.ToString(c.Header) == f[3]) { column = c; break; }
                if (column == null) continue;

                double width = double.Parse(f[1], CultureInfo.InvariantCulture);
                if (width > 0) column.Width = width;
                column.IsVisible = bool.Parse(f[2]);
                order[int.Parse(f[0], CultureInfo.InvariantCulture)] = column;
            }

            foreach (KeyValuePair<int, GridViewColumn> entry in order)
                entry.Value.DisplayIndex = Math.Max(0, Math.Min(entry.Key, columns.Count - 1));
        }

        #endregion

        #region Tolerance Bands

        /// <summary>
        /// One line a parameter of the run: "display, upper, lower, parameter name".
        /// </summary>
        public static void SaveToleranceBands(ProcessRun run, string file)
        {
            var lines = new List<string>();
            foreach (ProcessParameter p in run.Parameters)
                lines.Add(string.Join("\t", p.Tolerance.Display.Value, p.Tolerance.UpperBand.Value.ToString("R", CultureInfo.InvariantCulture),
                    p.Tolerance.LowerBand.Value.ToString("R", CultureInfo.InvariantCulture), p.Field.Name));
            WriteLines(file, lines);
        }

        /// <summary>
        /// Bands of parameters the run does not have are skipped. The loaded bands count as
        /// applied.
        /// </summary>
        public static void LoadToleranceBands(ProcessRun run, string file)
        {
            foreach (string[] f in ReadRecords(file, 4))
            {
                ProcessParameter p = run.Parameters.GetParameter(f[3]);
                if (p == null) continue;

                p.Tolerance.Display.Value = bool.Parse(f[0]);
                p.Tolerance.UpperBand.Value = float.Parse(f[1], CultureInfo.InvariantCulture);
                p.Tolerance.LowerBand.Value = float.Parse(f[2], CultureInfo.InvariantCulture);
                p.Tolerance.Apply();
            }
        }

        #endregion

        #region Tolerance Colours

        /// <summary>
        /// One colour a line as "#AARRGGBB", in the order given.
        /// </summary>
        public static void SaveColours(Color[] colours, string file)
        {
            var lines = new List<string>();
            foreach (Color c in colours)
                lines.Add(c.ToString(CultureInfo.InvariantCulture));
            WriteLines(file, lines);
        }

        public static IEnumerable<Color> LoadColours(string file)
        {
            var colours = new List<Color>();
            foreach (string[] f in ReadRecords(file, 1))
                colours.Add((Color)ColorConverter.ConvertFromString(f[0]));
            return colours;
        }

        #endregion

        #region Process Log Options

        /// <summary>
        /// The options file holds the chamber number on its only line.
        /// </summary>
        public static void SaveProcessLogOptions(int chamber)
        {
            WriteLines(GetUserFilename(ProcessLogOptionsFile), new[] { chamber.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Leaves chamber unchanged when nothing valid is stored.
        /// </summary>
        public static void LoadProcessLogOptions(ref int chamber)
        {
            int stored;
            string[] f = ReadRecords(GetUserFilename(ProcessLogOptionsFile), 1).FirstOrDefault();
            if (f != null && int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out stored))
                chamber = stored;
        }

        #endregion
    }
}

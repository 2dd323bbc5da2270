using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// One analysed step instance: where it ran and the statistics of one parameter in it, none
    /// when the run has no values of the parameter.
    /// </summary>
    public class StatisticalAnalysisInstance
    {
        public DateTime StartTime { get; set; }
        public string Recipe { get; set; }
        public string Step { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public double StepLength { get; set; }
        public string Batch { get; set; }
        public string Lot { get; set; }
        public string Source { get; set; }
        public string Comment { get; set; }

        public double? Min { get; set; }
        public double? Max { get; set; }
        public double? Range { get { return Max - Min; } }
        public double? Mean { get; set; }
        public double? StdDev { get; set; }
    }
}

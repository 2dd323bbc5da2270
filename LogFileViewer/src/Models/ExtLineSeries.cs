using System;
using OxyPlot.Series;

namespace LogFileViewer.Models
{
    /// <summary>
    /// A line series that knows the process parameter it plots and how it was plotted, so a graph
    /// layout can be saved and its series redrawn.
    /// </summary>
    public class ExtLineSeries : LineSeries
    {
        private int _maxDecimalPlaces = 3;
        private bool _xAxisAsTime;

        public ExtLineSeries()
        {
            UpdateTrackerFormat();
        }

        /// <summary>
        /// The tracker shows at most this many decimal places of the value.
        /// </summary>
        public int MaxDecimalPlaces
        {
            get { return _maxDecimalPlaces; }
            set { _maxDecimalPlaces = value; UpdateTrackerFormat(); }
        }

        /// <summary>
        /// When set, the tracker shows the x value as the time axis gives it rather than as a
        /// number.
        /// </summary>
        public bool XAxisAsTime
        {
            get { return _xAxisAsTime; }
            set { _xAxisAsTime = value; UpdateTrackerFormat(); }
        }

        /// <summary>
        /// A tolerance series draws a band limit rather than measured values.
        /// </summary>
        public bool IsTolerance { get; set; }

        public int DerivativeWindow { get; set; }

        public ProcessParameter Parameter { get; set; }

        /// <summary>
        /// The tolerance band of the plotted parameter, 0 without a parameter.
        /// </summary>
        public double UpperBand { get { return Parameter != null ? Parameter.Tolerance.UpperBand.Value : 0; } }
        public double LowerBand { get { return Parameter != null ? Parameter.Tolerance.LowerBand.Value : 0; } }

        private void UpdateTrackerFormat()
        {
            // {0} is the title, {1} and {2} the x axis title and value, {3} and {4} the y axis
            // title and value.
            string decimals = new string('#', Math.Max(0, _maxDecimalPlaces));
            TrackerFormatString = string.Format("{{0}}\n{{1}}: {0}\n{{3}}: {{4:0.{1}}}", _xAxisAsTime ? "{2}" : "{2:0.###}", decimals);
        }
    }
}

/*
 * Keeps running statistics over a stream of doubles without storing them. AddData updates min,
 * max, count and a running mean and sum of squared deviations (Welford's method). Mean and
 * StandardDeviation work out their results only when read and cache them until the next AddData or
 * Reset. The constructor calls Reset so the sentinels and flags are in place before the first
 * value.
 */
using System;

namespace LogFileViewer.Models
{
    public class StatisticsCalculator
    {

        /// <summary>
        /// Used to calculate the standard deviation of a set of numbers.
        /// </summary>
        private bool _meanComputationRequired;
        private double _mean;
        private bool _sdComputationRequired;
        private double _standardDeviation;
        private double _oldM;
        private double _newM;
        private double _oldS;
        private double _newS;

        #region Properties
        /// <summary>
        /// Min starts at double.MaxValue and Max at double.MinValue, the most negative double, so
        /// the first value replaces both; with no data they keep those sentinels.
        /// </summary>
        public double Min { get; private set; }
        public double Max { get; private set; }
        public long Count { get; private set; }

        public double Mean
        {
            get
            {
                if (_meanComputationRequired)
                {
                    if (Count > 0)
                        _mean = _newM;
                    else
                        _mean = 0.0f;

                    _meanComputationRequired = false;
                }

                return _mean;
            }
        }
        public double StandardDeviation
        {
            get
            {
                if (_sdComputationRequired)
                {
                    if (Count > 1)
                    {
                        // This is the sample variance, the sum divided by Count - 1. For values 2,
                        // 4, 6 the running sums end at mean 4 and S 8, giving variance 4 and
                        // deviation 2.
                        double variance = _newS / (Count - 1);
                        if (variance < -Double.Epsilon || Double.IsNaN(variance)) // rounding errors never make this negative, but they can make this a NaN
                            _standardDeviation = 0;
                        else
                            _standardDeviation = Math.Sqrt(variance);
                    }
                    else
                        _standardDeviation = 0;

                    _sdComputationRequired = false;
                }

                if (Double.IsNaN(_standardDeviation))
                    _standardDeviation = 0.0f;

                return _standardDeviation;
            }
        }
        #endregion

        public StatisticsCalculator()
        {
            Reset();
        }

        public void Reset()
        {
            Min = double.MaxValue;
            Max = double.MinValue;
            _mean = 0.0f;
            _standardDeviation = 0.0f;
            Count = 0;
            _meanComputationRequired = true;
            _sdComputationRequired = true;
        }

        public void AddData(double value)
        {
            if (value < Min)
                Min = value;
            if (value > Max)
                Max = value;
            Count++;

            if (Count == 1)
            {
                _oldM = _newM = value;
                _oldS = 0;
            }
            else
            {
                // delta is measured from the previous mean; the mean moves by delta/Count and S
                // grows by delta times the distance to the new mean. For 2 then 4: delta 2, mean
                // 3, S 0 + 2*(4-3) = 2.
                var delta = value - _oldM;
                _newM = _oldM + delta / Count;
                _newS = _oldS + delta * (value - _newM);

                // set up for next iteration
                _oldM = _newM;
                _oldS = _newS;
            }

            _meanComputationRequired = true;
            _sdComputationRequired = true;
        }
    }
}

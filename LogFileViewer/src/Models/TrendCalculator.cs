/*
 * Fits a least-squares straight line, y = Intercept + Slope·x, to points that are fed in one at a
 * time. AddData only updates the running sums and the x range, then marks the fit stale. Reading
 * Slope, Intercept, Start or End recomputes the fit from those sums when needed. The constructor
 * calls Reset, which clears all of this state.
 */
using System;

namespace LogFileViewer.Models
{
    public class TrendCalculator
    {
        
        /// <summary>
        /// Set when the sums change; the four fitted getters call Calculate only while it is set.
        /// </summary>
        private bool _recalculate;
        private double _sumX;
        private double _sumY;
        private double _sumX2;
        private double _sumXY;
        private double _minX;
        private double _maxX;
        private double _Slope;
        private double _Intercept;

        private double _Start;
        private double _End;
        private long _count;

        public double MinX
        {
            get
            {
                return _minX;
            }
        }
        public double MaxX
        {
            get
            {
                return _maxX;
            }
        }
        public double Slope
        {
            get
            {
                if (_recalculate)
                    Calculate();
                return _Slope;
            }
        }
        public double Intercept
        {
            get
            {
                if (_recalculate)
                    Calculate();
                return _Intercept;
            }
        }
        public double Start
        {
            get
            {
                if (_recalculate)
                    Calculate();
                return _Start;
            }
        }
        public double End
        {
            get
            {
                if (_recalculate)
                    Calculate();
                return _End;
            }
        }
        public long Count
        {
            get => _count;
            private set => _count = value;
        }

        public TrendCalculator()    
        {
            Reset();
        }

        private void Calculate()
        {
            // Cleared first because GetYValue below reads the Slope and Intercept getters, which
            // would otherwise call Calculate again.
            _recalculate = false;
            // For the points (0,1) and (1,3): (3 - 1·4/2) / (1 - 1·1/2) gives a slope of 2, and
            // 4/2 - 2·0.5 gives an intercept of 1.
            _Slope = (_sumXY - _sumX*_sumY/Count) / (_sumX2 - _sumX*_sumX/Count);
            _Intercept = _sumY/Count - _Slope*(_sumX/Count);
            // Start and End are the fitted y values at the smallest and largest x added.
            _Start = GetYValue(_minX);
            _End = GetYValue(_maxX);
        }

        public void Reset()
        {
            _sumX = 0;
            _sumX2 = 0;
            _sumY = 0;
            _sumXY = 0;
            Count = 0;
            // Extreme starting values, so the first AddData replaces both the minimum and the
            // maximum.
            _minX = Double.MaxValue;
            _maxX = Double.MinValue;
            _recalculate = true;
        }

        public void AddData(double x, double y)
        {
            _recalculate = true;
            Count++;
            _sumX += x;
            _sumX2 += x*x;
            _sumY += y;
            _sumXY += x*y;
            if (x < _minX)
                _minX = x;
            if (x > _maxX)
                _maxX = x;
        }

        public double GetYValue(double xValue)
        {
            return Intercept + Slope*xValue;
        }
    }
}

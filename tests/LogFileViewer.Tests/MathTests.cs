/*
 * Checks the numeric helpers in LogFileViewer.Models against hand-computed answers: a
 * least-squares polynomial fit, a running min/max/mean/deviation calculator and a straight-line
 * trend calculator. Each test feeds data in a set order and compares results to nine decimal
 * places, or through the Close comparer for whole arrays. The later tests add data after reading
 * results and call Reset, so they show that earlier reads do not freeze the answers.
 */
using System;
using LogFileViewer.Models;
using Xunit;

namespace LogFileViewer.Tests
{
    public class MathTests
    {
        [Fact]
        public void PolyFit_RecoversAKnownPolynomial()
        {
            // Samples y = 1 + 2x + 3x² exactly, so a degree-2 fit has no residual and must return
            // the generating coefficients.
            double[] x = { 0, 1, 2, 3, 4, 5 };
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                y[i] = 1 + 2 * x[i] + 3 * x[i] * x[i];

            var fit = new PolyFit(x, y, 2);

            // Coeff runs lowest order first: constant 1, then 2 for x, then 3 for x².
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, fit.Coeff, new Close());
            // Fit returns one y per x given; at x = 2 the polynomial is 1 + 4 + 12 = 17.
            Assert.Equal(17, fit.Fit(new[] { 2.0 })[0], 9);
        }

        // y = x² through 0..3 has the least-squares line y = 3x - 1.
        [Fact]
        public void PolyFit_LowerOrderGivesTheLeastSquaresFit()
        {
            var fit = new PolyFit(new double[] { 0, 1, 2, 3 }, new double[] { 0, 1, 4, 9 }, 1);

            Assert.Equal(new[] { -1.0, 3.0 }, fit.Coeff, new Close());
        }

        [Fact]
        public void PolyFit_RejectsArraysOfDifferentLength()
        {
            Assert.Throws<ArgumentException>(() => new PolyFit(new double[] { 0, 1, 2 }, new double[] { 0, 1 }, 1));
        }

        [Fact]
        public void Statistics_GiveMinMaxMeanAndSampleDeviation()
        {
            var calc = new StatisticsCalculator();
            foreach (double v in new double[] { 4, 2, 6 })
                calc.AddData(v);

            // For 4, 2, 6 the deviation is sqrt((0 + 4 + 4) / (3 - 1)) = 2; dividing by n would
            // give about 1.633, so this pins the n - 1 divisor.
            Assert.Equal(2, calc.Min);
            Assert.Equal(6, calc.Max);
            Assert.Equal(3, calc.Count);
            Assert.Equal(4, calc.Mean, 9);
            Assert.Equal(2, calc.StandardDeviation, 9);
        }

        // Mean and deviation are cached between reads, so each add and Reset must invalidate them.
        [Fact]
        public void Statistics_FollowLaterDataAndReset()
        {
            var calc = new StatisticsCalculator();
            calc.AddData(10);
            Assert.Equal(10, calc.Mean, 9);
            // A single value gives 0 rather than a division by n - 1 = 0.
            Assert.Equal(0, calc.StandardDeviation);

            calc.AddData(20);
            Assert.Equal(15, calc.Mean, 9);
            // The squared distances of 10 and 20 from 15 sum to 50, over n - 1 = 1.
            Assert.Equal(Math.Sqrt(50), calc.StandardDeviation, 9);

            calc.Reset();
            Assert.Equal(0, calc.Mean);
            Assert.Equal(0, calc.StandardDeviation);
            // Min and Max return to sentinels, so the next value added becomes both.
            Assert.Equal(double.MaxValue, calc.Min);
            Assert.Equal(double.MinValue, calc.Max);

            calc.AddData(3);
            calc.AddData(5);
            Assert.Equal(4, calc.Mean, 9);
            // 3 and 5 give sqrt((1 + 1) / 1) = sqrt(2), so the values from before Reset no longer
            // count.
            Assert.Equal(Math.Sqrt(2), calc.StandardDeviation, 9);
        }

        [Fact]
        public void Trend_GivesSlopeInterceptAndEnds()
        {
            var trend = new TrendCalculator();
            // Points arrive out of x order yet lie on y = 2x + 1, so the fit is exact and
            // GetYValue(3) extrapolates to 7.
            trend.AddData(2, 5);
            trend.AddData(0, 1);
            trend.AddData(1, 3);

            Assert.Equal(2, trend.Slope, 9);
            Assert.Equal(1, trend.Intercept, 9);
            Assert.Equal(1, trend.Start, 9);
            Assert.Equal(5, trend.End, 9);
            Assert.Equal(7, trend.GetYValue(3), 9);
        }

        // (0,1), (1,3), (2,5), (3,4): slope 5.5 / 5 = 1.1, intercept 3.25 - 1.1 * 1.5 = 1.6.
        [Fact]
        public void Trend_FollowsLaterDataAndReset()
        {
            var trend = new TrendCalculator();
            trend.AddData(0, 1);
            trend.AddData(1, 3);
            trend.AddData(2, 5);
            Assert.Equal(2, trend.Slope, 9);

            trend.AddData(3, 4);
            Assert.Equal(1.1, trend.Slope, 9);
            Assert.Equal(1.6, trend.Intercept, 9);
            // End is the line's value at the largest x, 1.6 + 1.1 * 3 = 4.9, not the stored y of
            // 4.
            Assert.Equal(4.9, trend.End, 9);

            trend.Reset();
            trend.AddData(10, 0);
            trend.AddData(20, 10);
            // Slope 10 / 10 = 1 and intercept 0 - 1 * 10 = -10; MinX of 10 shows the earlier x
            // values were cleared.
            Assert.Equal(1, trend.Slope, 9);
            Assert.Equal(-10, trend.Intercept, 9);
            Assert.Equal(10, trend.MinX);
        }

        /// <summary>
        /// GetHashCode returns one constant so that any two values Equals calls close also hash
        /// alike.
        /// </summary>
        private class Close : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}

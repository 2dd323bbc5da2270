using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// LU decomposition of a square matrix with partial (row) pivoting: the rows of A reordered by
    /// the pivot vector equal L times U, where L has a unit diagonal and is kept below the diagonal
    /// of _lu, and U on and above it.
    /// </summary>
    public class LuDecomposition
    {
        private readonly double[,] _lu;
        private readonly int[] _pivot;
        private readonly int _n;

        public LuDecomposition(IROMatrix a)
        {
            if (a.Rows != a.Columns)
                throw new ArgumentException("Matrix must be square.");

            _n = a.Rows;
            _lu = new double[_n, _n];
            _pivot = new int[_n];
            for (int i = 0; i < _n; i++)
            {
                _pivot[i] = i;
                for (int j = 0; j < _n; j++)
                    _lu[i, j] = a[i, j];
            }

            for (int k = 0; k < _n; k++)
            {
                // The row with the largest value in column k becomes the pivot row, which keeps
                // the multipliers at most 1 in size.
                int p = k;
                for (int i = k + 1; i < _n; i++)
                    if (Math.Abs(_lu[i, k]) > Math.Abs(_lu[p, k])) p = i;

                if (p != k)
                {
                    for (int j = 0; j < _n; j++)
                    {
                        double t = _lu[p, j]; _lu[p, j] = _lu[k, j]; _lu[k, j] = t;
                    }
                    int s = _pivot[p]; _pivot[p] = _pivot[k]; _pivot[k] = s;
                }

                // A zero pivot leaves the column as it is; Solve then reports the matrix singular.
                if (_lu[k, k] == 0) continue;

                for (int i = k + 1; i < _n; i++)
                {
                    double m = _lu[i, k] /= _lu[k, k];
                    for (int j = k + 1; j < _n; j++)
                        _lu[i, j] -= m * _lu[k, j];
                }
            }
        }

        private bool IsNonSingular
        {
            get
            {
                for (int k = 0; k < _n; k++)
                    if (_lu[k, k] == 0) return false;
                return true;
            }
        }

        /// <summary>
        /// Gives X with A * X = b, one column of X for each column of b.
        /// </summary>
        public Matrix Solve(IROMatrix b)
        {
            if (b.Rows != _n)
                throw new ArgumentException("Matrix row dimensions must agree.");
            if (!IsNonSingular)
                throw new InvalidOperationException("Matrix is singular.");

            var x = new Matrix(_n, b.Columns);
            for (int c = 0; c < b.Columns; c++)
            {
                // Forward substitution through L with the pivoted right-hand side, then back
                // substitution through U.
                for (int i = 0; i < _n; i++)
                {
                    double sum = b[_pivot[i], c];
                    for (int j = 0; j < i; j++)
                        sum -= _lu[i, j] * x[j, c];
                    x[i, c] = sum;
                }
                for (int i = _n - 1; i >= 0; i--)
                {
                    double sum = x[i, c];
                    for (int j = i + 1; j < _n; j++)
                        sum -= _lu[i, j] * x[j, c];
                    x[i, c] = sum / _lu[i, i];
                }
            }
            return x;
        }
    }
}

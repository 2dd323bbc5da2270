using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// A dense rows x columns matrix of doubles, all zero when created.
    /// </summary>
    public class Matrix : IMapackMatrix
    {
        private readonly double[,] _data;

        public Matrix(int rows, int columns)
        {
            _data = new double[rows, columns];
        }

        public int Rows { get { return _data.GetLength(0); } }

        public int Columns { get { return _data.GetLength(1); } }

        public double this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        public Matrix Transpose()
        {
            var result = new Matrix(Columns, Rows);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    result[j, i] = _data[i, j];
            return result;
        }

        /// <summary>
        /// This matrix times b, so b must have as many rows as this matrix has columns.
        /// </summary>
        public Matrix Product(IROMatrix b)
        {
            if (b.Rows != Columns)
                throw new ArgumentException("Matrix dimensions do not agree.");

            var result = new Matrix(Rows, b.Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < b.Columns; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < Columns; k++)
                        sum += _data[i, k] * b[k, j];
                    result[i, j] = sum;
                }
            return result;
        }

        public LuDecomposition GetLuDecomposition()
        {
            return new LuDecomposition(this);
        }
    }
}

/*
 * Fits a least-squares polynomial to paired x and y samples and evaluates it at new points. The
 * constructor builds a matrix of powers of x, forms the normal equations (XᵀX)c = Xᵀy, and solves
 * them through an LU decomposition. It stores the coefficients in Coeff, lowest power first. Fit
 * then sums each coefficient times the matching power of every input x.
 */
using System;
using System.Linq;


namespace LogFileViewer.Models
{
    public class PolyFit 
    {
        public double[] Coeff{ get; private set; }

        /// <summary>
        /// Fits a polynomial curve to the series.
        /// </summary>
        /// <param name="x">The x values.</param>
        /// <param name="y">The y values.</param>
        /// <param name="polynomialorder">The polynomialorder.</param>
        public PolyFit(double[] x, double[] y, int polynomialorder)
        {
            // polynomialorder is raised by one in place and becomes the column count, so order 2
            // gives three columns for 1, x and x².
            Matrix mx = new Matrix(x.Count(), polynomialorder = polynomialorder + 1);
            Matrix my = new Matrix(x.Count(), 1);
            if (x.Length != y.Length)
            {
                throw new ArgumentException("x and y array lengths do not match!");
            }

            // copy y matrix
            for (int i = 0; i < y.Count(); i++)
            {
                my[i, 0] = y[i];
            }

            for (int i = 0; i < x.Count(); i++)
            {
                double dVal = 1;
                for (int j = 0; j < polynomialorder; j++)
                {
                    // Row i holds 1, x, x², and so on; for x = 3 at order 2 the row is 1, 3, 9.
                    mx[i, j] = dVal;
                    dVal *= x[i];
                }
            }
            var mxTranspose = mx.Transpose();
            var left = mxTranspose.Product(mx);
            var right = mxTranspose.Product(my);
            var decomposition = left.GetLuDecomposition();
            // solve for the solution matrix            
            var mMatrixSolutionForPolynomialCoefficents = decomposition.Solve(right);
            Coeff = new double[mMatrixSolutionForPolynomialCoefficents.Rows];

            // copy to array
            for (int i = 0; i < mMatrixSolutionForPolynomialCoefficents.Rows; i++)
                Coeff[i] = mMatrixSolutionForPolynomialCoefficents[i, 0];
        }

        public double[] Fit(double[] x)
        {
            var ret = new double [x.Length];
            var i = 0;
            foreach (var dLoc in x)
            {
                // k tracks the current power of x, starting at x⁰. With Coeff {1, 2, 3} and x = 2,
                // the result is 1 + 4 + 12 = 17.
                var k = 1.0;                
                foreach (var coeff in Coeff)
                {
                    ret[i] += coeff*k;
                    k *= dLoc;                    
                }
                i = i + 1;
            }

            return ret;
        }
    }

}

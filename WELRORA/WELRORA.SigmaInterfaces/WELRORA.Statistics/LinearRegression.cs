using System;

namespace WELRORA.Statistics
{
    /// <summary>
    /// Weighted linear least squares: finds C so that y[j] ≈ sum over i of C[i] * x[i, j].
    /// </summary>
    public class LinearRegression
    {
        /// <summary>
        /// The fitted coefficients, one per row of x.
        /// </summary>
        public double[] C { get; private set; }

        /// <summary>
        /// Fits y (one value per point) to the rows of x (x[i, j]: function i at point j), each
        /// point weighted with w[j]. False when there are fewer points than coefficients or the
        /// normal equations are singular.
        /// </summary>
        public bool Regress(double[] y, double[,] x, double[] w)
        {
            int m = x.GetLength(0), n = x.GetLength(1);
            if (n < m || y.Length < n || w.Length < n)
            {
                return false;
            }
            var a = new double[m, m + 1];
            for (int i = 0; i < m; i++)
            {
                for (int k = 0; k < m; k++)
                {
                    double sum = 0;
                    for (int j = 0; j < n; j++)
                    {
                        sum += w[j] * x[i, j] * x[k, j];
                    }
                    a[i, k] = sum;
                }
                double right = 0;
                for (int j = 0; j < n; j++)
                {
                    right += w[j] * x[i, j] * y[j];
                }
                a[i, m] = right;
            }
            var c = new double[m];
            if (!Solve(a, m, c))
            {
                return false;
            }
            C = c;
            return true;
        }

        /// <summary>
        /// Gaussian elimination with partial pivoting on the augmented matrix.
        /// </summary>
        private static bool Solve(double[,] a, int m, double[] result)
        {
            for (int col = 0; col < m; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < m; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (a[pivot, col] == 0 || double.IsNaN(a[pivot, col]))
                {
                    return false;
                }
                for (int k = 0; k <= m; k++)
                {
                    double t = a[col, k];
                    a[col, k] = a[pivot, k];
                    a[pivot, k] = t;
                }
                for (int row = col + 1; row < m; row++)
                {
                    double factor = a[row, col] / a[col, col];
                    for (int k = col; k <= m; k++)
                    {
                        a[row, k] -= factor * a[col, k];
                    }
                }
            }
            for (int row = m - 1; row >= 0; row--)
            {
                double sum = a[row, m];
                for (int k = row + 1; k < m; k++)
                {
                    sum -= a[row, k] * result[k];
                }
                result[row] = sum / a[row, row];
            }
            return true;
        }
    }
}

using System;
using System.Collections.Generic;

namespace QuateVia.ingame
{
    /// <summary>
    /// Least squares polynomial fitting of points.
    /// </summary>
    public static class CurveFunctions
    {
        public struct PointF
        {
            public float X;
            public float Y;

            public PointF(float x, float y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// The value of the polynomial with the given coefficients (constant term first) at x.
        /// </summary>
        public static double F(List<double> coeffs, double x)
        {
            double total = 0;
            double xPower = 1;
            for (int i = 0; i < coeffs.Count; i++)
            {
                total += coeffs[i] * xPower;
                xPower *= x;
            }
            return total;
        }

        /// <summary>
        /// The coefficients (constant term first) of the polynomial of the given degree that fits the points best.
        /// </summary>
        public static List<double> FindPolynomialLeastSquaresFit(List<PointF> points, int degree)
        {
            // Normal equations: coeffs[j, k] = sum of x^(j + k), last column = sum of y * x^j.
            int size = degree + 1;
            double[,] coeffs = new double[size, size + 1];
            for (int j = 0; j < size; j++)
            {
                for (int k = 0; k < size; k++)
                {
                    double sum = 0;
                    foreach (PointF pt in points)
                    {
                        // Math.Pow(0, 0) is 1, so the constant-term entry counts the points,
                        // including those at X = 0.
                        sum += Math.Pow(pt.X, j + k);
                    }
                    coeffs[j, k] = sum;
                }

                double ySum = 0;
                foreach (PointF pt in points)
                {
                    ySum += pt.Y * Math.Pow(pt.X, j);
                }
                coeffs[j, size] = ySum;
            }

            return GaussianElimination(coeffs);
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting on an augmented size x (size + 1) matrix.
        /// The array is changed in place.
        /// </summary>
        private static List<double> GaussianElimination(double[,] coeffs)
        {
            int size = coeffs.GetUpperBound(0) + 1;
            for (int i = 0; i < size; i++)
            {
                // Bring the row with the largest value in this column up.
                int maxRow = i;
                for (int r = i + 1; r < size; r++)
                {
                    if (Math.Abs(coeffs[r, i]) > Math.Abs(coeffs[maxRow, i]))
                    {
                        maxRow = r;
                    }
                }
                if (maxRow != i)
                {
                    for (int c = 0; c <= size; c++)
                    {
                        double temp = coeffs[i, c];
                        coeffs[i, c] = coeffs[maxRow, c];
                        coeffs[maxRow, c] = temp;
                    }
                }

                // After pivoting, a zero here means the whole column from row i down is zero. Only
                // an exact zero is caught; near-singular input still divides.
                if (coeffs[i, i] == 0)
                {
                    throw new ArithmeticException("There is no unique solution for these points.");
                }

                // Rows above the pivot are eliminated as well as those below, so the matrix ends
                // up diagonal and each result is one division.
                for (int r = 0; r < size; r++)
                {
                    if (r == i)
                    {
                        continue;
                    }
                    double factor = coeffs[r, i] / coeffs[i, i];
                    // Columns left of i are already zero in the pivot row, so the update can start
                    // at i.
                    for (int c = i; c <= size; c++)
                    {
                        coeffs[r, c] -= factor * coeffs[i, c];
                    }
                }
            }

            List<double> result = new List<double>(size);
            for (int i = 0; i < size; i++)
            {
                result.Add(coeffs[i, size] / coeffs[i, i]);
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.Statistics
{
    /// <summary>
    /// Simple statistics of a series of values.
    /// </summary>
    public static class StatisticsExtensions
    {
        /// <summary>
        /// The mean of the values.
        /// </summary>
        public static double GetAverage(this IEnumerable<double> values)
        {
            return values.Average();
        }

        /// <summary>
        /// The largest distance of a value from the given value (e.g. the average).
        /// </summary>
        public static double GetMaxDeviation(this IEnumerable<double> values, double reference)
        {
            return values.Max(v => Math.Abs(v - reference));
        }
    }
}

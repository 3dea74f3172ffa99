using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Stage positions as plain XY points (meters), e.g. to relate them to a wafer map.
    /// </summary>
    public static class PositionExtensions
    {
        public static Point XYToWindowPoint(this BaseXYVector vector)
        {
            return new Point(vector.x, vector.y);
        }

        /// <summary>
        /// The x and y of each position, in the same order.
        /// </summary>
        public static List<Point> PositionsToXYPoints(this IEnumerable<Position> positions)
        {
            return positions.Select(p => p.XYToWindowPoint()).ToList();
        }
    }
}

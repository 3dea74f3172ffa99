using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Plain vector arithmetic on points.
    /// </summary>
    public static class SimpleVectorMathematics
    {
        /// <summary>
        /// The distance between the points.
        /// </summary>
        public static double Distance(Point a, Point b)
        {
            return (a - b).Length;
        }
    }
}

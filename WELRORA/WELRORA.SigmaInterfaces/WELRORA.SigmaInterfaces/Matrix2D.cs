using System;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The rotation of a wafer on the stage: turns positions within the wafer (map) into stage positions.
    /// </summary>
    public class Matrix2D
    {
        private readonly double _cos;
        private readonly double _sin;

        /// <param name="angle">The rotation in radians, counterclockwise.</param>
        public Matrix2D(double angle)
        {
            Angle = angle;
            _cos = Math.Cos(angle);
            _sin = Math.Sin(angle);
        }

        /// <summary>
        /// The rotation in radians.
        /// </summary>
        public double Angle { get; }

        /// <summary>
        /// Rotates the relative point and adds it to the origin, e.g. with a rotation of 90° the
        /// relative point (1, 0) from origin (10, 10) gives (10, 11).
        /// </summary>
        public Point ConvertRelativePointToAbsolutePoint(Point origin, Point relativePoint)
        {
            return new Point(origin.X + _cos * relativePoint.X - _sin * relativePoint.Y,
                             origin.Y + _sin * relativePoint.X + _cos * relativePoint.Y);
        }
    }
}

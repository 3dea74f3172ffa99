using System;
using WELRORA.CondorSigma;

namespace WELRORA.SensorAssemblies
{
    /// <summary>
    /// The concentricity correction of a rotating tool: at a rotation of p degrees the tool tip is
    /// off the rotation centre by the axis' correction vector turned by p.
    /// </summary>
    public static class ConcentricityCorrection
    {
        /// <summary>
        /// Takes the correction out of a position it was applied to: x and y less the correction
        /// vector turned by the position's p (degrees); z and p are kept. A new position is returned.
        /// </summary>
        public static Position ApplyReverse(Position position, IHasPAxis sensorWithPAxis)
        {
            if (position == null)
            {
                return null;
            }
            var result = new Position(position);
            var vector = sensorWithPAxis?.Axis?.ConcentricityCorrectionVector;
            if (vector != null)
            {
                double angle = position.p * Math.PI / 180.0;
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                result.x -= cos * vector.x - sin * vector.y;
                result.y -= sin * vector.x + cos * vector.y;
            }
            return result;
        }
    }
}

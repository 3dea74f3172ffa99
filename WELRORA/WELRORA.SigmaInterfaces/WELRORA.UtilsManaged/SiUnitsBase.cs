using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Constants and conversions between SI units and the other units the program shows.
    /// </summary>
    public static class SiUnitsBase
    {
        /// <summary>
        /// Newton per kilogram-force (standard gravity).
        /// </summary>
        public const double NewtonPerKilogramForce = 9.80665;

        public static double DegreesFromRadians(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}

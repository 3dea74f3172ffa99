using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The measuring head with its sensor positions. With two sensors the head can be spread,
    /// so that the camera sees the point between them.
    /// </summary>
    public interface IMeasurementUnit
    {
        ISensorAssembly[] SensorAssemblies { get; }

        /// <summary>
        /// Zero-based position of the active sensor.
        /// </summary>
        int PositionIndexActiveSensor { get; }

        /// <summary>
        /// True while the head is spread (between the two sensors).
        /// </summary>
        bool InBetween2Sensors { get; }

        bool TouchdownProviderMeasuresClampDistance { get; }

        /// <summary>
        /// Spreads (true) or unspreads (false) the head.
        /// </summary>
        void OptimizeForCameraPosition(bool optimize);

        /// <summary>
        /// Homes the P axis.
        /// </summary>
        void Home(bool waitUntilDone);

        /// <summary>
        /// A picture of the unit with its sensors, in the given size.
        /// </summary>
        UIElement GetUserControlMUPicture(double width, double height);
    }
}

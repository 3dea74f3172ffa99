namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// Holds an image processing program and the detection settings it runs with.
    /// </summary>
    public interface IContainsImagingProcessData
    {
        /// <summary>
        /// The program as an opaque byte block of the image processing library.
        /// </summary>
        byte[] ImageProcessingProgram { get; set; }

        /// <summary>
        /// The test direction: true blue, false the other one, null not fixed.
        /// </summary>
        bool? BlueDirection { get; }

        /// <summary>
        /// The distance from the object to the test point, in camera pixels.
        /// </summary>
        double PixelDist { get; set; }

        double TeachedAngle { get; set; }

        bool IgnoreRotation { get; }
    }
}

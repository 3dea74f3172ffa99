using System.Collections.Generic;

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// Finds a wire (or another object) in a picture with an image processing program.
    /// </summary>
    public interface IWireDetect
    {
        /// <summary>
        /// True to look for a wire, false for another object.
        /// </summary>
        bool WireDetect { get; set; }

        /// <summary>
        /// False when the library cannot be used, e.g. without a valid licence.
        /// </summary>
        bool CheckIfAvailable();

        void SetShapeModelDictionary(IDictionary<string, byte[]> shapeModelDictionary);

        void SetDetectionControlSettings(IContainsImagingProcessData settings);

        /// <summary>
        /// Runs the program on the picture file. The found position is in pixels from the picture
        /// centre and the rotation in degrees; all three are NaN when nothing is found.
        /// </summary>
        void Analysis(string pictureFile, byte[] imageProcessingProgram, out double dX, out double dY, out double dRotation);
    }
}

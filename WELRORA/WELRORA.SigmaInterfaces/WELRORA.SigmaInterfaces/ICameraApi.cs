using System.Drawing;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A camera: pictures, exposure and the focus search settings. Exposure parameters are an
    /// opaque byte block that only the camera itself interprets.
    /// </summary>
    public interface ICameraApi : IPeripheral
    {
        string SerialNumber { get; }

        /// <summary>
        /// The area the focus search looks at; null for the whole picture.
        /// </summary>
        Rectangle? FocusArea { get; set; }

        int NrOfPicturesPerTravelDistance { get; set; }

        double TravelDistanceFindFocus { get; set; }

        byte[] GetExposureParameters();

        void ApplyExposureParameters(byte[] exposureParameters);

        /// <summary>
        /// The size of one pixel in meters.
        /// </summary>
        void GetPixelSizes(out double pixelSizeX, out double pixelSizeY);

        Bitmap TakePicture();

        void TakePicture(string filePath);

        /// <summary>
        /// A live preview; clicking in it moves the stage through clickToMove when given.
        /// </summary>
        UIElement GetUIElementCameraPreview(IMoveXY clickToMove = null, UIElement overlay = null);

        /// <summary>
        /// The settings control for exposure, lights and resolution; null when the camera has none.
        /// </summary>
        UIElement GetUIElement_Exposure_Lights_Resolution();

        void SanityCheck();

        /// <summary>
        /// Copies the configuration of the camera into the directory.
        /// </summary>
        void Backup(string directory);
    }
}

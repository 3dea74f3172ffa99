using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// A fiducial recognition (pattern matching) library. Recognition parameters are an opaque
    /// byte block of the library; fiducialResult is its result object of a fiducial.
    /// </summary>
    public interface IFiducialRecognitionApi
    {
        /// <summary>
        /// The name an automation stores to choose this library.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// The display name of the kind of fiducial this library finds.
        /// </summary>
        string FiducialTypeName { get; }

        /// <summary>
        /// Set when a fiducial to look for has been taught.
        /// </summary>
        bool ValidFiducialSet { get; set; }

        /// <summary>
        /// False when the library cannot be used, e.g. without a valid licence.
        /// </summary>
        bool CheckIfAvailable();

        void SetFiducial(Bitmap fiducial);

        void SetShapeModelDictionary(IDictionary<string, byte[]> shapeModelDictionary);

        /// <summary>
        /// Finds the fiducial in the picture file; the offsets are from the picture centre, X and
        /// Y in meters, P in degrees. False when it is not found.
        /// </summary>
        bool GetFiducialFromCenter(string pictureFile, ICameraApi camera, byte[] fiducialParameters, object fiducialResult, out double offsetX, out double offsetY, out double offsetP);

        UIElement GetImageProcessEditorControl(IContainsImagingProcessData data, object fiducialResult, string halconPath, string picturePath, ICameraApi camera);

        /// <summary>
        /// Writes the program edited in the editor control into data.
        /// </summary>
        void SaveImageProcessProgramInControl(UIElement editorControl, IContainsImagingProcessData data);

        UIElement GetImageProcessMonitorControl(object fiducialResult);
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// Finds a wire (or another object) in a picture with an image processing program.
    /// </summary>
    public interface IWireDetect : IDisposable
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

        /// <summary>
        /// The percentage (0 to 100) the last automatic grading found.
        /// </summary>
        double Percentage { get; }

        /// <summary>
        /// A window that grades the picture with the program and shows the result; after it is
        /// closed <see cref="Percentage"/> holds the grading.
        /// </summary>
        Window GetAutoGradingWindow(byte[] imageProcessingProgram, string picturePath, string gradingText);

        /// <summary>
        /// The editor of an image processing program, for the data's program (null for a new one).
        /// </summary>
        UIElement GetImageProcessEditorControl(IContainsImagingProcessData data);

        /// <summary>
        /// Loads the picture and the data's program into the editor; the camera (may be null) gives live pictures.
        /// </summary>
        void SetImageProcessEditControl(UIElement editorControl, string picturePath, IContainsImagingProcessData data, ICameraApi camera);

        /// <summary>
        /// Writes the program edited in the editor back into the data.
        /// </summary>
        void SaveImageProcessProgramInControl(UIElement editorControl, IContainsImagingProcessData data);

        /// <summary>
        /// The title of the window that shows the image-processing editor.
        /// </summary>
        string ImageEditorTitle { get; }

        /// <summary>
        /// The image-processing editor on the camera views of the machine; null when there is none.
        /// </summary>
        UIElement GetImageProcessEditorControl(IContainsImagingProcessData data, IEnumerable<UserControl> cameraControls, IGetStagePosition stagePositionSource);

        /// <summary>
        /// Shows the image file in the editor.
        /// </summary>
        void SetImage(UIElement editorControl, string imageFile);

        /// <summary>
        /// An overview of the image processing (version, licence) for the information screen.
        /// </summary>
        UIElement GetOverView(string halconDirectory, Window owner);
    }
}

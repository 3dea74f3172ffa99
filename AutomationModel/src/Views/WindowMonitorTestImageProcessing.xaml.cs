namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using WELRORA.BridgeInterfaces;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Shows a running automation's test image processing: the camera, whether image processing
    /// is available, and the result of the latest position. It only displays; closing it does not
    /// affect the run.
    /// </summary>
    public partial class WindowMonitorTestImageProcessing : Window
    {
        public WindowMonitorTestImageProcessing()
        {
            this.InitializeComponent();
            this.Closed += (s, e) => contentCameraPreview.Content = null;
        }

        /// <summary>
        /// Shows the preview of the given camera; null shows none.
        /// </summary>
        public void LoadCameraPreview(ICameraApi cameraApi)
        {
            try
            {
                contentCameraPreview.Content = null;
                contentCameraPreview.Content = cameraApi?.GetUIElementCameraPreview();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Shows whether the image processing library can be used (e.g. has a valid licence).
        /// </summary>
        public void LoadWireDetect(IWireDetect wireDetect)
        {
            if (wireDetect == null)
            {
                textWireDetect.Text = "No image processing configured.";
            }
            else
            {
                textWireDetect.Text = wireDetect.CheckIfAvailable() ? "Image processing available." : "Image processing not available.";
            }
        }

        /// <summary>
        /// Shows the outcome of the image processing of one position.
        /// </summary>
        public void LoadWireDetectPosition(TestImageProcessingPosition tip)
        {
            textDesignation.Text = tip?.Designation;
            textMessage.Text = tip?.ImageProcessingMessage;
            if (tip == null || !tip.PerformTest)
            {
                textResult.Text = tip == null ? null : "Not found; the test is not performed.";
                return;
            }
            var length = new FormatterLengthToUserPreference();
            var angle = new FormatterAngleToUserPreference();
            textResult.Text = string.Format("dx: {0}, dy: {1} {2}, angle: {3} {4}",
                length.Convert(tip.DistX, typeof(string), null, UnitLengthPreset.Culture),
                length.Convert(tip.DistY, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets,
                angle.Convert(tip.HookAngle, typeof(string), null, UnitAnglePreset.Culture), UnitAnglePreset.UnitInBrackets);
        }
    }
}

using System;
using System.IO;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Services
{
    /// <summary>
    /// Takes a picture of a test location during a run: the stage brings the camera over the
    /// location, the picture is saved, and the tool goes back to the location.
    /// </summary>
    public static class TakePictureDuringAutomationService
    {
        /// <summary>
        /// Uses the run's camera position and exposure, or the tester's default picture position
        /// when the run has none. Without a camera only a log message is given. A failing picture
        /// raises a resolvable error (the operator may retry or skip).
        /// </summary>
        public static void TakePicture(ITester tester, string fileName, RunSettings runSettings, Position position)
        {
            if (tester == null || runSettings == null || string.IsNullOrEmpty(fileName))
            {
                return;
            }

            StagePosition cameraPosition = runSettings.CameraPosition == StagePosition.Undefined
                ? tester.StagePositionForPicturesAfterMeasurement
                : runSettings.CameraPosition;
            ICameraApi camera = tester.CameraFromStagePosition(cameraPosition);
            if (camera == null)
            {
                runSettings.LogAutomationMessage = $"No camera at stage position {cameraPosition}: no picture taken for {Path.GetFileName(fileName)}.";
                return;
            }

            Position testPosition = position ?? tester.GetPosition();
            try
            {
                tester.ToStagePosition(testPosition, cameraPosition, runSettings.SafeZHeight);
                if (runSettings.CameraExposure != null)
                {
                    tester.AppliedCameraParameters(camera, runSettings.CameraExposure, null, null);
                }
                string folder = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // An older file is removed first, so a file found afterwards is this picture.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                camera.TakePicture(fileName);
                if (!File.Exists(fileName))
                {
                    throw new IOException($"The camera wrote no picture to '{fileName}'.");
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                throw new ResolvableRunAutomationException($"Picture '{Path.GetFileName(fileName)}' could not be taken", AutomationApplicationErrors.TakePictureError, ex);
            }
            finally
            {
                TesterServices.SetStagePosition(tester, runSettings, StagePosition.ToolPosition);
                TesterServices.SafeGotoPosition(tester, runSettings, testPosition, runSettings.LowSpeed);
            }
        }
    }
}

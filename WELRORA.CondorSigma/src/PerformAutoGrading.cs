/*
 * Gets a grading image into a fixed "halcon.png" under the given directory and hands it to an
 * IWireDetect window. The image comes either from copying a given picture or from the camera at
 * the tester's current stage position. The grading overloads show the auto-grading window and
 * store the percentage it leaves behind. The create/edit overloads open an image processing editor
 * and return the program it saved. The class passes itself to the editor as
 * IContainsImagingProcessData, so ImageProcessingProgram is the shared slot: it is set before a
 * window opens and read back after the editor saves.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	public class PerformAutoGrading:SimpleINotifyPropertyChangedImplementation, IContainsImagingProcessData
	{
		public byte[] ImageProcessingProgram
		{
			get; set;
		}

		/// <summary>
		/// Fixed answer for readers of this object through IContainsImagingProcessData; nothing in
		/// the class changes it, and IgnoreRotation below is likewise fixed at false.
		/// </summary>
		public Boolean? BlueDirection
		{
			get
			{
				return null;
			}
		}

		public Double PixelDist
		{
			get; set;
		}

		public Double TeachedAngle
		{
			get; set;
		}

		public Boolean IgnoreRotation
		{
			get
			{
				return false;
			}
		}

		public IDictionary<string, byte[]> ShapeModelDictionary
		{
			get;
			set;
		}

		/// <summary>
		/// Null means no grade has been produced; it is set only after the auto-grading window
		/// closes, and only the camera overload resets it.
		/// </summary>
		public byte? Percentage
		{
			get; set;
		}

		public PerformAutoGrading()
		{
			Percentage = null;
		}

		/// <summary>
		/// Success is judged solely by the file existing after TakePicture; on failure the user
		/// sees an error and null is returned, which both window helpers treat as nothing to show.
		/// </summary>
		string MakePictureForAutoGrading(Window parentWindow, string halconDir, ICameraApi currentCameraApi)
		{
			string picturePath = Path.Combine(halconDir, "halcon.png");

			currentCameraApi.TakePicture(picturePath);

			if (!File.Exists(picturePath))
			{
				Utils.MessageBoxImpl.MessageBoxShow(parentWindow,
						String.Format("No picture is stored at {0}.", picturePath),
						MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

				return null;
			}

			return picturePath;
						
		}

		void ShowAutoGradingMonitor(IWireDetect wireDetect, string picturePath, string halconDir, String gradingtext, String measurementtext)
		{
			if ((wireDetect != null) && (picturePath != null) && (File.Exists(picturePath)))
			{
				Window win = wireDetect.GetAutoGradingWindow(ImageProcessingProgram, picturePath, gradingtext);
				// Appends the measurement text in parentheses, e.g. "Grading" becomes "Grading
				// (M1)".
				win.Title = String.Format("{0} ({1})", win.Title, measurementtext);
				win.ShowDialog();

				{					
					// Read only after ShowDialog returns, so it holds what the dialog left in
					// wireDetect; Convert.ToByte throws if that value lies outside 0 to 255.
					Percentage = Convert.ToByte(wireDetect.Percentage);					
				}
			}
		}

		/// <summary>
		/// Works from an existing picture; Percentage is not reset here, so an earlier grade
		/// survives if no window ends up shown.
		/// </summary>
		public void GetAutoGradingPercentage(IWireDetect wireDetect,
			string halconDir, byte[] currentProgram, string currentPicturePath,
			string gradingtext, string measurementtext)
		{
			ImageProcessingProgram = null;
			string picturePath = Path.Combine(halconDir, "halcon.png");

			if ((currentPicturePath != null) && (!String.IsNullOrEmpty(currentPicturePath)))
			{
				// Overwrite is allowed, replacing any picture left by an earlier run.
				File.Copy(currentPicturePath, picturePath, true);

				ImageProcessingProgram = currentProgram;

				ShowAutoGradingMonitor(wireDetect, picturePath, halconDir, gradingtext, measurementtext);
			}
		}

		public void GetAutoGradingPercentage(Window parentWindow, ITester tester, IWireDetect wireDetect, 
			string halconDir, byte[] currentProgram, StagePosition? stagePosition, byte[] camerasettings,
			String gradingtext, String measurementtext)
		{
			// A missing stage position leaves both ImageProcessingProgram and Percentage
			// untouched.
			if (stagePosition == null)
			{
				return;
			}

			ImageProcessingProgram = null;
			Percentage = null;

			string picturePath = null;

			// The nullable comparison is unequal when the tester's position differs, so grading
			// only runs where the program was taught.
			if ((tester.CurrentStagePosition != stagePosition))
			{
				Utils.MessageBoxImpl.MessageBoxShow(parentWindow,
				string.Format("Camera stage position not correct. Current stage position is {0}, required is {1}",
				tester.CurrentStagePosition, stagePosition), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

				return;
			}

			ICameraApi currentCameraApi = tester.CameraFromStagePosition(stagePosition.Value);

			if (currentCameraApi == null)
			{
				Utils.MessageBoxImpl.MessageBoxShow(parentWindow,
					string.Format("No camera at current stage position {0}", tester.CurrentStagePosition),
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

				return;
			}

			if (camerasettings != null)
			{
				byte[] currentcamerasettings = currentCameraApi.GetExposureParameters();

				// Exposure is written only when the camera reports none or different bytes,
				// avoiding a needless change and the pause after it.
				if ((currentcamerasettings == null) || (currentcamerasettings.Length == 0) || (!currentcamerasettings.SequenceEqual(camerasettings)))
				{
					currentCameraApi.ApplyExposureParameters(camerasettings);
					// Half a second passes between applying the new exposure and taking the
					// picture.
					System.Threading.Thread.Sleep(500);
				}
			}

			// Set before the picture so the monitor passes this program to GetAutoGradingWindow.
			ImageProcessingProgram = currentProgram;
			picturePath = MakePictureForAutoGrading(parentWindow, halconDir, currentCameraApi);

			ShowAutoGradingMonitor(wireDetect, picturePath, halconDir, gradingtext, measurementtext);
		}

		/// <summary>
		/// editedProgram starts as currentProgram and changes only when an editor is actually
		/// shown; afterwards it is read from ImageProcessingProgram once
		/// SaveImageProcessProgramInControl has been given this object.
		/// </summary>
		void ShowEditControl(IWireDetect wireDetect, Window parentWindow, string picturePath, byte[] currentProgram, out byte[] editedProgram)
		{
			ImageProcessingProgram = currentProgram;
			editedProgram = currentProgram;

			if ((wireDetect != null) && (picturePath != null) && File.Exists(picturePath))
			{
				UIElement editor = wireDetect.GetImageProcessEditorControl(null);

				if (editor != null)
				{
					wireDetect.SetImageProcessEditControl(editor, picturePath, this, null);

					WindowResizableWithClose win = new WindowResizableWithClose(editor);
					win.Title = Resources.Image_processing_editor;
					win.ShowInTaskbar = true;
					win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					win.ResizeMode = ResizeMode.CanResizeWithGrip;
					win.Owner = parentWindow;

					win.ShowDialog();

					wireDetect.SaveImageProcessProgramInControl(editor, this);
					editedProgram = ImageProcessingProgram;
				}
			}
		}

		public void CreateOrEditImageProcessForGrading(IWireDetect wireDetect, Window parentWindow, 
			string halconDir, byte[] currentProgram, string currentPicturePath, out byte[] editedProgram)
		{
			editedProgram = currentProgram;
			string picturePath = Path.Combine(halconDir, "halcon.png");

			if ((currentPicturePath != null) && (!String.IsNullOrEmpty(currentPicturePath)))
			{
				if (File.Exists(picturePath))
				{
					// The old file is deleted first because the copy below does not overwrite.
					File.Delete(picturePath);
				}

				File.Copy(currentPicturePath, picturePath);

				// Guards the editor against a copy that left no file.
				if (File.Exists(picturePath))
				{
					ShowEditControl(wireDetect, parentWindow, picturePath, currentProgram, out editedProgram);
				}
			}
		}

		/// <summary>
		/// The stage position and exposure bytes are captured so a later call to the camera grading
		/// overload can check the position and reapply the same exposure; when no camera is found,
		/// stagePosition still holds the current position while cameraParameters stays null.
		/// </summary>
		public void CreateOrEditImageProcessForGrading(ITester tester, IWireDetect wireDetect, Window parentWindow,
			string halconDir, byte[] currentProgram, out byte[] editedProgram, out StagePosition stagePosition, out byte[] cameraParameters)
		{
			cameraParameters = null;
			stagePosition = StagePosition.Undefined;
			editedProgram = currentProgram;
			string picturePath = null;

			stagePosition = tester.CurrentStagePosition;

			ICameraApi currentCameraApi = tester.CameraFromStagePosition(stagePosition);

			if (currentCameraApi == null)
			{
				Utils.MessageBoxImpl.MessageBoxShow(parentWindow,
					string.Format("No camera at current stage position {0}", tester.CurrentStagePosition),
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

				return;
			}

			cameraParameters = currentCameraApi.GetExposureParameters();

			picturePath = MakePictureForAutoGrading(parentWindow, halconDir, currentCameraApi);

			ShowEditControl(wireDetect, parentWindow, picturePath, currentProgram, out editedProgram);
		}
	}
}

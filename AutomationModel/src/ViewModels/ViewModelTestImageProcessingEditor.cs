using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AutomationModel.Entries;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraUtils.Views;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Teaches a test image processing entry: moves its start point under the camera, edits the
    /// image processing program on a picture taken there, and tries the detection. The entry is
    /// edited in place.
    /// </summary>
    public sealed class ViewModelTestImageProcessingEditor : ViewModelBaseWithCancelation
    {
        private const string constHalconFileName = "halcon.png";
        private readonly ITester _tester;
        private readonly IndexedAutomationEntry _indexedentry;

        public ViewModelTestImageProcessingEditor(TestImageProcessingEntry entry, IndexedAutomationEntry indexedentry)
        {
            Entry = entry;
            _indexedentry = indexedentry;
            _tester = entry.GetTester();
            InitCommands();
            LoadCameraPreview();
        }

        /// <summary>Gets the edited entry</summary>
        public TestImageProcessingEntry Entry { get; private set; }

        public string Title
        {
            get { return Resources.Test_image_processing + " " + Entry.Designation; }
        }

        public Array AvailableStagePositions { get { return Enum.GetValues(typeof(StagePosition)); } }

        public Array AvailableTestQuadrants { get { return Enum.GetValues(typeof(ENTestQuadrant)); } }

        public Array AvailableWireRecognitionResults { get { return Enum.GetValues(typeof(ENWireRecognitionResult)); } }

        private UIElement _cameraPreview;
        /// <summary>Gets the picture of the camera at the entry's stage position</summary>
        public UIElement CameraPreview
        {
            get { return _cameraPreview; }
            private set { _cameraPreview = value; OnPropertyChanged(nameof(CameraPreview)); }
        }

        public ICommand MoveUnderCameraCommand { get; private set; }
        public ICommand EditImageProcessingCommand { get; private set; }
        public ICommand TestImageProcessingCommand { get; private set; }
        public ICommand StopCommand { get; private set; }

        public override void InitCommands()
        {
            const string contextname = nameof(ViewModelTestImageProcessingEditor);
            MoveUnderCameraCommand = new AsyncRelayCommand(MoveUnderCamera, contextname + "." + nameof(MoveUnderCamera));
            EditImageProcessingCommand = new DelegateCommand(x => EditImageProcessing(x as Window), contextname + "." + nameof(EditImageProcessing));
            TestImageProcessingCommand = new AsyncRelayCommand(TestImageProcessing, contextname + "." + nameof(TestImageProcessing));
            StopCommand = new RelayCommand(Cancel, contextname + "." + nameof(Cancel));
        }

        /// <summary>
        /// True when the program may be left as it is; otherwise the operator is told that it has
        /// not been analyzed.
        /// </summary>
        public bool CheckAnalyzed(Window owner)
        {
            if (Entry.Analyzed)
                return true;
            Utils.MessageBoxImpl.MessageBoxShow(owner, Resources.ViewModelTestImageProcessingEditor_NotAnalyzedWarning, false);
            return false;
        }

        /// <summary>
        /// Cancels a running move or detection, and stops the machine.
        /// </summary>
        protected override void Cancel()
        {
            base.Cancel();
            if (_tester != null && (_tester.MachineBusy || _tester.RunningAutomation))
            {
                _tester.StopMotion();
            }
        }

        private void MoveUnderCamera()
        {
            WrapAroundCancelation(() =>
            {
                _tester.PerformAutomationAction(() => Entry.MoveToStagePositionStartPoint(Entry.StagePosition, _indexedentry), true, GetCancelationToken());
            });
            WpfControlExtensions.Invoke(LoadCameraPreview);
        }

        /// <summary>
        /// Runs the detection as the entry's action does, then shows the camera again.
        /// </summary>
        private void TestImageProcessing()
        {
            WrapAroundCancelation(() =>
            {
                _tester.PerformAutomationAction(() => Entry.Action(_indexedentry), true, GetCancelationToken());
            });
            WpfControlExtensions.Invoke(LoadCameraPreview);
        }

        /// <summary>
        /// Takes a picture with the entry's camera and opens the image processing editor of the
        /// tester's image processing (Halcon) recognition on it; the edited program and the camera's
        /// exposure are stored on the entry.
        /// </summary>
        private void EditImageProcessing(Window owner)
        {
            var runsettings = Entry.GetActiveRunSettings();
            ICameraApi camera = _tester?.CameraFromStagePosition(Entry.StagePosition);
            IFiducialRecognitionApi api = _tester?.FiducialRecognitionApis?.FirstOrDefault(a => a.FiducialTypeName?.Contains("Halcon") == true && a.CheckIfAvailable());
            if (camera == null || api == null || runsettings == null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(owner, "No camera or image processing available at " + Entry.StagePosition, false);
                return;
            }
            string picturepath = Path.Combine(runsettings.HalconPath, constHalconFileName);
            camera.TakePicture(picturepath);
            camera.GetPixelSizes(out double pixelsizex, out double _);
            // As in the detection: the distance from the object in camera pixels.
            Entry.PixelDist = Entry.DistanceFrom / pixelsizex;
            if (runsettings.ShapeModelDictionary != null)
            {
                api.SetShapeModelDictionary(runsettings.ShapeModelDictionary);
            }
            UIElement editor = api.GetImageProcessEditorControl(Entry, null, runsettings.HalconPath, picturepath, camera);
            if (editor != null)
            {
                Utils.GetSimpleWindowCloseBasedOnGrid(Resources.Test_image_processing, 1360, 860, editor, owner, false).ShowDialog();
                api.SaveImageProcessProgramInControl(editor, Entry);
                Entry.ExposureParameters = camera.GetExposureParameters();
            }
            LoadCameraPreview();
        }

        private void LoadCameraPreview()
        {
            try
            {
                ICameraApi camera = _tester?.CameraFromStagePosition(Entry.StagePosition);
                if (camera == null)
                {
                    CameraPreview = null;
                    return;
                }
                var preview = new UserControlCameraWithOverlay();
                preview.Initialise(camera, _tester, true);
                CameraPreview = preview;
            }
            catch (Exception ex)
            {
                Utils.HandleExpectedException(ex, false, false);
                CameraPreview = null;
            }
        }
    }
}

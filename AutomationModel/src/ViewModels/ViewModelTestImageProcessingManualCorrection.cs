using System;
using System.Windows.Input;
using AutomationModel.Entries;
using WELRORA.CameraUtils.Views;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Drives the manual correction of test positions whose image processing failed. The run
    /// thread loads one position at a time and polls IsConfirmed, IsSkipped and IsCanceled, which
    /// the operator sets with the buttons after placing the tool with the joysticks.
    /// </summary>
    public sealed class ViewModelTestImageProcessingManualCorrection : ViewModelBase
    {
        private readonly ITester _tester;
        private readonly IndexedAutomation _indexedAutomation;
        private volatile bool _confirmed;
        private volatile bool _skipped;
        private volatile bool _canceled;

        public ViewModelTestImageProcessingManualCorrection(ITester tester, IndexedAutomation indexedAutomation)
        {
            _tester = tester;
            _indexedAutomation = indexedAutomation;
            InitCommands();
        }

        private TestImageProcessingPosition _tip;
        /// <summary>Gets or sets the position being corrected</summary>
        public TestImageProcessingPosition TIP
        {
            get { return _tip; }
            set
            {
                _tip = value;
                OnPropertyChanged(nameof(TIP));
                OnPropertyChanged(nameof(TestDirection));
                OnPropertyChanged(nameof(RotationDirection));
            }
        }

        /// <summary>Gets the test direction of the position: blue for quadrant B, red otherwise</summary>
        public string TestDirection
        {
            get
            {
                var entry = TIP?.TestWithImageProcessing;
                if (entry == null)
                    return null;
                return entry.TestQuadrant == ENTestQuadrant.B ? Resources.ViewModelTestImageProcessingManualCorrection_Blue : Resources.ViewModelTestImageProcessingManualCorrection_Red;
            }
        }

        /// <summary>Gets the rotation direction of the test of the position</summary>
        public string RotationDirection
        {
            get
            {
                var entry = TIP?.TestWithImageProcessing;
                if (entry == null)
                    return null;
                return entry.ClockWise ? Resources.ViewModelTestImageProcessingManualCorrection_Clockwise : Resources.ViewModelTestImageProcessingManualCorrection_CounterClockwise;
            }
        }

        private ViewModelGraphicalOverlay _graphicalOverlay;
        /// <summary>Gets the camera image, with the automation drawn over it</summary>
        public ViewModelGraphicalOverlay GraphicalOverlay
        {
            get { return _graphicalOverlay; }
            private set { _graphicalOverlay = value; OnPropertyChanged(nameof(GraphicalOverlay)); }
        }

        private bool _correctionActive;
        /// <summary>Gets whether a position waits for the operator's choice</summary>
        public bool CorrectionActive
        {
            get { return _correctionActive; }
            private set { _correctionActive = value; OnPropertyChanged(nameof(CorrectionActive)); }
        }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand SkipCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public override void InitCommands()
        {
            const string contextname = nameof(ViewModelTestImageProcessingManualCorrection);
            ConfirmCommand = new RelayCommand(() => { _confirmed = true; CorrectionActive = false; }, contextname + ".Confirm");
            SkipCommand = new RelayCommand(() => { _skipped = true; CorrectionActive = false; }, contextname + ".Skip");
            CancelCommand = new RelayCommand(Cancel, contextname + ".Cancel");
        }

        /// <summary>
        /// Shows the camera of the stage position of the loaded position. Called from the run
        /// thread, so the preview is built on the UI thread.
        /// </summary>
        public void InitializeCameraAndOverlay()
        {
            var entry = TIP?.TestWithImageProcessing;
            if (entry == null || _tester == null)
                return;
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    ICameraApi camera = _tester.CameraFromStagePosition(entry.StagePosition);
                    GraphicalOverlay?.Dispose();
                    var overlay = new ViewModelGraphicalOverlay(_tester, camera, _indexedAutomation) { LiveImage = camera != null };
                    if (camera != null)
                    {
                        var preview = new UserControlCameraWithOverlay();
                        preview.Initialise(camera, _tester, true);
                        overlay.CameraPreview = preview;
                    }
                    GraphicalOverlay = overlay;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Opens the loaded position for the operator; an earlier confirm or skip no longer counts.
        /// </summary>
        public void StartManualCorrection()
        {
            _confirmed = false;
            _skipped = false;
            CorrectionActive = true;
        }

        /// <summary>
        /// Cancels the correction procedure; the run stops. Closing the window does the same.
        /// </summary>
        public void Cancel()
        {
            _canceled = true;
            CorrectionActive = false;
        }

        public bool IsConfirmed()
        {
            return _confirmed;
        }

        public bool IsSkipped()
        {
            return _skipped;
        }

        public bool IsCanceled()
        {
            return _canceled;
        }

        public void ClearSkip()
        {
            _skipped = false;
        }
    }
}

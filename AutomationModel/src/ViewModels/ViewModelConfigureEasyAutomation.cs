/*
 * Edits the three heights of an EasyAutomation on a working copy, and reads or moves the stage
 * through an ITester. The constructor copies AlignmentHeight, SafeHeight and SampleHeight into a
 * new object, so the Refresh methods and bound fields change only the copy; Save writes those
 * three values back to the original. Each Refresh reads the current z, corrected by the
 * tool-to-camera offset, and keeps the old value if the read failed. Each GoTo drives the stage to
 * the stored height plus that offset. GetHeight and GoToHeight are therefore inverse conversions
 * for the same offset.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelConfigureEasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        private ITester _tester;
        private EasyAutomation _originalEasyAutomation;
        private EasyAutomation _easyAutomation;

        public ViewModelConfigureEasyAutomation(EasyAutomation easyAutomation, ITester tester)
        {
            _tester = tester;
            _originalEasyAutomation = easyAutomation;
            // Only these three fields are copied; any other member of the copy keeps its default,
            // and Save writes back just these three.
            EasyAutomation = new EasyAutomation()
            {
                AlignmentHeight = easyAutomation.AlignmentHeight,
                SafeHeight = easyAutomation.SafeHeight,
                SampleHeight = easyAutomation.SampleHeight
            };
            
        }

        public EasyAutomation EasyAutomation
        {
            get { return _easyAutomation; }
            set { _easyAutomation = value; OnPropertyChanged("EasyAutomation"); }
        }

        /// <summary>
        /// Evaluated from the tester on each read; no change notification is raised when the stage
        /// moves.
        /// </summary>
        public bool CurrentStagePositionIsMicroscope
        {
            get { return _tester.CurrentStagePosition == StagePosition.Microscope; }
        }

        public void Save()
        {
            _originalEasyAutomation.AlignmentHeight = EasyAutomation.AlignmentHeight;
            _originalEasyAutomation.SafeHeight = EasyAutomation.SafeHeight;
            _originalEasyAutomation.SampleHeight = EasyAutomation.SampleHeight;
        }

        #region AlignmentHeight
        public async Task RefreshAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshAlignmentHeight));
            var height = await GetHeight();
            if (!double.IsNaN(height)) EasyAutomation.AlignmentHeight = height;
        }

        public async Task GoToAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToAlignmentHeight));
            await GoToHeight(EasyAutomation.AlignmentHeight);
        }
        #endregion

        #region SafeHeight
        public async Task RefreshSafeHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshSafeHeight));
            var height = await GetHeight();
            if (!double.IsNaN(height)) EasyAutomation.SafeHeight = height;
        }

        public async Task GoToSafeHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToSafeHeight));
            await GoToHeight(EasyAutomation.SafeHeight);
        }
        #endregion

        #region SampleHeight
        public async Task RefreshSampleHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshSampleHeight));
            var height = await GetHeight();
            if (!double.IsNaN(height)) EasyAutomation.SampleHeight = height;
        }

        public async Task GoToSampleHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToSampleHeight));
            await GoToHeight(EasyAutomation.SampleHeight);
        }
        #endregion

        /// <summary>
        /// Keeps the current x and y and sets z so the stored height ends up at the camera, e.g.
        /// height 10 with offset z 2 moves to z 12. The offset is computed for the position before
        /// the move, and the move goes through WrapAroundJoyStick with join set.
        /// </summary>
        private async Task GoToHeight(double height)
        {
            await TaskServices.RunTask("ViewModelConfigureEasyAutomation.GoToHeight", () =>
            {
                Position currentPosition = _tester.GetPosition();
                BaseXYZPVector offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, currentPosition, true);

                currentPosition.z = height + offset.z;

                _tester.WrapAroundJoyStick(() => { _tester.GotoPositionMaxSpeed(currentPosition); }, join: true);
            });
        }

        /// <summary>
        /// Returns current z minus the offset z, so with z 12 and offset 2 it gives 10. If reading
        /// the position fails, the exception is handled and NaN is returned, so callers keep the
        /// recorded height.
        /// </summary>
        private async Task<double> GetHeight()
        {
            double height = double.NaN;
            // The closure writes height on a thread-pool thread; it is read only after the await,
            // so the write has finished by then.
            await Task.Run(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(null, nameof(GetHeight));

                    Position currentPosition = _tester.GetPosition();
                    BaseXYZPVector offsetToolToCameraAccu = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, currentPosition, true);

                    height = currentPosition.z - offsetToolToCameraAccu.z;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown here, so the task completes normally and
                    // height keeps its NaN marker.
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            });

            return height;
        }
    }
}

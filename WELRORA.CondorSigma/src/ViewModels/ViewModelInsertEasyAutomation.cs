/*
 * Records four stage heights (safe, alignment, lower limit, sample) from the current stage z,
 * drives the stage back to them, and moves the stage between the microscope (tool) position and
 * the default camera position. Each move or read runs on a thread-pool task, so callers await it
 * and do not block. GetHeight subtracts the sensor-specific tool-to-camera z offset and GoToHeight
 * adds it back, so a height that is read and then revisited returns to the same stage z. Setting
 * Pull also switches the displayed camera step number between "7" and "6".
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelInsertEasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        ITester _tester;

        bool _pull = true;
        double _safeHeight;
        double _alignmentHeight;
        double _lowerLimit;
        double _sampleHeight;
        string _goToCameraPositionStepNr = "7";

        public ViewModelInsertEasyAutomation(ITester tester)
        {
            _tester = tester;
            // A null tester or sensor assembly gives false here, but every other member
            // dereferences _tester without a check. The setter runs, so the step number is set to
            // match.
            Pull = _tester?.CurrentlyActiveSensorAssembly?.Sensor is IPullSensor;
        }

        public bool CurrentStagePositionIsMicroscope
        {
            get
            {
                return _tester.CurrentStagePosition == StagePosition.Microscope;
            }
        }

        public bool CurrentStagePositionIsValid
        {
            get 
            {
                // True only when the current stage position maps to a camera and that camera is
                // one of those used for computer vision. An empty or null vision list gives false.
                var curCamera = _tester.CameraFromStagePosition(_tester.CurrentStagePosition);
                if (curCamera != null)
                {
                    var camerasForVIsion = _tester.GetAllCamerasUsedForComputerVision();
                    if (camerasForVIsion != null &&  camerasForVIsion.Count()>0)
                    {
                        var existCam = camerasForVIsion.FirstOrDefault((c) => c.Camera == curCamera);
                        if (existCam!=null)
                        {
                            return true;

                        }

                    }

                }
                return false;

            }

        }
        public bool Pull
        {
            get { return _pull; }
            set
            {
                _pull = value;
                // The step number is updated before the Pull change is raised, so a listener
                // reacting to Pull already sees the matching number.
                this.GoToCameraPositionStepNr = value ? "7" : "6";             
                OnPropertyChanged("Pull");
            }
        }

        public double SafeHeight
        {
            get { return _safeHeight; }
            set
            {
                _safeHeight = value;
                OnPropertyChanged("SafeHeight");
            }
        }
        public double AlignmentHeight
        {
            get { return _alignmentHeight; }
            set
            {
                _alignmentHeight = value;
                OnPropertyChanged("AlignmentHeight");
            }
        }
        public double LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                _lowerLimit = value;
                OnPropertyChanged("LowerLimit");
            }
        }
        public double SampleHeight
        {
            get { return _sampleHeight; }
            set
            {
                _sampleHeight = value;
                OnPropertyChanged("SampleHeight");
            }
        }

        public string GoToCameraPositionStepNr
        {
            get {
                return _goToCameraPositionStepNr; }
            set
            {
                 _goToCameraPositionStepNr = value;
                OnPropertyChanged("GoToCameraPositionStepNr");
            }
        }

        /// <summary>
        /// Exceptions from the move are not caught here, so they surface to the awaiting caller.
        /// </summary>
        public async Task GoToToolPosition(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask("Go to tool position", "GoToToolPosition");

                    _tester.PerformAction(() =>
                    {
                        _tester.ToStagePosition(StagePosition.Microscope);

                    }, cancellationToken);
                });
        }

        public async Task GoToDefaultCameraPosition(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask("Go to camera position", "GoToDefaultCameraPosition");

                    // Unlike GoToToolPosition, failures are handed to Utils.HandleException, so
                    // the caller's await completes normally even when the move fails.
                    try
                    {
                        _tester.PerformAction(() =>
                        {
                            _tester.ToStagePosition(_tester.GetDefaultCameraStagePosition());

                        }, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }

                });
        }

        public async Task RefreshSafeHeight()
        {
            Utils45.LogFunctionCall(this, "RefreshSafeHeight");
            var height = await GetHeight();
            // NaN marks a failed read, so the previously recorded height is kept.
            if (!double.IsNaN(height)) SafeHeight = height;
        }
        public async Task GoToSafeHeight()
        {
            Utils45.LogFunctionCall(this, "GoToSafeHeight");
            await GoToHeight(SafeHeight);
        }

        public async Task RefreshAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, "RefreshAlignmentHeight");
            var height = await GetHeight();
            if (!double.IsNaN(height)) AlignmentHeight = height;
        }
        public async Task GoToAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, "GoToAlignmentHeight");
            await GoToHeight(AlignmentHeight);
        }


        public async Task RefreshLowerLimit()
        {
            Utils45.LogFunctionCall(this, "RefreshLowerLimit");
            var height = await GetHeight();
            if (!double.IsNaN(height)) LowerLimit = height;
        }
        public async Task GoToLowerLimit()
        {
            Utils45.LogFunctionCall(this, "GoToLowerLimit");
            await GoToHeight(LowerLimit);
        }


        public async Task RefreshSampleHeight()
        {
            Utils45.LogFunctionCall(this, "RefreshSampleHeight");
            var height = await GetHeight();
            if (!double.IsNaN(height)) SampleHeight = height;
        }
        public async Task GoToSampleHeight()
        {
            Utils45.LogFunctionCall(this, "GoToSampleHeight");
            await GoToHeight(SampleHeight);
        }




        /// <summary>
        /// Keeps the current x and y and replaces only z. This method takes no cancellation token,
        /// and errors are reported through Utils.HandleException rather than thrown to the caller.
        /// </summary>
        async Task GoToHeight(double height)
        {
            await Task.Run(()=> 
            {
                try
                {
                    Utils45.LogStartBackgroundTask(null, "GoToHeight");
                    var pos = _tester.GetPosition(true, true);

                    // The offset is taken for the current stage position, so the same stored
                    // height can map to a different z at another stage position.
                    var offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, pos, true);

                    // For example, a stored height of 9.5 with an offset z of 2.5 sends the stage
                    // to z 12.0.
                    pos.z = height + offset.z;
                    _tester.WrapAroundJoyStick(()=> 
                    {
                        _tester.GotoPositionMaxSpeed(pos);
                    }, true, true, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);                  
                }

            });
        }

        private async Task<double> GetHeight()
        {
            // Stays NaN if reading the position or the offset throws, so a failed refresh keeps
            // the recorded height.
            double height = double.NaN;
            await Task.Run(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(null, "GetHeight");
                    var pos = _tester.GetPosition(true, true);

                    var offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, pos, true);

                    // This is the inverse of GoToHeight. A stage z of 12.0 with an offset z of 2.5
                    // is stored as 9.5.
                    height = pos.z - offset.z;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

            });

            return height;
        }
    }
}

// Stand-in for the CondorSigma tester device: a simulated stage and measurement unit so the program runs without hardware.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DialogServiceProvider;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The simulated tester. Moves complete at once and the stage keeps the position it is sent to.
    /// GetPosition reports the stage as seen from the current stage position: moving to another stage
    /// position shifts it by the tool-to-camera offsets of the configuration (plus the active
    /// sensor's correction), so the same spot ends up under the new station. Tests reach the force
    /// at which the simulated bond breaks (a calibration lift: the force of the method's weight), or
    /// the end of the sensor's range. Z grows downwards; the
    /// lower limit stops downward Z moves.
    /// </summary>
    public partial class CoreCondorSigma : ITester, IRemotelyControllableBondTester
    {
        private static readonly double[] JoystickSpeedFactors = { 0.1, 0.3, 0.6, 1.0, 0.05 };

        private readonly object _sync = new object();
        private readonly Position _position = new Position();
        private Position _startPosition = new Position();
        private readonly HashSet<LinearAxis> _disabledAxes = new HashSet<LinearAxis>();
        private readonly Dictionary<StagePosition, ICameraApi> _cameras = new Dictionary<StagePosition, ICameraApi>();
        private readonly Dictionary<ICameraApi, byte[]> _fiducialParameters = new Dictionary<ICameraApi, byte[]>();
        private readonly Dictionary<ICameraApi, byte[]> _fiducialImages = new Dictionary<ICameraApi, byte[]>();
        private readonly List<Tuple<JoystickButtons, TaskCompletionSource<bool>>> _buttonWaits = new List<Tuple<JoystickButtons, TaskCompletionSource<bool>>>();
        private readonly SimulatedMeasurementUnit _measurementUnit;
        private readonly SimulatedJoystickButtons _joystickButtons = new SimulatedJoystickButtons();
        private readonly SimulatedPeripherals _peripherals = new SimulatedPeripherals();
        private readonly SimulatedWorkholder _workholder = new SimulatedWorkholder();
        private readonly List<SimulatedLinearAxis> _axesLinear = new List<SimulatedLinearAxis> { new SimulatedLinearAxis(LinearAxis.X), new SimulatedLinearAxis(LinearAxis.Y), new SimulatedLinearAxis(LinearAxis.Z) };
        private readonly bool _headMounted = true;
        private CancellationTokenSource _abort = new CancellationTokenSource();
        private int _runningActions;
        private bool _machineBusy, _runningAutomation, _abortInProgress, _joysticksEnabled = true, _rightEdgeDetected, _filterBeforeCalibration;
        private int _currentProgressIndex, _maxProgressIndex;
        private StagePosition _stagePosition = StagePosition.ToolPosition;
        private double? _lowerLimit;
        private IList<double> _joystickSpeeds;
        private bool[] _magazineSlots;
        private int? _loadedSlot, _maskIndex;
        private string _selectedLeadframe;

        public CoreCondorSigma()
        {
            _cameras[StagePosition.Camera] = new SimulatedCamera("SIM-CAM-1");
            _cameras[StagePosition.Microscope] = new SimulatedCamera("SIM-CAM-2", 1920, 1200, 1e-6);
            _measurementUnit = new SimulatedMeasurementUnit(new ISensorAssembly[]
            {
                new SimulatedSensorAssembly("Shear 50 N", new SimulatedShearSensor("SIM-SH-0001"), 50, null),
                new SimulatedSensorAssembly("Pull 1 N", new SimulatedPullSensor("SIM-PL-0001"), 1, new BaseXYZVector { x = 1e-4, y = -5e-5 })
            }, () => LinearAxisMoveAbsolute(LinearAxis.P, 0, 0));
            _joystickSpeeds = Configuration.MaxJoystickSpeeds.Select(s => s * JoystickSpeedFactors[(int)OperatorJoystickSpeedRequestLevel.Medium]).ToList();
            _magazineSlots = Enumerable.Repeat(true, Configuration.MagazineSlots).ToArray();
            _selectedLeadframe = Configuration.LeadframeTypes.Keys.First();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PauseRequested;

        public event EventHandler ResumeRequested;

        public event EventHandler<BtnPressedEventArgs> BtnPressed;

        public event EventHandler<StagePositionChangedEventArgs> StagePositionChanged;

        public event EventHandler MeasurementFinished;

        public event EventHandler MuChanged;

        public event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;

        public SimulatedTesterConfiguration Configuration { get; } = new SimulatedTesterConfiguration();

        public string SerialNumber
        {
            get { return Configuration.SerialNumber; }
        }

        /// <summary>
        /// The simulation needs no connection, so it is always connected.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Logs the axis scaling factors, the safe Z height and the RMU rotation height, which the
        /// real tester writes to its configuration file; the simulation keeps them in memory.
        /// </summary>
        public void StoreConfiguration()
        {
            lock (_sync)
            {
                System.Diagnostics.Trace.WriteLine($"{SerialNumber}: configuration stored: scaling factors {string.Join(", ", _axesLinear.Select(a => a.Axis + " " + a.ScalingFactor))}, safe Z height {Configuration.SafeZHeight}, RMU rotation Z {Configuration.RmuRotationZ}.");
            }
        }

        #region State
        public bool MachineBusy
        {
            get { return _machineBusy; }
            set { SetField(ref _machineBusy, value); }
        }

        public bool RunningAutomation
        {
            get { return _runningAutomation; }
            set { SetField(ref _runningAutomation, value); }
        }

        /// <summary>
        /// Set by Abort (or a sensor overload): the waits and searches that run are cancelled, and new
        /// ones end at once, until it is cleared.
        /// </summary>
        public bool AbortInProgress
        {
            get { return _abortInProgress; }
            set
            {
                bool changed;
                lock (_sync)
                {
                    changed = _abortInProgress != value;
                    _abortInProgress = value;
                    if (value)
                    {
                        _abort.Cancel();
                    }
                    else if (_abort.IsCancellationRequested)
                    {
                        _abort = new CancellationTokenSource();
                    }
                }
                if (changed)
                {
                    OnPropertyChanged(nameof(AbortInProgress));
                }
            }
        }

        /// <summary>
        /// A stall would allow no move, test or automation action; nothing stalls the simulated machine.
        /// </summary>
        public bool MachineStalled { get; }

        public int CurrentProgressIndex
        {
            get { return _currentProgressIndex; }
            set { SetField(ref _currentProgressIndex, value); }
        }

        public int MaxProgressIndex
        {
            get { return _maxProgressIndex; }
            set { SetField(ref _maxProgressIndex, value); }
        }

        /// <summary>
        /// The last system sub-state set (productive or standby time).
        /// </summary>
        public Enum SystemSubState { get; private set; }

        /// <summary>
        /// The machine's pause button.
        /// </summary>
        public void RequestPause()
        {
            PauseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The machine's resume button.
        /// </summary>
        public void RequestResume()
        {
            ResumeRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets AbortInProgress; waitForIdle waits (up to the configured time) until the running automation actions have ended.
        /// </summary>
        public void Abort(bool waitForIdle)
        {
            AbortInProgress = true;
            StopMotion();
            if (waitForIdle)
            {
                SpinWait.SpinUntil(() => Volatile.Read(ref _runningActions) == 0, Configuration.AbortIdleTimeoutMilliseconds);
            }
        }

        /// <summary>
        /// Runs the action as a busy tester action; it does not start during an abort or once the token is cancelled.
        /// </summary>
        public void PerformAction(Action action, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (AbortInProgress)
            {
                throw new OperationCanceledException("An abort is in progress.");
            }
            CheckIfAllMovesAreAllowed();
            Interlocked.Increment(ref _runningActions);
            try
            {
                WrapAroundBusy(action, true);
            }
            finally
            {
                Interlocked.Decrement(ref _runningActions);
            }
        }

        /// <summary>
        /// Simulated moves complete at once, so no motion is left to stop.
        /// </summary>
        public void StopMotion()
        {
        }

        /// <summary>
        /// Up to the safe height and across to the configured park position, a tool position.
        /// </summary>
        public void PerformPark()
        {
            MoveWithFlyHeight(Configuration.ParkPosition, true, Configuration.SafeZHeight);
            SetStagePosition(StagePosition.ToolPosition);
        }

        public void PerformAutomationAction(Action action, bool machineBusy, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CheckIfAllMovesAreAllowed();
            bool wasBusy = MachineBusy, wasRunning = RunningAutomation;
            Interlocked.Increment(ref _runningActions);
            try
            {
                MachineBusy = machineBusy;
                RunningAutomation = true;
                action();
            }
            finally
            {
                MachineBusy = wasBusy;
                RunningAutomation = wasRunning;
                Interlocked.Decrement(ref _runningActions);
            }
        }

        public void WrapAroundMachineBusy(Action action)
        {
            WrapAroundBusy(action, true);
        }

        public void WrapAroundMachineNotBusy(Action action)
        {
            WrapAroundBusy(action, false);
        }

        public bool VerifySafeToStartTest(out string reasonForNotOkay)
        {
            reasonForNotOkay = AbortInProgress ? "An abort is in progress."
                : !IsAtToolPosition ? $"The stage is at {CurrentStagePosition}, not at the tool position."
                : _measurementUnit.InBetween2Sensors ? "The measurement unit is spread between two sensors."
                : CurrentlyActiveSensorAssembly?.IsValid() != true ? "No valid sensor is active."
                : null;
            return reasonForNotOkay == null;
        }

        public void SetSystemStateProductiveTime(SystemStateSubStateProductiveTime subState)
        {
            SystemSubState = subState;
            _systemStateManager?.SetSystemState(subState);
        }

        public void SetSystemStateStandByTime(SystemStateSubStateStandbyTime subState)
        {
            SystemSubState = subState;
            _systemStateManager?.SetSystemState(subState);
        }
        #endregion

        #region Motion
        public bool HeadMovesWithXAxis
        {
            get { return Configuration.HeadMovesWithXAxis; }
        }

        public bool XYTableMapEnabled { get; private set; }

        public bool ToolClamped { get; private set; }

        public string ToolProtection { get; private set; }

        public void UseTableMap(bool useTableMap)
        {
            XYTableMapEnabled = useTableMap;
        }

        public IList<IAxisLinear> AxesLinear
        {
            get { return _axesLinear.Cast<IAxisLinear>().ToList(); }
        }

        public void SetLinearStageScalingFactorAxis(IAxisLinear axis, double scalingFactor)
        {
            var own = axis as SimulatedLinearAxis;
            if (own == null || !_axesLinear.Contains(own))
            {
                throw new ArgumentException("The axis is not one of this tester's.", nameof(axis));
            }
            if (scalingFactor <= 0 || double.IsNaN(scalingFactor) || double.IsInfinity(scalingFactor))
            {
                throw new ArgumentOutOfRangeException(nameof(scalingFactor), scalingFactor, "A scaling factor must be a positive number.");
            }
            own.ScalingFactor = scalingFactor;
        }

        public void PrepareStages(double maxForce, List<LinearAxis> axes, bool onlyWhenChanged)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: stages {string.Join(", ", axes ?? Enum.GetValues(typeof(LinearAxis)).Cast<LinearAxis>().ToList())} prepared for {maxForce} N.");
        }

        public void EnableAxis(LinearAxis axis, bool enable)
        {
            lock (_sync)
            {
                if (enable)
                {
                    _disabledAxes.Remove(axis);
                }
                else
                {
                    _disabledAxes.Add(axis);
                }
            }
        }

        /// <summary>
        /// Nothing stalls the simulated machine, so every move is allowed.
        /// </summary>
        public void CheckIfAllMovesAreAllowed()
        {
        }

        /// <summary>
        /// isRelative alone gives the position relative to the start position; with
        /// includeStartPosition the start position is added back. bClampPosition keeps z above the lower limit.
        /// </summary>
        public Position GetPosition(bool isRelative = false, bool includeStartPosition = false, bool bClampPosition = false)
        {
            lock (_sync)
            {
                var position = new Position(_position);
                if (bClampPosition && _lowerLimit.HasValue)
                {
                    position.z = Math.Min(position.z, _lowerLimit.Value);
                }
                return isRelative && !includeStartPosition ? Position.Subtract(position, _startPosition) : position;
            }
        }

        /// <summary>
        /// The simulated axes have no table map or corrections, so this is the position itself;
        /// moveZSeparately makes no difference to reading it.
        /// </summary>
        public Position GetPositionRaw(bool isRelative = false, bool moveZSeparately = false)
        {
            return GetPosition(isRelative);
        }

        public void ResetRelativePositions()
        {
            lock (_sync)
            {
                _startPosition = new Position(_position);
            }
        }

        public void GotoPosition(PositionWithEnabledAxes position, Velocity velocity, bool? ignoreWhenBusy)
        {
            CheckBusy(ignoreWhenBusy);
            MoveTo(position, position.MoveP);
        }

        public void GotoPositionMaxSpeed(Position position)
        {
            var withAxes = position as PositionWithEnabledAxes;
            if (withAxes == null)
            {
                MoveTo(position, true);
                return;
            }
            var target = GetPosition();
            target.x = withAxes.MoveX ? withAxes.x : target.x;
            target.y = withAxes.MoveY ? withAxes.y : target.y;
            target.z = withAxes.MoveZ ? withAxes.z : target.z;
            target.p = withAxes.p;
            MoveTo(target, withAxes.MoveP);
        }

        public void GotoPosition(Position position, Velocity velocity)
        {
            MoveTo(position, true);
        }

        /// <summary>
        /// Up to the safe height, across to the point, and back down to the z it started at.
        /// </summary>
        public void MoveToPositionSafeZHeight(System.Windows.Point position)
        {
            var target = GetPosition();
            target.x = position.X;
            target.y = position.Y;
            MoveWithFlyHeight(target, false, Configuration.SafeZHeight);
        }

        public void UpdateSafeZHeight()
        {
            Configuration.SafeZHeight = GetPosition().z;
        }

        public double AbsPositionRmuRotationZ
        {
            get { return Configuration.RmuRotationZ; }
        }

        public void UpdateRmuRotationHeightToCurrent()
        {
            Configuration.RmuRotationZ = GetPosition().z;
        }

        public void GetMaxSpeeds(out double maxXspeed, out double maxYspeed, out double maxZspeed)
        {
            maxXspeed = Configuration.MaxSpeeds.x;
            maxYspeed = Configuration.MaxSpeeds.y;
            maxZspeed = Configuration.MaxSpeeds.z;
        }

        /// <summary>
        /// Each axis speed kept between 0 and the axis maximum; no speed gives the maximum speeds.
        /// </summary>
        public Velocity GetVerifiedSpeed(Velocity speed)
        {
            var max = Configuration.MaxSpeeds;
            speed = speed ?? max;
            return new Velocity { x = Limit(speed.x, max.x), y = Limit(speed.y, max.y), z = Limit(speed.z, max.z), p = Limit(speed.p, max.p) };
        }

        public void GotoPositionWithFlyHeight(Position position, double safeZHeight, bool? ignoreWhenBusy)
        {
            CheckBusy(ignoreWhenBusy);
            MoveWithFlyHeight(position, true, safeZHeight);
        }

        public void GotoPositionWithFlyHeight(PositionWithEnabledAxes position, Velocity velocity, double safeZHeight, bool toCameraPosition, bool? ignoreWhenBusy)
        {
            CheckBusy(ignoreWhenBusy);
            if (toCameraPosition && OptimizeMuWhenMovingToCameraPosition)
            {
                _measurementUnit.OptimizeForCameraPosition(true);
            }
            MoveWithFlyHeight(position, position.MoveP, safeZHeight);
        }

        public void GotoPositionWithFlyHeight(PositionWithEnabledAxes position, Position toolPosition, Velocity velocity, double safeZHeight, bool toCameraPosition, bool? ignoreWhenBusy)
        {
            GotoPositionWithFlyHeight(position, velocity, safeZHeight, toCameraPosition, ignoreWhenBusy);
        }

        public void MoveXY(double offsetX, double offsetY)
        {
            var position = GetPosition();
            position.x += offsetX;
            position.y += offsetY;
            MoveTo(position, false);
        }

        public void LinearAxisMoveAbsolute(LinearAxis axis, double position, double velocity)
        {
            var target = GetPosition();
            SetAxis(target, axis, position);
            MoveTo(target, true);
        }

        /// <summary>
        /// Moves complete at once, so the speed does not matter.
        /// </summary>
        public void LinearAxisMoveAbsolute(LinearAxis axis, double position, bool maxSpeed)
        {
            LinearAxisMoveAbsolute(axis, position, 0.0);
        }

        public void LinearAxisMoveRelative(LinearAxis axis, double distance, double velocity)
        {
            var target = GetPosition();
            SetAxis(target, axis, GetAxis(target, axis) + distance);
            MoveTo(target, true);
        }

        public double? GetLowerLimit()
        {
            return _lowerLimit;
        }

        public void SetLowerlimit(double? zPosition = null)
        {
            _lowerLimit = zPosition ?? GetPosition().z;
        }

        public void ClearLowerLimit()
        {
            _lowerLimit = null;
        }

        public void SetToolProtectionLimits(bool inBetween2Sensors, bool apply, string reason)
        {
            ToolProtection = apply ? (inBetween2Sensors ? "between two sensors: " : "sensor: ") + reason : null;
        }

        /// <summary>
        /// Lowers the tool until it touches the simulated surface, at most MaxDistanceFindSurface and
        /// never past the lower limit; throws when the surface is not reached. Returns at once during an abort.
        /// </summary>
        public void FindSurface(TouchdownParameters touchdownParameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (AbortInProgress)
            {
                return;
            }
            if (!IsAtToolPosition)
            {
                throw new InvalidOperationException($"The surface is searched with the tool, but the stage is at {CurrentStagePosition}.");
            }
            var target = GetPosition();
            double surface = Math.Max(target.z, Configuration.SurfaceZ);
            double bottom = target.z + touchdownParameters.MaxDistanceFindSurface;
            target.z = Math.Min(surface, bottom);
            MoveTo(target, false);
            if (GetPosition().z < surface)
            {
                throw new InvalidOperationException($"Surface not found within {touchdownParameters.MaxDistanceFindSurface} m (lower limit {_lowerLimit?.ToString() ?? "none"}).");
            }
        }

        public void ClampTool(bool clamp)
        {
            ToolClamped = clamp;
        }

        public void DisableToolProtection()
        {
            ToolProtection = null;
        }
        #endregion

        #region Stage positions
        public bool IsAtToolPosition
        {
            get { return CurrentStagePosition == StagePosition.ToolPosition; }
        }

        public StagePosition CurrentStagePosition
        {
            get { return _stagePosition; }
        }

        public StagePosition StagePositionForPicturesAfterMeasurement
        {
            get { return Configuration.StagePositionForPicturesAfterMeasurement; }
        }

        public StagePosition StagePositionForPicturesOfDie
        {
            get { return Configuration.StagePositionForPicturesOfDie; }
        }

        public bool OptimizeMuWhenMovingToCameraPosition
        {
            get { return Configuration.OptimizeMuWhenMovingToCameraPosition; }
        }

        /// <summary>
        /// Sets which station the stage counts as being at, without moving.
        /// </summary>
        public void SetStagePosition(StagePosition stagePosition)
        {
            if (_stagePosition == stagePosition)
            {
                return;
            }
            _stagePosition = stagePosition;
            OnPropertyChanged(nameof(CurrentStagePosition));
            OnPropertyChanged(nameof(IsAtToolPosition));
            StagePositionChanged?.Invoke(this, new StagePositionChangedEventArgs(stagePosition));
        }

        public void SetStagePositionRestoreOnError(StagePosition stagePosition, Action move)
        {
            var previous = CurrentStagePosition;
            SetStagePosition(stagePosition);
            try
            {
                move();
            }
            catch
            {
                SetStagePosition(previous);
                throw;
            }
        }

        public void ToStagePosition(StagePosition stagePosition, double? safeZHeight = null)
        {
            ToStagePosition(GetPosition(), stagePosition, safeZHeight, null, OptimizeMuWhenMovingToCameraPosition);
        }

        /// <summary>
        /// The position is taken as seen from the current stage position (the tool position when the
        /// stage is there); the target is that spot seen from the new stage position.
        /// </summary>
        public void ToStagePosition(Position position, StagePosition stagePosition, double? safeZHeight = null, BaseXYZVector programmedToolToCameraOffset = null, bool optimizeMeasurementUnit = false)
        {
            if (stagePosition == StagePosition.Undefined)
            {
                throw new ArgumentException("The stage cannot move to an undefined stage position.", nameof(stagePosition));
            }
            var toolPosition = Position.SubtractOffset(position, OffsetFor(CurrentStagePosition, _measurementUnit.ActiveSensorAssembly));
            var offset = stagePosition != StagePosition.ToolPosition && programmedToolToCameraOffset != null ? programmedToolToCameraOffset : OffsetFor(stagePosition, _measurementUnit.ActiveSensorAssembly);
            if (optimizeMeasurementUnit && _cameras.ContainsKey(stagePosition))
            {
                _measurementUnit.OptimizeForCameraPosition(true);
            }
            MoveWithFlyHeight(Position.AddOffset(toolPosition, offset), true, safeZHeight ?? Configuration.SafeZHeight);
            SetStagePosition(stagePosition);
        }

        /// <summary>
        /// The simulated offset is the same over the whole stage, so the position does not change it.
        /// </summary>
        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(StagePosition stagePosition, Position position, bool positionIsAtToolPosition = true)
        {
            return OffsetFor(stagePosition, _measurementUnit.ActiveSensorAssembly);
        }

        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(string sensorSerialNumber, StagePosition stagePosition, Position position, bool positionIsAtToolPosition)
        {
            var sensorAssembly = _measurementUnit.SensorAssemblies.OfType<SimulatedSensorAssembly>().FirstOrDefault(a => a.GetSensorSerialNumber() == sensorSerialNumber);
            if (sensorAssembly == null)
            {
                throw new ArgumentException($"No sensor with serial number '{sensorSerialNumber}' is mounted.", nameof(sensorSerialNumber));
            }
            return OffsetFor(stagePosition, sensorAssembly);
        }
        #endregion

        #region Cameras and fiducials
        public ICameraApi CameraFromStagePosition(StagePosition stagePosition)
        {
            return _cameras.TryGetValue(stagePosition, out var camera) ? camera : null;
        }

        public IEnumerable<StageCameraPair> GetAllCamerasUsedForComputerVision()
        {
            return _cameras.Select(c => new StageCameraPair(c.Key, c.Value)).ToList();
        }

        public bool AppliedCameraParameters(ICameraApi camera, byte[] exposureParameters, byte[] fiducialImage, byte[] fiducialParameters)
        {
            if (camera == null)
            {
                return false;
            }
            bool changed = false;
            var oldExposure = camera.GetExposureParameters();
            if (exposureParameters != null && (oldExposure == null || !oldExposure.SequenceEqual(exposureParameters)))
            {
                camera.ApplyExposureParameters(exposureParameters);
                changed = true;
            }
            changed |= Store(_fiducialParameters, camera, fiducialParameters);
            if (Store(_fiducialImages, camera, fiducialImage))
            {
                changed = true;
                var api = PreferredFiducialRecognitionApi;
                if (api != null)
                {
                    using (var stream = new MemoryStream(fiducialImage))
                    using (var bitmap = new System.Drawing.Bitmap(stream))
                    {
                        api.SetFiducial(bitmap);
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Steps Z through the camera's focus travel taking pictures, then stays where the camera sees
        /// the simulated surface, or goes back to the start when that lies outside the travel.
        /// </summary>
        public void FindFocusUnconditionally(ICameraApi camera, CancellationToken cancellationToken)
        {
            var start = GetPosition();
            double travel = camera.TravelDistanceFindFocus;
            int pictures = Math.Max(2, camera.NrOfPicturesPerTravelDistance);
            for (int i = 0; i < pictures; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                MoveTo(new Position(start) { z = start.z - travel / 2 + travel * i / (pictures - 1) }, false);
                camera.TakePicture().Dispose();
            }
            var stagePosition = _cameras.FirstOrDefault(c => c.Value == camera).Key;
            double focusZ = Configuration.SurfaceZ + OffsetFor(stagePosition, _measurementUnit.ActiveSensorAssembly).z;
            MoveTo(new Position(start) { z = Math.Abs(focusZ - start.z) <= travel / 2 ? focusZ : start.z }, false);
        }

        /// <summary>
        /// Brings each tool position under the camera of the stage position (via the safe height)
        /// and saves a picture; the offsets are the camera's pixel sizes.
        /// </summary>
        public void TakePictureAtToolPosition(StagePosition stagePosition, List<PositionAndFilename> positionsAndFilenames, out double xOffset, out double yOffset)
        {
            var camera = CameraFromStagePosition(stagePosition) ?? throw new NoCameraAssignedException($"No camera at stage position {stagePosition}.");
            var offset = OffsetFor(stagePosition, _measurementUnit.ActiveSensorAssembly);
            foreach (var item in positionsAndFilenames ?? new List<PositionAndFilename>())
            {
                MoveWithFlyHeight(Position.AddOffset(item.Position, offset), false, Configuration.SafeZHeight);
                SetStagePosition(stagePosition);
                camera.TakePicture(item.Filename);
            }
            camera.GetPixelSizes(out xOffset, out yOffset);
        }

        public void TakePictureGetOffsetOfFiducialInInMeters(CancellationToken cancellationToken, ICameraApi camera, out double offsetX, out double offsetY, bool autofocus)
        {
            if (autofocus)
            {
                FindFocusUnconditionally(camera, cancellationToken);
            }
            cancellationToken.ThrowIfCancellationRequested();
            var api = PreferredFiducialRecognitionApi ?? throw new FindFiducialException("No fiducial recognition library is available.");
            string pictureFile = Path.Combine(Path.GetTempPath(), SerialNumber + "_fiducial.png");
            camera.TakePicture(pictureFile);
            byte[] parameters;
            lock (_sync)
            {
                _fiducialParameters.TryGetValue(camera, out parameters);
            }
            if (!api.GetFiducialFromCenter(pictureFile, camera, parameters, null, out offsetX, out offsetY, out _))
            {
                throw new FindFiducialException("The fiducial was not found in the picture.");
            }
        }

        /// <summary>
        /// The recognition libraries the program hands the tester; none of its own.
        /// </summary>
        public List<IFiducialRecognitionApi> FiducialRecognitionApis { get; } = new List<IFiducialRecognitionApi>();

        public IFiducialRecognitionApi PreferredFiducialRecognitionApi
        {
            get { return FiducialRecognitionApis.FirstOrDefault(a => a.CheckIfAvailable()); }
        }

        public List<UIElement> GetCameraControlsForAutomationEditor()
        {
            return _cameras.Values.Select(c => c.GetUIElementCameraPreview(this)).ToList();
        }

        public UIElement GetUserControlCombinedCameraTesterTools(ICameraApi camera)
        {
            var panel = new StackPanel();
            if (camera != null)
            {
                panel.Children.Add(camera.GetUIElementCameraPreview(this));
            }
            panel.Children.Add(UserControlJoySticks);
            return panel;
        }

        /// <summary>
        /// The camera of the current stage position with a button that teaches its picture as the
        /// fiducial (found at the picture centre).
        /// </summary>
        public UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, IMustBeNotifiedWhenFiducialParametersSaved notifyWhenSaved, bool enableFiducialTracking, bool useOffsetXY, bool showUseDepthOfField)
        {
            var camera = CameraFromStagePosition(CurrentStagePosition) ?? _cameras.Values.First();
            var save = new Button { Content = "Save fiducial", Margin = new Thickness(4) };
            save.Click += (s, e) =>
            {
                using (var picture = camera.TakePicture())
                using (var stream = new MemoryStream())
                {
                    picture.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] parameters;
                    lock (_sync)
                    {
                        _fiducialParameters.TryGetValue(camera, out parameters);
                    }
                    notifyWhenSaved?.FiducialParametersSaved(camera.GetExposureParameters(), parameters, stream.ToArray(), 0, 0);
                }
            };
            return new StackPanel { Children = { camera.GetUIElementCameraPreview(this), save } };
        }

        public IEnumerable<IHasUIElementForStatusbar> GetComponentsWithStatusBarForModalWindows()
        {
            return new List<IHasUIElementForStatusbar>();
        }
        #endregion

        #region Joysticks
        public bool JoysticksEnabled
        {
            get { return _joysticksEnabled; }
        }

        /// <summary>
        /// A new panel each time: a button per joystick button, and the pause and resume buttons.
        /// </summary>
        public UIElement UserControlJoySticks
        {
            get
            {
                var panel = new WrapPanel();
                foreach (JoystickButtons button in Enum.GetValues(typeof(JoystickButtons)))
                {
                    AddButton(panel, button.ToString(), () => PressJoystickButton(button));
                }
                AddButton(panel, "Pause", RequestPause);
                AddButton(panel, "Resume", RequestResume);
                return panel;
            }
        }

        public bool JoystickControlAllowed(OperatorJoystickSpeedRequestLevel level)
        {
            return true;
        }

        public void EnableJoysticks(bool enable, bool async)
        {
            SetField(ref _joysticksEnabled, enable, nameof(JoysticksEnabled));
        }

        public void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel level)
        {
            AssignProperJoystickSpeeds(level);
            EnableJoysticks(true, true);
        }

        public IList<double> AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel level)
        {
            var previous = _joystickSpeeds;
            _joystickSpeeds = Configuration.MaxJoystickSpeeds.Select(s => s * JoystickSpeedFactors[(int)level]).ToList();
            return previous;
        }

        public void AssignProperJoystickSpeeds(IList<double> speeds)
        {
            _joystickSpeeds = speeds.ToList();
        }

        /// <summary>
        /// There is no operator in the simulation: the warning goes to the trace and nothing asks
        /// to cancel. With abort the action does not start during an abort.
        /// </summary>
        public void WrapAroundJoyStick(Action action, bool warning = false, bool abort = false, bool cancel = false, bool join = true)
        {
            if (abort && AbortInProgress)
            {
                throw new OperationCanceledException("An abort is in progress.");
            }
            if (warning)
            {
                System.Diagnostics.Trace.WriteLine($"{SerialNumber}: the stage moves, joysticks are disabled meanwhile.");
            }
            Action run = () =>
            {
                bool wasEnabled = JoysticksEnabled;
                EnableJoysticks(false, false);
                try
                {
                    action();
                }
                finally
                {
                    EnableJoysticks(wasEnabled, false);
                }
            };
            if (join)
            {
                run();
            }
            else
            {
                Task.Run(run).ContinueWith(t => System.Diagnostics.Trace.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// To the taught tool position via the safe height; p stays where it is.
        /// </summary>
        public void MoveToSensorSpecificPosition(BaseXYZVector position, string description)
        {
            if (position == null)
            {
                throw new ArgumentNullException(nameof(position), $"No {description} position is taught.");
            }
            var target = GetPosition();
            target.x = position.x;
            target.y = position.y;
            target.z = position.z;
            MoveWithFlyHeight(target, false, Configuration.SafeZHeight);
            SetStagePosition(StagePosition.ToolPosition);
        }

        public void WrapAroundEnabledJoyStick(Action action)
        {
            bool wasEnabled = JoysticksEnabled;
            EnableJoysticks(true, false);
            try
            {
                action();
            }
            finally
            {
                EnableJoysticks(wasEnabled, false);
            }
        }

        /// <summary>
        /// Waits for PressJoystickButton with the button; timeout in milliseconds. Cancelled by the token or an abort.
        /// </summary>
        public void WaitJoystickButtonPressed(JoystickButtons button, double timeout, CancellationToken cancellationToken)
        {
            var wait = Tuple.Create(button, new TaskCompletionSource<bool>());
            CancellationToken abortToken;
            lock (_sync)
            {
                _buttonWaits.Add(wait);
                abortToken = _abort.Token;
            }
            try
            {
                using (var cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, abortToken))
                {
                    if (!wait.Item2.Task.Wait((int)Math.Min(timeout, int.MaxValue), cancel.Token))
                    {
                        throw new TimeoutException($"Joystick button {button} was not pressed within {timeout} ms.");
                    }
                }
            }
            finally
            {
                lock (_sync)
                {
                    _buttonWaits.Remove(wait);
                }
            }
        }

        /// <summary>
        /// A press of a joystick button: ends the waits for it, runs its programmed command and raises
        /// BtnPressed, also while the programmable buttons are disabled.
        /// </summary>
        public void PressJoystickButton(JoystickButtons button)
        {
            lock (_sync)
            {
                foreach (var wait in _buttonWaits.Where(w => w.Item1 == button))
                {
                    wait.Item2.TrySetResult(true);
                }
            }
            _joystickButtons.Press(button);
            BtnPressed?.Invoke(this, new BtnPressedEventArgs(button));
        }

        public IJoystickButtonFunctionalityHandler GetJoystickButtonFuctionalityHandler()
        {
            return _joystickButtons;
        }
        #endregion

        #region Measurement unit and sensors
        public IMeasurementUnit MeasurementUnit
        {
            get { return _measurementUnit; }
        }

        public ISensorAssembly CurrentlyActiveSensorAssembly
        {
            get { return _measurementUnit.ActiveSensorAssembly; }
        }

        public bool CalibrationMode { get; private set; }

        public bool HeadMounted
        {
            get { return _headMounted; }
        }

        public int AccuracyInBits
        {
            get { return Configuration.AccuracyInBits; }
        }

        public UIElement GetUIElementNoMeasurementUnitMounted(double width, double height)
        {
            return new Border
            {
                Width = width,
                Height = height,
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = new TextBlock { Text = "No measurement unit mounted", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
        }

        public bool SensorFilterApplied { get; private set; } = true;

        /// <summary>
        /// The active sensor when it suits, else the only suitable one; with several, the first when
        /// autoSelect or no selection is shown, otherwise the operator's choice.
        /// </summary>
        public int GetSensorPositionFromMethod(Window owner, IMethod method, double? forceRange, bool autoSelect, bool showSelection)
        {
            var assemblies = _measurementUnit.SensorAssemblies;
            var suitable = Enumerable.Range(0, assemblies.Length)
                .Where(i => assemblies[i] != null && assemblies[i].IsValid() && method.IsSensorAssemblySuitable(assemblies[i]) && (!forceRange.HasValue || forceRange.Value == assemblies[i].GetForceRange()))
                .ToList();
            if (suitable.Count == 0)
            {
                return -1;
            }
            if (suitable.Contains(_measurementUnit.PositionIndexActiveSensor))
            {
                return _measurementUnit.PositionIndexActiveSensor;
            }
            if (suitable.Count == 1 || autoSelect || !showSelection)
            {
                return suitable[0];
            }
            return GetSelectSensorFromPositionListWindow(owner, suitable) ?? -1;
        }

        public void SelectSensorByPosition(int position, bool moveToSafeHeight, double safeZHeight)
        {
            var assemblies = _measurementUnit.SensorAssemblies;
            if (position < 0 || position >= assemblies.Length || assemblies[position] == null || !assemblies[position].IsValid())
            {
                throw new IndexOutOfRangeException($"No sensor at position {position + 1}.");
            }
            if (moveToSafeHeight && safeZHeight < GetPosition().z)
            {
                LinearAxisMoveAbsolute(LinearAxis.Z, safeZHeight, 0);
            }
            bool changed = _measurementUnit.PositionIndexActiveSensor != position;
            _measurementUnit.PositionIndexActiveSensor = position;
            OnPropertyChanged(nameof(CurrentlyActiveSensorAssembly));
            if (changed)
            {
                ActiveSensorAssemblyChanged?.Invoke(this, new ActiveSensorAssemblyChangedEventArgs(CurrentlyActiveSensorAssembly));
            }
        }

        public void SelectSensorByPosition(int position, bool moveToSafeHeight)
        {
            SelectSensorByPosition(position, moveToSafeHeight, Configuration.SafeZHeight);
        }

        public int? GetSelectSensorFromPositionListWindow(Window owner, List<int> positions)
        {
            var list = new ListBox { Margin = new Thickness(4), MinWidth = 200 };
            foreach (int position in positions)
            {
                list.Items.Add(new ListBoxItem { Content = $"{position + 1}: {_measurementUnit.SensorAssemblies[position]?.Name}", Tag = position });
            }
            return new DialogServiceProviderImpl(owner).GetSimpleWindowOkCancel("Select sensor", null, list) == true && list.SelectedItem != null ? (int?)((ListBoxItem)list.SelectedItem).Tag : null;
        }

        public void NullSensor()
        {
            if (_measurementUnit.ActiveSensorAssembly?.Sensor is SimulatedSensor sensor)
            {
                sensor.ZeroOffset = 0;
            }
        }

        /// <summary>
        /// The joystick buttons and a button that nulls the sensor, to move the tool out of an overload.
        /// </summary>
        public Window GetResolveSensorOverloadWindow(Window owner)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = "Move the tool off the sample with the joysticks, then null the sensor.", Margin = new Thickness(4) });
            panel.Children.Add(UserControlJoySticks);
            AddButton(panel, "Null sensor", NullSensor);
            return new Window { Title = "Resolve sensor overload", Owner = owner, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner };
        }

        public void EnableCalibrationMode(bool enable, bool restoreSettings)
        {
            if (enable && !CalibrationMode)
            {
                _filterBeforeCalibration = SensorFilterApplied;
                SensorFilterApplied = false;
            }
            else if (!enable && CalibrationMode && restoreSettings)
            {
                SensorFilterApplied = _filterBeforeCalibration;
            }
            CalibrationMode = enable;
        }

        public void ApplySensorFilter(bool apply)
        {
            SensorFilterApplied = apply;
        }

        /// <summary>
        /// A test at the current position with the active sensor: every single-value result of the
        /// method's measurement gets the force the sensor reaches on the simulated bond, or for a
        /// calibration lift on the weight the calibration method prepared, as read at the sensor
        /// temperature of the configuration (its drift). A load beyond the
        /// sensor's range overloads it, which aborts the tester.
        /// </summary>
        public IMeasurement ExecMethod(IMethod method, IEvaluator evaluator)
        {
            var measurement = Test(method, evaluator);
            MeasurementFinished?.Invoke(this, EventArgs.Empty);
            return measurement;
        }

        /// <summary>
        /// As the other overload without evaluation; findSurface first lowers the tool onto the
        /// simulated surface; only a stored measurement counts as a finished test.
        /// </summary>
        public IMeasurement ExecMethod(IMethod method, bool prelift, bool findSurface, bool storeMeasurement)
        {
            if (findSurface)
            {
                FindSurface(new TouchdownParameters { MaxDistanceFindSurface = Math.Max(0, Configuration.SurfaceZ - GetPosition().z) }, _abort.Token);
            }
            var measurement = Test(method, null);
            if (storeMeasurement && !prelift)
            {
                MeasurementFinished?.Invoke(this, EventArgs.Empty);
            }
            return measurement;
        }

        private IMeasurement Test(IMethod method, IEvaluator evaluator)
        {
            CheckIfAllMovesAreAllowed();
            var sensorAssembly = _measurementUnit.ActiveSensorAssembly;
            if (method is IMethodRequiringBondTester && (sensorAssembly == null || !sensorAssembly.IsValid() || !method.IsSensorAssemblySuitable(sensorAssembly)))
            {
                throw new InvalidOperationException($"The active sensor does not suit method '{method.Name}'.");
            }
            if (method is IMethodRequiringBondTester && !IsAtToolPosition)
            {
                throw new InvalidOperationException($"Tests are made with the tool, but the stage is at {CurrentStagePosition}.");
            }
            if (method is IMethodAOI methodAOI)
            {
                methodAOI.SetCancelationTokenAndEvaluator(_abort.Token, evaluator);
            }
            var axes = Enum.GetValues(typeof(LinearAxis)).Cast<LinearAxis>().Where(a => !_disabledAxes.Contains(a)).ToList();
            var measurement = method.GetEmptyMethodMeasurement(this, method, axes, DateTimeOffset.Now) ?? new SimulatedMeasurement();
            measurement.SensorAssembly = sensorAssembly;
            measurement.StartPosition = GetPosition(true, true);
            if (measurement is SimulatedMeasurement simulated)
            {
                simulated.Method = method;
                simulated.TestPosition = GetPosition();
                simulated.SensorTemperature = Configuration.SensorTemperature;
                simulated.SensorTemperatureADC = Configuration.SensorTemperatureADC;
            }
            if (!measurement.TestResults.OfType<TestResultSingleDouble>().Any())
            {
                var definitions = method.TestResultDefinitions?.Count > 0 ? method.TestResultDefinitions : new List<TestResultDefinition> { new TestResultDefinition() };
                measurement.TestResults.AddRange(definitions.Select(d => new TestResultSingleDouble { TestResultType = d.TestResultType }));
            }
            double load = Configuration.BondStrength;
            if (method is IMethodCalibration calibration)
            {
                // A calibration lift hangs the weight the method prepared: its force, corrected by its compensation.
                calibration.GetComparerAndWeighset(out double comparer, out _, out double compensation);
                load = comparer * compensation;
            }
            double force = (sensorAssembly?.ForceReached(load) ?? 0) * (1 + Configuration.ForceTemperatureCoefficient * (Configuration.SensorTemperature - 23));
            if (sensorAssembly != null && load > sensorAssembly.ForceRange)
            {
                AbortInProgress = true;
            }
            foreach (var result in measurement.TestResults.OfType<TestResultSingleDouble>())
            {
                result.Value = force;
            }
            if (measurement is IMeasurementAOI measurementAOI && evaluator != null)
            {
                measurementAOI.Evaluate(evaluator);
            }
            return measurement;
        }
        #endregion

        #region Setup screens
        public UIElement GetUIElementTesterPicture()
        {
            return new Border
            {
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                Child = new TextBlock { Text = $"Simulated CondorSigma {SerialNumber}", HorizontalAlignment = HorizontalAlignment.Center }
            };
        }

        /// <summary>
        /// The scaling factor of each linear axis and the sensor temperature (°C and ADC counts), editable.
        /// </summary>
        public UIElement GetUIElementTesterAxisSettings()
        {
            var panel = new StackPanel();
            var settings = _axesLinear.Select(a => Tuple.Create($"Scaling factor {a.Axis}", (object)a, nameof(SimulatedLinearAxis.ScalingFactor)))
                .Concat(new[] { Tuple.Create("Sensor temperature °C", (object)Configuration, nameof(SimulatedTesterConfiguration.SensorTemperature)), Tuple.Create("Sensor temperature ADC", (object)Configuration, nameof(SimulatedTesterConfiguration.SensorTemperatureADC)) });
            foreach (var setting in settings)
            {
                var box = new TextBox { MinWidth = 80, Margin = new Thickness(2), DataContext = setting.Item2 };
                box.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(setting.Item3) { Mode = System.Windows.Data.BindingMode.TwoWay });
                panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = setting.Item1, Width = 140, VerticalAlignment = VerticalAlignment.Center }, box } });
            }
            return panel;
        }

        /// <summary>
        /// The safe Z height, the RMU rotation height and the park position.
        /// </summary>
        public UIElement GetUIElementTesterSpecialPositions()
        {
            return new StackPanel
            {
                Children =
                {
                    new TextBlock { Text = $"Safe Z height: {Configuration.SafeZHeight} m" },
                    new TextBlock { Text = $"RMU rotation Z: {Configuration.RmuRotationZ} m" },
                    new TextBlock { Text = $"Park position: {Configuration.ParkPosition}" }
                }
            };
        }
        #endregion

        #region Peripherals
        public ILightCurtain LightCurtain
        {
            get { return _injectedLightCurtain; }
        }

        public IRotatingTable RotatingTable
        {
            get { return _injectedRotatingTable ?? _peripherals; }
        }

        public IHeatedCleaner HeatedCleaner
        {
            get { return _injectedHeatedCleaner ?? _peripherals; }
        }

        public void OpenTweezer()
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: tweezer opened.");
        }

        public void CloseTweezer(double closingForce)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: tweezer closed with {closingForce} N.");
        }

        public void ApplyAirvalve(int valve, bool open)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: air valve {valve} {(open ? "opened" : "closed")}.");
        }

        /// <summary>
        /// The simulated tester has no digital inputs: an input asked for does not exist (null).
        /// </summary>
        public bool? CheckInput(string providerName, int index, bool expectedValue)
        {
            return null;
        }

        public void SetOutput(string providerName, int index, bool value)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: output {providerName}:{index} set to {value}.");
        }

        public void SetGeneralPurposeOutput(int channel, double value)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: general purpose output {channel} set to {value}.");
        }

        public void SetLightsIntensity(double intensity)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: lights at {intensity}.");
        }
        #endregion

        #region Leadframes and substrates
        public IWorkholderForLeadframes WorkholderForLeadframes
        {
            get { return _workholder; }
        }

        /// <summary>
        /// Slot numbers count from 1. The strip id, when read, is made of the tester, leadframe type and slot.
        /// </summary>
        public bool LoadLeadFrame(int slotNr, bool readStripId, out string stripId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            stripId = null;
            lock (_sync)
            {
                if (_loadedSlot.HasValue)
                {
                    throw new InvalidOperationException($"The leadframe of slot {_loadedSlot} is still loaded.");
                }
                if (slotNr < 1 || slotNr > _magazineSlots.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(slotNr), slotNr, $"The magazine has slots 1 to {_magazineSlots.Length}.");
                }
                if (!_magazineSlots[slotNr - 1])
                {
                    return false;
                }
                _magazineSlots[slotNr - 1] = false;
                _loadedSlot = slotNr;
                _maskIndex = null;
                _rightEdgeDetected = false;
            }
            _workholder.ClampGrippers(true);
            if (readStripId)
            {
                stripId = $"{SerialNumber}/{_selectedLeadframe}/{slotNr}";
            }
            return true;
        }

        public List<string> GetNamesOfLeadframes()
        {
            return Configuration.LeadframeTypes.Keys.ToList();
        }

        public void SetSelectedLeadframe(string leadframeName)
        {
            if (!Configuration.LeadframeTypes.ContainsKey(leadframeName))
            {
                throw new ArgumentException($"Unknown leadframe type '{leadframeName}'.", nameof(leadframeName));
            }
            _selectedLeadframe = leadframeName;
        }

        public void LoadMagazine()
        {
            lock (_sync)
            {
                _magazineSlots = Enumerable.Repeat(true, Configuration.MagazineSlots).ToArray();
            }
        }

        public void ChangeMagazine()
        {
            LoadMagazine();
        }

        public void UnloadMagazine()
        {
            lock (_sync)
            {
                if (_loadedSlot.HasValue)
                {
                    throw new InvalidOperationException($"The leadframe of slot {_loadedSlot} must be unloaded first.");
                }
                _magazineSlots = new bool[0];
            }
        }

        /// <summary>
        /// The number of slots of the magazine in the loader; 0 without a magazine.
        /// </summary>
        public int GetNumberOfLeadframesInMagazine()
        {
            return _magazineSlots.Length;
        }

        public int GetNumberOfElementsInARow()
        {
            return Configuration.LeadframeTypes[_selectedLeadframe];
        }

        /// <summary>
        /// Puts the loaded leadframe back into its slot.
        /// </summary>
        public void UnloadLeadFrame(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_sync)
            {
                if (_loadedSlot.HasValue && _loadedSlot.Value <= _magazineSlots.Length)
                {
                    _magazineSlots[_loadedSlot.Value - 1] = true;
                }
                _loadedSlot = null;
                _maskIndex = null;
                _rightEdgeDetected = false;
            }
            _workholder.ClampMask(false);
            _workholder.ClampGrippers(false);
        }

        public void UnloadSubstrate(bool ignoreUnloadErrors, bool unloadToSubstratePosition)
        {
            if (!_loadedSlot.HasValue && !ignoreUnloadErrors)
            {
                throw new InvalidOperationException("No substrate is loaded.");
            }
            UnloadLeadFrame(CancellationToken.None);
            if (unloadToSubstratePosition)
            {
                ToStagePosition(StagePosition.Load);
            }
        }

        public void MoveIndexToTargetPosition(double startPositionX, int index, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            LinearAxisMoveAbsolute(LinearAxis.X, startPositionX + index * Configuration.LeadframeElementPitch, 0);
        }

        public void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!_loadedSlot.HasValue || !_rightEdgeDetected)
            {
                throw new InvalidOperationException("The mask needs a loaded leadframe with its right edge detected.");
            }
            if (index < 0 || index >= GetNumberOfElementsInARow())
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, $"The leadframe has elements 0 to {GetNumberOfElementsInARow() - 1}.");
            }
            _maskIndex = index;
            _workholder.ClampMask(true);
        }

        public void DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!_loadedSlot.HasValue)
            {
                throw new InvalidOperationException("No leadframe is loaded.");
            }
            _rightEdgeDetected = true;
        }

        public List<char> GetBincodePriorities()
        {
            return Configuration.BincodePriorities.ToList();
        }

        public char? GetTestedBincode()
        {
            return Configuration.TestedBincode;
        }

        public char? GetSkippedBincode()
        {
            return Configuration.SkippedBincode;
        }

        public IStripmapData GetStripmapFromRemote(string stripId)
        {
            throw new InvalidOperationException($"The simulated remote host keeps no stripmaps, so there is no stripmap for strip '{stripId}'.");
        }

        /// <summary>
        /// A stripmap of nrCols by nrRows units, all of the first bincode priority.
        /// </summary>
        public IStripmapData GetStripmapForNrRowsAndNrCols(int nrRows, int nrCols)
        {
            return new SimulatedStripmap(nrCols, nrRows, Configuration.BincodePriorities.First());
        }

        public void ReportStripProcessingComplete(IStripmapData stripmapData)
        {
            System.Diagnostics.Trace.WriteLine($"{SerialNumber}: strip processing complete: {stripmapData}.");
        }
        #endregion

        #region Simulation
        private BaseXYZPVector OffsetFor(StagePosition stagePosition, SimulatedSensorAssembly sensorAssembly)
        {
            var offset = new BaseXYZPVector();
            if (stagePosition == StagePosition.ToolPosition || stagePosition == StagePosition.Undefined)
            {
                return offset;
            }
            if (!Configuration.ToolToCameraOffsets.TryGetValue(stagePosition, out var calibrated))
            {
                throw new NoCameraAssignedException($"The simulated tester has no offset for stage position {stagePosition}.");
            }
            var correction = sensorAssembly?.ToolToCameraCorrection ?? new BaseXYZVector();
            offset.x = calibrated.x + correction.x;
            offset.y = calibrated.y + correction.y;
            offset.z = calibrated.z + correction.z;
            return offset;
        }

        /// <summary>
        /// Up to the safe height (when above the current z), across in x, y (and p), down to the target z.
        /// </summary>
        private void MoveWithFlyHeight(Position target, bool moveP, double safeZHeight)
        {
            var position = GetPosition();
            if (safeZHeight < position.z)
            {
                position.z = safeZHeight;
                MoveTo(position, false);
            }
            MoveTo(new Position(target) { z = position.z }, moveP);
            MoveTo(target, moveP);
        }

        private void MoveTo(Position target, bool moveP)
        {
            CheckIfAllMovesAreAllowed();
            lock (_sync)
            {
                var next = new Position(target);
                if (!moveP)
                {
                    next.p = _position.p;
                }
                if (_lowerLimit.HasValue && next.z > _lowerLimit.Value && next.z > _position.z)
                {
                    next.z = Math.Max(_lowerLimit.Value, _position.z);
                }
                foreach (var axis in _disabledAxes)
                {
                    if (GetAxis(next, axis) != GetAxis(_position, axis))
                    {
                        throw new InvalidOperationException($"Axis {axis} is disabled.");
                    }
                }
                _position.x = next.x;
                _position.y = next.y;
                _position.z = next.z;
                _position.p = next.p;
            }
        }

        private void CheckBusy(bool? ignoreWhenBusy)
        {
            if (ignoreWhenBusy == false && MachineBusy)
            {
                throw new InvalidOperationException("The tester is busy.");
            }
        }

        private static double GetAxis(Position position, LinearAxis axis)
        {
            return axis == LinearAxis.X ? position.x : axis == LinearAxis.Y ? position.y : axis == LinearAxis.Z ? position.z : position.p;
        }

        private static void SetAxis(Position position, LinearAxis axis, double value)
        {
            switch (axis)
            {
                case LinearAxis.X:
                    position.x = value;
                    break;
                case LinearAxis.Y:
                    position.y = value;
                    break;
                case LinearAxis.Z:
                    position.z = value;
                    break;
                default:
                    position.p = value;
                    break;
            }
        }

        private bool Store(Dictionary<ICameraApi, byte[]> store, ICameraApi camera, byte[] value)
        {
            lock (_sync)
            {
                if (value == null || (store.TryGetValue(camera, out var old) && old.SequenceEqual(value)))
                {
                    return false;
                }
                store[camera] = value;
                return true;
            }
        }

        private void WrapAroundBusy(Action action, bool busy)
        {
            bool wasBusy = MachineBusy;
            MachineBusy = busy;
            try
            {
                action();
            }
            finally
            {
                MachineBusy = wasBusy;
            }
        }

        private static double Limit(double speed, double max)
        {
            return Math.Min(Math.Max(speed, 0), max);
        }

        internal static void AddButton(Panel panel, string text, Action click)
        {
            var button = new Button { Content = text, Margin = new Thickness(2), MinWidth = 60 };
            button.Click += (s, e) => click();
            panel.Children.Add(button);
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

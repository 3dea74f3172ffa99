using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The bond tester as the automation sees it: stage and axes, stage (camera) positions,
    /// measurement unit and sensors, joysticks, leadframe handling, machine state and the
    /// peripherals it owns. Positions are in meters, speeds in meters per second.
    /// </summary>
    public interface ITester : INotifyPropertyChanged, ICameraControlBasic, IGeneralControlApi, IMoveXY, IServicesForAutomation
    {
        string SerialNumber { get; }

        #region State
        /// <summary>
        /// Set while an abort stops the machine; the operator clears it to continue.
        /// </summary>
        bool AbortInProgress { get; set; }

        bool MachineStalled { get; }

        int CurrentProgressIndex { get; set; }

        int MaxProgressIndex { get; set; }

        event EventHandler PauseRequested;

        event EventHandler ResumeRequested;

        void Abort(bool waitForIdle);

        void StopMotion();

        /// <summary>
        /// Moves the stage to its park position.
        /// </summary>
        void PerformPark();

        /// <summary>
        /// Runs the action while the tester reports itself busy with an automation.
        /// </summary>
        void PerformAutomationAction(Action action, bool machineBusy, CancellationToken cancellationToken);

        void WrapAroundMachineBusy(Action action);

        void WrapAroundMachineNotBusy(Action action);

        bool VerifySafeToStartTest(out string reasonForNotOkay);

        void SetSystemStateProductiveTime(SystemStateSubStateProductiveTime subState);

        void SetSystemStateStandByTime(SystemStateSubStateStandbyTime subState);
        #endregion

        #region Motion
        bool HeadMovesWithXAxis { get; }

        bool XYTableMapEnabled { get; }

        void UseTableMap(bool useTableMap);

        void EnableAxis(LinearAxis axis, bool enable);

        void CheckIfAllMovesAreAllowed();

        /// <summary>
        /// The current position; relative to the start position when isRelative is set.
        /// </summary>
        Position GetPosition(bool isRelative = false, bool includeStartPosition = false, bool bClampPosition = false);

        void ResetRelativePositions();

        void GotoPosition(PositionWithEnabledAxes position, Velocity velocity, bool? ignoreWhenBusy);

        void GotoPositionMaxSpeed(Position position);

        /// <summary>
        /// The maximum speeds of the x, y and z axes.
        /// </summary>
        void GetMaxSpeeds(out double maxXspeed, out double maxYspeed, out double maxZspeed);

        /// <summary>
        /// The speed limited to what the axes allow.
        /// </summary>
        Velocity GetVerifiedSpeed(Velocity speed);

        /// <summary>
        /// Goes up to the safe Z height, moves in XY and goes down to the position's Z.
        /// </summary>
        void GotoPositionWithFlyHeight(Position position, double safeZHeight, bool? ignoreWhenBusy);

        void GotoPositionWithFlyHeight(PositionWithEnabledAxes position, Velocity velocity, double safeZHeight, bool toCameraPosition, bool? ignoreWhenBusy);

        /// <summary>
        /// As the other overload; toolPosition is the tool position the target was calculated from.
        /// </summary>
        void GotoPositionWithFlyHeight(PositionWithEnabledAxes position, Position toolPosition, Velocity velocity, double safeZHeight, bool toCameraPosition, bool? ignoreWhenBusy);

        void LinearAxisMoveAbsolute(LinearAxis axis, double position, double velocity);

        void LinearAxisMoveRelative(LinearAxis axis, double distance, double velocity);

        double? GetLowerLimit();

        /// <summary>
        /// Sets the Z lower limit; null takes the current Z height.
        /// </summary>
        void SetLowerlimit(double? zPosition = null);

        void ClearLowerLimit();

        void SetToolProtectionLimits(bool inBetween2Sensors, bool apply, string reason);

        void FindSurface(TouchdownParameters touchdownParameters, CancellationToken cancellationToken);

        void ClampTool(bool clamp);
        #endregion

        #region Stage positions
        bool IsAtToolPosition { get; }

        StagePosition CurrentStagePosition { get; }

        StagePosition StagePositionForPicturesAfterMeasurement { get; }

        bool OptimizeMuWhenMovingToCameraPosition { get; }

        event EventHandler<StagePositionChangedEventArgs> StagePositionChanged;

        void SetStagePosition(StagePosition stagePosition);

        /// <summary>
        /// Sets the stage position and runs the move; when the move fails the previous stage position is restored.
        /// </summary>
        void SetStagePositionRestoreOnError(StagePosition stagePosition, Action move);

        /// <summary>
        /// Moves from the current position to the same spot seen from the stage position, via the
        /// safe Z height (null: the tester's own safe height).
        /// </summary>
        void ToStagePosition(StagePosition stagePosition, double? safeZHeight = null);

        /// <summary>
        /// As the other overload, from the given (tool) position; a programmed tool to camera
        /// offset replaces the calibrated one when given.
        /// </summary>
        void ToStagePosition(Position position, StagePosition stagePosition, double safeZHeight, BaseXYZVector programmedToolToCameraOffset = null, bool optimizeMeasurementUnit = false);

        BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(StagePosition stagePosition, Position position, bool positionIsAtToolPosition = true);

        BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(string sensorSerialNumber, StagePosition stagePosition, Position position, bool positionIsAtToolPosition);
        #endregion

        #region Cameras and fiducials
        ICameraApi CameraFromStagePosition(StagePosition stagePosition);

        IEnumerable<StageCameraPair> GetAllCamerasUsedForComputerVision();

        /// <summary>
        /// Applies the exposure (and the fiducial image and parameters when given); false when nothing changed.
        /// </summary>
        bool AppliedCameraParameters(ICameraApi camera, byte[] exposureParameters, byte[] fiducialImage, byte[] fiducialParameters);

        void FindFocusUnconditionally(ICameraApi camera, CancellationToken cancellationToken);

        void TakePictureGetOffsetOfFiducialInInMeters(CancellationToken cancellationToken, ICameraApi camera, out double offsetX, out double offsetY, bool autofocus);

        List<IFiducialRecognitionApi> FiducialRecognitionApis { get; }

        IFiducialRecognitionApi PreferredFiducialRecognitionApi { get; }

        List<UIElement> GetCameraControlsForAutomationEditor();

        UIElement GetUserControlCombinedCameraTesterTools(ICameraApi camera);

        UIElement GetUserControlCameraAndFiducialRecognitionParameters(IUserRightsEvaluator userRightsEvaluator, IMustBeNotifiedWhenFiducialParametersSaved notifyWhenSaved, bool enableFiducialTracking, bool useOffsetXY, bool showUseDepthOfField);

        IEnumerable<IHasUIElementForStatusbar> GetComponentsWithStatusBarForModalWindows();
        #endregion

        #region Joysticks
        bool JoysticksEnabled { get; }

        UIElement UserControlJoySticks { get; }

        bool JoystickControlAllowed(OperatorJoystickSpeedRequestLevel level);

        void EnableJoysticks(bool enable, bool async);

        void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel level);

        /// <summary>
        /// Sets the joystick speeds for the level and returns the speeds that were set before.
        /// </summary>
        IList<double> AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel level);

        void AssignProperJoystickSpeeds(IList<double> speeds);

        /// <summary>
        /// Runs the action with the joysticks disabled; join waits for the action to finish.
        /// </summary>
        void WrapAroundJoyStick(Action action, bool join = false, bool disableJoysticks = true, bool enableJoysticksAfterwards = false);

        void WrapAroundEnabledJoyStick(Action action);

        void WaitJoystickButtonPressed(JoystickButtons button, double timeout, CancellationToken cancellationToken);

        IJoystickButtonFunctionalityHandler GetJoystickButtonFuctionalityHandler();
        #endregion

        #region Measurement unit and sensors
        IMeasurementUnit MeasurementUnit { get; }

        ISensorAssembly CurrentlyActiveSensorAssembly { get; }

        /// <summary>
        /// The position of a sensor suitable for the method; -1 when none was chosen.
        /// </summary>
        int GetSensorPositionFromMethod(Window owner, IMethod method, double? forceRange, bool autoSelect, bool showSelection);

        void SelectSensorByPosition(int position, bool moveToSafeHeight, double safeZHeight);

        /// <summary>
        /// Lets the operator choose one of the sensor positions; null when cancelled.
        /// </summary>
        int? GetSelectSensorFromPositionListWindow(Window owner, List<int> positions);

        void NullSensor();

        /// <summary>
        /// The dialog in which the operator moves the tool out of a sensor overload.
        /// </summary>
        Window GetResolveSensorOverloadWindow(Window owner);

        void EnableCalibrationMode(bool enable, bool restoreSettings);

        void ApplySensorFilter(bool apply);

        IMeasurement ExecMethod(IMethod method, IEvaluator evaluator);
        #endregion

        #region Peripherals
        ILightCurtain LightCurtain { get; }

        IRotatingTable RotatingTable { get; }

        IHeatedCleaner HeatedCleaner { get; }

        void OpenTweezer();

        void CloseTweezer(double closingForce);

        void ApplyAirvalve(int valve, bool open);

        bool? CheckInput(string providerName, int index, bool expectedValue);

        void SetOutput(string providerName, int index, bool value);

        void SetGeneralPurposeOutput(int channel, double value);

        void SetLightsIntensity(double intensity);
        #endregion

        #region Leadframes and substrates
        List<string> GetNamesOfLeadframes();

        void SetSelectedLeadframe(string leadframeName);

        void LoadMagazine();

        void ChangeMagazine();

        int GetNumberOfLeadframesInMagazine();

        int GetNumberOfElementsInARow();

        void UnloadLeadFrame(CancellationToken cancellationToken);

        void UnloadSubstrate(bool ignoreUnloadErrors, bool unloadToSubstratePosition);

        void MoveIndexToTargetPosition(double startPositionX, int index, CancellationToken cancellationToken);

        void MoveMaskOverElementWithIndex(int index, CancellationToken cancellationToken);

        void DetectPositionOfRightEdgeOfLeadframe(CancellationToken cancellationToken);

        List<char> GetBincodePriorities();

        char? GetTestedBincode();

        char? GetSkippedBincode();

        IStripmapData GetStripmapFromRemote(string stripId);

        IStripmapData GetStripmapForNrRowsAndNrCols(int nrRows, int nrCols);

        void ReportStripProcessingComplete(IStripmapData stripmapData);
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WELRORA.BridgeInterfaces;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The bond tester as the automation sees it: stage and axes, stage (camera) positions,
    /// measurement unit and sensors, joysticks, leadframe handling, machine state and the
    /// peripherals it owns. Positions are in meters, speeds in meters per second.
    /// </summary>
    public interface ITester : INotifyPropertyChanged, ICameraControlBasic, IGeneralControlApi, IMoveXY, IServicesForAutomation, ITesterSupportForEditingMethods, ISimpleMoveApi, IForceReaderExtended
    {
        string SerialNumber { get; }

        /// <summary>
        /// True once the tester answers on its connection.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Saves the tester's configuration (axis scaling, special positions, ...) so it survives a restart.
        /// </summary>
        void StoreConfiguration();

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

        /// <summary>
        /// Raised when a joystick or tester button is pressed.
        /// </summary>
        event EventHandler<BtnPressedEventArgs> BtnPressed;

        void Abort(bool waitForIdle);

        /// <summary>
        /// Runs the action as one tester action: the tester is busy meanwhile; it does not start once
        /// the token is cancelled or while an abort is in progress.
        /// </summary>
        void PerformAction(Action action, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Raised when a test has finished and its measurement is complete.
        /// </summary>
        event EventHandler MeasurementFinished;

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

        /// <summary>
        /// The linear axes of the stage: index 0 is X, 1 is Y.
        /// </summary>
        IList<IAxisLinear> AxesLinear { get; }

        /// <summary>
        /// Sets the scaling factor (travel per commanded distance) of a linear stage axis; StoreConfiguration keeps it.
        /// </summary>
        void SetLinearStageScalingFactorAxis(IAxisLinear axis, double scalingFactor);

        /// <summary>
        /// Sets the holding power of the stages for a test with the given maximum force (0: reduced
        /// power at rest) on the axes given (null: all), optionally only when the power changes.
        /// </summary>
        void PrepareStages(double maxForce, List<LinearAxis> axes, bool onlyWhenChanged);

        void EnableAxis(LinearAxis axis, bool enable);

        void CheckIfAllMovesAreAllowed();

        void ResetRelativePositions();

        /// <summary>
        /// The position as the axes report it, without table map or other corrections; relative as
        /// in GetPosition. moveZSeparately tells that the caller will return to it with z moved on
        /// its own; it does not change the reading.
        /// </summary>
        Position GetPositionRaw(bool isRelative = false, bool moveZSeparately = false);

        void GotoPosition(PositionWithEnabledAxes position, Velocity velocity, bool? ignoreWhenBusy);

        /// <summary>
        /// Moves all axes to the position at the given speed.
        /// </summary>
        void GotoPosition(Position position, Velocity velocity);

        /// <summary>
        /// Moves in XY to the point (meters) via the safe Z height and back down to the current Z.
        /// </summary>
        void MoveToPositionSafeZHeight(System.Windows.Point position);

        /// <summary>
        /// Takes the current Z height as the safe Z height.
        /// </summary>
        void UpdateSafeZHeight();

        /// <summary>
        /// The absolute Z height at which the measurement unit can rotate (RMU).
        /// </summary>
        double AbsPositionRmuRotationZ { get; }

        /// <summary>
        /// Takes the current Z height as the RMU rotation height.
        /// </summary>
        void UpdateRmuRotationHeightToCurrent();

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

        /// <summary>
        /// Moves the axis to the position, at its maximum speed when maxSpeed is true.
        /// </summary>
        void LinearAxisMoveAbsolute(LinearAxis axis, double position, bool maxSpeed);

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

        /// <summary>
        /// Switches the tool protection limits off, e.g. for a calibration lift.
        /// </summary>
        void DisableToolProtection();
        #endregion

        #region Stage positions
        bool IsAtToolPosition { get; }

        StagePosition CurrentStagePosition { get; }

        StagePosition StagePositionForPicturesAfterMeasurement { get; }

        StagePosition StagePositionForPicturesOfDie { get; }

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
        void ToStagePosition(Position position, StagePosition stagePosition, double? safeZHeight = null, BaseXYZVector programmedToolToCameraOffset = null, bool optimizeMeasurementUnit = false);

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

        /// <summary>
        /// Takes a picture with the camera of the stage position at each tool position, saved to its
        /// file name. xOffset and yOffset give the stage offset one picture pixel stands for in X
        /// and Y (meters), to relate stage positions to the pictures.
        /// </summary>
        void TakePictureAtToolPosition(StagePosition stagePosition, List<PositionAndFilename> positionsAndFilenames, out double xOffset, out double yOffset);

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

        void EnableJoysticks(bool enable, bool async = false);

        void EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel level = OperatorJoystickSpeedRequestLevel.Medium);

        /// <summary>
        /// Sets the joystick speeds for the level and returns the speeds that were set before.
        /// </summary>
        IList<double> AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel level = OperatorJoystickSpeedRequestLevel.Medium);

        void AssignProperJoystickSpeeds(IList<double> speeds);

        void WrapAroundEnabledJoyStick(Action action);

        void WaitJoystickButtonPressed(JoystickButtons button, double timeout, CancellationToken cancellationToken);
        #endregion

        #region Measurement unit and sensors
        IMeasurementUnit MeasurementUnit { get; }

        ISensorAssembly CurrentlyActiveSensorAssembly { get; }

        /// <summary>
        /// True while a measurement unit (head) is mounted.
        /// </summary>
        bool HeadMounted { get; }

        /// <summary>
        /// Raised when the measurement unit is mounted or unmounted.
        /// </summary>
        event EventHandler MuChanged;

        event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;

        /// <summary>
        /// The resolution of the force reading (ADC bits), which sets the calibration target.
        /// </summary>
        int AccuracyInBits { get; }

        /// <summary>
        /// The picture shown in place of the measurement unit while none is mounted.
        /// </summary>
        UIElement GetUIElementNoMeasurementUnitMounted(double width, double height);

        /// <summary>
        /// The position of a sensor suitable for the method; -1 when none was chosen.
        /// </summary>
        int GetSensorPositionFromMethod(Window owner, IMethod method, double? forceRange, bool autoSelect, bool showSelection);

        void SelectSensorByPosition(int position, bool moveToSafeHeight, double safeZHeight);

        /// <summary>
        /// As the other overload, with the tester's own safe Z height.
        /// </summary>
        void SelectSensorByPosition(int position, bool moveToSafeHeight);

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

        /// <summary>
        /// Runs the method once without evaluation (e.g. a calibration lift). A prelift only
        /// exercises the sensor; findSurface first touches down; storeMeasurement keeps the result as a test.
        /// </summary>
        IMeasurement ExecMethod(IMethod method, bool prelift, bool findSurface, bool storeMeasurement);
        #endregion

        #region Setup screens
        UIElement GetUIElementTesterPicture();

        UIElement GetUIElementTesterAxisSettings();

        UIElement GetUIElementTesterSpecialPositions();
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

        #region Program start and configuration
        /// <summary>
        /// The name of the tester, as shown in the title.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The lockdown of the evaluation period; null when the software is not locked down.
        /// </summary>
        ILockdown Lockdown { get; }

        /// <summary>
        /// True when message boxes are kept to a minimum (e.g. when the machine runs unattended).
        /// </summary>
        bool MinimizeMessageBoxes { get; }

        /// <summary>
        /// True when a remote host has put the tester on line.
        /// </summary>
        bool OnlineRemote { get; }

        /// <summary>
        /// The peripheral configurations the tester keeps, by peripheral name; null when it keeps none.
        /// </summary>
        IDictionary<string, byte[]> ConfigurationPeripherals { get; }

        /// <summary>
        /// Throws <see cref="ApplicationAlreadyRunningException"/> when another program already controls the tester.
        /// </summary>
        void TestAlreadyRunning();

        void Inject(ref IObjectFactory objectFactory);

        void Inject(ref IMachineParameters machineParameters);

        void Inject(ref List<IPeripheral> peripherals);

        void Inject(ref ISystemStateManager systemStateManager);

        void Inject(IWaferTable waferTable, ICleanDebris cleanDebris, IHeatedCleaner heatedCleaner, IWaferTableCleaner waferTableCleaner);

        void Inject(IWaferPusher waferPusher, IAirValve airValves);

        /// <summary>
        /// The program's MEF container, from which the tester can take further parts.
        /// </summary>
        void InjectCompositionContainer(ref CompositionContainer compositionContainer);

        void InjectBuzzer(ref IBuzzer buzzer);

        void InjectBarcodeScanner(ref IBarcodeScanner barcodeScanner);

        void InjectMockLeadframeHandlingModule(ref IControlMockWorkholderLeadframes mockLeadframeHandlingModule);

        void InjectCameras(ref List<ICameraApi> cameras);

        void InjectTweezers(ref ITweezerContainer tweezerContainer, ref List<ITweezer> tweezers);

        void InjectDigitalIOExtensions(ref List<IDigitalIOProvider> digitalIOExtensions);

        void InjectAnalogIOConsumers(ref List<IAnalogOutputConsumer> analogOutputConsumers);

        void InjectExternalInputTrigger(ref IExternalInputTrigger externalInputTrigger);

        void InjectSimpleInlineMachine(ref ISimpleInlineMachine simpleInlineMachine);

        void InjectStacklight(ref IStacklight stacklight);

        void InjectWaferloader(ref IWaferLoader waferLoader);

        void InjectLightCurtain(ref ILightCurtain lightCurtain);

        void InjectLeadframeHandlingModule(ref IWorkholderForLeadframes leadframeHandlingModule);

        void InjectLeadframeLoader(ref ILeadframeLoader leadframeLoader);

        void InjectClampableChuck(ref IClampableChuck clampableChuck);

        void InjectDoTriggers(ref List<IDoTrigger> doTriggers);

        void InjectFocusAlgorithms(ref List<IFindzPosOptimalFocus> focusAlgorithms);

        void InjectComponentsWithStatusBar(ref List<IHasUIElementForStatusbar> componentsWithStatusBar);

        void InjectExternalMotionPlatform(ref IExternalMotionPlatform externalMotionPlatform);

        void InjectSafetyControl(ref ISafetyControl safetyControl);

        void InjectExternalTouchdownProvider(ref IExternalTouchdownProvider externalTouchdownProvider);

        void InjectSlowSpeedModeProvider(ref ISlowSpeedModeProvider slowSpeedModeProvider);

        void InjectExternalProgressIndicator(ref IExternalProgressIndicator externalProgressIndicator);

        void InjectRotatingTable(ref IRotatingTable rotatingTable);

        /// <summary>
        /// The engine that runs automations (recipes) when a remote host asks for it.
        /// </summary>
        void SetAutomationExecutionEngine(IRecipeExecutionEngine recipeExecutionEngine);

        /// <summary>
        /// Called once everything is injected; configurationHasChanged tells that the PC configuration was rewritten.
        /// </summary>
        void InitializeAfterInjection(Window owner, bool configurationHasChanged, CancellationToken cancellationToken);

        void InitializeAfterInitializationOfPeripherals(Window owner, CancellationToken cancellationToken);

        /// <summary>
        /// The names of the digital IO consumers that the IO connection rules of the configuration refer to.
        /// </summary>
        IEnumerable<string> GetNamesDigitalIOConsumersFromIOConnectionRules();

        /// <summary>
        /// The names of the configuration files of the leadframe loader, relative to its storage.
        /// </summary>
        List<string> GetConfigFilesLeadFrameLoader();

        /// <summary>
        /// Copies the complete configuration of the tester into the directory.
        /// </summary>
        void CompleteConfigurationBackup(string directory);

        void ReportConfiguration(XmlWriter writer);

        void SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime subState);
        #endregion

        #region Screens of the main window
        UIElement GetOverView(Window owner);

        UIElement GetUIElementState(SoftwareUserInterfaceAuthorisations softwareAuthorisations, Window owner, IMachineParameters machineParameters);

        UIElement GetUIElementManualControl(Window owner);

        UIElement GetUIElementOptionalFeatures();

        UIElement GetUserControllMoveToRelativePositions(SoftwareUserInterfaceAuthorisations softwareAuthorisations);

        IEnumerable<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations();

        UserControl GetCameraControl(StagePosition stagePosition);

        StagePosition GetDefaultCameraStagePosition();
        #endregion

        #region Joysticks and parking
        double AbsPositionParkZ { get; }

        bool ParkingMakesSense();

        void AddBaseJoystickCommandsForTester();

        void SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel level);
        #endregion
    }
}

// Stand-in for the CondorSigma tester device: what the main window asks of it at start (injections, lockdown, screens, configuration report and backup).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// The simulated tester as the main window starts it: it keeps what is injected, is set up at
    /// once when asked (it is always plugged in), and its evaluation period has expired.
    /// </summary>
    public partial class CoreCondorSigma : IPluggableDevice, ISupportsSanityCheck, IGetStagePosition
    {
        private static Mutex _runningMutex;
        private readonly SimulatedLockdown _lockdown = new SimulatedLockdown();
        private ISystemStateManager _systemStateManager;
        private ILightCurtain _injectedLightCurtain;
        private IRotatingTable _injectedRotatingTable;
        private IHeatedCleaner _injectedHeatedCleaner;
        private readonly Dictionary<string, object> _injected = new Dictionary<string, object>();

        public event EventHandler<PluggableDeviceSetupChanged> SetupChanged;

        public string Name
        {
            get { return "Simulated CondorSigma " + SerialNumber; }
        }

        /// <summary>
        /// The evaluation period has expired; nothing turns the lockdown off.
        /// </summary>
        public ILockdown Lockdown
        {
            get { return _lockdown; }
        }

        public bool MinimizeMessageBoxes
        {
            get { return false; }
        }

        /// <summary>
        /// Set while a remote host has the tester on line.
        /// </summary>
        public bool OnlineRemote { get; set; }

        /// <summary>
        /// The simulated tester keeps no peripheral configurations.
        /// </summary>
        public IDictionary<string, byte[]> ConfigurationPeripherals
        {
            get { return null; }
        }

        public int MinADCount
        {
            get { return 0; }
        }

        public int MaxADCount
        {
            get { return (1 << AccuracyInBits) - 1; }
        }

        /// <summary>
        /// Between tests no force acts on the sensor, so the force ADC reads its zero: mid-scale.
        /// </summary>
        public double CurrentForceCountUnNulled
        {
            get { return (MinADCount + MaxADCount) / 2.0; }
        }

        /// <summary>
        /// One program at a time controls the tester: a second one gets <see cref="ApplicationAlreadyRunningException"/>.
        /// </summary>
        public void TestAlreadyRunning()
        {
            if (_runningMutex == null)
            {
                var mutex = new Mutex(true, "WELRORA.CoreCondorSigma." + SerialNumber, out bool createdNew);
                if (!createdNew)
                {
                    mutex.Dispose();
                    throw new ApplicationAlreadyRunningException($"Another program already controls tester {SerialNumber}.");
                }
                _runningMutex = mutex;
            }
        }

        /// <summary>
        /// Connects at once and tells that the tester is plugged in.
        /// </summary>
        public void Setup(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SetupChanged?.Invoke(this, new PluggableDeviceSetupChanged(true));
        }

        public void SanityCheck()
        {
            var wrongAxis = _axesLinear.FirstOrDefault(a => a.ScalingFactor <= 0);
            if (wrongAxis != null)
                throw new InvalidOperationException($"Axis {wrongAxis.Axis} has scaling factor {wrongAxis.ScalingFactor}.");
            if (Configuration.SafeZHeight < 0)
                throw new InvalidOperationException($"The safe Z height {Configuration.SafeZHeight} m is above the top of the Z axis.");
        }

        #region Injection
        public void Inject(ref IObjectFactory objectFactory)
        {
            Keep(nameof(objectFactory), objectFactory);
        }

        public void Inject(ref IMachineParameters machineParameters)
        {
            Keep(nameof(machineParameters), machineParameters);
        }

        public void Inject(ref List<IPeripheral> peripherals)
        {
            Keep(nameof(peripherals), peripherals);
        }

        public void Inject(ref ISystemStateManager systemStateManager)
        {
            _systemStateManager = systemStateManager;
            _systemStateManager?.SetSystemState(SystemSubState);
        }

        public void Inject(IWaferTable waferTable, ICleanDebris cleanDebris, IHeatedCleaner heatedCleaner, IWaferTableCleaner waferTableCleaner)
        {
            Keep(nameof(waferTable), waferTable);
            Keep(nameof(cleanDebris), cleanDebris);
            Keep(nameof(waferTableCleaner), waferTableCleaner);
            _injectedHeatedCleaner = heatedCleaner;
        }

        public void Inject(IWaferPusher waferPusher, IAirValve airValves)
        {
            Keep(nameof(waferPusher), waferPusher);
            Keep(nameof(airValves), airValves);
        }

        public void InjectCompositionContainer(ref CompositionContainer compositionContainer)
        {
            Keep(nameof(compositionContainer), compositionContainer);
        }

        public void InjectBuzzer(ref IBuzzer buzzer)
        {
            Keep(nameof(buzzer), buzzer);
        }

        public void InjectBarcodeScanner(ref IBarcodeScanner barcodeScanner)
        {
            Keep(nameof(barcodeScanner), barcodeScanner);
        }

        public void InjectMockLeadframeHandlingModule(ref IControlMockWorkholderLeadframes mockLeadframeHandlingModule)
        {
            Keep(nameof(mockLeadframeHandlingModule), mockLeadframeHandlingModule);
        }

        public void InjectCameras(ref List<ICameraApi> cameras)
        {
            Keep(nameof(cameras), cameras);
        }

        public void InjectTweezers(ref ITweezerContainer tweezerContainer, ref List<ITweezer> tweezers)
        {
            Keep(nameof(tweezerContainer), tweezerContainer);
            Keep(nameof(tweezers), tweezers);
        }

        public void InjectDigitalIOExtensions(ref List<IDigitalIOProvider> digitalIOExtensions)
        {
            Keep(nameof(digitalIOExtensions), digitalIOExtensions);
        }

        public void InjectAnalogIOConsumers(ref List<IAnalogOutputConsumer> analogOutputConsumers)
        {
            Keep(nameof(analogOutputConsumers), analogOutputConsumers);
        }

        public void InjectExternalInputTrigger(ref IExternalInputTrigger externalInputTrigger)
        {
            Keep(nameof(externalInputTrigger), externalInputTrigger);
        }

        public void InjectSimpleInlineMachine(ref ISimpleInlineMachine simpleInlineMachine)
        {
            Keep(nameof(simpleInlineMachine), simpleInlineMachine);
        }

        public void InjectStacklight(ref IStacklight stacklight)
        {
            Keep(nameof(stacklight), stacklight);
        }

        public void InjectWaferloader(ref IWaferLoader waferLoader)
        {
            Keep(nameof(waferLoader), waferLoader);
        }

        /// <summary>
        /// The tester's light curtain is the one the program injects (none when null).
        /// </summary>
        public void InjectLightCurtain(ref ILightCurtain lightCurtain)
        {
            _injectedLightCurtain = lightCurtain;
        }

        public void InjectLeadframeHandlingModule(ref IWorkholderForLeadframes leadframeHandlingModule)
        {
            Keep(nameof(leadframeHandlingModule), leadframeHandlingModule);
        }

        public void InjectLeadframeLoader(ref ILeadframeLoader leadframeLoader)
        {
            Keep(nameof(leadframeLoader), leadframeLoader);
        }

        public void InjectClampableChuck(ref IClampableChuck clampableChuck)
        {
            Keep(nameof(clampableChuck), clampableChuck);
        }

        public void InjectDoTriggers(ref List<IDoTrigger> doTriggers)
        {
            Keep(nameof(doTriggers), doTriggers);
        }

        public void InjectFocusAlgorithms(ref List<IFindzPosOptimalFocus> focusAlgorithms)
        {
            Keep(nameof(focusAlgorithms), focusAlgorithms);
        }

        public void InjectComponentsWithStatusBar(ref List<IHasUIElementForStatusbar> componentsWithStatusBar)
        {
            Keep(nameof(componentsWithStatusBar), componentsWithStatusBar);
        }

        public void InjectExternalMotionPlatform(ref IExternalMotionPlatform externalMotionPlatform)
        {
            Keep(nameof(externalMotionPlatform), externalMotionPlatform);
        }

        public void InjectSafetyControl(ref ISafetyControl safetyControl)
        {
            Keep(nameof(safetyControl), safetyControl);
        }

        public void InjectExternalTouchdownProvider(ref IExternalTouchdownProvider externalTouchdownProvider)
        {
            Keep(nameof(externalTouchdownProvider), externalTouchdownProvider);
        }

        public void InjectSlowSpeedModeProvider(ref ISlowSpeedModeProvider slowSpeedModeProvider)
        {
            Keep(nameof(slowSpeedModeProvider), slowSpeedModeProvider);
        }

        public void InjectExternalProgressIndicator(ref IExternalProgressIndicator externalProgressIndicator)
        {
            Keep(nameof(externalProgressIndicator), externalProgressIndicator);
        }

        /// <summary>
        /// An injected rotating table replaces the simulated one.
        /// </summary>
        public void InjectRotatingTable(ref IRotatingTable rotatingTable)
        {
            _injectedRotatingTable = rotatingTable;
        }

        public void SetAutomationExecutionEngine(IRecipeExecutionEngine recipeExecutionEngine)
        {
            Keep(nameof(recipeExecutionEngine), recipeExecutionEngine);
        }

        /// <summary>
        /// What the simulation does not drive is only kept, by name, for the configuration report.
        /// </summary>
        private void Keep(string name, object injected)
        {
            lock (_injected)
            {
                _injected[name] = injected;
            }
        }
        #endregion

        #region Start and configuration
        /// <summary>
        /// Turns the light curtain on once everything is injected.
        /// </summary>
        public void InitializeAfterInjection(Window owner, bool configurationHasChanged, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            LightCurtain?.TurnOn();
        }

        /// <summary>
        /// Shows standby on the stack light once the peripherals are ready.
        /// </summary>
        public void InitializeAfterInitializationOfPeripherals(Window owner, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Standby);
        }

        /// <summary>
        /// The simulated tester has no IO connection rules.
        /// </summary>
        public IEnumerable<string> GetNamesDigitalIOConsumersFromIOConnectionRules()
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// The simulated tester has no leadframe loader files.
        /// </summary>
        public List<string> GetConfigFilesLeadFrameLoader()
        {
            return new List<string>();
        }

        /// <summary>
        /// Writes the configuration report of the tester to Tester.xml in the directory.
        /// </summary>
        public void CompleteConfigurationBackup(string directory)
        {
            Directory.CreateDirectory(directory);
            using (var writer = XmlWriter.Create(Path.Combine(directory, "Tester.xml"), new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartDocument();
                ReportConfiguration(writer);
                writer.WriteEndDocument();
            }
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("Tester");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("SerialNumber", SerialNumber);
            foreach (var axis in _axesLinear)
            {
                writer.WriteElementString("ScalingFactor" + axis.Axis, XmlConvert.ToString(axis.ScalingFactor));
            }
            writer.WriteElementString(nameof(Configuration.SafeZHeight), XmlConvert.ToString(Configuration.SafeZHeight));
            writer.WriteElementString(nameof(Configuration.RmuRotationZ), XmlConvert.ToString(Configuration.RmuRotationZ));
            writer.WriteStartElement("Injected");
            lock (_injected)
            {
                foreach (var injected in _injected.Where(i => i.Value != null))
                {
                    writer.WriteElementString(injected.Key, injected.Value.GetType().FullName);
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime subState)
        {
            SystemSubState = subState;
            _systemStateManager?.SetSystemState(subState);
        }
        #endregion

        #region Screens of the main window
        public UIElement GetOverView(Window owner)
        {
            var item = new TreeViewItem { Header = Name };
            item.Items.Add($"Serial number: {SerialNumber}");
            item.Items.Add($"Stage position: {CurrentStagePosition}");
            item.Items.Add($"Active sensor: {CurrentlyActiveSensorAssembly?.ToString() ?? "none"}");
            return item;
        }

        public UIElement GetUIElementState(SoftwareUserInterfaceAuthorisations softwareAuthorisations, Window owner, IMachineParameters machineParameters)
        {
            return new TextBlock { Text = Name, Margin = new Thickness(2) };
        }

        /// <summary>
        /// Park and stop buttons.
        /// </summary>
        public UIElement GetUIElementManualControl(Window owner)
        {
            var park = new Button { Content = "Park", Margin = new Thickness(2) };
            park.Click += (s, e) => PerformPark();
            var stop = new Button { Content = "Stop motion", Margin = new Thickness(2) };
            stop.Click += (s, e) => StopMotion();
            return new StackPanel { Orientation = Orientation.Horizontal, Children = { park, stop } };
        }

        /// <summary>
        /// The console of the simulated remote host, which commands the injected recipe engine;
        /// none without both.
        /// </summary>
        public UIElement GetUIElementOptionalFeatures()
        {
            lock (_injected)
            {
                _injected.TryGetValue("waferLoader", out object host);
                _injected.TryGetValue("recipeExecutionEngine", out object engine);
                return engine is IRecipeExecutionEngine recipeExecutionEngine ? (host as SimulatedRemoteHost)?.GetConsole(this, recipeExecutionEngine) : null;
            }
        }

        /// <summary>
        /// Takes the stage's XY position as the reference point, then moves (over the safe height) to
        /// the reference point plus the offsets entered in mm.
        /// </summary>
        public UIElement GetUserControllMoveToRelativePositions(SoftwareUserInterfaceAuthorisations softwareAuthorisations)
        {
            Position reference = GetPosition();
            var offsetX = new TextBox { Text = "0", MinWidth = 80, Margin = new Thickness(2) };
            var offsetY = new TextBox { Text = "0", MinWidth = 80, Margin = new Thickness(2) };
            var shown = new TextBlock { Margin = new Thickness(2) };
            Action show = () => shown.Text = $"Reference point: x {reference.x * 1000:F3} mm, y {reference.y * 1000:F3} mm";
            show();
            var panel = new StackPanel { Children = { shown, new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = "Offset x, y [mm]" }, offsetX, offsetY } } } };
            AddButton(panel, "Take current position as reference", () => { reference = GetPosition(); show(); });
            AddButton(panel, "Move to offset", () =>
            {
                try
                {
                    MoveToPositionSafeZHeight(new Point(reference.x + double.Parse(offsetX.Text) / 1000, reference.y + double.Parse(offsetY.Text) / 1000));
                }
                catch (Exception ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            });
            return panel;
        }

        public IEnumerable<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations()
        {
            return Enumerable.Empty<IUserControlWithAuthorisations>();
        }

        /// <summary>
        /// The preview of the camera at the stage position; a click moves the stage there.
        /// </summary>
        public UserControl GetCameraControl(StagePosition stagePosition)
        {
            return new UserControl { Content = CameraFromStagePosition(stagePosition)?.GetUIElementCameraPreview(this) };
        }

        public StagePosition GetDefaultCameraStagePosition()
        {
            return StagePosition.Camera;
        }
        #endregion

        #region Joysticks and parking
        public double AbsPositionParkZ
        {
            get { return Configuration.ParkPosition.z; }
        }

        /// <summary>
        /// Parking makes sense unless the stage is already at the park position.
        /// </summary>
        public bool ParkingMakesSense()
        {
            var position = GetPositionRaw();
            var park = Configuration.ParkPosition;
            return position.x != park.x || position.y != park.y || position.z != park.z;
        }

        /// <summary>
        /// The red top button stops the motion.
        /// </summary>
        public void AddBaseJoystickCommandsForTester()
        {
            _joystickButtons.AddOrAdjustProgrammableCommand(JoystickButtons.Btn1_RedTop, new RelayCommand(StopMotion, "Stop motion"));
        }

        public void SetMaxJoystickSpeed(OperatorJoystickSpeedRequestLevel level)
        {
            AssignProperJoystickSpeeds(level);
        }
        #endregion

        /// <summary>
        /// The evaluation period of the simulated tester has expired; nothing turns this off.
        /// </summary>
        private class SimulatedLockdown : ILockdown
        {
            public bool LockdownEffective
            {
                get { return true; }
            }

            public bool HasExpired
            {
                get { return true; }
            }

            public bool NagAddError
            {
                get { return true; }
            }

            public bool IndicateDueDateInTitle
            {
                get { return true; }
            }

            public bool IndicateDueDateWithPopupEachTimePCStarts
            {
                get { return true; }
            }

            public string LockdownMessage
            {
                get { return "Evaluation period expired"; }
            }

            public void ShowMessageBox(Window owner, bool onlyWhenExpired)
            {
                if (onlyWhenExpired && !HasExpired)
                    return;
                Action show = () => MessageBox.Show(owner, "The evaluation period of this software has expired.", LockdownMessage, MessageBoxButton.OK, MessageBoxImage.Warning);
                if (owner != null && !owner.Dispatcher.CheckAccess())
                    owner.Dispatcher.Invoke(show);
                else
                    show();
            }
        }
    }
}

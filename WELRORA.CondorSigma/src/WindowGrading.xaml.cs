/*
 * A WPF window in which an operator assigns result codes to stored measurements, with a live
 * camera view, stage moves and optional auto-grading. It opens in one of three ways: from a menu,
 * right after a measurement, or as a grading run that steps through every measurement of one
 * sample. Every constructor chains to the parameterless one, which wires shared services and a
 * close guard. The window records stage position, joystick state and joystick speeds on Loaded and
 * restores them on Unloaded. In a grading run, _measurements and _posinlist track the current
 * entry, Next and Prev save the selection and then start a background move to the next test
 * position, and digit keys or joystick buttons choose a code by number. Closing is allowed only
 * after allowClosing (checked in the window-message hook) and, in a grading run, buttonokaypressed
 * have been set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WELRORA.BridgeInterfaces;
using WELRORA.MeasurementResultStatistics;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;


namespace WELRORA.CondorSigma
{
    public partial class WindowGrading : Window, INotifyPropertyChanged, IUserControlWithAuthorisations, ICanAutoGrade
    {

        /// <summary>
        /// Set only when machine parameters exist, and passed unchanged to every auto-grading call.
        /// </summary>
        private readonly WELRORA.BridgeInterfaces.IWireDetect _wireDetect;

        private readonly MachineParameters machineParameters;

        /// <summary>
        /// n0_9_keys and d0_9_keys are parallel tables: index i of either matches result code key i
        /// in WindowGrading_KeyUp, so both must keep exactly ten entries in digit order.
        /// </summary>
        private readonly Key[] n0_9_keys = {Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, 
                Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9};
        private readonly Key[] d0_9_keys = {Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, 
                Key.D8, Key.D9};
        /// <summary>
        /// Keeps the percentage of its last evaluation, which GetAutoGradingPercentage reads
        /// straight after each call.
        /// </summary>
        private readonly PerformAutoGrading autoGrade = new PerformAutoGrading();
        private readonly IDataRepository repository;
        /// <summary>
        /// Set only by the OK and Cancel buttons; until it is true, the grading-run Closing handler
        /// cancels every close request.
        /// </summary>
        private bool buttonokaypressed;
        private ObservableCollection<RCOD_Resultcodes> _resultcodes;
        //to be able to post it to the db later
        private WELRORA.SPCDatabase.MEAS_Measurements _measurement;
        /// <summary>
        /// Details of the shown measurement read from the results directory. It is null when the
        /// details file is missing, and then no graph is drawn and no stage move is started.
        /// </summary>
        private IMeasurement _measresult;
        private readonly IMethod _method;
        private readonly ITester _tester;
        private readonly User _user;
        /// <summary>
        /// True when the window was opened for a fresh measurement; the base Closing handler then
        /// refuses to close while no result code is selected.
        /// </summary>
        private readonly bool _newmeas;
        private readonly GradingRunSettings _gradingrunsettings;
        private readonly TestResultType _resulttype;

        private WELRORA.SPCDatabase.RCGR_ResultcodeGroups _rcgr = new WELRORA.SPCDatabase.RCGR_ResultcodeGroups();
        private UserControlResultcodes _resultcodescontrol;
        private List<WELRORA.SPCDatabase.MEAS_Measurements> _measurements;
        private Window windowCameraParameters;
        /// <summary>
        /// Sample whose measurements a grading run steps through, and which Cancel or OK may close.
        /// </summary>
        private readonly int _samplenr;
        /// <summary>
        /// Index into _measurements of the measurement last shown. Only
        /// UpdateScreenAfterLoadingNextMeasurement assigns it, so SaveMeasurement always writes to
        /// the displayed entry.
        /// </summary>
        private int _posinlist;
        private readonly string gradingtitle;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Built once by SetTesterSpeeds and used for every GotoPosition in grading-run moves.
        /// </summary>
        private Velocity maxSpeed;
        /// <summary>
        /// Starts as the raw stage position when the grading run begins; the Microscope grading
        /// branch then overwrites it with each grading position. MoveBackToMicroscope returns
        /// there, and a null value skips the whole move.
        /// </summary>
        private Position curPosition;
        /// <summary>
        /// Recorded on a background thread so Unloaded can switch the joysticks back off if they
        /// were off before the window opened.
        /// </summary>
        private bool joysticksEnabledBeforeDisplayingWindow;
        /// <summary>
        /// Set by Loaded before its background recording starts, so the first grading-run move does
        /// not record the joystick state a second time.
        /// </summary>
        private bool joysticksRecordedOnLoad;
        /// <summary>
        /// Speeds returned by AssignProperJoystickSpeeds, handed back on Unloaded to restore the
        /// earlier speeds.
        /// </summary>
        private IList<double> previousJoystickSpeeds;
        /// <summary>
        /// Tool-side test position of the measurement being moved to, before the grading offset is
        /// added.
        /// </summary>
        private Position lastToolPosition;
        /// <summary>
        /// HwndSourceHook swallows WM_CLOSE until this is true; each code path that closes the
        /// window sets it just before calling Close.
        /// </summary>
        private bool allowClosing;

        /// <summary>
        /// Static, so it is shared by all instances; taking a picture or toggling the edit checkbox
        /// sets it.
        /// </summary>
        public static bool Edited;

        private ICameraApi _currentCameraApi;
        /// <summary>
        /// Raises PropertyChanged only when a different camera instance is assigned; background
        /// move tasks also assign it.
        /// </summary>
        public ICameraApi CurrentCameraApi
        {
            get
            {
                return _currentCameraApi;
            }
            set
            {
                if (_currentCameraApi != value)
                {
                    _currentCameraApi = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True while a stage move runs. Key presses are then ignored, and numbered grading saves
        /// instead of advancing.
        /// </summary>
        private bool _isMoving;
        public bool IsMoving {
            get
            { return _isMoving; }
            set
            {
                if (_isMoving != value)
                {
                    _isMoving = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _cameraBorderThickness;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public double CameraBorderThickness
        {
            get { return _cameraBorderThickness; }
            set
            {
                _cameraBorderThickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows whether the displayed result lies outside its limits; SetCameraBorderBrush sets
        /// it.
        /// </summary>
        private SolidColorBrush _cameraBorderBrush = Brushes.Transparent;
        public SolidColorBrush CameraBorderBrush {
            get { return _cameraBorderBrush; }
            set {
                _cameraBorderBrush = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always false outside a grading run, because _gradingrunsettings is only assigned by the
        /// grading-run constructor.
        /// </summary>
        public bool AutoPictureMode {
            get {
                return (_gradingrunsettings != null && _gradingrunsettings.MakePictureAutomatically);
            }
        }

        private bool _gradingRun;
        public bool GradingRun
        {
            get {
                return _gradingRun;
            }
            set {
                if (_gradingRun != value) {
                    _gradingRun = value;
                    OnPropertyChanged();
                }
            }
        }

        private byte? _percentage;
        /// <summary>
        /// Null means no percentage. Auto-grading resets it before evaluating, and the selection is
        /// saved together with it.
        /// </summary>
        public byte? Percentage
        {
            get { return _percentage; }
            set {
                if (_percentage != value)
                {
                    _percentage = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Preview element of the current camera; setting it to null makes LoadCameraControl build
        /// a new one, and FindFocus does nothing while it is null.
        /// </summary>
        private UIElement CurrentCameraControl { get; set; }

        /// <summary>
        /// Stage position at load; Unloaded moves back to the microscope when the stage ends
        /// somewhere else.
        /// </summary>
        private StagePosition _rememberstageposition = StagePosition.Microscope;

        /// <summary>
        /// All other constructors chain here, so the context, repository, title base and close
        /// guard exist before they run.
        /// </summary>
        public WindowGrading()
        {
            InitializeComponent();
            WELRORA.UtilsManaged45.Utils45.LogFunctionCall(this);
            // Binding to the window itself lets the XAML read IsMoving, Percentage,
            // CameraBorderBrush and the other properties.
            this.DataContext = this;
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();
            // Keeps the XAML title so each measurement's title is built from the base rather than
            // appended onto the previous one.
            gradingtitle = Title;
            Percentage = null;
            
            if (machineParameters != null)
            {
                _wireDetect = machineParameters.WireDetect;
            }
            // Runs on every close attempt. _newmeas is read when the window closes, so the value
            // set later by the after-measurement constructor applies; for the other constructors
            // it stays false.
            Closing += (s, e) =>
            {
                try
                {
                    // Close simple windows on our way out
                    if (windowCameraParameters != null)
                    {
                        windowCameraParameters.Close();
                    }
                    if (_newmeas && machineParameters.ResultCode == null)
                    {
                        Utils.ReportProgress("No resultcode selected. Make sure to select a resultcode before clicking OK");
                        e.Cancel = true; // won't close the window
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Constructor called by the menu command. We are not (yet) making any measurements.
        /// </summary>
        public WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> resultcodes, ITester tester, IMethod method, TestResultType resulttype) : this()
        {
            Owner = owner;
            _method = method;
            _resultcodes = resultcodes;
            _rcgr = rcgr;
            // Captured at construction; Unloaded and LoadMeasGraph use this user's unit settings.
            _user = machineParameters.CurrentUser;
            _resulttype = resulttype;
            _tester = tester;
            // Order on load: remember the stage position, apply authorisations, install joystick
            // commands, then record the joystick state in the background unless automation runs.
            // The flag is set before the await so a move started by another Loaded handler sees
            // it.
            Loaded += async (s, e) =>
            {
                try
                {
                    if (_tester != null)
                    {
                        _rememberstageposition = _tester.CurrentStagePosition;
                    }
                    Percentage = null;
                    SoftwareUserInterfaceAuthorisations cachedsoftwareauthorisations =
                        MainWindow.softwareAuthorisations;
                    if (cachedsoftwareauthorisations != null)
                    {
                        SetUIElementsWithAuthorisations(cachedsoftwareauthorisations.GetUserControlAuthorisations(Name));
                    }
                    SetGradingSpecificJoystickFunctionality();

                    if (!tester.RunningAutomation)
                    {
                        joysticksRecordedOnLoad = true;
                        await TaskServices.RunTask("WindowGrading.Loaded", () => SetJoysticksDuringLoad());
                    }
                    // Removing before adding keeps the key handler attached once, since other
                    // Loaded handlers also subscribe it.
                    KeyUp -= WindowGrading_KeyUp;
                    KeyUp += WindowGrading_KeyUp;
                    // The checkbox state decides whether codes are editable; this constructor
                    // passes false for the new-measurement flag.
                    _resultcodescontrol = new UserControlResultcodes(_rcgr, _resultcodes, this, (checkEdit.IsChecked == true), true, false);
                    groupResultcodes.Content = _resultcodescontrol;
                    
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // Undoes the Loaded work: moves back to the microscope if the stage moved, detaches
            // keys, restores the user's unit settings, restores the joystick button commands,
            // switches joysticks off if they were off, and restores the previous speeds.
            Unloaded += async (s, e) =>
            {
                try
                {
                    if (tester != null && !tester.RunningAutomation &&
                        tester.CurrentStagePosition != _rememberstageposition)
                    {
                        await MoveBackToMicroscopeTask();
                    }
                    KeyUp -= WindowGrading_KeyUp;

                    if (_user != null)
                    {
                        TestResultUnitSettings.SetUnitSettings(_user.UserUnitSettings);
                        TestResultUnitSettings.SetUserUnitforTestResult(resulttype);
                    }
                    IJoystickButtonFunctionalityHandler jbfh =
                        ((ITesterSupportForEditingMethods)_tester)?.GetJoystickButtonFuctionalityHandler();
                    jbfh?.RestoreCurrentProgrammableJoystickFunctionality();
                    if (!joysticksEnabledBeforeDisplayingWindow)
                    {
                        tester.EnableJoysticks(false);
                    }
                    _tester.AssignProperJoystickSpeeds(previousJoystickSpeeds);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Constructor called after making a measurement.
        /// </summary>
        public WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> resultcodes, 
            ITester tester, WELRORA.SPCDatabase.MEAS_Measurements measurement, IMeasurement imeasurement, IMethod method, 
            TestResultType resulttype, bool newmeas)
            : this(owner, rcgr, resultcodes, tester, method, resulttype)
        {
            GradingRun = false;
            _measurement = measurement;
            _newmeas = newmeas;
                
            _measresult = imeasurement;
            if (_measresult != null)
            {
                // The graph is built in the constructor before the window is shown; LoadMeasGraph
                // needs _measresult, which is why it is guarded.
                LoadMeasGraph(resulttype, _measurement);
            }
            

            // For a single measurement there is nothing to step through or cancel, so navigation
            // and Cancel are hidden and the code control is rebuilt with the new-measurement flag.
            Loaded += (s, e) =>
            {
                try
                {
                    KeyUp -= WindowGrading_KeyUp;
                    KeyUp += WindowGrading_KeyUp;
                    //update stage position displayed
                    comboStagePositions.SelectedItem = _tester.CurrentStagePosition;
                    stackPrevNextButtons.Visibility = Visibility.Collapsed;
                    ButtonCancel.Visibility = Visibility.Collapsed;

                    _resultcodescontrol = new UserControlResultcodes(_rcgr, _resultcodes, this, (checkEdit.IsChecked == true), true, newmeas);
                    groupResultcodes.Content = _resultcodescontrol;

                    
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            Unloaded += (s, e) =>
            {
                KeyUp -= WindowGrading_KeyUp;
            };
        }


        /// <summary>
        /// Constructor for use with a grading run
        /// </summary>
        public WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> resultcodes, 
            ITester tester, int samplenr, GradingRunSettings gradingrunsettings, IMethod method, TestResultType resulttype)
            : this(owner, rcgr, resultcodes, tester, method, resulttype)
        {

            // Grading-run constructor; the grading position and camera come from
            // gradingrunsettings.
            GradingRun = true;
            _posinlist = 0;
            _gradingrunsettings = gradingrunsettings;
            _samplenr = samplenr;

            // Set before load, so SelectionChanged ignores it and no move starts.
            comboStagePositions.SelectedItem = _tester.CurrentStagePosition;
            // Without an offset move the live camera is not aimed at the measurement, so the
            // camera subtab is hidden and the stored-images tab is forced and locked; the
            // SelectedIndex > 0 checks elsewhere then take the stored-image paths.
            if (!_gradingrunsettings.MoveToTestPositionWithOffset)
            {
                SubTabCamera.Visibility = Visibility.Collapsed;
                tabCameraImages.SelectedIndex = 1;
                tabCameraImages.IsHitTestVisible = false;
            } 

            // Need position to move back at the end
            curPosition = _tester.GetPositionRaw(moveZSeparately:true);

            // Shows navigation, hides OK, and keeps Cancel only when the machine allows cancelling
            // a grading run. It then prepares speeds, loads the sample's measurements, and shows
            // index 0 with moveduringload set.
            Loaded += (s, e) =>
            {
                try
                {
                    stackPrevNextButtons.Visibility = Visibility.Visible;
                    ButtonOk.Visibility = Visibility.Collapsed;
                    if (!machineParameters.CancelGradingRun)
                    {
                        ButtonCancel.Visibility = Visibility.Collapsed;
                    }
                    SetTesterSpeeds();
                    var measlist = repository.GetMeasurementsForSampleNr(samplenr);

                    if (measlist != null)
                    {
                        _measurements = new List<WELRORA.SPCDatabase.MEAS_Measurements>(measlist);
                        if (_measurements.Count > 0)
                        {
                            // Passes Count-1 as the limit. With 1 measurement, 0 >= 0 hides both
                            // arrows and shows OK; with 3, Next shows and OK is collapsed.
                            ShowNexPreviousButtons(_posinlist, _measurements.Count - 1);
                            ButtonPrevMeasurement.Visibility = Visibility.Hidden; //prev has to be first
                            LoadMeasurementAndMoveToMeasurementPosition(0, resulttype, true);
                        }
                        
                    }

                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // Blocks every close, including the system close, until OK or Cancel has set
            // buttonokaypressed.
            Closing += (s, e) =>  // intercept locally and don't allow the automatic window closing to touch the run
            {
                Utils.LogFunctionCall(this);
                if (!buttonokaypressed)
                {
                    e.Cancel = true;
                }
            };
        }

        /// <summary>
        /// Lists the edit checkbox as the one element in this window whose use depends on user
        /// authorisations.
        /// </summary>
        public List<WELRORA.SharedClasses.Users.UIAuthorisation> GetUIElementsWithAuthorisations()
        {
            return new List<WELRORA.SharedClasses.Users.UIAuthorisation>
            {
                new WELRORA.SharedClasses.Users.UIAuthorisation(Name, checkEdit.Name, WELRORA.CondorSigma.Resources.GradingWindowControlName, checkEdit.GetType().Name, WELRORA.CondorSigma.Resources.GradingWindowEditResultCodesControlName)
            };
        }

        /// <summary>
        /// Enables or disables the listed elements of this window according to the given
        /// authorisations.
        /// </summary>
        internal void SetUIElementsWithAuthorisations(IEnumerable<UIAuthorisation> uiAuthorizations)
        {
            UIAuthorisation.SetUIElementsWithAuthorisations(this, uiAuthorizations);
        }


        /// <summary>
        /// Runs on a background task from Loaded, or from the first grading-run move. It records
        /// whether joysticks were on, switches them on if needed, and records the previous speeds.
        /// </summary>
        private void SetJoysticksDuringLoad()
        {
            joysticksEnabledBeforeDisplayingWindow = _tester.JoysticksEnabled;
            if (!joysticksEnabledBeforeDisplayingWindow)
            {
                _tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl();
            }
            previousJoystickSpeeds = _tester.AssignProperJoystickSpeeds();
        }

        /// <summary>
        /// Remembers the current programmable joystick commands so Unloaded can restore them, then
        /// clears them. It maps one button to confirm, one to next code, and nine buttons to
        /// numbered grading, and ends by calling EnableJoystickButtons(false).
        /// </summary>
        private void SetGradingSpecificJoystickFunctionality()
        {
            IJoystickButtonFunctionalityHandler jfh =
                ((ITesterSupportForEditingMethods)_tester)?.GetJoystickButtonFuctionalityHandler();
            if (jfh != null)
            {
                jfh.RememberCurrentProgrammableJoystickFunctionality();
                jfh.ClearProgrammableCommands();

                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button256, new RelayCommandBusyCheck(
                    () => PerformConfirm(), "WindowGrading.PerformConfirm"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button32, new RelayCommandBusyCheck(
                    () => PerformSelectNextResultcode(), "WindowGrading.PerformSelectNextResultcode"));

                // Every numbered button gets its own action from PerformNumberedGrading; the
                // pressed button arrives as the command parameter and is mapped by
                // JoystickButtonToNr.
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button1, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button2, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button8, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button64, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button128, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button8198, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button8199, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button8200, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));
                jfh.AddOrAdjustProgrammableCommand(JoystickButtons.Button8201, new DelegateCommandBusyCheck(
                    PerformNumberedGrading(), "WindowGrading.PerformNumberedGrading"));

                jfh.EnableJoystickButtons(false);
            }

        }

        /// <summary>
        /// Runs through WpfControlExtensions.Invoke because it changes the selection in the result
        /// code control.
        /// </summary>
        private void PerformSelectNextResultcode()
        {
            UtilsManaged.WpfControlExtensions.Invoke(() => {
                _resultcodescontrol.SelectNextResultcode();
            });
        }

        /// <summary>
        /// Saves the selection with the current Percentage into the machine result code. With no
        /// code selected it reports and stays open; otherwise it closes outside a grading run, or
        /// saves and advances inside one.
        /// </summary>
        private void PerformConfirm()
        {
            UtilsManaged.WpfControlExtensions.Invoke(() => {
                _resultcodescontrol.SaveSelectionToMachineResultcode(Percentage);
                if (machineParameters.ResultCode == null)
                {
                    Utils.ReportProgress("No resultcode selected. make sure to select a resultcode before clicking OK.");
                    return;
                }
                if (!GradingRun)
                {
                    allowClosing = true;
                    Close();
                }
                else
                {
                    NextMeasurement(_resulttype);
                }
            });
        }

        /// <summary>
        /// Maps the nine numbered joystick buttons to keys 1 to 9 in order; any other button gives
        /// null, so numbered grading ignores it. Only the keyboard can choose key 0.
        /// </summary>
        private byte? JoystickButtonToNr(JoystickButtons  btn)
        {
            switch( btn)
            {
                case JoystickButtons.Button1:
                    return 1;
                case JoystickButtons.Button2:
                    return 2;
                case JoystickButtons.Button8:
                    return 3;
                case JoystickButtons.Button64:
                    return 4;
                case JoystickButtons.Button128:
                    return 5;
                case JoystickButtons.Button8198:
                    return 6;
                case JoystickButtons.Button8199:
                    return 7;
                case JoystickButtons.Button8200:
                    return 8;
                case JoystickButtons.Button8201:
                    return 9;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a command action that ignores any parameter other than a JoystickButtons value.
        /// Example: Button8 maps to 3, so code key 3 is selected. Outside a run it saves with no
        /// percentage and closes; in a run it advances when quick grading is on and the stage is
        /// idle, otherwise it only saves.
        /// </summary>
        private Action<object> PerformNumberedGrading()
        {
            return x =>
            {
                if (x is JoystickButtons)
                {
                    var btn = (JoystickButtons)x;
                    {
                        byte key;
                        var maybeKey = JoystickButtonToNr(btn);
                        if (maybeKey != null)
                        {
                            key = (byte)maybeKey;
                            UtilsManaged.WpfControlExtensions.Invoke(() => {
                                _resultcodescontrol.SelectResultcodeKey(key);
                                if (!GradingRun)
                                {
                                    _resultcodescontrol.SaveSelectionToMachineResultcode(null);
                                    allowClosing = true;
                                    Close();
                                }
                                else
                                {
                                    if (machineParameters.QuickGrading && !IsMoving)
                                    {
                                        NextMeasurement(_resulttype);
                                    }
                                    else
                                    {
                                        SaveMeasurement();
                                    }
                                }
                            });
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The finally block clears IsMoving even when the action throws, so keys are not left
        /// blocked.
        /// </summary>
        private void WrapAroundIsMoving(Action action)
        {
            IsMoving = true;
            try {
                action();
            }
            finally {
                IsMoving = false;
            }
        }
        
        /// <summary>
        /// Runs the move on a background task through the tester's PerformAction, with IsMoving set
        /// for its duration.
        /// </summary>
        private Task MoveBackToMicroscopeTask()
        {
            return TaskServices.RunTask("WindowGrading.MoveBackToMicroscopeTask", () => {
                using (var cts = new CancellationTokenSource()) {
                    WrapAroundIsMoving(() => {
                        _tester.PerformAction(() => MoveBackToMicroscope(), cts.Token);
                    });
                }
            });
        }

        protected void OnPropertyChanged([CallerMemberName]string name = "")
        {
            // An empty caller name is never passed in practice, since CallerMemberName fills in
            // the property that changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// On the first call it reads the tester's maximum axis speeds, adds a fixed p value and
        /// lets the tester verify the result; later calls only verify the stored velocity again.
        /// </summary>
        private void SetTesterSpeeds()
        {
            if (maxSpeed == null) {
                double maxspeedx;
                double maxspeedy;
                double maxspeedz;
                _tester.GetMaxSpeeds(out maxspeedx, out maxspeedy, out maxspeedz);
                maxSpeed = new Velocity()
                {
                    x = maxspeedx,
                    y = maxspeedy,
                    z = maxspeedz,
                    p = 7200
                };
                maxSpeed = _tester.GetVerifiedSpeed(maxSpeed);

            } else {
                maxSpeed = _tester.GetVerifiedSpeed(maxSpeed);
            }
        }

        /// <summary>
        /// pos must be a valid index into _measurements, or the indexer throws. The title becomes
        /// gradingtitle plus " Sample Nr:12 Seq Nr:3" for sample 12, measurement 3. Loaded details
        /// lead to a move, which updates the screen itself; missing details update the screen
        /// directly.
        /// </summary>
        private void LoadMeasurementAndMoveToMeasurementPosition(int pos, TestResultType resulttype, bool moveduringload)
        {
            _measurement = _measurements[pos];
            if (_measurement != null)
            {
                // Load percentage
                Percentage = _measurement.MEAS_Percentage;

                // Title
                Title = gradingtitle + " Sample Nr:" +
                            _measurement.MEAS_SampleNr.ToString() +
                            " Seq Nr:" +
                            _measurement.MEAS_MeasurementNr.ToString();

                try
                {
                    // A missing details file is reported, and the graph, result panel and scroll
                    // bar are cleared so data of the previous measurement is not shown.
                    _measresult = repository.MeasurementReadDetails(machineParameters.ResultsDir, _measurement);
                }
                catch (System.IO.FileNotFoundException fnfex)
                {
                    // The previous measurement's details and results are not shown for this one.
                    _measresult = null;
                    groupMeasGraph.Content = null;
                    placeHolderResult.Content = null;
                    scrollResults.Visibility = Visibility.Collapsed;
                    Utils.HandleException(fnfex);
                    Utils.ReportProgress(string.Format(WELRORA.CondorSigma.Resources.Measurement_File_Not_Found_Error, _measurement.MEAS_SampleNr, _measurement.MEAS_MeasurementNr));
                }

                if (_measresult != null)
                {
                    MoveToMeasurementPositionAsync(_measresult, _measurement, resulttype, pos, moveduringload);
                }
                else
                {
                    UpdateScreenAfterLoadingNextMeasurement(pos, resulttype);
                }
            }
        }

        /// <summary>
        /// Commits _posinlist, then shows the stored result code, the graph, and the stored images
        /// when the images tab is open.
        /// </summary>
        private void UpdateScreenAfterLoadingNextMeasurement(int pos, TestResultType resulttype) {
            _posinlist = pos;
            //update rescodeselection
            if (_measurement.MEAS_ResultcodeIndex != null)
            {
                // Looks up the stored code by index and makes it the machine-wide result code,
                // which SaveMeasurement later compares with. When no index is stored, the previous
                // ResultCode and list selection are left as they were.
                WELRORA.SPCDatabase.RCOD_Resultcodes rcod =
                    repository.GetResultcodeByIndex((long)_measurement.MEAS_ResultcodeIndex);
                if (rcod != null && _resultcodescontrol != null)
                {
                    machineParameters.ResultCode = rcod;
                    _resultcodescontrol.MachineResultcodeToSelection(); //select resultcode in list
                }
            }
            // Draws nothing when _measresult is null, so after a missing file the panels stay
            // cleared.
            LoadMeasGraph(resulttype, _measurement);

            // Load Measurement Images if image tab is visible
            if (tabCameraImages.SelectedIndex > 0)
            {
                UserControlMeasurementImages uc = new UserControlMeasurementImages(_measurement);
                contentImages.Content = uc;
            }
        }

        /// <summary>
        /// Only acts in a grading run with automatic pictures on. After taking the picture, it
        /// rebuilds the images control so the new file is listed; failures are reported, not
        /// thrown.
        /// </summary>
        private void AutoMakePicture()
        {
            if (AutoPictureMode)
            {
                try
                {
                    MakePicture();

                    // Load Measurement Images
                    UserControlMeasurementImages uc = new UserControlMeasurementImages(_measurement);
                    contentImages.Content = uc;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        
        /// <summary>
        /// Needs both a camera and a current measurement, or nothing happens. The file name is
        /// built from the picture directory, sample number, measurement number, picture extension
        /// and the evaluated additional info. It sets the shared Edited flag.
        /// </summary>
        private void MakePicture()
        {
            if (CurrentCameraApi != null && _measurement != null)
            {
                var additionalInfo = MeasurementPictureFileNameAdditionalInfo.Evaluate(machineParameters.Evaluator, _measurement,
                    machineParameters.AdditionalInfoForMeasurement);
                var picturefilename = BaseMeasurement.SuggestFileName(
                    machineParameters.PictureDir, _measurement.MEAS_SampleNr, _measurement.MEAS_MeasurementNr, machineParameters.GetPictureExtension(), additionalInfo);
                CurrentCameraApi.TakePicture(picturefilename);
                Edited = true;
            }
        }

        /// <summary>
        /// Outputs start as the unchanged program, Microscope and no camera parameters. On the
        /// images tab, the program is edited against the selected stored image, and the stage and
        /// camera outputs keep those defaults; with no image selected nothing is edited. Otherwise
        /// the live camera path also returns a stage position and camera parameters.
        /// </summary>
        public void CreateOrEditImageProcessForGrading(byte[] currentProgram, out byte[] editedProgram, out StagePosition stagePosition, out byte[] cameraParameters)
        {
            editedProgram = currentProgram;
            stagePosition = StagePosition.Microscope;
            cameraParameters = null;
            if (tabCameraImages.SelectedIndex > 0) // Image tab showing
            {
                // Find actual selected image
                ICanSelectMeasurementImage selectedimage = contentImages.Content as ICanSelectMeasurementImage;
                if (selectedimage != null)
                {
                    string image = selectedimage.SelectedImage();
                    if (!string.IsNullOrEmpty(image))
                    {
                        autoGrade.CreateOrEditImageProcessForGrading(_wireDetect, this, machineParameters.HalconDir, currentProgram, image, out editedProgram);
                    }
                }
            }
            else
            {
                autoGrade.CreateOrEditImageProcessForGrading(_tester, _wireDetect, this, machineParameters.HalconDir, currentProgram, out editedProgram, out stagePosition, out cameraParameters);
            }
        }

        /// <summary>
        /// Percentage is cleared first, so it stays null when no image is selected. The code name
        /// and a label such as "Sample 12, measurement 3" go along with the evaluation; both are
        /// null when no code or measurement is set.
        /// </summary>
        public void GetAutoGradingPercentage(
            byte[] currentProgram, StagePosition? stagePosition, Byte[] camerasettings)
        {
            var rcod = machineParameters.ResultCode;
            Percentage = null;
            var rescodename = (rcod == null) ? null : rcod.CodeName;
            var testname = (_measurement == null)
                               ? null
                               : String.Format("Sample {0}, measurement {1}", _measurement.MEAS_SampleNr,
                                               _measurement.MEAS_MeasurementNr);
            if (tabCameraImages.SelectedIndex > 0) // Image tab showing
            {
                // Find actual selected image
                ICanSelectMeasurementImage selectedimage = contentImages.Content as ICanSelectMeasurementImage;
                if (selectedimage != null)
                {
                    string image = selectedimage.SelectedImage();
                    if (!string.IsNullOrEmpty(image))
                    {
                        autoGrade.GetAutoGradingPercentage(
                            _wireDetect, machineParameters.HalconDir, currentProgram, image, rescodename, testname);
                        Percentage = autoGrade.Percentage;
                    }
                }
            }
            else
            {
                autoGrade.GetAutoGradingPercentage(this, _tester, _wireDetect, machineParameters.HalconDir, currentProgram, stagePosition, camerasettings, rescodename, testname);
                Percentage = autoGrade.Percentage;
            }
        }

        /// <summary>
        /// Returns an already completed task when there is no preview control or no camera, so
        /// callers can always await it. Otherwise it focuses in the background with IsMoving set.
        /// </summary>
        private Task FindFocus()
        {
            var funcName = Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);
            if (CurrentCameraControl == null)
            {
                System.Diagnostics.Trace.WriteLine("Nothing to control the focus with");
                return Task.CompletedTask;  // Nothing to control the focus with
            }
            if (CurrentCameraApi == null)  // Better not continue with camera not set
            {
                System.Diagnostics.Trace.WriteLine("No current camera");
                return Task.CompletedTask;
            }
            return TaskServices.RunTask("WindowGrading." + funcName, () => {
                using (var cts = new CancellationTokenSource()) {
                    WrapAroundIsMoving(() => {
                        _tester.PerformAction(() => _tester.FindFocusUnconditionally(CurrentCameraApi, cts.Token), cts.Token);
                    });
                }
            });
        }

        
        /// <summary>
        /// In a grading run it returns to curPosition at the microscope. When the window was opened
        /// from the menu or after a measurement, curPosition is never set, so only the stage
        /// position changes.
        /// </summary>
        private void MoveBackToMicroscope()
        {
            Utils.ReportProgress("[grading run] Move back to tool position");
            if (curPosition != null)
            {
                _tester.ToStagePosition(curPosition, StagePosition.Microscope);
            }
            else
            {
                _tester.ToStagePosition(StagePosition.Microscope);
            }
        }

        /// <summary>
        /// Move to measurement position with offset if needed
        /// </summary>
        private void MoveToMeasurementPositionAsync(IMeasurement result,
            WELRORA.SPCDatabase.MEAS_Measurements meas, TestResultType resulttype, int pos, bool moveduringload)
        {
            // Runs on the UI thread, starts the move with Task.Run and returns without waiting.
            // Without an offset setting no move starts, and only the finally block runs.
            Utils45.GetNameOfCallingFunction();
            bool stagePosHasChanged = false;

            try
            {
                // Freeze
                gridGrading.IsEnabled = false;

                if (_gradingrunsettings != null && _gradingrunsettings.MoveToTestPositionWithOffset)
                {
                    // Find offset
                    Position off = _gradingrunsettings.GradingRunOffset;

                    // Uses the recorded test position, converted back with the concentricity
                    // correction when the sensor has a P axis; if none is recorded, it falls back
                    // to the start position.
                    Position testPosition = result.FindTestPosition();
                    if (testPosition != null)
                    {
                        var axisIn180Mode = result.SensorAssembly.Sensor as IHasPAxis;
                        if (axisIn180Mode != null && axisIn180Mode.Axis != null)
                        {
                            testPosition = WELRORA.SensorAssemblies.ConcentricityCorrection.ApplyReverse(testPosition, axisIn180Mode);  
                        }
                    }
                    else
                    {
                        testPosition = result.StartPosition;
                    }

                    lastToolPosition = testPosition;
                    ISensorAssembly sa = _tester.CurrentlyActiveSensorAssembly;
                    // Without a position or an active sensor assembly nothing moves, and the move
                    // is not reported as impossible.
                    if (lastToolPosition != null && sa != null)
                    {

                        // The background move wraps its own IsMoving handling instead of
                        // WrapAroundIsMoving so the joystick and camera steps that follow the move
                        // are covered too.
                        Task.Run(() => {
                                using (var cts = new CancellationTokenSource()) {
                                    IsMoving = true;
                                    Utils45.LogStartBackgroundTask(this, "Move to measurement", "MoveToMeasurementPositionAsync");
                                    Utils.ReportProgress(String.Format("[grading run] Move to measurement {0}" ,meas.MEAS_MeasurementNr));
                                    try
                                    {
                                        _tester.PerformAction(() =>
                                        {
                                            // Go to objective if have had moved with x-y
                                            if (curPosition != null)
                                            {
                                                // Only if Microscope is grading positon, move back to safe z height
                                                if (_gradingrunsettings.GradingRunStagePosition == StagePosition.Microscope)
                                                {
                                                    // When the current z exceeds SafeZHeight, the stage
                                                    // first moves to z = SafeZHeight at the current x, y
                                                    // and p. Then it goes to the tool position plus the
                                                    // offset: tool (10,20,5,0) and offset (1,-2,0.5,0)
                                                    // give (11,18,5.5,0), which becomes the new
                                                    // curPosition.
                                                    if (curPosition.z > _gradingrunsettings.SafeZHeight)
                                                    {
                                                        Position p = new Position
                                                        {
                                                            x = curPosition.x,
                                                            y = curPosition.y,
                                                            z = _gradingrunsettings.SafeZHeight,
                                                            p = curPosition.p
                                                        };
                                                        _tester.GotoPosition(p, maxSpeed);
                                                    }
                                                    //grading position is stored in curPosition
                                                    curPosition = new Position
                                                    {
                                                        x = lastToolPosition.x + off.x,
                                                        y = lastToolPosition.y + off.y,
                                                        z = lastToolPosition.z + off.z,
                                                        p = lastToolPosition.p + off.p
                                                    };
                                                    _tester.GotoPosition(curPosition, maxSpeed);
                                                }
                                                else
                                                {
                                                    // For other grading stages the drift between tool
                                                    // and camera is added when already at that stage:
                                                    // tool x 10, drift 0.3 and offset 1 give 11.3, while
                                                    // p gets no drift. A null drift skips the move. When
                                                    // the stage differs, it switches stage at tool plus
                                                    // offset and sets stagePosHasChanged.
                                                    try
                                                    {
                                                        BaseXYZPVector driftOffset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_gradingrunsettings.GradingRunStagePosition, lastToolPosition);
                                                        if (_tester.CurrentStagePosition == _gradingrunsettings.GradingRunStagePosition)
                                                        {
                                                            if (driftOffset != null)
                                                            {
                                                                _tester.GotoPosition(new Position
                                                                {
                                                                    x = lastToolPosition.x + driftOffset.x + off.x,
                                                                    y = lastToolPosition.y + driftOffset.y + off.y,
                                                                    z = lastToolPosition.z + driftOffset.z + off.z,
                                                                    p = lastToolPosition.p + off.p
                                                                }, maxSpeed);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _tester.ToStagePosition(new Position
                                                            {
                                                                x = lastToolPosition.x + off.x,
                                                                y = lastToolPosition.y + off.y,
                                                                z = lastToolPosition.z + off.z,
                                                                p = lastToolPosition.p + off.p
                                                            }, _gradingrunsettings.GradingRunStagePosition);
                                                            stagePosHasChanged = true;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Utils.HandleException(ex);
                                                    }
                                                }

                                                // A stage with no camera assigned is expected; the
                                                // previous camera is then kept.
                                                try {
                                                    CurrentCameraApi = _tester.CameraFromStagePosition(_gradingrunsettings.GradingRunStagePosition);
                                                } catch (NoCameraAssignedException ex) {
                                                    Utils.HandleExpectedException(ex);
                                                }

                                                // perform autofocus if set
                                                if (_gradingrunsettings != null && CurrentCameraApi != null && _gradingrunsettings.AutoFocus)
                                                {
                                                    try
                                                    {
                                                        _tester.FindFocusUnconditionally(CurrentCameraApi, cts.Token);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Utils.HandleException(ex);
                                                    }
                                                }
                                            }
                                        }, cts.Token);
                                        // Only the first load records the joystick state, after
                                        // the move, unless Loaded has already recorded it. Later
                                        // measurements keep what was recorded then.
                                        if (moveduringload && !joysticksRecordedOnLoad)
                                        {
                                            // Records the joystick state after the move, on the
                                            // background task.
                                            SetJoysticksDuringLoad();
                                        }
                                        // stagePosHasChanged is set earlier on this same task, so
                                        // the check sees the stage switch; the camera control is
                                        // rebuilt on the UI dispatcher.
                                        if (stagePosHasChanged)
                                        {
                                            TaskServices.PerformInvokeDispatcherAction(
                                                () => LoadCameraControl(), "MoveToMeasurementPositionAsync");
                                        }
                                    }
                                    finally {
                                        IsMoving = false;
                                    }
                                }
                            });
                        // For the last measurement, the automatic picture is taken right after the
                        // move task starts. For other entries, NextMeasurement and PrevMeasurement
                        // take it before leaving the current measurement.
                        if (pos == _measurements.Count - 1)  // Last count
                        {
                            AutoMakePicture();
                        }

                    }
                    //tried to go to position but we do not know it yet
                    else
                    {
                        // The stage stays where it is; the screen is still updated by the finally
                        // block.
                        Utils.ReportProgress(String.Format("[grading run] Move to measurement {0} not possible. Position not available.", meas.MEAS_MeasurementNr));
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                try
                {
                    // This finally block is reached as soon as the move task has been started, not
                    // when the move ends, so stagePosHasChanged is still false here. The screen
                    // update, camera control reload and unfreeze run alongside the move; a stage
                    // position change made by the move reloads the camera control from the task.
                    TaskServices.PerformInvokeDispatcherAction(
                        () => UpdateScreenAfterLoadingNextMeasurement(pos, resulttype), "MoveToMeasurementPositionAsync");
                    
                    // With false, a new preview is built only when no camera or preview control
                    // exists yet.
                    LoadCameraControl(stagePosHasChanged);
                    // Keeps the combo box in step with the actual stage. Setting it raises
                    // SelectionChanged, which finds no stage difference and only reloads the
                    // camera control.
                    if ((StagePosition) comboStagePositions.SelectedItem !=
                        _tester.CurrentStagePosition)
                    {
                        comboStagePositions.SelectedItem = _tester.CurrentStagePosition;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                // UnFreeze
                gridGrading.IsEnabled = true;
            }
        }

        /// <summary>
        /// Does nothing unless details and a method exist. The graph always shows raw data. The
        /// scroll bar spans 0 to count-1 over the method's result definitions and is set to the
        /// entry for resulttype: with 4 definitions and the match third, Maximum is 3 and Value is
        /// 2. The result panel and scroll bar appear only when a user is set.
        /// </summary>
        private void LoadMeasGraph(TestResultType resulttype, WELRORA.SPCDatabase.MEAS_Measurements meas)
        {
            if (_measresult != null && _method != null)
            {
                scrollResults.Visibility = Visibility.Collapsed;

                // Error bars only for results
                groupMeasGraph.Content = new UserControlHysteresisGraph(null, meas, null,
                                                                     TestResultType.Raw, MeasurementGraphOutput.Screen, false, true);
                // Show resultlist
                List<TestResultDefinition> trdlist = _method.TestResultDefinitions;
                List<ITestResult> trlist = _measresult.TestResults;
                if (trdlist != null && trlist != null)
                {
                    // Get max list
                    int max = trdlist.Count;
                    if (max > 0)
                    {
                        scrollResults.Maximum = max - 1;
                        scrollResults.Minimum = 0;
                        scrollResults.Value = 0;
                    }
                    // Find first result
                    ITestResult trs = trlist.Find(r => r.TestResultType == resulttype);
                    // The stored result row is looked up by sample number, measurement number and
                    // result type number, and is needed for the limits used by the border colour.
                    WELRORA.SPCDatabase.MRES_MeasurementResults res = repository.GetMeasurementResult(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr,
                                                              (Byte)resulttype);
                    TestResultDefinition trd = trdlist.Find(d => d.TestResultType == resulttype);
                    if (trs != null && trd != null && res != null)
                    {
                        scrollResults.Value = trdlist.IndexOf(trd);
                        if (_user != null)
                        {
                            TestResultUnitSettings.SetUnitSettings(_user.UserUnitSettings);
                            TestResultUnitSettings.SetUserUnitforTestResult(trs.TestResultType);
                            scrollResults.Visibility = Visibility.Visible;
                            placeHolderResult.Content = new ListControlMeasurementResult(trd, trs, res);
                            SetCameraBorderBrush(res);
                        }
                        
                    }

                }
            }
        }

        /// <summary>
        /// Compares correlation times result with the limits. With correlation 1.0 and result 4.5
        /// against LFL 5 the border is red; 12 against UFL 10 gives blue. Values between or equal
        /// to the limits give a transparent border.
        /// </summary>
        private void SetCameraBorderBrush(MRES_MeasurementResults mres)
        {
            if (mres.MRES_Correlation*mres.MRES_Result < mres.MRES_LFL)
            {
                CameraBorderBrush = Brushes.Red;
            }
            else if (mres.MRES_Correlation * mres.MRES_Result > mres.MRES_UFL)
            {
                CameraBorderBrush = Brushes.Blue;
            }
            else
            {
                CameraBorderBrush = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Returns false and leaves the choice to OK when pos is outside 0 to maxpos-1. Next and
        /// Prev pass Count as maxpos: with 3 measurements, going from 1 to 2 passes, hides Next and
        /// shows OK, while going from 2 to 3 fails and nothing is loaded.
        /// </summary>
        private bool ShowNexPreviousButtons(int pos, int maxpos)
        {
            if (pos < 0 || pos >= maxpos)
            {
                ButtonNextMeasurement.Visibility = Visibility.Hidden;
                ButtonPrevMeasurement.Visibility = Visibility.Hidden;
                ButtonOk.Visibility = Visibility.Visible;
                return false;
            }

            // Show Next Button
            if (pos == _measurements.Count - 1)
            {
                ButtonNextMeasurement.Visibility = Visibility.Hidden;
                ButtonOk.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonNextMeasurement.Visibility = Visibility.Visible;
                ButtonOk.Visibility = Visibility.Collapsed;
            }

            // Show Prev Button
            if (pos == 0)
            {
                ButtonPrevMeasurement.Visibility = Visibility.Hidden;
            }
            else
            {
                ButtonPrevMeasurement.Visibility = Visibility.Visible;
            }
            return true;
        }


        /// <summary>
        /// Saves first and stays on the current measurement if no code is selected. AutoMakePicture
        /// runs before loading, so the picture is named after, and taken at, the measurement being
        /// left.
        /// </summary>
        private void NextMeasurement(TestResultType resulttype)
        {
            // Save current measurement if edited
            SaveMeasurement();
            if (machineParameters.ResultCode == null)
            {
                Utils.ReportProgress("No resultcode selected. make sure to select a resultcode before clicking OK.");
                return;
            }

            // Get new measurement
            int pos = _posinlist + 1;
            if (ShowNexPreviousButtons(pos, _measurements.Count))
            {
                // Auto Picture if set
                AutoMakePicture();
                LoadMeasurementAndMoveToMeasurementPosition(pos, resulttype, false);
            }
        }

        /// <summary>
        /// Unlike NextMeasurement, it does not save the current selection before moving back.
        /// </summary>
        private void PrevMeasurement(TestResultType resulttype)
        {
            // Get new measurement
            int pos = _posinlist - 1;
            if (ShowNexPreviousButtons(pos, _measurements.Count))
            {
                // Auto Picture if set
                AutoMakePicture();
                LoadMeasurementAndMoveToMeasurementPosition(pos, resulttype, false);
            }
        }


        /// <summary>
        /// Only codes that use a percentage keep one; all other codes clear it. An auto-grade
        /// script is tried first: a result is stored, the halconresult.png picture is copied to the
        /// picture directory under the measurement's name, and the dialog is skipped. Without a
        /// script, the stored percentage is preloaded and the dialog opens. Whatever
        /// ResultcodePercentage holds afterwards is written to the measurement.
        /// </summary>
        private void GradingPercentage(WELRORA.SharedClasses.ISPCResultcode rcod, WELRORA.SPCDatabase.MEAS_Measurements meas)
        {
            bool ownwindow = true;
            if (rcod.UsePercentage)
            {
                if (rcod.UseAutoGrade && rcod.AutoGradeScript != null)
                {
                    machineParameters.ResultcodePercentage = null;
                    var sp = (StagePosition?)rcod.StagePosition;
                    GetAutoGradingPercentage(rcod.AutoGradeScript, sp, rcod.ExposureParameters);
                    // When auto-grading yields no value, ResultcodePercentage stays null and
                    // ownwindow stays true, so the operator enters the percentage in the dialog.
                    if (Percentage != null) // Auto grading percentage 
                    {
                        machineParameters.ResultcodePercentage = Percentage;
                        var filenameHalconPicture = Path.Combine(machineParameters.HalconDir, "halconresult.png");
                        if (File.Exists(filenameHalconPicture))
                        {
                            // Copy halcon picture file to final location with special name
                            var filename = Path.Combine(machineParameters.PictureDir,
                                BaseMeasurement.SuggestFileNameHalconMeasurementPicture(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr));
                            File.Copy(filenameHalconPicture, filename, true);
                        }
                        ownwindow = false;
                    }
                }
                else
                {
                    machineParameters.ResultcodePercentage = meas.MEAS_Percentage;
                }
                try
                {
                    if (ownwindow)
                    {
                        var gp = new WindowGradingPercentage(this, _tester);
                        gp.ShowDialog();
                    }
                    meas.MEAS_Percentage = machineParameters.ResultcodePercentage;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            else
            {
                meas.MEAS_Percentage = null;
            }
        }

        /// <summary>
        /// Returns quietly with no measurement list, no current entry or no code control. It writes
        /// only when the selected code differs from the stored index: percentage, index, then
        /// SavePendingChanges. Selecting the same code again writes nothing.
        /// </summary>
        private void SaveMeasurement()
        {
            if (_measurements == null)
            {
                return;
            }
            var meas = _measurements[_posinlist];
            if (meas == null)
            {
                return;
            }
            if (_resultcodescontrol == null)
            {
                return;
            }

            // Copies the on-screen selection and Percentage into machineParameters.ResultCode
            // through the UI dispatcher before it is read below.
            TaskServices.PerformInvokeDispatcherAction(
                () => _resultcodescontrol.SaveSelectionToMachineResultcode(Percentage), "SaveMeasurement");

            var rcod = machineParameters.ResultCode;
            if (rcod != null)
            {
                // Already done
                if (meas.MEAS_ResultcodeIndex != rcod.Index)
                {
                    GradingPercentage(rcod, meas);
                    meas.MEAS_ResultcodeIndex = rcod.Index;
                    repository.SavePendingChanges();
                    Utils.ReportProgress(string.Format("[grading run] Grading {0} is stored for measurement {1}.", rcod.CodeName, meas.MEAS_MeasurementNr));
                    return;
                }
            }
            Utils.ReportProgress(string.Format("[grading run] Grading unchanged for measurement {0}.", meas.MEAS_MeasurementNr));
        }
        
        private delegate void WindowGradingKeyUp(object sender, KeyEventArgs e);

        /// <summary>
        /// Gets fired when the key has been released.
        /// </summary>
        private event WindowGradingKeyUp WindowGradingKeyIsUp;

        /// <summary>
        /// Raises WindowGradingKeyIsUp only when a handler is attached.
        /// </summary>
        private void OnWindowGradingKeyUp(object sender, KeyEventArgs e)
        {
            if (WindowGradingKeyIsUp != null)
                WindowGradingKeyIsUp(sender, e);
        }

        /// <summary>
        /// IsLoaded skips the call raised while the XAML initialises, before Loaded has built the
        /// control. Otherwise the code control is rebuilt in edit mode and the shared Edited flag
        /// is set.
        /// </summary>
        void checkEdit_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Edited = true;
                groupResultcodes.Content = null;
                _resultcodescontrol = new UserControlResultcodes(_rcgr, _resultcodes, this, true, true, _newmeas);
                groupResultcodes.Content = _resultcodescontrol;
            }
        }

        /// <summary>
        /// Rebuilds the code control read-only and clears the shared Edited flag.
        /// </summary>
        void checkEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Edited = false;
                groupResultcodes.Content = null;
                _resultcodescontrol = new UserControlResultcodes(_rcgr, _resultcodes, this, false, true, _newmeas);
                groupResultcodes.Content = _resultcodescontrol;
            }
        }

        /// <summary>
        /// Ignores keys while the stage moves. NumPad3 or D3 both give index 3, which selects code
        /// key 3. Outside a run it saves with no percentage and closes; in a run it advances with
        /// quick grading, otherwise it only saves.
        /// </summary>
        void WindowGrading_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsMoving)
            {
                Utils.ReportProgress("Key ignored during movement. Wait until movement is finished.");
                return;
            }
            if (e.IsUp)
            {
                for (int i = 0; i <= n0_9_keys.Length - 1; i++)
                {
                    if (n0_9_keys[i] == e.Key || d0_9_keys[i] == e.Key)
                    {
                        if (_resultcodescontrol != null)
                        {
                            _resultcodescontrol.SelectResultcodeKey(Convert.ToByte(i));
                            if (!GradingRun)
                            {
                                _resultcodescontrol.SaveSelectionToMachineResultcode(null);
                                allowClosing = true;
                                Close();
                            }
                            else
                            {
                                if (machineParameters.QuickGrading && !IsMoving)
                                {
                                    NextMeasurement(_resulttype);
                                }
                                else
                                {
                                    SaveMeasurement();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Optionally closes the sample so reports can use it, then sets both close flags so the
        /// hook and the grading-run Closing handler let the window close. The current selection is
        /// not saved.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_gradingrunsettings != null && _gradingrunsettings.CloseSampleWhenReady)
            {
                SAMP_Samples sample = repository.TryGetSampleFromNr(_samplenr);
                if (sample != null)
                {
                    // After closing the sample, its in-memory dates and times are refreshed from
                    // the database.
                    repository.CloseSample(sample);
                    // Update sample
                    SynchronizeSampleTimeStampsWithDatabase(repository, sample);
                    Utils.ReportProgress(string.Format("[grading run] Sample {0} has been closed.", sample.SAMP_SampNr));
                }
            }
            buttonokaypressed = true;
            allowClosing = true;
            Close();
        }

        /// <summary>
        /// Outside a run: saves the selection with Percentage, and for an auto-grading code may
        /// move to the code's stage, evaluate, and return to the microscope. Edits are committed
        /// only when the edit checkbox is on. In a run: saves, optionally closes the sample, and
        /// sets both close flags. On failure the grid is unfrozen again.
        /// </summary>
        private async void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (!GradingRun)
                {
                    //verify resultcode select in program
                    if (_resultcodescontrol != null)
                    {
                        _resultcodescontrol.SaveSelectionToMachineResultcode(Percentage);
                        if (machineParameters.ResultCode == null)
                        {
                            Utils.ReportProgress("No resultcode selected. make sure to select a resultcode before clicking OK.");
                            return;
                        }

                        // Freeze
                        gridGrading.IsEnabled = false;

                        var rcod = machineParameters.ResultCode;
                        if (rcod.UsePercentage && rcod.UseAutoGrade && rcod.AutoGradeScript != null)
                        {
                            if (rcod.StagePosition != null)
                            {
                                var stagePos = (StagePosition) rcod.StagePosition;
                                // The move happens only when the live camera tab is shown; on the
                                // images tab, evaluation uses the selected stored image instead.
                                if (stagePos != _tester.CurrentStagePosition &&
                                    tabCameraImages.SelectedIndex == 0) // No image tab showing
                                {
                                    await Task.Run(() =>
                                    {
                                        using (var cts = new CancellationTokenSource()) {
                                            Utils45.LogStartBackgroundTask("Activate camera", "ButtonOk_Click");
                                            // WrapAroundMachineBusy clears MachineBusy and
                                            // RunningAutomation for the duration of the move and
                                            // then restores them.
                                            WrapAroundMachineBusy(() => {
                                                _tester.PerformAction(() => _tester.ToStagePosition(stagePos), cts.Token); 
                                                try {
                                                    CurrentCameraApi = _tester.CameraFromStagePosition(stagePos);
                                                } catch (NoCameraAssignedException ex) {
                                                    Utils.HandleExpectedException(ex);
                                                }
                                            });
                                        }
                                    });

                                }
                                GetAutoGradingPercentage(rcod.AutoGradeScript, stagePos, rcod.ExposureParameters);
                                if (Percentage != null) // Auto grading percentage 
                                {
                                    machineParameters.ResultcodePercentage = Percentage;
                                }
                                // Move back to microscope
                                if (_tester.CurrentStagePosition != StagePosition.Microscope)
                                {
                                    await Task.Run(() =>
                                    {
                                        using (var cts = new CancellationTokenSource()) {
                                            Utils45.LogStartBackgroundTask("Move back to microscope", "ButtonOk_Click");
                                            WrapAroundMachineBusy(() => {
                                              _tester.PerformAction(() => MoveBackToMicroscope() , cts.Token);  
                                            });
                                        }
                                    });
                                }
                                // UnFreeze
                                gridGrading.IsEnabled = true;
                            }
                        }
                    }
                    if (checkEdit.IsChecked == true)
                    {
                        repository.SavePendingChanges();
                    }
                    allowClosing = true;
                    Close();
                }
                else
                {
                    // Save current measurement if edited
                    SaveMeasurement();

                    if (_gradingrunsettings.CloseSampleWhenReady)
                    {
                        // Close sample to make reports
                        SAMP_Samples sample = repository.TryGetSampleFromNr(_samplenr);
                        if (sample != null)
                        {
                            repository.CloseSample(sample);
                            // Update sample
                            SynchronizeSampleTimeStampsWithDatabase(repository, sample);
                            Utils.ReportProgress(string.Format("[grading run] Sample {0} has been closed.", sample.SAMP_SampNr));
                        }
                    }

                    buttonokaypressed = true;
                    allowClosing = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                gridGrading.IsEnabled = true;
                Utils.HandleException(ex);
            }
        }
        
        /// <summary>
        /// Copies the start and end dates and times held by the repository for this sample number
        /// into the in-memory sample; values not found stay as the repository returned them.
        /// </summary>
        private static void SynchronizeSampleTimeStampsWithDatabase(IDataRepository repository, SAMP_Samples sample)
        {
            int? sampleStartDate;
            int? sampleStartTime;
            int? sampleEndDate;
            int? sampleEndTime;
            repository.TryGetDatesandTimesfromSampleNr(sample.SAMP_SampNr,
                out sampleStartDate, out sampleStartTime, out sampleEndDate, out sampleEndTime);
            sample.SAMP_StartDate = sampleStartDate;
            sample.SAMP_StartTime =sampleStartTime;
            sample.SAMP_EndDate = sampleEndDate;
            sample.SAMP_EndTime = sampleEndTime;
        }

        private void ButtonPrevMeasurement_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                PrevMeasurement(_resulttype);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonNextMeasurement_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                NextMeasurement(_resulttype);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Keeps at most one camera parameters window open by closing the previous one first.
        /// Nothing opens without a camera.
        /// </summary>
        private void buttonCameraSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (CurrentCameraApi != null)
                {
                    if (windowCameraParameters != null)
                    {
                        windowCameraParameters.Close();
                    }
                    UIElement uc = CurrentCameraApi.GetUIElement_Exposure_Lights_Resolution();
                    windowCameraParameters = Utils.GetSimpleWindowClose("Camera parameters", uc, this, true);
                    windowCameraParameters.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Keeps the border at 4 units relative to the viewbox scaling: a viewbox 800 wide holding
        /// a control 400 wide gives 4 / 800 * 400 = 2. Any exception sets the thickness to 0.
        /// </summary>
        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var fe = CurrentCameraControl as FrameworkElement;
                if (fe != null)
                {
                    CameraBorderThickness = 4 / e.NewSize.Width * fe.ActualWidth;
                }
            }
            catch (Exception)
            {
                CameraBorderThickness = 0;
            }
        }
       
        /// <summary>
        /// With cameraChanged true (the default), the preview is cleared and the camera is taken
        /// again from the current stage. A preview is then built only when one is missing. When no
        /// camera is assigned, the exception is treated as expected and the content stays cleared.
        /// </summary>
        private void LoadCameraControl(bool cameraChanged = true)
        {
            try
            {
                if (cameraChanged || CurrentCameraApi == null)
                {
                    contCamera.Content = null;
                    CurrentCameraApi = _tester.CameraFromStagePosition(_tester.CurrentStagePosition);
                    CurrentCameraControl = null;
                }
                if (CurrentCameraApi != null && CurrentCameraControl == null)
                {
                    var element = CurrentCameraApi.GetUIElementCameraPreview();
                    if (element != null)
                    {
                        CurrentCameraControl = element;
                        contCamera.Content = CurrentCameraControl;
                    }
                }
            }
            catch (NoCameraAssignedException ex)
            {
                Utils.HandleExpectedException(ex);
            }
        }

        /// <summary>
        /// Saves both tester flags, clears them for the action, and restores them in finally even
        /// on failure. With no tester the action does not run at all.
        /// </summary>
        private void WrapAroundMachineBusy(Action action) {
            if (_tester != null) {
                var remembersetting1 = _tester.RunningAutomation;
                var remembersetting2 = _tester.MachineBusy;
                _tester.MachineBusy = false;
                _tester.RunningAutomation = false;
                try {
                    action();
                }
                finally {
                    _tester.MachineBusy = remembersetting2;
                    _tester.RunningAutomation = remembersetting1;
                }
            }
        }

        /// <summary>
        /// The IsLoaded check keeps changes made during load from moving the stage. The parameters
        /// window is closed because it belongs to the previous camera. The stage moves in the
        /// background only when it differs, the camera control is always reloaded, and finally
        /// re-enables the grid.
        /// </summary>
        private async void comboStagePositions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboStagePositions.IsLoaded)
            {
                Utils45.LogFunctionCall(this);
                try
                {
                    // Close simple windows on our way out
                    if (windowCameraParameters != null)
                    {
                        windowCameraParameters.Close();
                        windowCameraParameters = null;
                    }
                    StagePosition stagePos = (StagePosition)comboStagePositions.SelectedItem;
                    if (_tester.CurrentStagePosition != stagePos)
                    {
                        // Freeze
                        gridGrading.IsEnabled = false;

                        await Task.Run(() => {
                            using (var cts = new CancellationTokenSource()) {
                                WrapAroundMachineBusy(() => {
                                    Utils45.LogStartBackgroundTask("Move back to stage position", "comboStagePositions_SelectionChanged");
                                    _tester.PerformAction(() => _tester.ToStagePosition(stagePos), cts.Token);
                                });
                            }
                        });
                    }
                    LoadCameraControl();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally {
                    gridGrading.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The scroll value is the index into the method's result definitions. It shows that
        /// definition's result and stored row and recolours the border. The unit setting is
        /// switched only when a user is set.
        /// </summary>
        private void scrollResults_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (scrollResults.IsLoaded && (_method != null))
                {
                    int pos = (int)scrollResults.Value;
                    List<TestResultDefinition> listdefs = _method.TestResultDefinitions;
                    List<ITestResult> listresults = _measresult.TestResults;
                    if (listdefs != null)
                    {
                        TestResultDefinition trd = listdefs[pos];
                        if (trd != null)
                        {
                            ITestResult trs =
                                listresults.Find(r => r.TestResultType == trd.TestResultType);
                            WELRORA.SPCDatabase.MRES_MeasurementResults res = repository.GetMeasurementResult(_measurement.MEAS_SampleNr,
                                                                                      _measurement.MEAS_MeasurementNr,
                                                                                      (Byte)trd.TestResultType);

                            if (trs != null && res != null)
                            {
                                // Set unit conversions
                                if (_user != null)
                                {
                                    TestResultUnitSettings.SetUserUnitforTestResult(trd.TestResultType);
                                }
                                placeHolderResult.Content = new ListControlMeasurementResult(trd, trs, res);
                                SetCameraBorderBrush(res);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The wait runs in the background through FindFocus, so the window stays responsive;
        /// errors are reported.
        /// </summary>
        private async void ButtonFocus_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await FindFocus();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Takes a picture on demand, also outside automatic picture mode.
        /// </summary>
        private void ButtonMakePicture_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MakePicture();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The images control is rebuilt on each switch to an images tab and dropped on the camera
        /// tab, so a new picture shows up the next time the tab is opened.
        /// </summary>
        private void TabCameraImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Clear image tab
                contentImages.Content = null;
                if (tabCameraImages.SelectedIndex > 0) // Image tab clicked and selected
                {
                    UserControlMeasurementImages uc = new UserControlMeasurementImages(_measurement);
                    contentImages.Content = uc;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The hook is added once the native window exists, so it sees every later window message.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) {
                source.AddHook(HwndSourceHook);
            }
        }

        /// <summary>
        /// WM_CLOSE is marked handled, and so swallowed, while allowClosing is false, which blocks
        /// the system close and Alt+F4. On WM_SHOWWINDOW, the Close item of the system menu is
        /// greyed. Returning IntPtr.Zero lets unhandled messages continue normally.
        /// </summary>
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            const int WM_CLOSE = 0x10;
            const int WM_SHOWWINDOW = 0x18;
            const uint SC_CLOSE = 0xF060;
            const uint MF_GRAYED = 0x1;

            switch (msg) {
                case WM_CLOSE:
                    if (!allowClosing)
                        handled = true;
                    break;
                case WM_SHOWWINDOW:
                    var menu = NativeMethods.GetSystemMenu(hwnd, false);
                    if (menu != IntPtr.Zero)
                        NativeMethods.EnableMenuItem(menu, SC_CLOSE, MF_GRAYED);
                    break;
            }
            return IntPtr.Zero;
        }
    }
}

/*
 * Holds the main window's state: plug-in parts filled in by MEF composition and bindable
 * properties that the XAML view reads. Lists marked ImportMany collect every export of a contract.
 * Single imports marked AllowDefault stay null when no export exists. Most setters raise
 * PropertyChanged only when the value actually changes. Some properties feed derived ones: the
 * error counters update NrOfNewErrors, which then updates ShowErrorInfoIcon. The language and
 * sidebar-text properties both update IsTopToBottomLanguageAndText. Two automation options are
 * stored in user settings and saved as soon as they are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WELRORA.MeasurementResultStatistics;
using WELRORA.ResultCodesCore;
using WELRORA.SigmaInterfaces;
using Xceed.Wpf.DataGrid;
using WELRORA.BridgeInterfaces;
using WELRORA.CommunicationsManaged;
using WELRORA.UtilsManaged;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using AutomationModel;
using System.Windows.Data;
using WELRORA.PluggableDeviceFactory;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using System.Collections;
using WELRORA.SPCModel;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media;
using WELRORA.QueryModel.Service;
using System.Windows.Markup;
using WELRORA.Wpf.MVVM;
using System.ComponentModel.Composition;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using System.Reflection.Emit;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class for main program. 
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator, IMEFCompositionRoot, IUserControlWithAuthorisations, WELRORA.SigmaInterfaces.ICalibrationPropertiesProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field with no initializer, so it holds null until composition or another
        /// assignment sets the list.
        /// </summary>
        private List<IPeripheral> _peripherals;
        /// <summary>
        /// ImportMany gathers every IPeripheral export in the container. When no part exports the
        /// contract, MEF supplies an empty list rather than failing.
        /// </summary>
        [ImportMany]
        public List<IPeripheral> Peripherals
        {
            get { return _peripherals; }
            private set
            {
                // This compares references only. Assigning the same list instance again raises
                // nothing, and adding or removing items inside the list raises nothing either.
                if (_peripherals != value)
                {
                    _peripherals = value;
                    OnPropertyChanged("Peripherals");
                }
            }
        }


        private List<IHasUIElementForStatusbar> _componentsWithStatusBar;
        /// <summary>
        /// Same pattern as Peripherals: every export of IHasUIElementForStatusbar is collected, and
        /// there is one change notification when the list instance is replaced.
        /// </summary>
        [ImportMany]
        public List<IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get { return _componentsWithStatusBar; }
            private set
            {
                if (_componentsWithStatusBar != value)
                {
                    _componentsWithStatusBar = value;
                    OnPropertyChanged("ComponentsWithStatusBar");
                }
            }
        }

        /// <summary>
        /// MEF can set private fields directly, so this list is filled by composition even though
        /// it has no setter and no notification.
        /// </summary>
        [ImportMany]
        private List<IFindzPosOptimalFocus> focusAlgorithms;

        private IBuzzer _buzzer;
        /// <summary>
        /// AllowDefault = true lets composition succeed when nothing exports IBuzzer. Buzzer is
        /// then left null, so every use must check for null.
        /// </summary>
        [Import(AllowDefault = true)]
        public IBuzzer Buzzer
        {
            get { return _buzzer; }
            private set
            {
                if (_buzzer != value)
                {
                    _buzzer = value;
                    OnPropertyChanged("Buzzer");
                }
            }
        }

        /// <summary>
        /// Each optional single import from here on follows the same rule. Zero exports leave the
        /// field null. More than one export of the same contract is a cardinality mismatch that
        /// makes composition fail.
        /// </summary>
        [Import(AllowDefault = true)]
        private IWaferTable waferTable;

        [Import(AllowDefault = true)]
        private ICleanDebris cleanDebris;

        [Import(AllowDefault = true)]
        private IHeatedCleaner heatedCleaner;

        [Import(AllowDefault = true)]
        private IWaferTableCleaner waferTableCleaner;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IWaferPusher waferPusher;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IAirValve airValves;

        /// <summary>
        /// stackLight further down imports the same IStacklight contract, so both fields are null
        /// together or both resolve from the one export.
        /// </summary>
        [Import(AllowDefault = true)]
        private IStacklight stacklight;

        private WELRORA.SharedClasses.IDynamicCalibrationEvaluator _dynamicCalibrationEvaluator;
        [Import(AllowDefault = true)]
        public WELRORA.SharedClasses.IDynamicCalibrationEvaluator DynamicCalibrationEvaluator
        {
            get { return _dynamicCalibrationEvaluator; }
            private set
            {
                if (_dynamicCalibrationEvaluator != value)
                {
                    _dynamicCalibrationEvaluator = value;
                    OnPropertyChanged("DynamicCalibrationEvaluator");
                }
            }
        }

        private WELRORA.SigmaInterfaces.IGraphEngine _graphEngine;
        [Import(AllowDefault = true)]
        public WELRORA.SigmaInterfaces.IGraphEngine GraphEngine
        {
            get { return _graphEngine; }
            private set
            {
                if (_graphEngine != value)
                {
                    _graphEngine = value;
                    OnPropertyChanged("GraphEngine");
                }
            }
        }

        private WELRORA.SigmaInterfaces.ILookupMethodNameService _lookupMethodNameService;
        [Import(AllowDefault = true)]
        public WELRORA.SigmaInterfaces.ILookupMethodNameService LookupMethodNameService
        {
            get { return _lookupMethodNameService; }
            private set
            {
                if (_lookupMethodNameService != value)
                {
                    _lookupMethodNameService = value;
                    OnPropertyChanged("LookupMethodNameService");
                }
            }
        }

        [Import(AllowDefault = true)]
        private IBarcodeScanner barcodeScanner;

        [Import(AllowDefault = true)]
        private IControlMockWorkholderLeadframes mockLeadframeHandlingModule;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.ISimpleInlineMachine simpleInlineMachine;

        [Import(AllowDefault = true)]
        private ILookupRecipeNameService lookupRecipeNameService;

        /// <summary>
        /// The field is called remoteHost but typed as IWaferLoader, so whatever part exports the
        /// wafer-loader contract ends up here.
        /// </summary>
        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IWaferLoader remoteHost;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.ILeadframeLoader leadframeLoader;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.ILoadport loadport;

        /// <summary>
        /// Several light curtains can be exported side by side. All of them land in this list, and
        /// it is empty when none are exported.
        /// </summary>
        [ImportMany]
        private List<WELRORA.SigmaInterfaces.ILightCurtain> _lightCurtains;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IWorkholderForLeadframes leadframeHandlingModule;

        [Import(AllowDefault = true)]
        private IClampableChuck clampableChuck;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IExternalMotionPlatform externalMotionPlatform;

        [Import(AllowDefault = true)]
        private IStacklight stackLight;

        [Import(AllowDefault = true)]
        private ISafetyControl safetyControl;

        [Import(AllowDefault = true)]
        private IExternalTouchdownProvider externalTouchdownProvider;

        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.ISlowSpeedModeProvider slowSpeedModeProvider;

        [Import(AllowDefault = true)]
        private IExternalProgressIndicator externalProgressIndicator;

        /// <summary>
        /// Collects every IDigitalIOProvider export. An empty list means no extra digital I/O is
        /// present.
        /// </summary>
        [ImportMany]
        private List<IDigitalIOProvider> digitalIOExtensions;

        private List<ILaunchableAssembly> _launchableAssemblies;
        /// <summary>
        /// Raises a notification only when composition or code swaps in a new list instance.
        /// </summary>
        [ImportMany]
        public List<ILaunchableAssembly> LaunchableAssemblies
        {
            get { return _launchableAssemblies; }
            private set
            {
                if (_launchableAssemblies != value)
                {
                    _launchableAssemblies = value;
                    OnPropertyChanged("LaunchableAssemblies");
                }
            }
        }

        /// <summary>
        /// A public field rather than a property, so it is set during composition without any
        /// change notification. It is null when no tester part is exported.
        /// </summary>
        [Import(AllowDefault = true)]
        public IFocusAlgoritmTester FocusAlgorithmTester;

        [ImportMany]
        private List<IDoTrigger> doTriggers;

        //optional components
        [Import(AllowDefault = true)]
        private WELRORA.SigmaInterfaces.IRotatingTable rotatingTable;

        /// <summary>
        /// Every ICameraContainer export is gathered here. The separate cameras field further down
        /// holds ICameraApi items and is not filled by this import.
        /// </summary>
        [ImportMany]
        private List<ICameraContainer> cameraContainers;

        [Import(AllowDefault = true)]
        private ITweezerContainer tweezerContainer;

        [Import(AllowDefault = true)]
        private IReportGenerator reportGenerator;

        private List<IWaferMapFormat> _waferMapFormatTypesList;
        [ImportMany]
        public List<IWaferMapFormat> WaferMapFormatTypesList
        {
            get { return _waferMapFormatTypesList; }
            private set
            {
                if (_waferMapFormatTypesList != value)
                {
                    _waferMapFormatTypesList = value;
                    OnPropertyChanged("WaferMapFormatTypesList");
                }
            }
        }

        /// <summary>
        /// These auto-properties have private setters that MEF can use, but they raise no
        /// PropertyChanged. A binding that read them before composition will not refresh
        /// afterwards.
        /// </summary>
        [ImportMany]
        public List<IMethod> MethodTypesList { get; private set; }

        [ImportMany]
        public List<ISPCDataExport> ExportTypesList { get; private set; }

        [Import(AllowDefault = true)]
        public IWireDetect WireDetect { get; private set; }

        [Import(AllowDefault = true)]
        public IEvaluator Evaluator { get; private set; }

        [Import(AllowDefault = true)]
        public IExternalInputTrigger ExternalInputTrigger { get; private set; }

        [Import(AllowDefault = true)]
        public IPostMeasurementAction PostMeasurementAction { get; private set; }

        /// <summary>
        /// Collects every IAnalogOutputConsumer export, and gives an empty list when none exist.
        /// </summary>
        [ImportMany]
        public List<IAnalogOutputConsumer> AnalogOutputConsumers { get; private set; }

        /// <summary>
        /// Initialised at declaration, so the collection is never null after construction. Its
        /// public setter raises no notification, so replacing the instance is not seen by existing
        /// bindings.
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public ObservableCollection<BaseError> Errors { get; set; } = new ObservableCollection<BaseError>();

        /// <summary>
        /// Counts how many times OnAutomationScreen has been set to true without a matching false.
        /// The property is true while the count is above zero.
        /// </summary>
        private int _onAutomationScreenCounter;
        [WELRORA.Wpf.MVVM.Binding]
        public bool OnAutomationScreen
        {
            get { return _onAutomationScreenCounter > 0; }
            // Setting true increments the counter. Setting false decrements it but never goes
            // below zero. The notification fires only when the count crosses between zero and
            // positive. Example: true, true makes the count 2 with one event. Then false makes it
            // 1, still true, with no event. Then false again makes it 0 and raises the event. A
            // further false stays at 0 with no event.
            set
            {
                bool oldValue = (_onAutomationScreenCounter > 0);
                if (value) { _onAutomationScreenCounter++; }
                else if (_onAutomationScreenCounter > 0) { _onAutomationScreenCounter--; }

                bool newValue = (_onAutomationScreenCounter > 0);
                if (oldValue != newValue)
                {
                    OnPropertyChanged("OnAutomationScreen");
                }
            }
        }

        /// <summary>
        /// Like Errors, it is created at declaration and can be replaced without a notification.
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public ObservableCollection<BaseError> ResolvableErrors { get; set; } = new ObservableCollection<BaseError>();

        private bool _runningFromDevelopmentEnvironment;
        [WELRORA.Wpf.MVVM.Binding]
        public bool RunningFromDevelopmentEnvironment
        {
            get { return _runningFromDevelopmentEnvironment; }
            set
            {
                if (_runningFromDevelopmentEnvironment != value)
                {
                    _runningFromDevelopmentEnvironment = value;
                    OnPropertyChanged("RunningFromDevelopmentEnvironment");
                }
            }
        }

        /// <summary>
        /// Always returns this window instance itself. No separate state lies behind it.
        /// </summary>
        public System.Windows.Window ParentWindow { get { return this; } }

        private bool _waperMapWindowOpen = false;
        [WELRORA.Wpf.MVVM.Binding]
        public bool WaperMapWindowOpen
        {
            get { return _waperMapWindowOpen; }
            set
            {
                if (_waperMapWindowOpen != value)
                {
                    _waperMapWindowOpen = value;
                    OnPropertyChanged("WaperMapWindowOpen");
                }
            }
        }

        /// <summary>
        /// Readonly, so it can only be assigned in an initializer or a constructor of this class.
        /// </summary>
        private readonly ThreadStatsLogger threadStatsLogger;
        private IDialogService _dialogService;
        /// <summary>
        /// Readonly: the object factory is fixed for the window's lifetime once construction sets
        /// it.
        /// </summary>
        private readonly CondorSigmaObjectFactory4MEFWithDeserializationSupport _objectFactory;

        private IDataRepository _repository;
        private readonly WELRORA.SharedClasses.IAutomationModelServices _automationModelServices;
        private bool _isTopToBottomLanguage;
        /// <summary>
        /// true if a toptobottom language is selected, else false
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public bool IsTopToBottomLanguage
        {
            get { return _isTopToBottomLanguage; }
            private set
            {
                if (_isTopToBottomLanguage != value)
                {
                    _isTopToBottomLanguage = value;
                    OnPropertyChanged("IsTopToBottomLanguage");
                    // The combined flag is recomputed both here and in SideBarText's setter, so it
                    // stays correct whichever input changes first. The && skips the text check
                    // entirely when the language is not top-to-bottom.
                    IsTopToBottomLanguageAndText = IsTopToBottomLanguage && CultureInfoHelper.IsTopToBottomText(SideBarText);
                }
            }
        }

        private bool _isTopToBottomLanguageAndText;
        /// <summary>
        /// true if a toptobottom language is selected and the sidebar text requires toptobottom, else false
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public bool IsTopToBottomLanguageAndText
        {
            get { return _isTopToBottomLanguageAndText; }
            private set
            {
                if (_isTopToBottomLanguageAndText != value)
                {
                    _isTopToBottomLanguageAndText = value;
                    OnPropertyChanged("IsTopToBottomLanguageAndText");
                }
            }
        }

        private string _sideBarText;
        /// <summary>
        /// sidebartext
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public string SideBarText
        {
            get { return _sideBarText; }
            private set
            {
                // Strings are compared by value here, so assigning equal text held in a different
                // instance raises no notification and no recomputation.
                if (_sideBarText != value)
                {
                    _sideBarText = value;
                    OnPropertyChanged("SideBarText");
                    // Mirrors the recomputation in IsTopToBottomLanguage. A new sidebar text can
                    // flip the combined flag even while the language stays the same.
                    IsTopToBottomLanguageAndText = IsTopToBottomLanguage && CultureInfoHelper.IsTopToBottomText(SideBarText);
                }
            }
        }

        /// <summary>
        /// FirmwareDir builds its path from this object's ResourceDir. It must be set before
        /// FirmwareDir is first read.
        /// </summary>
        private MachineParameters _machineParameters;
        [WELRORA.Wpf.MVVM.Binding]
        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            private set
            {
                if (_machineParameters != value)
                {
                    _machineParameters = value;
                    OnPropertyChanged("MachineParameters");
                }
            }
        }

        /// <summary>
        /// Lookup from a string key to ErrorOverrides. The errorOverridesReadAttemptedOnce flag
        /// further down is stored next to it.
        /// </summary>
        private IDictionary<string, ErrorOverrides> lookupTableErrorOverrides;

        private WELRORA.SigmaInterfaces.ISystemStateManager systemStateManager;
        private bool softwareAuthorizationShouldBeReloadedBecauseOfCultureChange;

        private ITester _tester;
        [WELRORA.Wpf.MVVM.Binding]
        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                // Only "Tester" is announced here. TesterName and TesterSerialNumber read _tester
                // but get no notification of their own from this setter.
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged("Tester");
                }
            }
        }

        /// <summary>
        /// Number of times Unloaded event has been called
        /// </summary>
        int nrOfTimesInUnloaded = 0;

        private bool _displayMenu;
        [WELRORA.Wpf.MVVM.Binding]
        public bool DisplayMenu
        {
            get { return _displayMenu; }
            private set
            {
                if (_displayMenu != value)
                {
                    _displayMenu = value;
                    OnPropertyChanged("DisplayMenu");
                }
            }
        }

        private bool _showErrorInfoIcon;
        [WELRORA.Wpf.MVVM.Binding]
        public bool ShowErrorInfoIcon
        {
            get { return _showErrorInfoIcon; }
            private set
            {
                if (_showErrorInfoIcon != value)
                {
                    _showErrorInfoIcon = value;
                    OnPropertyChanged("ShowErrorInfoIcon");
                }
            }
        }

        private string _textualState;
        [WELRORA.Wpf.MVVM.Binding]
        public string TextualState
        {
            get { return _textualState; }
            private set
            {
                if (_textualState != value)
                {
                    _textualState = value;
                    OnPropertyChanged("TextualState");
                }
            }
        }

        private TextualStateType _textualStateType;
        [WELRORA.Wpf.MVVM.Binding]
        public TextualStateType TextualStateType
        {
            get { return _textualStateType; }
            private set
            {
                if (_textualStateType != value)
                {
                    _textualStateType = value;
                    OnPropertyChanged("TextualStateType");
                }
            }
        }

        private PluggableDeviceFactory.PluggableDeviceFactory pluggableDeviceFactory;
        private List<ITweezer> tweezers;
        private List<ICameraApi> cameras;
        /// <summary>
        /// Static, so the one brush is shared by every MainWindow instance and stays null until
        /// something assigns it.
        /// </summary>
        public static SolidColorBrush WELRORA_Red_Color;

        private int _nrOfErrors;
        /// <summary>
        /// Public field that backs NrOfErrorsLastViewed. Writing it directly skips that setter, so
        /// NrOfNewErrors is not recomputed and no notification is raised.
        /// </summary>
        public int _nrOfErrorsLastViewed;
        private int _nrOfNewErrors;
        private int _nrOfResolvableErrors;

        [WELRORA.Wpf.MVVM.Binding]
        public int NrOfErrors
        {
            get { return _nrOfErrors; }
            private set
            {
                if (_nrOfErrors != value)
                {
                    _nrOfErrors = value;
                    OnPropertyChanged("NrOfErrors");

                    // Clamps the viewed count down to the new total so that the new-error count
                    // cannot go negative when errors are removed. Example: 10 errors with 8 viewed
                    // gives 2 new. If errors drop to 5, viewed becomes 5. That setter sets new to
                    // 0, and the line below computes 0 again, so there is no second event.
                    if (NrOfErrorsLastViewed > _nrOfErrors)
                    {
                        NrOfErrorsLastViewed = _nrOfErrors;
                    }
                    NrOfNewErrors = _nrOfErrors - NrOfErrorsLastViewed;
                }
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public int NrOfErrorsLastViewed
        {
            get { return _nrOfErrorsLastViewed; }
            private set
            {
                if (_nrOfErrorsLastViewed != value)
                {
                    _nrOfErrorsLastViewed = value;
                    OnPropertyChanged("NrOfErrorsLastViewed");
                    // Unlike NrOfErrors, this setter has no clamp, so callers keep the value at or
                    // below NrOfErrors. For example, 3 errors with 5 viewed would give -2 new
                    // errors.
                    NrOfNewErrors = _nrOfErrors - _nrOfErrorsLastViewed;
                }
            }
        }

        /// <summary>
        /// A derived count, recomputed as NrOfErrors minus NrOfErrorsLastViewed by the two setters
        /// above.
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public int NrOfNewErrors
        {
            get { return _nrOfNewErrors; }
            private set
            {
                if (_nrOfNewErrors != value)
                {
                    _nrOfNewErrors = value;
                    OnPropertyChanged("NrOfNewErrors");
                    // The info icon depends on both the new-error count and whether the user is a
                    // WELRORA user, so it is re-evaluated on every change of the count.
                    ShowErrorInfoIcon = EvaluateShowErrorInfoIcon(_nrOfNewErrors, _isWELRORAUser);
                }
            }
        }

        /// <summary>
        /// A plain counter. Nothing in these properties ties it to the number of items in
        /// ResolvableErrors, so the two only agree if callers keep them in step.
        /// </summary>
        [WELRORA.Wpf.MVVM.Binding]
        public int NrOfResolvableErrors
        {
            get { return _nrOfResolvableErrors; }
            private set
            {
                if (_nrOfResolvableErrors != value)
                {
                    _nrOfResolvableErrors = value;
                    OnPropertyChanged("NrOfResolvableErrors");
                }
            }
        }

        private bool errorOverridesReadAttemptedOnce;

        private int _nrOfErrorsInSubscribedEventsMonitor;
        private int _nrOfErrorsInWarningsEventsMonitor;

        private const string ControlName = "UCMainWindow";
        /// <summary>
        /// A System.Threading.Timer runs its callback on a thread-pool thread. Anything its
        /// callback does to WPF-bound state or controls must go through the window's Dispatcher.
        /// </summary>
        private System.Threading.Timer textualStateTimer;

        private Window windowSystemMessages;

        private WELRORA.SPCDatabase.MACR_Automations automationRecipeToBeStartedByRemoteHost;

        private int indexPreviousSubTabAutomation;

        private string _firmwareDir;
        [WELRORA.Wpf.MVVM.Binding]
        private string FirmwareDir
        {
            // The path is built lazily on first read and then cached, so later changes to
            // MachineParameters do not refresh it. Example: a ResourceDir of "Res" gives
            // "Res\Firmware". Reading it while MachineParameters is still null throws a
            // NullReferenceException.
            get
            {
                if (_firmwareDir == null)
                {
                    _firmwareDir = System.IO.Path.Combine(MachineParameters.ResourceDir, "Firmware");
                }

                return _firmwareDir;
            }
        }

        #region User rights
        private bool _isDeveloper = false;

        /// <summary>
        /// Read by the NrOfNewErrors setter when it recomputes ShowErrorInfoIcon. Changing this
        /// field alone does not re-evaluate the icon.
        /// </summary>
        private bool _isWELRORAUser;
        private bool _isEngineer = false;
        private bool _isSupervisor = false;
        private bool _isOperator = false;

        [WELRORA.Wpf.MVVM.Binding]
        public bool WhileRunningAutomationUpdateGraphs
        {
            // The getter reads the application settings on every access, so the property holds no
            // cached copy.
            get { return Properties.Settings.Default.WhileRunningAutomationUpdateGraphs; }
            set
            {
                if (Properties.Settings.Default.WhileRunningAutomationUpdateGraphs != value)
                {
                    // The value is written, traced, saved straight away, and only then announced.
                    // Because the setting is writable, it is user-scoped and survives a restart of
                    // the program.
                    Properties.Settings.Default.WhileRunningAutomationUpdateGraphs = value;
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", "WhileRunningAutomationUpdateGraphs", Properties.Settings.Default.WhileRunningAutomationUpdateGraphs));
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("WhileRunningAutomationUpdateGraphs");
                }
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public bool WhileRunningAutomationMonitorFiducialRecognition
        {
            get { return Properties.Settings.Default.WhileRunningAutomationMonitorFiducialRecognition; }
            set
            {
                // Same write, trace, save, notify order as WhileRunningAutomationUpdateGraphs,
                // persisted in the same settings store.
                if (Properties.Settings.Default.WhileRunningAutomationMonitorFiducialRecognition != value)
                {
                    Properties.Settings.Default.WhileRunningAutomationMonitorFiducialRecognition = value;
                    System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", "WhileRunningAutomationMonitorFiducialRecognition", Properties.Settings.Default.WhileRunningAutomationMonitorFiducialRecognition));
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("WhileRunningAutomationMonitorFiducialRecognition");
                }
            }
        }

        private WELRORA.SigmaInterfaces.IUser _user;
        [WELRORA.Wpf.MVVM.Binding]
        public WELRORA.SigmaInterfaces.IUser User
        {
            get { return _user; }
            private set
            {
                // Only "User" is notified here. UserName is derived from User but gets no
                // notification when the user changes.
                if (_user != value)
                {
                    _user = value;
                    OnPropertyChanged("User");
                }
            }
        }

        public string SoftwareVersion
        {
            get
            {
                // Read afresh from the entry assembly on every access. Version.ToString() prints
                // every component the version defines, such as four parts for a full assembly
                // version.
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public string UserName
        {
            get
            {
                // Concatenating a null name gives an empty string, so with no user logged in this
                // reads "Sigma user ''" instead of throwing.
                return "Sigma user '" + User?.Name + "'";
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public string TesterName
        {
            get
            {
                // The null-conditional operator returns null while no tester is set, and the same
                // holds for TesterSerialNumber below.
                return _tester?.Name;
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public string TesterSerialNumber
        {
            get
            {
                return _tester?.SerialNumber;
            }
        }

        [WELRORA.Wpf.MVVM.Binding]
        public string CustomerName
        {
            get
            {
                // Returns the same literal on every read, whatever the user or machine state.
                return "xxx";
            }
        }
        #endregion

        /// <summary>
        /// A flag about the automation run window. It has no notification and is paired with
        /// runautomationwindow below.
        /// </summary>
        bool runwindowclosed = false;

        Window runautomationwindow;

        /// <summary>
        /// A public field, so code outside the class can replace the query service without any
        /// notification.
        /// </summary>
        public WELRORA.QueryModel.Service.ISpcQueryModelService _spcQueryModelService;
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

using WELRORA.CameraUtils.Views;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Services;
using AutomationModel.Views;

namespace AutomationModel.ViewModels
{
    public class ViewModelAutomationEditor : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Empty type used only as the lock object. It carries no state.
        /// </summary>
        internal class LockClass { }

        #region Variables

        #region backup variables
        /// <summary>
        /// Created by SetTokenSource and shared by every operation started from this editor.
        /// </summary>
        CancellationTokenSource vmtokensource;

        private bool _performingSaveAutomation; // make executing save asynchronous for UI
        /// <summary>
        /// Set by NoTaskSaveAutomationIfNeeded and read only by the save dialog decision.
        /// </summary>
        private bool automationWindowClosing;

        // when in live image mode moving from one stage to another while live image is on need to adjust the offset without actually moving the stages
        private Position _offsetPositionForMicroscope = null;

        // remember the last tester position when moving to position with double mouse click
        private Position _lastTesterPosition;

        /// <summary>
        /// Guards only the snapshot taken while saving, not other access to Automation.
        /// </summary>
        private readonly object syncObjectAutomationAccess = new LockClass(); // provide data consistency for trees

        private const double _workAreaZoomFactorForScrollPreviewMouseWheel = 0.002;

        // trigger automation save in a timely equidistant manner 
        System.Timers.Timer _automationSaveTimer = new System.Timers.Timer();

        #endregion backup variables

        #region view model entities
        /// <summary>
        /// Automation containing all entries
        /// </summary>
        private AutomationModel.Entries.IndexedAutomation _indexedAutomation;
        /// <summary>
        /// Indexed automation containing all entries
        /// </summary>
        public AutomationModel.Entries.IndexedAutomation IndexedAutomation
        {
            get { return _indexedAutomation; }
            set
            {
                _indexedAutomation = value;
                OnPropertyChanged("IndexedAutomation");
            }
        }
        /// <summary>
        /// Automation
        /// </summary>
        public AutomationModel.Entries.Automation Automation { get; set; }

        /// <summary>
        /// Automation status information
        /// </summary>
        private string _automationMessage;

        /// <summary>
        /// Automation status information, String
        /// </summary>
        public string AutomationMessage
        {
            get
            {
                return _automationMessage;
            }
            set
            {
                if (_automationMessage != value)
                {
                    _automationMessage = value;
                    OnPropertyChanged("AutomationMessage");
                }
            }
        }

        /// <summary>
        /// Graphical representation of work area etc.
        /// </summary>
        public ViewModelGraphicalOverlay GraphicalOverlay { get; set; }

        /// <summary>
        /// True if multiselect on SHIFT
        /// </summary>
        private bool _multiSelect;
        /// <summary>
        /// True if multiselect on SHIFT
        /// </summary>
        public bool MultiSelect
        {
            get { return _multiSelect; }
            set
            {
                if (_multiSelect != value)
                {
                    // Switching multi-select on while one entry is selected first adds that entry
                    // to SelectedItems, so it is kept when more entries are added.
                    if (value && SelectedItems.Count == 0 && SelectedItem != null)
                    {
                        SelectedItem.IsMultiSelection = true;
                        SelectedItems.Add(SelectedItem);
                    }

                    _multiSelect = value;
                    OnPropertyChanged("MultiSelect");
                }
            }
        }

        /// <summary>
        /// Displays tester specific camera settings as provided if shown
        /// </summary>
        private bool _showCameraSettings;
        /// <summary>
        /// Displays camera settings as provided if shown
        /// </summary>
        public bool ShowCameraSettings
        {
            get { return _showCameraSettings; }
            set
            {
                _showCameraSettings = value;
                OnPropertyChanged("ShowCameraSettings");
            }
        }

        private double _xminWorkArea;
        private double _yminWorkArea;
        /// <summary>
        /// x-coordinate of minimum of work area
        /// </summary>
        public double XMinWorkArea
        {
            get { return _xminWorkArea; }
            set
            {
                if (_xminWorkArea != value)
                {
                    _xminWorkArea = value;
                    OnPropertyChanged("XMinWorkArea");
                }
            }
        }
        /// <summary>
        /// y-coordinate of minimum of work area
        /// </summary>
        public double yMinWorkArea
        {
            get { return _yminWorkArea; }
            set
            {
                if (_yminWorkArea != value)
                {
                    _yminWorkArea = value;
                    OnPropertyChanged("yMinWorkArea");
                }
            }
        }

        private double _xmaxWorkArea = 0.375;
        private double _ymaxWorkArea = 0.175;

        /// <summary>
        /// x-coordinate of maximum of work area
        /// </summary>
        public double XMaxWorkArea
        {
            get { return _xmaxWorkArea; }
            set
            {
                if (_xmaxWorkArea != value)
                {
                    _xmaxWorkArea = value;
                    OnPropertyChanged("XMaxWorkArea");
                }
            }
        }
        /// <summary>
        /// y-coordinate of maximum of work area
        /// </summary>
        public double YMaxWorkArea
        {
            get { return _ymaxWorkArea; }
            set
            {
                if (_ymaxWorkArea != value)
                {
                    _ymaxWorkArea = value;
                    OnPropertyChanged("YMaxWorkArea");
                }
            }
        }

        /// <summary>
        /// True if multiselect via SHIFT
        /// </summary>
        private bool _shiftSelect;
        /// <summary>
        /// True if multiselect via SHIFT
        /// </summary>
        public bool ShiftSelect
        {
            get { return _shiftSelect; }
            set
            {
                if (_shiftSelect != value)
                {
                    _shiftSelect = value;

                    // set first entry at this index as marker start
                    if (_shiftSelect && SelectedItem != null)
                    {
                        MarkerStart = SelectedItem;
                    }

                    OnPropertyChanged("ShiftSelect");
                }
            }
        }

        private AutomationModel.Entries.IndexedAutomationEntry _markerStart;
        /// <summary>
        /// Marker for start of SHIFT selection
        /// </summary>
        public AutomationModel.Entries.IndexedAutomationEntry MarkerStart
        {
            get { return _markerStart; }
            set
            {
                if (value == null && _markerStart != null)
                {
                    _markerStart = null;
                    OnPropertyChanged("MarkerStart");
                    return;
                }

                // Only a change of Index replaces the marker. Assigning another object with the
                // same Index keeps the old instance.
                if ((value == null ? null : value.Index) != (_markerStart == null ? null : _markerStart.Index))
                {
                    _markerStart = value;
                    OnPropertyChanged("MarkerStart");
                }
            }
        }

        private AutomationModel.Entries.IndexedAutomationEntry _markerEnd;
        /// <summary>
        /// Marker for end of SHIFT selection
        /// </summary>
        public AutomationModel.Entries.IndexedAutomationEntry MarkerEnd
        {
            get { return _markerEnd; }
            set
            {
                if (value == null && _markerEnd != null)
                {
                    _markerEnd = null;
                    OnPropertyChanged("MarkerEnd");
                    return;
                }

                // As with MarkerStart, only a change of Index replaces the stored entry.
                if ((value == null ? null : value.Index) != (_markerEnd == null ? null : _markerEnd.Index))
                {
                    _markerEnd = value;
                    OnPropertyChanged("MarkerEnd");
                }
            }
        }

        private AutomationModel.Entries.IndexedAutomationEntry _selectedItem;
        /// <summary>
        /// Entry in context
        /// </summary>
        public AutomationModel.Entries.IndexedAutomationEntry SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // The null case clears the old entry's flags and, in multi-select, removes it from
            // SelectedItems. A non-null value that has a different Index replaces the selection. A
            // value that has the same Index changes nothing and raises no notification.
            set
            {
                if (value == null && _selectedItem != null)
                {
                    if (MultiSelect)
                    {
                        SelectedItems.Remove(_selectedItem);
                    }

                    SetSelectedItem(false);
                    _selectedItem = value;

                    OnPropertyChanged("SelectedItem");

                    return;
                }

                // Entries are compared by Index, not by reference. A different object with the
                // same Index counts as already selected. Null on both sides also counts as equal,
                // so a non-null value is guaranteed below.
                if ((value == null ? null : value.Index) != (_selectedItem == null ? null : _selectedItem.Index))
                {
                    if (SelectedItem != null)
                    {
                        // In multi-select the previous entry keeps its multi-selection flag, so it
                        // stays highlighted in the group.
                        if (!MultiSelect)
                        {
                            SelectedItem.IsMultiSelection = false;
                        }
                        SelectedItem.IsSelected = false;
                    }

                    value.IsMultiSelection = this.MultiSelect;
                    value.IsSelected = true;

                    _selectedItem = value;

                    if (MultiSelect)
                    {
                        // keep already selected items 
                        if (!this.SelectedItems.Contains(_selectedItem))
                        {
                            SelectedItems.Add(_selectedItem);
                        }
                    }
                    else
                    {
                        // remove all multiselect states
                        if (SelectedItems.Count > 0)
                        {
                            foreach (var i in SelectedItems)
                            {
                                i.IsMultiSelection = false;
                            }
                            SelectedItems.Clear();
                        }
                    }

                    // On the first SHIFT click the anchor is set. Later clicks set MarkerEnd and
                    // rebuild SelectedItems from the anchor. The anchor stays put, so every SHIFT
                    // click selects a range from the same start.
                    if (ShiftSelect)
                    {
                        if (MarkerStart == null)
                        {
                            /// set marker start to selected entry on first call
                            MarkerStart = SelectedItem;
                        }
                        else if (MarkerStart != null)
                        {
                            /// set marker end to selected entry on second call and
                            /// calculate range between start and end marker to set multi select items
                            MarkerEnd = SelectedItem;
                            SelectFromMarkerStartToMarkerEnd();
                        }
                    }

                    OnPropertyChanged("SelectedItem");
                    return;
                }

                // Selecting the same entry again while SHIFT is active moves the anchor to it.
                if (ShiftSelect)
                {
                    MarkerStart = SelectedItem;
                }
            }
        }

        /// <summary>
        /// Currently active camera
        /// </summary>
        private ICameraApi _currentCameraApi;
        /// <summary>
        /// Currently active camera
        /// </summary>
        public ICameraApi CurrentCameraApi
        {
            get { return _currentCameraApi; }
            set
            {
                if (_currentCameraApi != value)
                {
                    _currentCameraApi = value;

                    // overlay is refreshed together with current camera and live image state
                    GraphicalOverlay.Camera = _currentCameraApi;
                    OnPropertyChanged("CurrentCameraApi");
                }
            }
        }

        /// <summary>
        /// Live camera image on or off
        /// </summary>
        private static bool _liveImage;
        /// <summary>
        /// Live camera image on or off
        /// </summary>
        public bool LiveImage
        {
            get { return _liveImage; }
            set
            {
                if (_liveImage != value)
                {
                    _liveImage = value;

                    // overlay is refreshed together with current camera and live image state
                    if (GraphicalOverlay != null)
                        GraphicalOverlay.LiveImage = _liveImage;
                    OnPropertyChanged("LiveImage");
                }
            }
        }

        private bool _undoEnabled;

        public bool UndoEnabled
        {
            get { return _undoEnabled; }
            set
            {
                _undoEnabled = value;
                OnPropertyChanged("UndoEnabled");
            }
        }

        private bool _redoEnabled;

        public bool RedoEnabled
        {
            get { return _redoEnabled; }
            set
            {
                _redoEnabled = value;
                OnPropertyChanged("RedoEnabled");
            }
        }

        /// <summary>
        /// Returns whether the editor view shall be shown
        /// </summary>
        public Visibility ShowIfAutomationEntriesAvailable
        {
            // Computed on every read. AddItem and Delete raise its notification because it has no
            // setter.
            get { return (Automation != null && Automation.AutomationEntries != null && Automation.AutomationEntries.Count > 0) ? Visibility.Visible : Visibility.Collapsed; }
        }

        private ObservableCollection<AutomationModel.Entries.IndexedAutomationEntry> _selectedItems = new ObservableCollection<AutomationModel.Entries.IndexedAutomationEntry>();
        /// <summary>
        /// Contains selected items for multi-select
        /// </summary>
        public ObservableCollection<AutomationModel.Entries.IndexedAutomationEntry> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                // Null empties the existing collection in place and raises no notification, so
                // bindings keep the same instance. Only a non-null value replaces the collection.
                if (value == null)
                {
                    _selectedItems.Clear();
                    return;
                }

                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Tester for this automation
        /// </summary>
        public WELRORA.CondorSigma.ITester Tester { get; set; }

        /// <summary>
        /// Run settings to use
        /// </summary>
        public RunSettings RunSettings {get;set;}

        /// <summary>
        /// runtime storage required for automation editor
        /// </summary>
        public RunStorage RunAutomationStorage { get; set; }

        /// <summary>
        /// Easy Automation settings
        /// </summary>
        public EasyAutomation EasyAutomation { get; set; }

        private string _gridLeftSideWidth = "2*";
        /// <summary>
        /// Left side grid column width
        /// </summary>
        public string GridLeftSideWidth
        {
            get { return _gridLeftSideWidth; }
            set
            {

                if (_gridLeftSideWidth != value)
                {
                    _gridLeftSideWidth = value;
                    OnPropertyChanged("GridLeftSideWidth");
                }
            }
        }

        private string _gridRightSideWidth = "3*";

        /// <summary>
        /// Right side grid column width
        /// </summary>
        public string GridRightSideWidth
        {
            get { return _gridRightSideWidth; }
            set
            {

                if (_gridRightSideWidth != value)
                {
                    _gridRightSideWidth = value;
                    OnPropertyChanged("GridRightSideWidth");
                }
            }
        }

        private ObservableCollection<UIElement> _panelCameraControls;

        public ObservableCollection<UIElement> PanelCameraControls
        {
            get { return _panelCameraControls; }
            set
            {
                if (_panelCameraControls != value)
                {
                    _panelCameraControls = value;
                    OnPropertyChanged("PanelCameraControls");
                }
            }
        }

        #region Command Bindings
        public ICommand ButtonCloseClickCommand { get; private set; }
        public ICommand CloseShapeModelManagementCommand { get; private set; }
        public ICommand LeftSideButtonClickCommand { get; private set; }
        public ICommand RightSideButtonClickCommand { get; private set; }
        public ICommand RightMouseButtonSelectsRowCommand { get; private set; }
        #endregion  Command Bindings

        #endregion view model entities

        #endregion Variables


        #region Constructor/disposal
        /// <summary>
        /// Constructor of editor view model
        /// </summary>
        /// <param name="automation">automation to edit</param>
        public ViewModelAutomationEditor(AutomationModel.Entries.Automation automation, IUserRightsEvaluator userRightsEvaluator)
        {
            // The automation must not be null: it is dereferenced for the log before
            // LoadAutomation, which would otherwise ignore null.
            Utils45.LogFunctionCall("'" + automation.AutomationName + "'", this.GetType(), ".ctor");

            InitCommands();

            // LoadAutomation sets Tester, RunSettings and the storage, so everything below depends
            // on it running first.
            LoadAutomation(automation);
            SetAutoSaveTimer(automation);

            if (Tester != null) // null for tests
            {
                Tester.StagePositionChanged += Tester_StagePositionChanged;

                var ui = Tester.GetCameraControlsForAutomationEditor();
                if (ui != null && ui.Count > 0)
                {
                    PanelCameraControls = new ObservableCollection<UIElement>();
                    foreach (var c in ui)
                    {
                        // Each control must be a UIElement, otherwise the cast throws. When the
                        // tester returns none, PanelCameraControls stays null.
                        PanelCameraControls.Add((UIElement)c);
                    }
                }

                // Runs before either branch below changes the tester's settings.
                TesterServices.RemememberUseTableMapping (Tester);
                
                // On the first load the tester's defaults are written into the automation. After
                // that, the automation's stored flags are pushed to the tester.
                if (!automation.TesterSpecificDefaultsSet)
                {
                    TesterServices.SetDefaultTesterSpecificAutomationSettings(Tester, automation);
                }
                else
                {
                    TesterServices.SetTesterSpecificAutomationSettings(Tester, automation.UseTableMapping, automation.UseConcentricityCorrection);
                }
            }

            ViewModelAutomationCommands.Instance.SetEditor(this);

            // Init command for user rights verification
            if (userRightsEvaluator != null)
            {
                // Without an evaluator, the singleton keeps whatever value it had before.
                ViewModelAutomationCommands.Instance.IsWELRORAUser = userRightsEvaluator.IsWELRORAUser;
            }
            this.CloseShapeModelManagementCommand = new DelegateCommand(CloseShapeModelManagement(), string.Format("{0}.{1}", this, "CloseShapeModelManagementCommand"));
            // The overlay is created last. _currentCameraApi is still null at this point, because
            // the CurrentCameraApi setter itself needs the overlay.
            GraphicalOverlay = new ViewModelGraphicalOverlay(Tester, _currentCameraApi, IndexedAutomation) { LiveImage = _liveImage };
        }

        // trigger automation save in a timely equidistant manner 
        private void SetAutoSaveTimer(Automation automation)
        {
            // Stopping first lets a second call, from AdjustAdvancedAutomationSettingsForTester,
            // apply a new interval. When auto save is off, the timer stays stopped.
            if (_automationSaveTimer.Enabled)
            {
                _automationSaveTimer.Stop();
            }

            if (automation.AutoSaveAutomation)
            {
                _automationSaveTimer.AutoReset = true;
                // The interval is given in seconds and converted to milliseconds, e.g. 300 becomes
                // 300000 ms. System.Timers.Timer rejects an interval of zero or less with an
                // ArgumentException.
                _automationSaveTimer.Interval = 1000 * automation.AutomationSaveInterval; // ms
                // Removing the handler before adding it keeps repeated calls from attaching it
                // twice.
                _automationSaveTimer.Elapsed -= AutomationSaveTimer_Elapsed;
                _automationSaveTimer.Elapsed += AutomationSaveTimer_Elapsed;
                _automationSaveTimer.Start();
            }
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread. The save uses Keyboard, Mouse and message boxes,
        /// so it is marshalled onto the dispatcher. With dialog false it saves without asking.
        /// </summary>
        private void AutomationSaveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TaskServices.PerformInvokeDispatcherAction(() => NoTaskPerformingSaveAutomation(false), "ViewModelAutomationEditor.AutomationSaveTimer_Elapsed");
        }

        /// <summary>
        /// Event handling for position changes of the tester
        /// </summary>
        private void Tester_StagePositionChanged(object sender, StagePositionChangedEventArgs e)
        {
            try
            {
                // The load/unload position always gets full axis control. Every other position
                // follows RunSettings.EditMode.
                if (e.StagePosition == StagePosition.Load )
                {
                    // always enable full joystick control in load/unload position
                    SetFullJoystickControl();
                }
                else
                {
                    // enable edit mode dependent joystick control
                    SetEditModeDependentJoystickControl();
                }

                // The camera depends on the stage position, so the preview is rebuilt after every
                // move. The reload is marshalled onto the dispatcher because it creates WPF
                // controls.
                if (this.GraphicalOverlay.LiveImage)
                {
                    TaskServices.PerformInvokeDispatcherAction(() => LoadCameraControl(LiveImage), "ViewModelAutomationEditor.Tester_StagePositionChanged");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here and never reach the tester that raised the event.
                ex.HandleException();
            }
        }
        #endregion Constructor/disposal

        #region Command Bindings
        /// <summary>
        /// Init commands
        /// </summary>
        private void InitCommands()
        {
            var viewmodelcontext = "ViewModelAutomationEditor";
            LeftSideButtonClickCommand = new RelayCommand(LeftSideButtonClick, viewmodelcontext + ".LeftSideButtonClick");
            RightSideButtonClickCommand = new RelayCommand(RightSideButtonClick, viewmodelcontext + ".RightSideButtonClick");
            ButtonCloseClickCommand = new RelayCommand(ButtonCloseClick, viewmodelcontext + ".ButtonCloseClick");
            RightMouseButtonSelectsRowCommand = new DelegateCommand(RightMouseButtonSelectsRow(), viewmodelcontext + ".RightMouseButtonSelectsRow");
        }

        // toggle more/less space for left side of grid
        private void LeftSideButtonClick()
        {
            // Sets a fixed layout rather than toggling: the left column collapses and the right
            // column takes all the space. Repeated calls give the same result.
            GridLeftSideWidth = "0";
            GridRightSideWidth = "*";
        }

        // toggle more/less space for right side of grid
        private void RightSideButtonClick()
        {
            // Fixed layout: the right column collapses and the left column takes all the space.
            GridLeftSideWidth = "*";
            GridRightSideWidth = "0";
        }

        // right mouse button on tree view row selects row
        private Action<object> RightMouseButtonSelectsRow()
        {
            return (x) =>
            {
                var args = x as System.Windows.Input.MouseButtonEventArgs; // cannot overload parameter in interface method, just this one override seems to work
                if (args != null)
                {
                    var m = TreeViewSelection.TreeViewSelectionFromMouseButtonEventArgs(args);
                    var iae = m as IndexedAutomationEntry;
                    // Reference comparison. Right-clicking the row that is already selected leaves
                    // the setter untouched.
                    if (iae != null && SelectedItem != iae)
                    {
                        SelectedItem = iae;
                    }
                }
            };
        }

        /// <summary>
        /// Closes whichever window GenericRunSettings.ParentWindow currently holds. RunAutomation
        /// and the closing save dialog both reassign it.
        /// </summary>
        private void ButtonCloseClick()
        {
            GenericRunSettings.ParentWindow.Close();
        }

        #endregion Command Bindings

        #region Automation events

        /// <summary>
        /// Load automation
        /// </summary>
        /// <param name="automation">Automation to load</param>
        private void LoadAutomation(AutomationModel.Entries.Automation automation)
        {
            if (automation == null)
            {
                return;
            }

            // The old objects are kept so their model services can be carried over and so they can
            // be disposed only after the new automation is fully wired up.
            var oldAutomation = Automation;
            var oldIndexedAutomation = IndexedAutomation;

            // RunAutomationStorage still refers to the old automation's storage here, so this
            // unsubscribes from the old instance.
            if (Automation != null)
            {
                // unsubscribe from runtime storage PropertyChanged to close live image when live image switched to non live image
                RunAutomationStorage.PropertyChanged -= RunAutomationStorage_PropertyChanged;
            }

            Automation = automation;

            IndexedAutomationEntryContainer automationcontainer;
            Automation.AutomationTreeStructureToIndexedAutomationTreeStructure(out automationcontainer);

            // A reloaded automation without services inherits the old ones. Without services,
            // NoTaskPerformingSaveAutomation returns without saving.
            if (Automation.AutomationModelServices == null && oldAutomation != null && oldAutomation.AutomationModelServices != null)
            {
                Automation.SetAutomationModelServices(oldAutomation.AutomationModelServices);
            }

            // ensure commands can still be executed since relay command won't be able find editor due to disposed and changed automation
            ViewModelAutomationCommands.Instance.SetEditor(this);

            IndexedAutomation = automationcontainer as IndexedAutomation;

            Tester = automation.GetTester();
            RunSettings = automation.GetActiveRunSettings();
            RunAutomationStorage = automation.RunAutomationStorage;
            EasyAutomation = automation.EasyAutomation;
            if (EasyAutomation != null && EasyAutomation.IsEnabled)
            {
                // easy automation only works with live image on
                LiveImage = true;
            }

            // Must run after Automation is assigned, because it reads the automation's flags and
            // its active run settings.
            OptimizeTestJoystickButtonSetting();

            // subscribe to runtime storage PropertyChanged to close live image when live image switched to non live image
            RunAutomationStorage.PropertyChanged += RunAutomationStorage_PropertyChanged;

            // The old automation and its indexed tree are disposed last, after nothing refers to
            // them any more.
            if (oldAutomation != null)
            {
                oldAutomation.Dispose();
            }

            if (oldIndexedAutomation != null)
            {
                oldIndexedAutomation.Dispose();
            }
        }

        private void OptimizeTestJoystickButtonSetting()
        {
            // When easy automation is enabled for the container a new entry would go into, the
            // Test button no longer creates a plain test entry. It falls back to a
            // test-at-position entry.
            if (EasyAutomationEnabledForNewEntry() && Automation.TestJoystickButtonCreatesTestEntry)
            {
                Automation.TestJoystickButtonCreatesTestEntry = false;
                Automation.TestJoystickButtonCreatesTestImageProcessingEntry = false;
                Automation.TestJoystickButtonCreatesTestAtPositionEntry = true;
            }
            // Without WireDetect settings, an image-processing test cannot be the button's choice,
            // so the same fallback is used.
            if (Automation.ActiveRunSettings.WireDetect == null && Automation.TestJoystickButtonCreatesTestImageProcessingEntry)
            {
                Automation.TestJoystickButtonCreatesTestEntry = false;
                Automation.TestJoystickButtonCreatesTestImageProcessingEntry = false;
                Automation.TestJoystickButtonCreatesTestAtPositionEntry = true;
            }
        }

        private void RunAutomationStorage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ShowFiducialMonitor")
                {
                    if (!RunAutomationStorage.ShowFiducialMonitor)
                    {
                        // cleanup monitoring window
                        RunSettings.CleanupFiducialMonitorWindow();
                    }
                }

                if (e.PropertyName == "ShowTestImageProcessingMonitor")
                {
                    if (!RunAutomationStorage.ShowTestImageProcessingMonitor)
                    {
                        // cleanup monitoring window
                        RunSettings.CleanupImageProcessWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        #endregion Automation events

        #region Automation selection

        private bool EasyAutomationEnabledForNewEntry()
        {
            // The container of the selected entry's parent is used, or the root automation when
            // there is no selection. The container's EasyAutomation must not be null.
            var container = SelectedItem?.Parent?.Item as IAmContainerReference ?? Automation;
            return container.GetContainer().EasyAutomation.IsEnabled;
        }

        internal bool ShouldShowEasyAutomationEditorHelp()
        {
            // A LowerLimitEntry does not count, so an automation that holds only such entries
            // still counts as empty here.
            return Automation.AutomationEntries.Count(e => !(e is LowerLimitEntry)) == 0 && Automation.EasyAutomation.IsEnabled && Automation.SampleDefinitions.Count > 0;
        }

        /// <summary>
        /// Set currently selected element
        /// from index
        /// </summary>
        /// <param name="selected">Element selected</param>
        private void SetSelectedItem(bool selected)
        {
            _selectedItem.IsSelected = selected;
            _selectedItem.IsMultiSelection = selected;
        }

        /// <summary>
        /// Set selection state on indexed automation entry
        /// </summary>
        /// <param name="entry">entry</param>
        /// <param name="selected">selection</param>
        private void SetSelectedItem(IndexedAutomationEntry entry, bool selected)
        {
            entry.IsSelected = selected;
            entry.IsMultiSelection = selected;
        }

        /// <summary>
        /// Select all items between SelectMarkerStart and SelectMarkerEnd
        /// </summary>
        private void SelectFromMarkerStartToMarkerEnd()
        {
            if (MarkerStart == null || MarkerEnd == null)
            {
                return;
            }

            var c = new IndexedAutomationEntryItemComparer();

            string startindex;
            string endindex;

            // Only a comparer result of exactly 1 swaps the markers. This makes the walk below
            // meet the start index before the end index.
            if (c.Compare(MarkerStart, MarkerEnd) == 1)
            {
                startindex = MarkerEnd.Index;
                endindex = MarkerStart.Index;
            }
            else
            {
                startindex = MarkerStart.Index;
                endindex = MarkerEnd.Index;
            }

            SelectedItems.Clear();
            bool stillselecting;
            // The walk starts outside the range, so entries before the start index are skipped.
            RecurseAutomationContainerToSetSelect(this.IndexedAutomation, false, out stillselecting, startindex, endindex, true);
        }

        /// <summary>
        /// Recurse indexed automation entry container, do actions on items found if between start and end (inclusive)
        /// </summary>
        /// <param name="container">container to search through</param>
        /// <param name="selecting">search for teh start to be found, after start is found, all entries will be selected until end is reached</param>
        /// <param name="stillselecting">returns whether we are still in selecting state, i.e. have not yet reached end</param>
        /// <param name="start">index of start</param>
        /// <param name="end">index of end</param>
        /// <param name="select">true selects, false unselects items</param>
        private void RecurseAutomationContainerToSetSelect(IndexedAutomationEntryContainer container, bool selecting, out bool stillselecting, 
                                                           string start, string end, bool select)
        {
            // Pre-order walk: a container is handled before its children. A range that starts at a
            // container therefore takes in its children up to the end index. The state is threaded
            // through the recursion, so a range can span several nesting levels.
            stillselecting = selecting;
            if (container != null)
            {
                foreach (var i in container.ContainerItems)
                {
                    // if first selected is reached, selecting becomes true
                    if (!stillselecting && i.Index == start)
                    {
                        stillselecting = true;
                    }

                    if (stillselecting)
                    {
                        // do actions on items while selecting is true
                        i.IsMultiSelection = select;
                        SelectedItems.Add(i);

                        if (i.Index == end)
                        {
                            stillselecting = false;
                        }
                    }

                    // The recursive call receives the current state and hands back the updated one
                    // through the same variable.
                    if (i is IndexedAutomationEntryContainer)
                    {
                        // recurse
                        RecurseAutomationContainerToSetSelect(i as IndexedAutomationEntryContainer, stillselecting, out stillselecting, start, end, select);
                    }
                }
            }
        }

        #endregion Automation selection

        #region Loading/unloading

        /// <summary>
        /// Run editor startup components on editor selected
        /// </summary>
        internal void Loaded()
        {
            // The automation is started before the joystick buttons are bound.
            IndexedAutomation.StartExecute();
            SetAutomationEditorSpecificJoystickFunctionality();
        }

        /// <summary>
        /// Save automation when window is closing and ...
        /// 1. automation has changed
        /// 2. automationwindowclosing 
        /// 
        /// Note: since disposal is a result of editor window closing we are in the same tick, therefore no need to run the task asynchronously
        /// </summary>
        /// <param name="closing">editor window is closing</param>
        public void NoTaskSaveAutomationIfNeeded(bool closing)
        {
            // The closing flag decides whether the save asks first. With closing false, the
            // automation is saved without a question.
            automationWindowClosing = closing;
            NoTaskPerformingSaveAutomation(closing);
        }

        /// <summary>
        /// Deal with Joystick function changes
        /// </summary>
        private void SetAutomationEditorSpecificJoystickFunctionality()
        {
            // The explicit cast throws if the handler is of another type. A null tester or handler
            // skips registration.
            var joystickhandler = (IJoystickButtonFunctionalityHandler)Tester?.GetJoystickButtonFuctionalityHandler();

            if (joystickhandler != null)
            {
                // Clearing first keeps the commands from piling up when this is called again after
                // the run window closes.
                joystickhandler.ClearProgrammableCommands();

                joystickhandler.AddOrAdjustProgrammableCommand(JoystickButtons.Delete, new RelayCommandBusyCheck(Delete, "ViewModelAutomationEditor.Delete"));
                joystickhandler.AddOrAdjustProgrammableCommand(JoystickButtons.Test, new RelayCommandBusyCheck(PerformAddTestEntry, "ViewModelAutomationEditor.PerformAddTestEntry"));
                joystickhandler.AddOrAdjustProgrammableCommand(JoystickButtons.Move, new RelayCommandBusyCheck(PerformAddMoveEntry, "ViewModelAutomationEditor.PerformAddMoveEntry"));
                joystickhandler.AddOrAdjustProgrammableCommand(JoystickButtons.Fiducial, new RelayCommandBusyCheck(AddFiducial, "ViewModelAutomationEditor.AddFiducial"));
                joystickhandler.AddOrAdjustProgrammableCommand(JoystickButtons.Refresh, new RelayCommandBusyCheck(PerformRefresh, "ViewModelAutomationEditor.PerformRefresh"));
                // The buttons are registered but left disabled by this method.
                joystickhandler.EnableJoystickButtons(false);
            }
        }

        /// <summary>
        /// Perform add test entry
        /// </summary>
        private void PerformAddTestEntry()
        {
            TestEntry item;
            if (Automation.TestJoystickButtonCreatesTestEntry)
            {
                // Priority: a plain test entry, then test-at-position, then image processing when
                // neither flag is set. Every choice starts with definition 1.
                item = new TestEntry() ;
            }
            else if (Automation.TestJoystickButtonCreatesTestAtPositionEntry)
            {
                item = new TestAtPositionEntry();
            }
            else
            {
                item = new TestImageProcessingEntry();
            }
            item.DefinitionNr = 1;

            AddItem(item, true);
        }

        /// <summary>
        /// Perform add move entry
        /// </summary>
        private void PerformAddMoveEntry()
        {
            AddItem(new MoveEntry(), true);
        }

        /// <summary>
        /// Perform refresh of currently selected item
        /// </summary>
        private void PerformRefresh()
        {
            RefreshEntry(SelectedItem);
        }


        private void ShowAutomationMessage(string message, int delayInMilliseconds)
        {
            AutomationMessage = message;
            Trace.WriteLine(message);
            // Each call starts its own timer that sets the message to null, even if a later call
            // has replaced the text in the meantime.
            TaskServices.RunTask("AutomationMessage", async () =>
            {
                await Task.Delay(delayInMilliseconds);
                AutomationMessage = null;
            });
        }

        /// <summary>
        /// Ask for save during window closing, if changes have been made
        /// Could be done asynchronously, but was throwning exceptions due to collection updates
        /// </summary>
        /// <param name="dialog">whether to ask before saving</param>
        internal  void NoTaskPerformingSaveAutomation(bool dialog)
        {
            // Clearing keyboard focus first makes a text box that uses the default LostFocus
            // trigger push its value into the model before serialization.
            Keyboard.ClearFocus();

            if (Automation == null)
            {
                Trace.WriteLine(Utils45.GetNameOfCallingFunction("NoTaskPerformingSaveAutomation") + ": Automation is null");
                return;
            }

            // This guard sits before the try block, so a rejected re-entrant call leaves the flag
            // and the cursor untouched. Every return inside the try goes through finally, which
            // resets both.
            if (_performingSaveAutomation) return;
            _performingSaveAutomation = true;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                IAutomationModelServices automationmodelservices = null;
                byte[] automationdata = null;
                string automationname = null;

                // The lock covers only the snapshot and the serialization. The comparison and the
                // save work on the byte array outside the lock.
                lock (syncObjectAutomationAccess)
                {
                    var localautomation = Automation;

                    if (Utils.IsNullOrEmpty(localautomation?.AutomationEntries))
                    {
                        ShowAutomationMessage(
                            string.Format(Resources.AutomationMessageAutomationStorageEmpty, Automation.AutomationName),
                            2000);
                        return;
                    }

                    automationname = localautomation.AutomationName;
                    automationmodelservices = localautomation.AutomationModelServices;
                    // Without model services the method returns silently and shows no message.
                    if (automationmodelservices == null)
                    {
                        // automation has not been loaded
                        return;
                    }

                    automationdata = localautomation.GetByteArray();
                    if (Utils.IsNullOrEmpty(automationdata))
                    {
                        ShowAutomationMessage(
                            string.Format(Resources.AutomationMessage_Empty, Automation.AutomationName),
                            2000);
                        return;
                    }
                }

                // serialize for comparison, could not find a quick way to do deep copy comparison otherwise ...
                if (automationmodelservices.CheckIfStorerageIsRequired(automationdata)) // compare automations this way for slightly better performance compared to serializing
                {
                    // With dialog set, the question is asked only while the window is closing.
                    // With dialog set and the window not closing, save stays false and nothing is
                    // written.
                    if (dialog)
                    {
                        bool save = false;
                        if (automationWindowClosing)
                        {
                            // The main window becomes the parent so that the message box is owned
                            // by a window that stays open.
                            GenericRunSettings.ParentWindow = GenericRunSettings.MainWindow;
                            save = Utils.MessageBoxImpl.MessageBoxShow(GenericRunSettings.ParentWindow, Resources.ViewAutomationEditor_Save_Automation_Dialog, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
                        }

                        if (save)
                        {
                            Utils.ReportProgress("Saving '" + automationname + "' ...");
                            automationmodelservices.SaveAutomation(automationdata);
                        }
                    }
                    else
                    {
                        Utils.ReportProgress("Saving '" + automationname + "' ...");
                        automationmodelservices.SaveAutomation(automationdata);
                    }

                    ShowAutomationMessage(
                        string.Format(Resources.AutomationMessage_SaveSucessful, Automation.AutomationName), 5000);
                }
                else
                {
                    ShowAutomationMessage(
                        string.Format(Resources.AutomationMessage_SaveNotNeeded, Automation.AutomationName), 2000);
                }
            }
            catch (Exception e)
            {
                // The failure message is shown before the rethrow. The finally block still resets
                // the guard and the cursor.
                ShowAutomationMessage(
                        string.Format(Resources.AutomationMessage_SaveUnSuccessful, Automation.AutomationName), 5000);
                // we still need to notify external developers of exceptions and re-throw
                // For example we need this to make sure the AutomationModService sees the exception and throws an exception
                // back to the tester to allow it to handle this properly (Typical example of this: AUE is open and sput tries to save automation)
                throw e;
            }
            finally
            {
                _performingSaveAutomation = false;
                Mouse.OverrideCursor = null;
            }
        }
        #endregion loading/unloading

        #region Automation related methods

        /// <summary>
        /// Adjust advanced automation settings pertaining to tester specific properties and settings
        /// </summary>
        /// <param name="w">owner window</param>
        internal void AdjustAdvancedAutomationSettingsForTester(Window w)
        {
            if (Automation != null && Tester != null)
            {
                // remember current 
                var oldConcentricitycorrectionvalue = Automation.UseConcentricityCorrection;
                var oldTableMappingValue = Automation.UseTableMapping;

                var view = new ViewWindowTesterSpecificAutomationSettings() { DataContext = Automation, Owner = w };
                view.ShowDialog();

                if (Automation.UseTableMapping != oldTableMappingValue || Automation.UseConcentricityCorrection != oldConcentricitycorrectionvalue)
                {
                    // update tester if has changed with tester specific settings  
                    TesterServices.SetTesterSpecificAutomationSettings(Tester, Automation.UseTableMapping, Automation.UseConcentricityCorrection);
                }

                // The timer is reconfigured from the automation's current auto-save values every
                // time, whatever the dialog changed.
                SetAutoSaveTimer(Automation);
            }
        }

        /// <summary>
        /// Fiducial shape model management
        /// </summary>
        /// <param name="w">owner window</param>
        internal void ShapeModelModelManagement(Window w)
        {
            if (Automation != null)
            {
                // task local copy
                var localshapemodeldictionary = Automation.ActiveRunSettings.ShapeModelDictionary;

                // The singleton holds this dictionary until CloseShapeModelManagementCommand
                // clears it.
                WELRORA.HalconVersionIndependent.ShapeModelDictionarySingleton.Instance.SetDictionary(localshapemodeldictionary);

                var view = new ViewWindowShapeModelManagement() { DataContext = this, Owner = w };
                view.ShowDialog();
            }
        }

        /// <summary>
        /// Close shape model management
        /// </summary>
        /// <param name="x">Parameter, shall be window for which to close, if null focused window will be closed</param>
        private Action<object> CloseShapeModelManagement()
        {
            return (x) =>
            {
                // The dictionary is cleared even when the parameter is not a Window. In that case
                // no window is closed.
                WELRORA.HalconVersionIndependent.ShapeModelDictionarySingleton.Instance.ClearDictionary();
                var w = x as Window;
                if (w != null)
                {
                    w.Close();
                }
            };
        }

        #region live image

        /// <summary>
        /// Called when user selects live image check box
        /// </summary>
        internal void LiveImageUnchecked()
        {
            try
            {
                // Passing false only removes the preview. CurrentCameraApi is kept, which is why
                // ShowCameraSettings can still be true.
                LoadCameraControl(false);
                ShowCameraSettings = CurrentCameraApi != null;
                // Clearing the offset makes the next live image capture a fresh microscope offset.
                _offsetPositionForMicroscope = null;
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Called when user wants to adjust camera settings
        /// </summary>
        internal void ShowCameraControl()
        {
            LoadCameraControl(true);
            ShowCameraSettings = CurrentCameraApi != null;
        }

        /// <summary>
        /// Check whether a camera is assigned to the current stageposition
        /// </summary>
        /// <returns>Whether camera is assigned</returns>
        internal bool CheckCameraAvailableForCurrentStagePosition()
        {
            return CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition);
        }

        /// <summary>
        /// Check whether a camera is assigned to the stage position
        /// </summary>
        /// <param name="position">stage position</param>
        /// <returns>Whether camera is assigned</returns>
        private bool CheckCameraAvailableForStagePosition(StagePosition position)
        {
            try
            {
                // Only NoCameraAssignedException yields false. Any other exception propagates, and
                // a null camera returned without an exception still counts as available.
                Tester.CameraFromStagePosition(position);
                return true;
            }
            catch (NoCameraAssignedException e)
            {
                e.HandleExpectedException(false, false);
            }
            return false;
        }

        /// <summary>
        /// Verify camera assignment
        /// </summary>
        /// <returns>Task</returns>
        internal Task VerifyCamera()
        {
            // Acts only when the current stage position has no camera. Otherwise a completed task
            // is returned.
            if (!CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition))
            {
                Trace.WriteLine(string.Format("Current stage position ({0}) does not have a camera assigned.", Tester.CurrentStagePosition));

                try
                {
                    // A null camera at the picture position is handled the same way as a missing
                    // assignment.
                    if (Tester.CameraFromStagePosition(Tester.StagePositionForPicturesAfterMeasurement) == null)
                    {
                        throw new NoCameraAssignedException(string.Empty);
                    }

                    // The question is skipped only when an automation is running and the machine
                    // is busy. For example, running but not busy still asks.
                    if (!Tester.RunningAutomation || !Tester.MachineBusy)
                    {
                        SetTokenSource();

                        if (Utils.MessageBoxImpl.MessageBoxShow(string.Format(Resources.Change_stage_position_for_live_image,
                                                                Tester.CurrentStagePosition,
                                                                Tester.StagePositionForPicturesAfterMeasurement),
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Question,
                                                      MessageBoxResult.No)
                                == MessageBoxResult.Yes)
                        {
                            var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "VerifyCamera");
                            // Only a "Yes" returns the pending move task. Every other path returns
                            // an already completed task.
                            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, description, vmtokensource.Token, () => Tester.ToStagePosition(Tester.StagePositionForPicturesAfterMeasurement));
                        }
                        else
                        {
                            // Declining the move switches live image off, because the current
                            // position has no camera.
                            LiveImage = false;
                        }
                    }
                }
                catch (NoCameraAssignedException e)
                {
                    e.HandleException();
                    Trace.WriteLine(string.Format("Stage position for pictures ({0}) does not have a camera assigned.", Tester.StagePositionForPicturesAfterMeasurement));
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// (Re)Load camera control, turn live image on/off
        /// </summary>
        /// <param name="liveImageChecked">live image State</param>
        private void LoadCameraControl(bool liveImageChecked)
        {
            try
            {
                // The preview is dropped on every call, so each call either rebuilds it or leaves
                // it removed.
                if (GraphicalOverlay.CameraPreview != null)
                {
                    GraphicalOverlay.CameraPreview = null;
                }

                if (!liveImageChecked) return;
                
                if (CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition))
                {
                    // The microscope offset is captured only on the first live load and kept
                    // across stage changes. It is cleared when live image is switched off or no
                    // camera is found. Only x, y and z are copied.
                    if (_offsetPositionForMicroscope == null)
                    {
                        var position = Tester.GetPosition(false, true);
                        _offsetPositionForMicroscope = new WELRORA.CondorSigma.Position { x = position.x, y = position.y, z = position.z };
                    }
                    CurrentCameraApi = Tester.CameraFromStagePosition(Tester.CurrentStagePosition);
                }
                else
                {
                    CurrentCameraApi = null;
                }

                // When no camera is found, live image is switched off so that the checkbox
                // matches.
                if (CurrentCameraApi == null)
                {
                    LiveImage = false;
                    _offsetPositionForMicroscope = null;
                }
                else
                {
                    var livepreview = new UserControlCameraWithOverlay();
                    livepreview.Initialise(CurrentCameraApi, Tester, true);
                    GraphicalOverlay.CameraPreview = livepreview;
                }
            }
            catch (NoCameraAssignedException e)
            {
                e.HandleExpectedException(false, false);
            }
        }
        #endregion live image

        #region joystick functionality

        /// <summary>
        /// Deal with Item selection change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void ItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            foreach (var i in IndexedAutomation.GetAutomationEntries())
            {
                i.IsSelected = false;
                i.IsMultiSelection = false;
            }
            SelectedItem = e.NewSelection.FirstOrDefault();

            // Handle mulitselect
            MultiSelect = true;
            for (var i = 1; i < e.NewSelection.Count; i++)
            {
                // can't navigate collection like TreeViewItems since they're loaded on demant and starting point(s) may be hidden!
                SelectedItem = e.NewSelection[i];
            }
            MultiSelect = false;
        }

        #region joystick control

        /// <summary>
        /// set the joystick controll enabled/disabled based on the edit mode
        /// </summary>
        private void SetEditModeDependentJoystickControl()
        {
            // Edit modes not listed here leave the axis state unchanged.
            if (RunSettings.EditMode == JoystickEditMode.TesterMaintenance)
            {
                SetFullJoystickControl();
            }
            else
                if (RunSettings.EditMode == JoystickEditMode.AutomationEditor)
                {
                    SetAutomationEditorJoystickControl();
                }
                else
                    if (RunSettings.EditMode == JoystickEditMode.FiducialEditor)
                    {
                        SetFullJoystickControl(); // temporarily
                    }
                    else
                        if (RunSettings.EditMode == JoystickEditMode.WireRecognition)
                        {
                            SetWireRecognitionJoystickControl();
                        }
        }

        /// <summary>
        /// Use joystick for full control
        /// </summary>
        private void SetFullJoystickControl()
        {
            Tester.EnableAxis(LinearAxis.X, true);
            Tester.EnableAxis(LinearAxis.Y, true);
            Tester.EnableAxis(LinearAxis.Z, true);
            Tester.EnableAxis(LinearAxis.P, true);
        }

        /// <summary>
        /// Use joystick for full control
        /// </summary>
        private void SetAutomationEditorJoystickControl()
        {
            Tester.EnableAxis(LinearAxis.X, true);
            Tester.EnableAxis(LinearAxis.Y, true);
            Tester.EnableAxis(LinearAxis.Z, true);
            Tester.EnableAxis(LinearAxis.P, true);
        }

        /// <summary>
        /// Use joystick for wire recognition control
        /// </summary>
        private void SetWireRecognitionJoystickControl()
        {
            Tester.EnableAxis(LinearAxis.X, true);
            Tester.EnableAxis(LinearAxis.Y, true);
            Tester.EnableAxis(LinearAxis.Z, true);
            // The P axis is the only one disabled for wire recognition.
            Tester.EnableAxis(LinearAxis.P, false);
        }

        /// <summary>
        /// Move stage to position picked by mouse double click
        /// </summary>
        /// <param name="positionWithEnabledAxes">position to move to</param>
        /// <param name="visualPos">mouse position in image displayed</param>
        public async void GotoPositionWithMouseDoubleClick(PositionWithEnabledAxes positionWithEnabledAxes, Point visualPos)
        {
            try
            {
                // The move check runs before the task starts. If it throws, no move happens and
                // the handler below deals with it.
                Tester.CheckIfAllMovesAreAllowed();

                await TaskServices.RunTask("ViewModelAutomationEditor.GotoPositionWithMouseDoubleClick", () =>
                {
                    Tester.WrapAroundJoyStick(() =>
                    {
                        Tester.GotoPositionMaxSpeed(positionWithEnabledAxes);
                        // The last position is recorded only after the move has returned.
                        _lastTesterPosition = new WELRORA.CondorSigma.Position { x = positionWithEnabledAxes.x, y = positionWithEnabledAxes.y, z = positionWithEnabledAxes.z, p = positionWithEnabledAxes.p };
                    }, true, true, false);
                });
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
        #endregion joystick control
        #endregion joystick functionality

        #region automation

        /// <summary>
        /// (Re)Set token source
        /// </summary>
        private void SetTokenSource()
        {
            // The source is created once and reused. Only Dispose cancels and clears it. Each call
            // pushes the token to RunSettings again.
            vmtokensource = vmtokensource ?? new CancellationTokenSource();
            RunSettings.CancellationToken = vmtokensource.Token;
        }

        /// <summary>
        /// Check where an entry is to be added
        /// </summary>
        /// <param name="addAfter">Insert after true, insert before false</param>
        /// <returns>Parent for the entry to be added to</returns>
        private AutomationEntryContainer GetParentForEntryToAdd(bool addAfter)
        {
            // Add to inner 
            var selectedcontainer = SelectedItem?.Item as AutomationEntryContainer;
            // The null-conditional comparison is false when nothing is selected, so only an empty
            // selected container combined with addAfter returns that container itself.
            if (selectedcontainer?.AutomationEntries.Count == 0 & addAfter)
            {
                return selectedcontainer;
            }

            // Add to enclosing when not a container
            var selectedparent = SelectedItem?.Item?.GetParent();
            // Falls back to the selected entry's parent, and with no selection to the root
            // automation.
            return selectedparent ?? Automation;
        }

        /// <summary>
        /// Refresh after add
        /// </summary>
        /// <param name="item">item to add</param>
        /// <param name="addafter">after selected item</param>
        public void AddItem(AutomationEntry item, bool addafter)
        {
            List<int> selectedindex = null;
            int index = 0;
            int refreshindex = -1; // (index of item added - 1) when new item has been added > -1

            try
            {
                var testImageProcessingEntry = item as TestImageProcessingEntry;
                if (testImageProcessingEntry != null)
                {
                    if (Tester?.CurrentlyActiveSensorAssembly?.Sensor is global::WELRORA.CondorSigma.IPullSensor)
                    {
                        // pull sensor tester requires wire detect mode
                        testImageProcessingEntry.WireDetectMode = true;
                    }
                }

                //To avoid the Sensor control lost the focus  
                TaskServices.PerformInvokeDispatcherAction(() => Keyboard.ClearFocus(), "AddItem");

                IAmContainerReference parent = null;
                // With nothing selected, the entry goes into the root automation. The return below
                // still passes through the finally block, which selects the new entry and
                // refreshes fiducial state.
                if (SelectedItem == null)
                {
                    if (IndexedAutomation?.ContainerItems?.Count > 0)
                    {
                        // can only be added to empty root container
                        if (!IndexedAutomation.ContainerItems.LastOrDefault().PrepareAddorRefresh(item))
                        {
                            return;
                        }
                    }

                    index = Automation.AutomationEntries.Count - 1;
                    selectedindex = new List<int>() { index };
                    parent = Automation;
                    item.SetParent(parent.GetContainer());
                    refreshindex = parent.AddAutomationEntry(item, null, true);
                    return;
                }

                // The selected entry can veto the add. Nothing is inserted, but the finally block
                // still raises the notifications.
                if (!SelectedItem.PrepareAddorRefresh(item))
                {
                    return;
                }

                selectedindex = SelectedItem.GetIndex();
                index = selectedindex.Last();

                // The old selection's flags are cleared here. The finally block then marks and
                // selects the newly added entry.
                SetSelectedItem(SelectedItem, false);

                var indexedcontainer = SelectedItem as IndexedAutomationEntryContainer; 
                // An empty container that supports adding becomes the parent. Otherwise the
                // selected entry's parent is used, and at root level the automation itself.
                if (indexedcontainer != null && indexedcontainer.ContainerItems.Count == 0)
                {
                    var container = indexedcontainer.Item as IAmContainerReference;
                    if (container != null)
                    {
                        if (container.SupportsAdd())
                        {
                            parent = container;
                        }
                    }
                }

                parent = parent ?? (SelectedItem.Parent == null ? null : SelectedItem.Parent.Item as IAmContainerReference);
                parent = parent ?? Automation;

                item.SetParent(parent.GetContainer());

                // Entries with a position that are placed below the root are switched to relative
                // positions. Root-level entries keep their setting.
                if (parent != Automation)
                {
                    // indexed automation entry items within automation subentires are relative by default
                    var pos = item as IAutomationEntryWithPosition;
                    if (pos != null)
                    {
                        pos.SetIsRelative(true);
                    }
                }

                // Insert item into selected List at same level as selected item
                // Prepare index for addition after selected item
                // insert before means insert after previous
                var containerReference = SelectedItem.Item as IAmContainerReference;
                if (containerReference != null)
                {
                    // Add after at Container with nothing within, add inside the container vs. outside as well
                    if (addafter && containerReference.AutomationEntries.Count == 0)
                    {
                        parent = containerReference;
                        selectedindex.Add(0);
                        index = -1; // add after -1 means before 0
                        item.SetParent(parent.GetContainer());
                        SelectedItem.Expanded = true;
                    }
                }

                // The selected model entry is the reference point: addafter true inserts after it,
                // false inserts before it.
                refreshindex = parent.AddAutomationEntry(item, SelectedItem.Item, addafter);
            }
            finally
            {

                // Runs only when an entry was actually inserted (refreshindex > -1). The path of
                // the new entry is the selected path with its last step replaced. For example,
                // selected [1,3] and AddAutomationEntry returning 4 gives [1,4]. An exception from
                // the try block still propagates after this block runs.
                if (selectedindex != null && selectedindex.Count > 0 && refreshindex > -1)
                {
                    // need different index for actually added item
                    var affectedindex = new List<int>(selectedindex);
                    affectedindex[selectedindex.Count - 1] = refreshindex;
                    AutomationModel.Entries.IndexedAutomationEntry selected = AutomationModel.Entries.IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, affectedindex);
                    if (selected != null)
                    {
                        SetSelectedItem(selected, true);
                        SelectedItem = selected;
                        //enable the visible Onscree only in the runtime
                        if (this.RunSettings.EditMode == JoystickEditMode.AutomationEditor)
                        {
                            if (selected.Prepare(true))
                            {
                                item.Refresh(selected);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(selected);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(selected.Parent);
                            }
                        }
                    }
                }

                // Both calls run on every path, including a vetoed or failed add.
                // ShowIfAutomationEntriesAvailable has no setter, so its change must be raised by
                // hand.
                OnPropertyChanged("ShowIfAutomationEntriesAvailable");
                FindFiducialHelpers.UpdateFiducialOKForAllContainers(IndexedAutomation);
            }
        }

        /// <summary>
        /// Delete selected item
        /// </summary>
        internal void Delete()
        {
            if (SelectedItems.Count > 0)
            {
                try
                {
                    // remember affected indices
                    var indices = new List<List<int>>();
                    // Deletion runs from the last entry to the first in tree order. That way,
                    // removing a later entry never shifts the path of one that is still waiting to
                    // be deleted. For example, with [0,2] and [0,5] selected, [0,5] goes first and
                    // [0,2] still points at the same entry. The reverse order would remove the
                    // wrong sibling.
                    var orderedtolast = SelectedItems.OrderByDescending(i => i, new IndexedAutomationEntryItemComparer());

                    // The entry that comes last in tree order decides where the selection lands
                    // afterwards: on the entry just before its old path.
                    var indextopositionafterdelete = orderedtolast.FirstOrDefault()?.GetIndex();

                    foreach (var i in orderedtolast)
                    {
                        // The paths are copied before anything is removed, so later deletions
                        // cannot change the lists being worked through.
                        indices.Add(new List<int>(i.GetIndex()));
                    }

                    SelectedItems.Clear();
                    foreach (var i in indices)
                    {
                        IndexedAutomation.DeleteItemFromIndex(IndexedAutomation, i);
                    }

                    if (indextopositionafterdelete != null && indextopositionafterdelete.Count > 0)
                    {
                        var prev = IndexedAutomation.PreviousIndex(IndexedAutomation, indextopositionafterdelete);
                        if (prev != null && prev.Count > 0)
                        {
                            var sel = IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, prev);
                            if (sel != null)
                            {
                                SetSelectedItem(sel, true);
                                SelectedItem = sel;
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(sel);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(sel.Parent);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
            else
            {
                // delete the last
                if (SelectedItem == null)
                {
                    // With nothing selected, the last root entry is the one deleted.
                    SelectedItem = IndexedAutomation.GetSubEntries().LastOrDefault();
                }

                // single item 
                if (SelectedItem != null)
                {
                    var index = new List<int>(SelectedItem.GetIndex());

                    if (index != null && index.Count > 0)
                    {
                        // Clearing the selection before deleting keeps the setter from touching an
                        // entry that is about to be removed.
                        SelectedItem = null;

                        IndexedAutomation.DeleteItemFromIndex(IndexedAutomation, index);

                        // The entry just before the deleted path becomes the new selection. When
                        // there is none, nothing is selected.
                        var prev = IndexedAutomation.PreviousIndex(IndexedAutomation, index);
                        if (prev != null && prev.Count > 0)
                        {
                            var sel = IndexedAutomation.FromIndexToIndexedEntryItem(IndexedAutomation, prev);
                            if (sel != null)
                            {
                                SetSelectedItem(sel, true);
                                SelectedItem = sel;
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(sel);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(sel.Parent);
                            }
                        }
                    }
                }
            }

            OnPropertyChanged("ShowIfAutomationEntriesAvailable");
            FindFiducialHelpers.UpdateFiducialOKForAllContainers(IndexedAutomation);
        }

        /// <summary>
        /// Add fiducial wizard, similar to edit fiducial, but adding after user action
        /// </summary>
        public void AddFiducial()
        {
            SetTokenSource();

            // make sure that combined fiducials group has been added
            if ((IndexedAutomation.Item as AutomationEntryContainer).AutomationEntries.OfType<ExecuteCombinedFiducialsEntry>().Count() == 0)
            {
                AddItem(new ExecuteCombinedFiducialsEntry(), true);
            }

            var fiducial = new SetFiducialEntry()
            {
                Name = Automation.GetNextAvailableName("Fiducial"),
                ExecuteAtStart = true,
                EnableRotationalCorrection = true,
                FiducialCameraPosition = Tester.CurrentStagePosition,
                UseCamera = this.LiveImage
            };

            // Each AddItem selects the entry it adds, so the next AddItem places its entry after
            // that one, or inside it when it is an empty container.
            this.AddItem(fiducial, true);

            // add use fiducial entry
            var fiduciallink = new UseFiducialEntry()
            {
                Name = fiducial.Name
            };

            AddItem(fiduciallink, true);

            var indexedautomationitem = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(fiducial, IndexedAutomation);
            bool fiducialsettingsconfirmed = false;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);

                var viewmodel = new ViewModelFiducialEditor(fiducial, indexedautomationitem);
                var view = new ViewWindowFiducialEditor() { DataContext = viewmodel, Owner = activeWindow };
                view.ShowDialog();
                fiducialsettingsconfirmed = viewmodel.SettingsConfirmed;
            }, "ViewModelAutomationEditor.AddFiducial");

            // Only confirmed settings run the fiducial's action. Without confirmation, both
            // entries stay in the automation.
            if (fiducialsettingsconfirmed)
            {
                Action(indexedautomationitem);
            }
        }

        /// <summary>
        /// Run the automation from the point of the editor
        /// </summary>
        /// <param name="startIndex">the automationsEntry to start from</param>
        /// <param name="parentwindow">the parentwindow is used to call the function </param>
        internal void RunAutomation(Window parentWindow, string startIndex = null)
        {
            try
            {
                // Stop use of joysticks
                Tester.GetJoystickButtonFuctionalityHandler().ClearProgrammableCommands();

                //live image has to be turned off while running automation is active
                var origLiveImage = LiveImage;
                LiveImage = false;

                // send the selected Automation to the running Window
                var viewmodel = new ViewModelWindowRunAutomation(Automation, startIndex);
                var windowrun = new ViewWindowRunAutomation(viewmodel) { Owner = Window.GetWindow(parentWindow) };

                // Show is non-modal, so this method returns while the run is still going.
                windowrun.Show();

                windowrun.Closing += async (s, se) =>
                {
                    // first reactivate live image if required, then restore parent window and joystick functionality
                    SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                    var description = string.Format("{0}.{1}, closing run window, wait [{2}] milliseconds before loading the jousticks", "ViewModelAutomationEditor", "RunAutomation", 250);
                    // ParentWindow is restored and joystick commands are registered again on a
                    // background task after a 250 ms pause.
                    await TaskServices.RunTask(description, () =>
                    {
                        GenericRunSettings.ParentWindow = parentWindow;
                        Thread.Sleep(250); // should not be necessary, but some minor joystck issues may happen
                        SetAutomationEditorSpecificJoystickFunctionality();
                    });
                };

                // close run window together with the parent window
                if (parentWindow != null)
                {
                    // Closing the parent closes the run window too, which fires the Closing
                    // handler above.
                    parentWindow.Closing += (s, e) => windowrun.Close();
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Show easy automation configuration
        /// </summary>
        internal void ConfigureEasyAutomation()
        {
            // get dialog result and do things only on positive dialog result  
            var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            var viewmodel = new ViewModelConfigureEasyAutomation(EasyAutomation, Tester);
            var view = new ViewWindowConfigureEasyAutomation(viewmodel) { Owner = Window.GetWindow(activeWindow) };
            view.ShowDialog();
        }

        /// <summary>
        /// Show graphically visual bounds setting control
        /// </summary>
        internal void SetVisualisationBounds()
        {
            var viewmodel = new ViewModelSetVisualisationBounds(IndexedAutomation);
            var view = new ViewWindowSetVisualisationBounds(viewmodel) { Topmost = true };
            view.ShowDialog();
        }

        /// <summary>
        /// Camera Settings
        /// </summary>
        internal Task CameraSettings(IndexedAutomationEntry entry, Window parentWindow)
        {
            var item = entry.Item as CameraSettingsEntry;
            if (item == null)
            {
                // Returns null, not a completed task, when the entry is not a camera settings
                // entry. Callers must handle null.
                return null;
            }

            var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "CameraSettings");

            SetTokenSource();

            bool origLiveImage = LiveImage;
            LiveImage = false;

            // ContinueWith runs on success, fault and cancellation alike, so the live image state
            // is restored in every case.
            return AutomationServices.CameraSettings(Tester, item, parentWindow, description, 
                                                     vmtokensource.Token).ContinueWith((x) => SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage));
        }


        /// <summary>
        /// Run the automation in verify mode
        /// </summary>
        /// <returns>Task</returns>
        internal Task Verify()
        {
            var origLiveImage = LiveImage;

            // no live image while an automation is running
            LiveImage = false;

            try
            {
                var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "Verify");
                SetTokenSource();
                return AutomationServices.RunAutomation(Tester, IndexedAutomation, Automation.AutomationName, RunSettings,                      
                                                        description, 
                                                        true, 
                                                        vmtokensource.Token).ContinueWith((x) => SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage));
            }
            catch
            {
                SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                throw;
            }
        }

        /// <summary>
        /// Call Camera's camera settings dialog
        /// </summary>
        internal void CameraSettings(Window parentWindow)
        {
            // notice that this fails for NVision camera, since stage can't be moved to temporary stage position when live image is on ...
            try
            {
                if (CurrentCameraApi != null)
                {
                    var uc = Tester.GetUserControlCombinedCameraTesterTools(CurrentCameraApi);
                    var view = Utils.GetSimpleWindowClose("Camera parameters", uc, parentWindow, true);

                    view.ShowDialog();

                    // The preview is rebuilt so that it reflects the changed camera parameters.
                    LoadCameraControl(LiveImage);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }


        /// <summary>
        /// Stop an event running
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <returns>Task</returns>
        public Task Stop(string message)
        {
            var description = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "Stop");
            return AutomationServices.StopAutomation(Automation, message, description);
        }

        /// <summary>
        /// resume a running automation on the automation editor
        /// </summary>
        internal void Resume()
        {
            Automation.OperatorActionRequiredToResume = false;
        }

        /// <summary>
        /// Perform refresh of entry
        /// </summary>
        /// <param name="item">Item to refresh</param>
        internal void RefreshEntry(AutomationModel.Entries.IndexedAutomationEntry item)
        {
            try
            {
                if (item != null)
                {
                    // The entry can veto the refresh. Only the parent's fiducial state is
                    // recalculated, not the whole automation's.
                    if (item.PrepareAddorRefresh(item?.Item))
                    {
                        item.Refresh();
                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item);
                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(item.Parent);
                        FindFiducialHelpers.UpdateFiducialOKForAllContainers(item.Parent);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
                Utils.MessageBoxImpl.MessageBoxShow(ex.Message, "Automation refresh error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Set camera control live image state
        /// </summary>
        /// <param name="liveImage">livimage true live image on, false live image off</param>
        private void SetLiveImageIfCameraAtCurrentStagePosition(bool liveImage)
        {
            // The previous live state is restored only if the current stage position, which may
            // have changed meanwhile, has a camera.
            if (liveImage && CheckCameraAvailableForStagePosition(Tester.CurrentStagePosition))
            {
                LiveImage = true;
            }
            else
            {
                LiveImage = false;
            }

            // Marshalled onto the dispatcher because callers include task continuations and
            // wrapped actions that may run off the UI thread.
            TaskServices.PerformInvokeDispatcherAction(() => LoadCameraControl(LiveImage), "SetLiveImageIfCameraAtCurrentStagePosition");
        }
        #endregion automation

        #region methods for joystick buttons

        /// <summary>
        /// Let operator choose the Item to be added
        /// </summary>
        /// <param name="addAfter">Insert after true, insert before false</param>
        /// <returns>Entry</returns>
        internal AutomationEntry ChooseItem(bool addAfter)
        {
            var rs = Automation.ActiveRunSettings;
            var windowchoose = new ViewWindowChooseAutomationCommand(new ViewModelWindowChooseAutomationEntryType(GetParentForEntryToAdd(addAfter), rs.WireDetect));
            var dr = windowchoose.ShowDialog();
            if (dr == true)
            {
                var item = ViewModelWindowChooseAutomationEntryType.GetSelectedEntryType();
                if (item != null && Automation != null)
                {
                    return item;
                }
            }

            // Null means the dialog was cancelled, no type was chosen, or there is no automation.
            return null;
        }

        /// <summary>
        /// Add chosen item
        /// </summary>
        /// <param name="item">item to add</param>
        /// <param name="addafter">after selected item</param>
        /// <returns>Task</returns>
        internal Task AddChosenItem(AutomationEntry item, bool addafter)
        {
            SetTokenSource();
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, "AddChosenItem"),
                vmtokensource.Token,
                () =>
                {
                    // update model so that assigning is reflected in the next executions
                    try
                    {
                        AddItem(item, addafter);
                    }
                    catch (Exception ex)
                    {
                        // Errors while adding are shown to the user inside the wrapper and do not
                        // fault the returned task.
                        Utils.MessageBoxImpl.MessageBoxShow(ex.Message, "Automation add new entry error", MessageBoxButton.OK);
                    }
                });
        }

        /// <summary>
        /// Select all
        /// </summary>
        internal void SelectAll()
        {
            SelectedItems.Clear();
            bool stillselecting;
            // Starting already inside the range, with a null end index, adds every entry of the
            // walk.
            RecurseAutomationContainerToSetSelect(this.IndexedAutomation, true, out stillselecting, null, null, true);
        }

        /// <summary>
        /// Move to position, with callingfunction processed as part of descripton
        /// </summary>
        /// <param name="entry">entry</param>
        /// <param name="callingfunction">calling function description</param>
        /// <returns>Task</returns>
        private Task MoveToPosition(IndexedAutomationEntry entry, string callingfunction)
        {
            this.SetTokenSource();
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, callingfunction, this.vmtokensource.Token, () => entry.MoveTo());
        }

        /// <summary>
        /// Move stages to the position of an entry
        /// </summary>
        /// <param name="entry">entry</param>
        /// <returns>Task</returns>
        internal Task MoveTo(IndexedAutomationEntry entry, Window parentWindow)
        {
            var f = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());
            
            SetSelectedItem(entry, true);
            SelectedItem = entry;

            // From the tool position the move needs explicit confirmation. "No" returns a
            // completed task and nothing moves.
            if (Tester.IsAtToolPosition)
            {
                // allow to move to measurement positions even when the tester is in tool position
                // of course if there is a tool installed the user should not say "yes" ...
                if (Utils.MessageBoxImpl.MessageBoxShow(parentWindow, 
                                                  "The stages will move to the programmed tool position. Are you sure?",
                                                  MessageBoxButton.YesNo,
                                                  MessageBoxImage.Exclamation,
                                                  MessageBoxResult.No)
                                    == MessageBoxResult.Yes)
                {
                    return MoveToPosition(entry, f);
                }
                return Task.FromResult(0);
            }
            else
            {
                return MoveToPosition(entry, f);
            }
        }

        /// <summary>
        /// Perform the action of an entry
        /// </summary>
        /// <param name="entry">entry</param>
        /// <returns>Task</returns>
        internal Task Action(IndexedAutomationEntry entry)
        {
            var f = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());
            SetSelectedItem(entry, true); 
            SelectedItem = entry;
            SetTokenSource();
                
            var origLiveImage = LiveImage;
            Trace.WriteLine(string.Format("cancellation from action: {0}", this.vmtokensource.Token.IsCancellationRequested));
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, f, vmtokensource.Token,
                () =>
                {
                    try
                    {
                        entry.Action();
                    }
                    finally
                    {
                        // Restored in finally so that the live image state is reset even when the
                        // entry's action throws.
                        SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                    }
                });
        }

        /// <summary>
        /// Teach an entry
        /// </summary>
        /// <param name="entry">entry</param>
        /// <returns>Task</returns>
        internal Task Teach(IndexedAutomationEntry entry, Window parentwindow)
        {
            var callingfunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());
            
            var origLiveImage = LiveImage;
            LiveImage = false;

            SetSelectedItem(entry, true); 
            SelectedItem = entry;
            SetTokenSource();

            bool fiducialsettingsconfirmed = false;

            // Three stages in order: prepare inside the wrapper, show the editor dialog on the UI
            // thread, then run the action if the fiducial settings were confirmed. Each stage runs
            // whatever the outcome of the one before it.
            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, callingfunction, vmtokensource.Token,
                () =>
                {
                    try
                    {
                        // A failure while preparing is handled here and does not stop the editor
                        // dialog from opening.
                        entry.Prepare(true);
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }
            ).ContinueWith((x) =>
            WpfControlExtensions.Invoke(() =>
            {                    
                try
                { 
                    entry.Item?.SetLogAutomationMessage( string.Format("{0}, Teach {1}",entry.Index,entry.Item.ToString())); 
                    var setfiducialentry = entry.Item as SetFiducialEntry;
                    if (setfiducialentry != null)
                    {
                        var viewmodel = new ViewModelFiducialEditor(setfiducialentry, entry);
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowFiducialEditor() { DataContext = viewmodel, Owner = parentwindow });   
                        fiducialsettingsconfirmed = viewmodel.SettingsConfirmed;
                    }
                    else
                    {
                        var testimageprocessingentry = entry.Item as TestImageProcessingEntry;
                        if (testimageprocessingentry != null)
                        {
                            UtilsParentWindowTracking.WrapAroundShowDialogWindow(testimageprocessingentry.GetTestImageProcessingEditWindow(parentwindow, entry));
                        }
                    }
                     entry.Item?.SetLogAutomationMessage(string.Format("{0}, Performed teach {1}",entry.Index,entry.Item.ToString()));
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
                finally
                {
                    SetLiveImageIfCameraAtCurrentStagePosition(origLiveImage);
                }
            })).ContinueWith((x) =>
            {
                // This flag is written by the dialog stage and read here, after that stage has
                // finished.
                if (fiducialsettingsconfirmed)
                {
                    Action(entry);
                }
            });
        }

        /// <summary>
        /// Refresh item
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>if refresh was done Task</returns>
        internal Task Refresh(AutomationModel.Entries.IndexedAutomationEntry item)
        {
            var callingfunction = Utils45.GetFunctionCallDescriptionWithoutTimeStamp(this, Utils45.GetNameOfCallingFunction());

            SetSelectedItem(item, true);
            SelectedItem = item;
            SetTokenSource();

            return AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(Tester, callingfunction,
                    this.vmtokensource.Token,
                    () =>
                    {
                        RefreshEntry(item);
                    }
                );
        }
        #endregion methods for joystick buttons

        #endregion Automation related methods

        #region dispose
        private bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                if (_automationSaveTimer != null)
                {
                    // The timer is stopped first so that no automatic save fires during teardown.
                    _automationSaveTimer.Stop();
                    _automationSaveTimer.Elapsed -= AutomationSaveTimer_Elapsed;
                    _automationSaveTimer.Dispose();
                }

                if (RunAutomationStorage != null)
                {
                    RunAutomationStorage.PropertyChanged -= RunAutomationStorage_PropertyChanged;
                }

                ViewModelAutomationCommands.Instance.SetEditorWindow(null);

                if (Tester != null)
                {
                    Tester.StagePositionChanged -= Tester_StagePositionChanged;
                    TesterServices.ResetTesterSpcificAutomationSettings(Tester);
                }

                if (GraphicalOverlay != null)
                {
                    // The overlay is disposed before the automation objects it was built from.
                    GraphicalOverlay.Dispose();
                }
                GraphicalOverlay = null;
                ViewModelAutomationCommands.Instance.ClearEditor();

                // Clean up
                if (IndexedAutomation != null)
                {
                    IndexedAutomation.Dispose();
                }
                IndexedAutomation = null;

                if (Automation != null)
                {

                    Automation.Dispose();
                }
                Automation = null;

                if (vmtokensource != null)
                {
                    // Cancelling first stops operations that still hold the token before the
                    // source is disposed.
                    vmtokensource.Cancel();
                    vmtokensource.Dispose();
                    vmtokensource = null;
                }

                // reset cancellation token
                RunSettings.CancellationToken = new CancellationToken();

            }
            _disposed = true;
        }
        #endregion dispose

    }
}

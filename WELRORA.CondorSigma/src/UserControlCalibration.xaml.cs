using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;
using Xceed.Wpf.DataGrid;
using WELRORA.MeasurementResultStatistics;
using WELRORA.ResultCodesCore;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;
using WELRORA.SharedClasses.Calibration;
using CalibrationMeasurement = WELRORA.SharedClasses.Calibration.CalibrationMeasurement;
using static WELRORA.CondorSigma.CalibrationHelpers;
using WELRORA.SPCModel;
using WELRORA.XceedDatagridExtensions;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// UserControlCalibration
    /// </summary>
    public partial class UserControlCalibration : UserControl, INotifyPropertyChanged
    {
        #region Private Properties

        #region [- NotifyPropertyChanged implementation -]

        /// <summary>
        /// Helper for raising a PropertyChanged event.
        /// </summary>
        /// <param name="name">The Property that has changed</param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot turn the call into a
            // NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion [- NotifyPropertyChanged implementation -]

        #region [- View styling -]

        /// <summary>
        /// View sources behind the calibration grid and the temperature grid. They are built anew,
        /// never reused, each time the lists behind them are replaced, so grouping, sorting and
        /// query-value properties are set up fresh every time.
        /// </summary>
        private DataGridCollectionViewSource dvs_CalibrationMeasurements;
        private DataGridCollectionViewSource dvs_TemperatureMeasurements;
        /// <summary>
        /// Repository record for the active assembly. CalculateCalibration,
        /// CalculateSegmentedCalibration, SaveCalibrationData and RunCalibrationMethod all
        /// overwrite it with the value that SetCalibrationMeasurementsFromSensorSetting returns, so
        /// it must not be held in a local across those calls.
        /// </summary>
        private SSET_SensorSetting sensor_setting;
        /// <summary>
        /// Measurements, method and lift settings of the current calibration session. The grids,
        /// the settings grid, the report and every calculation read from this single object, so
        /// replacing it requires rebinding through PreparedatagridAndSliders and the list loaders.
        /// </summary>
        private CalibrationMeasurements calibration_measurements;
        /// <summary>
        /// Calibration data of the active sensor as read by LoadCalibrationData; the calculated
        /// grid column applies it, and a null value leaves that column empty.
        /// </summary>
        private ICalibrationData curcaldata;
        /// <summary>
        /// Temperature calibration of the active sensor. When it is null, raw ADC values are used
        /// everywhere without temperature correction.
        /// </summary>
        private ITemperatureCalibrationData curtemdata;
        /// <summary>
        /// XML snapshot of calibration_measurements as last loaded, calculated or run.
        /// SaveCalibrationData writes to the repository only when a fresh serialization differs
        /// from it; setting it to an empty string makes the next save write.
        /// </summary>
        private string calmeasxmlstring;
        /// <summary>
        /// Hold the same BindingList instances as calibration_measurements.calibrationmeasurements
        /// and temperaturemeasurements, serving as the sources of the view sources above.
        /// </summary>
        private BindingList<CalibrationMeasurement> calmeaslist;
        private BindingList<TemperatureMeasurement> temmeaslist;

        /// <summary>
        /// Read by RunCalibrationMethod and ProcessMeasurementResult to decide whether lifts use a
        /// fixed setpoint and go to the temperature list. Each add button sets it just before
        /// starting its run.
        /// </summary>
        private bool temperaturemode;
        /// <summary>
        /// Number of run groups already in the temperature grid when a temperature run starts. The
        /// rows of the new run are labelled "Run " plus this number plus one, so with two runs
        /// present the next one is "Run 3".
        /// </summary>
        private int nrtemperatureruns;

        #endregion [- View styling -]

        #region [- User rights -]

        private readonly IUserRightsEvaluator userRightsEvaluator;

        #endregion

        /// <summary>
        /// Shared machine parameters from Context; this control takes the current user, the
        /// available method types and the directory for lift graph files from them.
        /// </summary>
        readonly MachineParameters machineParameters;

        /// <summary>
        /// Repository singleton used for sensor settings, calibration history, method settings and
        /// saving pending changes.
        /// </summary>
        readonly IDataRepository repository;

        #region [- UI state -]

        private bool _runningcalibration;

        /// <summary>
        /// Gets or sets a value indicating whether background calibration process indicator is on
        /// </summary>
        public bool RunningCalibration
        {
            get { return _runningcalibration; }
            set
            {
                // PropertyChanged is raised only on a real change. buttonStopCalibration_Click
                // clears this flag, and the lift loop in RunCalibrationMethod reads it on a worker
                // thread before each lift to stop early.
                if(_runningcalibration != value)
                {
                    _runningcalibration = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Host window captured in Loaded, so that owner_Closing can save the measurements when
        /// that window closes.
        /// </summary>
        private Window owner;

        #endregion [- UI state -]

        #region [- Tester controller -]

        private ITester _tester;

        /// <summary>
        /// Gets the tester.
        /// </summary>
        /// <value>
        /// The tester.
        /// </value>
        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                // Unlike RunningCalibration, the notification is raised even when the same tester
                // is assigned again.
                _tester = value; 
                OnPropertyChanged();
            }
        }

        #endregion [- Tester controller -]

        /// <summary>
        /// Passed to the report in LaunchWindow. ShowWELRORAOptions resets it according to the user
        /// and the show-previous checkbox changes it afterwards.
        /// </summary>
        private bool showprevious = true;

        /// <summary>
        /// Created by the add buttons just before a run, cancelled in Unloaded and set back to null
        /// when the run task ends; null therefore means no run is in progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        #endregion [- Private Properties -]

        #region [- ctor, Init and dtor -]
        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlCalibration"/> class.
        /// </summary>
        public UserControlCalibration()
        {
            // Builds the XAML tree; the parameterised constructor chains here before it wires any
            // handlers.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControlCalibration"/> class.
        /// </summary>
        /// <param name="tester">The tester.</param>
        public UserControlCalibration(ITester tester, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // The control has no use without a connected tester, so construction fails at once
            // with NoTesterConnectedException instead of failing later in Loaded.
            if(tester == null || !tester.IsConnected)
            {
                throw new NoTesterConnectedException();
            }
            this.machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            this.repository = DataRepository.GetInstance();
            this.Tester = tester;
            this.userRightsEvaluator= userRightsEvaluator;
            // The tool-protection checkbox takes the tester as its DataContext, so its bindings
            // resolve against the tester.
            this.cbToolProtect.DataContext = this.Tester;
            // Checking the box leaves calibration mode and unchecking it enters calibration mode
            // again, each on a worker task so the tester call does not block the UI. The IsLoaded
            // test ignores events raised while the checkbox is not loaded.
            this.cbToolProtect.Checked += async (s, e) =>
            {
                try
                {
                    if (cbToolProtect.IsLoaded) await Task.Run(() =>
                    {
                        WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(nameof(UnsetCalibrationMode));
                        UnsetCalibrationMode();
                    });
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            this.cbToolProtect.Unchecked += async (s, e) =>
            {
                try
                {
                    if (cbToolProtect.IsLoaded) await Task.Run(() =>
                    {
                        WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(nameof(SetCalibrationMode));
                        SetCalibrationMode();
                    });
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // Loaded can fire every time the hosting tab is shown. Work happens only while the
            // parent tab item is selected, and the tester and user subscriptions made here are
            // removed again in Unloaded.
            this.Loaded += async (s, e) =>
            {
                Utils45.LogFunctionCall(this, "Loaded");
                try
                {
                    if(Utils.IsParentTabItemSelected(this.Parent))
                    {
                        if(this.Tester != null)
                        {
                            this.Tester.MuChanged += measurement_unit_unmounted;
                            this.Tester.ActiveSensorAssemblyChanged += active_sensorAssembly_changed;
                        }
                        this.machineParameters.UserChanged += MachineParameters_UserChanged;

                        owner = Window.GetWindow(this);
                        owner.Closing += owner_Closing;

                        // LoadCalibrationData runs first because it fills curcaldata and
                        // curtemdata, which the calculated grid columns read once
                        // LoadCurrentAssembliesData binds the lists. LoadSensorControl fills the
                        // combo before the session is loaded.
                        LoadCalibrationData();
                        LoadSensorControl();
                        LoadCurrentAssembliesData();

                        if (this.Tester != null)
                        {
                            // Calibration mode is switched on off the UI thread. Only after that
                            // has finished is the combo synchronised with the measurement unit's
                            // active sensor position.
                            await Task.Factory.StartNew(() =>
                            {
                                WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask();
                                this.SetCalibrationMode();
                            });

                            var mu = tester.MeasurementUnit;
                            if(mu != null)
                            {
                                this.comboSensorList.SelectedIndex = mu.PositionIndexActiveSensor;
                            }
                        }

                    }
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
            // Teardown order: cancel a pending run, drop the event subscriptions, save the
            // measurements on the UI thread, then leave calibration mode and lower stage power in
            // a named background task.
            this.Unloaded += async (s, e) =>
            {
                try
                {
                    if (this.cancellationTokenSource != null)this.cancellationTokenSource.Cancel();
                    this.machineParameters.UserChanged -= MachineParameters_UserChanged;
                    if(this.Tester != null)
                    {
                        this.Tester.ActiveSensorAssemblyChanged -= active_sensorAssembly_changed;
                        this.Tester.MuChanged -= measurement_unit_unmounted;

                        SaveCalibrationData();

                        await TaskServices.RunTask("UserControlCalibration.UnLoaded", () =>
                        {
                            UnsetCalibrationMode();
                            ReducePowerToTheStages();
                        });

                    }
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }
        #endregion [- ctor, Init and dtor -]

        #region [- Lifecycle handling -]

        /// <summary>
        /// Shows the advanced options that are reserved for manufacturer users
        /// </summary>
        /// <param name="user">The user.</param>
        private void ShowWELRORAOptions(User user)
        {
            // Restricted defaults come first: reports show the previous calibration, the edit
            // button and the temperature tab are hidden, the temperature ADC column is invisible
            // and the multi-segment option is disabled. Only a user whose IsWELRORAUser flag is
            // set gets these back, and for that user showprevious starts cleared.
            showprevious = true;
            this.ButtonEdit.Visibility = Visibility.Collapsed;
            this.tabcontrolCalibrationMeasurements.SelectedIndex = 0;
            this.tabitemTemperatureCalibration.Visibility = System.Windows.Visibility.Collapsed;
            columnTempADC.Visible = false;
            this.CheckMultipleSegementedCalibration.IsEnabled = false;
            if(user != null && user.IsWELRORAUser)
            {
                showprevious = false;
                this.ButtonEdit.Visibility = Visibility.Visible;
                this.CheckMultipleSegementedCalibration.IsEnabled = true;
                columnTempADC.Visible = true;
                this.tabitemTemperatureCalibration.Visibility = System.Windows.Visibility.Visible;
            }
            // The checkbox is set after the user decision above so it always matches showprevious
            // as it leaves this method.
            CheckShowPreviousCalibration.IsChecked = showprevious;
        }

        /// <summary>
        /// Saves the session when the host window closes. The IsLoaded test skips this when the
        /// control is no longer loaded.
        /// </summary>
        private void owner_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if(this.IsLoaded)
                {
                    this.SaveCalibrationData();
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion [- Lifecycle handling -]

        #region [- Util subroutines, Rendering sensorassembly -]

        /// <summary>
        /// Used after a sensor change, on unload and after a calibration type reset, each time
        /// through PrepareStages with a zero value and no axis list.
        /// </summary>
        private void ReducePowerToTheStages()
        {
            System.Diagnostics.Trace.WriteLine("Reducing power to the stages");
            this.Tester.PrepareStages(0d, null, false);
        }

        /// <summary>
        /// Saves the calibration data.
        /// </summary>
        private void SaveCalibrationData()
        {
            // Persists calibration_measurements for the active assembly only when its XML differs
            // from calmeasxmlstring, so frequent calls after lifts and deletions cost one
            // serialization and no database write when nothing changed. Without an active assembly
            // nothing happens.
            Utils45.LogFunctionCall(this);
            try
            {
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                if(curassm != null)
                {
                    // A missing sensor setting is created first, so the repository call below
                    // always has a record to update.
                    if(sensor_setting == null)
                    {
                        CreateSensorSetting(curassm);
                    }

                    // An empty serialization, returned on null or failure, differs from any
                    // non-empty snapshot and so causes a write.
                    string sa = StoreCalibrationMeasurementsToXMLString(this.calibration_measurements);

                    if(sa != this.calmeasxmlstring)
                    {
                        System.Diagnostics.Trace.WriteLine("Saving calibration measurements");
                        sensor_setting.SSET_CalibrationChange = false;
                        sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);
                        repository.SavePendingChanges();
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// A new user can change which options are shown, so the options, the sensor control and
        /// the whole session are rebuilt. The work is queued through QueueInvoke instead of running
        /// inside the event handler.
        /// </summary>
        private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            this.QueueInvoke(()=>
            {
                try
                {
                    this.ShowWELRORAOptions(e.User);
                    this.LoadSensorControl();
                    this.LoadCurrentAssembliesData();
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });
        }

        /// <summary>
        /// Rebuilds the sensor combo and the measurement unit picture from the tester's current
        /// state.
        /// </summary>
        private void LoadSensorControl()
        {
            try
            {
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                IMeasurementUnit mu = this.Tester.MeasurementUnit;
                if(mu != null)
                {
                    var assms = mu.SensorAssemblies;
                    if(assms != null)
                    {
                        var len = assms.Length;
                        if(len > 0)
                        {
                            // The combo's items are the positions 0 to len-1, for example {0, 1,
                            // 2} for three assemblies, while its DataContext holds the assemblies
                            // array itself; the selected index is then the measurement unit's
                            // active position.
                            var pos = new int[len];
                            for(int i = 0; i < len; i++)
                            {
                                pos[i] = i;
                            }
                            this.comboSensorList.DataContext = assms;
                            this.comboSensorList.ItemsSource = pos;
                            this.comboSensorList.SelectedIndex = mu.PositionIndexActiveSensor;
                        }
                    }
                }

                // A mounted head with a measurement unit shows the unit's picture sized to the
                // placeholder; otherwise the tester supplies the element for a missing unit in the
                // same size.
                if(this.Tester.HeadMounted && mu != null)
                {
                    this.placeHolderMU.Content = mu.GetUserControlMUPicture(placeHolderMU.Width, placeHolderMU.Height);
                }
                else
                {
                    this.placeHolderMU.Content = Tester.GetUIElementNoMeasurementUnitMounted(placeHolderMU.Width, placeHolderMU.Height);
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Starts a new Weight-type session aimed at Tester.AccuracyInBits, registers it as a new
        /// sensor setting, chooses the first valid method for the assembly and saves at once, so
        /// callers can use sensor_setting right after this returns. It replaces
        /// calibration_measurements as well as sensor_setting.
        /// </summary>
        private void CreateSensorSetting(ISensorAssembly sensorassembly)
        {
            calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, repository);
            calibration_measurements.InitCalibrationMeasurements(sensorassembly, CalibrationTypes.Weight, this.machineParameters.AvailableMethodTypes);
            calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
            sensor_setting = repository.AddSensorSetting(sensorassembly, calibration_measurements);
            sensor_setting.SSET_MethodNr = repository.GetFirstValidMethodforAssembly(sensorassembly, false);
            repository.SavePendingChanges();
        }

        /// <summary>
        /// Rebuilds the entire session for the active assembly. An assembly that is missing or
        /// fails IsValid hides the calibration UI instead. Every reload also deletes all files in
        /// the results directory, so lift graphs of an earlier session are gone afterwards.
        /// </summary>
        private void LoadCurrentAssembliesData()
        {
            Utils45.LogFunctionCall(this);
            var curassm = this.Tester.CurrentlyActiveSensorAssembly;
            if(curassm != null && curassm.IsValid())
            {
                try
                {
                    this.ShowCalibrationOptions();
                    ClearCalibrationResultsDirectory();

                    var curSensor = curassm.Sensor;
                    // The temperature column title carries the unit of the current temperature
                    // preset.
                    this.columnTemp.Title = @"Temp. " + UnitTemperaturePreset.UnitInBrackets;

                    // An assembly seen for the first time has no setting yet, so one is created
                    // before the measurements are read.
                    sensor_setting = repository.GetSensorSetting(curassm);
                    if(sensor_setting == null)
                    {
                        CreateSensorSetting(curassm);

                    }

                    if(sensor_setting != null)
                    {
                        // A stored setting whose serial number, spaces removed, differs from the
                        // assembly's serial is replaced by a new one; for example "AB 12" matches
                        // "AB12" but not "AB13".
                        if(sensor_setting.SSET_SensorSerialNr.Replace(" ", "") != curassm.GetSensorSerialNumber())
                        {
                            this.CreateSensorSetting(curassm);
                        }

                        repository.GetSensorAssemblyFromSensorSetting(sensor_setting);
                        // The stored measurements are read back as CalibrationMeasurements; any
                        // other type becomes null and leads to the fresh session in the else
                        // branch below.
                        calibration_measurements = repository.GetCalibrationMeasurementsFromSensorSetting(sensor_setting) as CalibrationMeasurements;
                        // The target is checked against the tester's accuracy in bits whenever a
                        // stored session is loaded.
                        calibration_measurements?.VerifyTarget(this.Tester.AccuracyInBits);
                        if(curSensor != null && calibration_measurements != null)
                        {
                            // The multi-segment flag follows the sensor's present calibration:
                            // polynomial data clears it, SensorCalibrationDataWithMultipleSegments
                            // sets it, and any other type or null leaves the stored flag as it
                            // was.
                            var curdata = curSensor.CalibrationData;

                            if(curdata is ICalibrationDataPolynominal)
                            {
                                calibration_measurements.multisegment = false;
                            }
                            else if(curdata?.GetType() == typeof(SensorCalibrationDataWithMultipleSegments))
                            {
                                calibration_measurements.multisegment = true;
                            }
                        }

                        if(calibration_measurements != null)
                        {
                            // The dirty-check snapshot is taken here, so SaveCalibrationData
                            // compares later edits against the session as loaded.
                            this.calmeasxmlstring = this.StoreCalibrationMeasurementsToXMLString(calibration_measurements);
                            CheckMultipleSegementedCalibration.IsChecked = calibration_measurements.multisegment;


                            if (calibration_measurements.calibrationmeasurements != null)
                            {
                                var method = calibration_measurements.calibrationmethod;
                                // Force-gauge methods show setpoints with the percentage template
                                // and comparers as force, set the type to ForceGauge and always
                                // use multi-segment calibration; every other method shows both
                                // columns as weight and sets the type to Weight.
                                if(method is IMethodForceGaugeCalibration)
                                {
                                    this.SetContentTemplateforSetpoint("column_percentage");
                                    this.SetContentTemplateforComparer("column_force");
                                    calibration_measurements.calibrationtype = CalibrationTypes.ForceGauge;
                                    calibration_measurements.multisegment = true;
                                }
                                else
                                {
                                    this.SetContentTemplateforSetpoint("column_weight");
                                    this.SetContentTemplateforComparer("column_weight");
                                    calibration_measurements.calibrationtype = CalibrationTypes.Weight;
                                }
                                var calmethod = calibration_measurements.calibrationmethod;
                                if(calmethod != null)
                                {
                                    if(calmethod is IMethodForceGaugeCalibration)
                                    {
                                        // For force-gauge methods the stages are prepared for the
                                        // assembly's MaxValue on the X, Y and Z axes as soon as
                                        // the session loads.
                                        this.Tester.PrepareStages(curassm.MaxValue, new List<LinearAxis>()
                                        {
                                            LinearAxis.X,
                                            LinearAxis.Y,
                                            LinearAxis.Z
                                        }, false);
                                    }

                                    var list = calmethod.TestResultDefinitions;
                                    if(list != null && list.Count > 0)
                                    {
                                        var trd = list[0];
                                        if(trd != null)
                                        {
                                            // The calculated column's title uses the type of the
                                            // method's first test result definition followed by
                                            // the force unit.
                                            this.column_calculated.Title = TestResultUtils.TestResultType2a(trd.TestResultType) + @" " + UnitForcePreset.UnitInBrackets;
                                        }
                                    }
                                    // Sliders and the settings grid are bound only when the
                                    // session has a method; the measurement lists are bound in
                                    // either case.
                                    PreparedatagridAndSliders();
                                }
                                LoadCalibrationMeasurementList();
                                LoadTemperatureMeasurentList();
                                this.ShowMethodInfo();
                            }
                        }
                        else
                        {
                            // No stored measurements: the empty snapshot makes the first
                            // SaveCalibrationData write, and a new Weight session with empty lists
                            // and an emptied results directory is shown.
                            this.calmeasxmlstring = "";
                            calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, this.repository);
                            calibration_measurements.InitCalibrationMeasurements(curassm, CalibrationTypes.Weight, this.machineParameters.AvailableMethodTypes);
                            calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
                            ClearCalibrationMeasurementList();
                            ClearCalibrationResultsDirectory();
                            PreparedatagridAndSliders();
                            this.ShowMethodInfo();
                        }
                    }
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            else
            {
                this.HideCalibrationOptions();
            }
        }

        /// <summary>
        /// Hides the buttons and panels that need a valid assembly and detaches the calibration
        /// grid from its items; ShowCalibrationOptions reverses the visibility but not the grid
        /// binding.
        /// </summary>
        private void HideCalibrationOptions()
        {
            this.ButtonMethodSettings.Visibility = System.Windows.Visibility.Collapsed;
            this.stackCalibrationOptions.Visibility = Visibility.Hidden;
            this.scrollCalibrationMethodInfo.Visibility = System.Windows.Visibility.Collapsed;
            this.dbCalibrationMeasurements.ItemsSource = null;
            this.stackCalibration.Visibility = Visibility.Collapsed;
            this.gridCalSettings.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowCalibrationOptions()
        {
            this.ButtonMethodSettings.Visibility = System.Windows.Visibility.Visible;
            this.stackCalibrationOptions.Visibility = Visibility.Visible;
            this.scrollCalibrationMethodInfo.Visibility = System.Windows.Visibility.Visible;
            this.stackCalibration.Visibility = Visibility.Visible;
            this.gridCalSettings.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// The template is looked up through the calibration grid's resources. Cell and group value
        /// use the same template, so group headers show setpoints in the same format as the rows; a
        /// missing resource name leaves the columns unchanged.
        /// </summary>
        private void SetContentTemplateforSetpoint(string templateName)
        {
            var template = this.dbCalibrationMeasurements.FindResource(templateName) as DataTemplate;
            if(template != null)
            {
                columnSetpoint.CellContentTemplate = template;
                columnSetpoint.GroupValueTemplate = template;
                columnSetpointValue.CellContentTemplate = template;
                columnSetpointValue.GroupValueTemplate = template;
            }
        }

        /// <summary>
        /// Same lookup as SetContentTemplateforSetpoint, applied to both comparer columns.
        /// </summary>
        private void SetContentTemplateforComparer(string templateName)
        {
            var template = this.dbCalibrationMeasurements.FindResource(templateName) as DataTemplate;
            if(template != null)
            {
                columnComparer.CellContentTemplate = template;
                columnComparer.GroupValueTemplate = template;
                columnComparerTemp.CellContentTemplate = template;
                columnComparerTemp.GroupValueTemplate = template;
            }
        }

        /// <summary>
        /// The settings grid is bound to calibration_measurements, so this must run again each time
        /// that object is replaced, or the sliders would edit the old session.
        /// </summary>
        private void PreparedatagridAndSliders()
        {
            this.CheckMultipleSegementedCalibration.IsChecked = calibration_measurements.multisegment;

            this.sliderNrofLifts.IsEnabled = true;
            this.sliderNrofPreLifts.IsEnabled = true;

            this.gridCalSettings.DataContext = calibration_measurements;
        }

        /// <summary>
        /// A null session or a serialization failure yields an empty string; the failure is
        /// reported through HandleException and not thrown.
        /// </summary>
        private string StoreCalibrationMeasurementsToXMLString(CalibrationMeasurements calmeas)
        {
            try
            {
                if(calmeas != null)
                {
                    return XmlUtils.XmlWriteWithTypeInfo("CalibrationMeasurements", calmeas);
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
            return "";
        }


        /// <summary>
        /// Refreshes curcaldata and curtemdata from the active sensor and re-applies the user
        /// options. curcaldata is cleared first, so a missing assembly or sensor leaves the
        /// calculated column without calibration data.
        /// </summary>
        private void LoadCalibrationData()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.curcaldata = null;
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                if(curassm != null)
                {
                    var cursensor = curassm.Sensor;
                    if(cursensor != null)
                    {
                        this.curtemdata = cursensor.TemperatureCalibrationData;
                        if(this.curtemdata != null)
                        {
                            System.Diagnostics.Trace.WriteLine("Using temperature calibration with : " + curtemdata.ToString());
                        }
                        this.curcaldata = cursensor.CalibrationData;
                        if(this.curcaldata != null)
                        {
                            System.Diagnostics.Trace.WriteLine("Using calibration data with : " + curcaldata.ToString());
                        }
                        this.ShowWELRORAOptions(this.machineParameters.CurrentUser);
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes every file in CalResultsDir. Attributes other than Normal, such as read-only,
        /// are reset to Normal first because a read-only file cannot be deleted; a failure on one
        /// file is reported and the loop goes on. A missing directory makes GetFiles throw, which
        /// the outer catch reports.
        /// </summary>
        private void ClearCalibrationResultsDirectory()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var dir = new DirectoryInfo(machineParameters.CalResultsDir);
                var FilesToDelete = dir.GetFiles();
                foreach(var fil in FilesToDelete)
                {
                    try
                    {
                        if((fil.Attributes & FileAttributes.Normal) != FileAttributes.Normal)
                        {
                            fil.Attributes = FileAttributes.Normal;
                        }
                        fil.Delete();
                    }
                    catch(Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Deletes the graph file of one lift. The file name comes from the setpoint in
        /// millinewtons and the lift number, the same rule ProcessMeasurementResult uses when
        /// writing, so a 2.5 N lift number 3 maps to the name built from 2500 and 3.
        /// </summary>
        private void ClearCalibrationMeasurementGraph(double weight, int liftnr)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var filename = Path.Combine(machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(this.FromForceNewtontoMilliNewton(weight), liftnr));
                if(File.Exists(filename))
                {
                    if((File.GetAttributes(filename) & FileAttributes.Normal) != FileAttributes.Normal)
                    {
                        File.SetAttributes(filename, FileAttributes.Normal);
                    }
                    File.Delete(filename);
                }
                else
                {
                    Trace.WriteLine(string.Format("Measurement graph file with the full name '{0}' is not found", filename));
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Shows the method's ToString text in the info panel; with no method the panel keeps its
        /// previous content.
        /// </summary>
        private void ShowMethodInfo()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var meth = calibration_measurements.calibrationmethod;
                if(meth != null)
                {
                    this.scrollCalibrationMethodInfo.Content = new TextBlock()
                    {
                        Margin = new Thickness(10),
                        TextWrapping = TextWrapping.Wrap,
                        Text = meth.ToString()
                    };
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion [- Util subroutines, Rendering sensorassembly -]

        #region [- Eventhandlers on UI -]
        /// <summary>
        /// Hides the sensor combo and shows the tester's placeholder for a missing unit, queued
        /// through QueueInvoke rather than run in the event handler.
        /// </summary>
        private void measurement_unit_unmounted(object sender, EventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.QueueInvoke(() =>
                {
                    this.comboSensorList.Visibility = Visibility.Collapsed;
                    this.placeHolderMU.Content = this.Tester.GetUIElementNoMeasurementUnitMounted(this.placeHolderMU.Width, this.placeHolderMU.Height);
                });
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// On a new active assembly: lower stage power, save the current session, then reload
        /// calibration data, sensor control and session in that order, all queued through
        /// QueueInvoke.
        /// </summary>
        private void active_sensorAssembly_changed(object sender, ActiveSensorAssemblyChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.QueueInvoke(() =>
                {
                    try
                    {
                        this.ReducePowerToTheStages();
                        SaveCalibrationData();
                        LoadCalibrationData();
                        LoadSensorControl();
                        LoadCurrentAssembliesData();
                    }
                    catch(Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches the active sensor when the operator picks another position. Changes while the
        /// combo is unloaded or disabled, with no selection, without a measurement unit, or to the
        /// already active position are ignored.
        /// </summary>
        private async void comboSensorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.OperatorLogSend(this);
            var sensorcombo = sender as ComboBox;
            if(sensorcombo == null)
            {
                return;
            }
            if(!sensorcombo.IsLoaded)
            {
               Trace.WriteLineIf(false, "Not acting because sensorcombo.IsLoaded == false");
                return;
            }
            if(!sensorcombo.IsEnabled)
            {
               Trace.WriteLineIf(false, "Not acting because sensorcombo.IsEnabled == false");
                return;
            }

            var selectedPosition = sensorcombo.SelectedIndex;
            if(selectedPosition == -1)
            { //after programmatic manipulation of the sensorcombo
               Trace.WriteLineIf(false, "Not acting because selectedPosition == -1");
                return;
            }

            var mu = this.Tester.MeasurementUnit;
            if(mu == null)
            { //when no mu available
               Trace.WriteLineIf(false, "Not acting because there is no mu");
                return;
            }

            if(selectedPosition == mu.PositionIndexActiveSensor)
            { //when user has chosen for the current sensor
               Trace.WriteLineIf(false, "Not acting because the requested sensor is already selected");
                return;
            }


            // The combo stays disabled while the tester switches sensors, which also blocks the
            // selection changes caused by the resynchronisation below; finally enables it again
            // even after a failure.
            sensorcombo.IsEnabled = false;
            try
            {
                //in a new thread the requested sensor is selected
                await Task.Run(() =>
                {
                    // The log text only describes the request; the position passed on is the index
                    // chosen in the combo.
                    Utils45.LogStartBackgroundTask(this, $"manually select sensor no {selectedPosition} (of [0 .. 5])");
                    try
                    {
                        this.Tester.SelectSensorByPosition(selectedPosition, true);
                    }
                    catch(DisposingException ex)
                    {
                        // A DisposingException while selecting is handled as expected, all other
                        // exceptions as errors; neither leaves the worker task.
                        Utils.HandleExpectedException(ex);
                    }
                    catch(Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });

                //after having changed the sensor, the sensorlist should show the same sensor as the mu does
                if(sensorcombo.SelectedIndex != mu.PositionIndexActiveSensor)
                {
                    sensorcombo.SelectedIndex = mu.PositionIndexActiveSensor;
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                sensorcombo.IsEnabled = true;
            }
        }

        #endregion [- Eventhandlers on UI -]

        #region [- Business Logic -]


        /// <summary>
        /// Gives calibration_measurements new empty lists and binds both grids to them. The
        /// calibration grid is grouped by setpointvalue but, unlike LoadCalibrationMeasurementList,
        /// gets no calculated columns and no sorting. With no session nothing changes.
        /// </summary>
        private void ClearCalibrationMeasurementList()
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);
            try
            {
                if(calibration_measurements == null)
                {
                    return;
                }
                calmeaslist = null;
                temmeaslist = null;
                calibration_measurements.calibrationmeasurements = new BindingList<CalibrationMeasurement>();
                calibration_measurements.temperaturemeasurements = new BindingList<TemperatureMeasurement>();
                calmeaslist = calibration_measurements.calibrationmeasurements;
                temmeaslist = calibration_measurements.temperaturemeasurements;
                dvs_CalibrationMeasurements = null;
                dvs_CalibrationMeasurements = new DataGridCollectionViewSource()
                {
                    AutoFilterMode = AutoFilterMode.And
                };
                this.dvs_CalibrationMeasurements.GroupDescriptions.Clear();
                this.dvs_CalibrationMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("setpointvalue"));
                this.dvs_CalibrationMeasurements.Source = this.calmeaslist;
                this.dbCalibrationMeasurements.ItemsSource = this.dvs_CalibrationMeasurements.View;
                this.dbCalibrationMeasurements.UpdateLayout();

                dvs_TemperatureMeasurements = null;
                dvs_TemperatureMeasurements = new DataGridCollectionViewSource()
                {
                    AutoFilterMode = AutoFilterMode.And
                };
                this.dvs_TemperatureMeasurements.GroupDescriptions.Clear();
                this.dvs_TemperatureMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("weightset"));
                this.dvs_TemperatureMeasurements.SortDescriptions.Clear();
                this.dvs_TemperatureMeasurements.SortDescriptions.Add(new SortDescription("weightset", ListSortDirection.Ascending));
                this.dvs_TemperatureMeasurements.Source = this.temmeaslist;
                this.dbTemperatureMeasurements.ItemsSource = this.dvs_TemperatureMeasurements.View;
                this.dbTemperatureMeasurements.UpdateLayout();

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Binds the calibration grid to the session's existing list. The calculated_value and
        /// tempcorrec_value properties are filled on demand by the query callbacks below, and rows
        /// are grouped and sorted ascending by setpointvalue, so rows at 20, 5 and 20 appear as
        /// group 5 followed by group 20.
        /// </summary>
        private void LoadCalibrationMeasurementList()
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);
            try
            {
                this.calmeaslist = calibration_measurements.calibrationmeasurements;
                dvs_CalibrationMeasurements = null;
                dvs_CalibrationMeasurements = new DataGridCollectionViewSource()
                {
                    AutoFilterMode = AutoFilterMode.And
                };
                this.dvs_CalibrationMeasurements.GroupDescriptions.Clear();
                this.dvs_CalibrationMeasurements.SortDescriptions.Clear();
                // The item properties are registered before the source is set.
                dvs_CalibrationMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "calculated_value", this.calculated_value_QueryValue));
                dvs_CalibrationMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "tempcorrec_value", this.column_tempfactor_QueryValue));
                this.dvs_CalibrationMeasurements.Source = this.calmeaslist;
                this.dvs_CalibrationMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("setpointvalue"));
                this.dvs_CalibrationMeasurements.SortDescriptions.Add(new SortDescription("setpointvalue", ListSortDirection.Ascending));
                this.dbCalibrationMeasurements.ItemsSource = this.dvs_CalibrationMeasurements.View;
                this.dbCalibrationMeasurements.UpdateLayout();

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Binds the temperature grid to the session's list, grouped and sorted ascending by
        /// weightset, with the corrected ADC column supplied by calculatedADC_value_QueryValue.
        /// ButtonAddTemp counts these groups as completed runs.
        /// </summary>
        private void LoadTemperatureMeasurentList()
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);
            try
            {
                this.temmeaslist = calibration_measurements.temperaturemeasurements;
                dvs_TemperatureMeasurements = null;
                dvs_TemperatureMeasurements = new DataGridCollectionViewSource()
                {
                    AutoFilterMode = AutoFilterMode.And
                };
                this.dvs_TemperatureMeasurements.GroupDescriptions.Clear();
                this.dvs_TemperatureMeasurements.GroupDescriptions.Add(new PropertyGroupDescription("weightset"));
                this.dvs_TemperatureMeasurements.SortDescriptions.Clear();
                this.dvs_TemperatureMeasurements.SortDescriptions.Add(new SortDescription("weightset", ListSortDirection.Ascending));
                this.dvs_TemperatureMeasurements.Source = this.temmeaslist;
                this.dvs_TemperatureMeasurements.ItemProperties.Add(UtilsXceed.GetColumnProperty(typeof(double), "calculated_ADCvalue", this.calculatedADC_value_QueryValue));
                this.dbTemperatureMeasurements.ItemsSource = this.dvs_TemperatureMeasurements.View;
                this.dbTemperatureMeasurements.UpdateLayout();

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Stores the sensor assembly's data while a wait window is shown
        /// </summary>
        /// <param name="selfStorableSensorAssembly"></param>
        /// <returns>Whether there was nothing to store or storing failed</returns>
        private bool WaitOnSensorStorageHasError(ISelfStorable selfStorableSensorAssembly)
        {
            // With nothing to store the result is true, so callers skip the repository step
            // exactly as they would after a failed store.
            if(selfStorableSensorAssembly == null)
            {
                return true;
            }

            var error = false;

            // Store runs through the modal wait window's doAction, queued with QueueInvoke; an
            // exception from Store is reported and sets the error flag returned below.
            WELRORA.UtilsManaged.WpfControlExtensions.QueueInvoke(()=> 
            {
                new WindowModalPleaseWait(Window.GetWindow(this), CondorSigma.Resources.Please_wait_while_the_calibration_data_is_being_stored_in_the_sensors_eeprom)
                .doAction(() =>
                 {
                     try
                     {
                         selfStorableSensorAssembly.Store();
                     }
                     catch(Exception ex)
                     {
                         // log
                         Utils.HandleException(ex);
                         error = true;
                     }
                 });
            });
 
            return error;
        }

        /// <summary>
        /// Fits a polynomial calibration from the averaged lifts, shows the fit in the trace, asks
        /// whether to store it and, on Yes, writes the coefficients to the sensor and the session
        /// to the repository. It returns true only after a complete store, and false on refusal,
        /// failure or missing data.
        /// </summary>
        private bool CalculateCalibration()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                if(curassm != null)
                {
                    var cursensor = curassm.Sensor;
                    if(cursensor != null)
                    {
                        // The raw bytes of the current calibrations are captured before anything
                        // changes, for UpdatePreviousCalibration.
                        byte[] previouscalibration = cursensor.CalibrationData?.GetByteArrayFromCalibrationData();
                        byte[] previoustemperaturecalibration = cursensor.TemperatureCalibrationData?.GetByteArrayFromCalibrationData();
                        ICalibrationDataPolynominal curcalibration = null;
                        // Any calibration data that is not polynomial is replaced by new
                        // BaseCalibrationData so polynomial coefficients can be written.
                        if(cursensor.CalibrationData is ICalibrationDataPolynominal)
                        {
                            System.Diagnostics.Trace.WriteLine("Calibration data already of polynomial type");
                            curcalibration = cursensor.CalibrationData as ICalibrationDataPolynominal;
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Create new calibration data, old data of multi segmented type.");
                            cursensor.CalibrationData = new BaseCalibrationData();
                            curcalibration = cursensor.CalibrationData as ICalibrationDataPolynominal;
                        }
                        if(curcalibration != null)
                        {
                            var calorder = curcalibration.GetCalibrationOrder();
                            double[] setpoints; double[] averagedADC;
                            // Index 0 of both arrays is the origin, so nrofpoints is the number of
                            // distinct setpoints plus one. An empty measurement list leaves the
                            // arrays null, the Length read below throws, and the outer catch makes
                            // the method return false.
                            DetermineSetpointsAndAverages(out setpoints, out averagedADC);

                            var nrofpoints = setpoints.Length;
                            // Two points, the origin and one setpoint, give a straight line
                            // through zero: a comparer average of 10 N at an averaged ADC of 5000
                            // gives coefficient 1 = 10 / 5000 = 0.002 and coefficient 0 = 0.
                            if(nrofpoints == 2)
                            {
                                var coefficients = new double[nrofpoints];
                                var calculatedvals = new double[averagedADC.Length];
                                coefficients[0] = 0;
                                coefficients[1] = setpoints[1] / averagedADC[1];
                                // Evaluates the sum of coefficient i times ADC to the power i at
                                // each averaged ADC, only for the trace; with the numbers above 0
                                // + 0.002 × 5000 = 10, a bias of 0.
                                for(int i = 0; i < coefficients.Length; i++)
                                {
                                    System.Diagnostics.Trace.WriteLine("Coefficient Nr : " + i.ToString() + " value: " + coefficients[i].ToString());
                                    for(int j = 0; j < averagedADC.Length; j++)
                                    {
                                        calculatedvals[j] = calculatedvals[j] + (coefficients[i] * Math.Pow(averagedADC[j], i));
                                    }
                                }
                                for(int i = 0; i < averagedADC.Length - 1; i++)
                                {
                                    System.Diagnostics.Trace.WriteLine("Weight : " + setpoints[i].ToString() + " Average : " + averagedADC[i].ToString() + " calculated weight: " + calculatedvals[i].ToString() + " bias: " + (setpoints[i] - calculatedvals[i]).ToString());
                                }

                                // The confirmation defaults to Yes; answering No falls through to
                                // the final return false and nothing is stored.
                                MessageBoxResult dialogResult = Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                                if(dialogResult == MessageBoxResult.Yes)
                                {
                                    cursensor.SetCalibrationValues(coefficients);

                                    {
                                        // A failed sensor store returns false before the
                                        // calibration time, the session or the repository are
                                        // touched.
                                        if(WaitOnSensorStorageHasError(curassm as ISelfStorable))
                                        {
                                            return false;
                                        }
                                    }
                                    curcalibration.UpdateCalibrationTime();
                                    this.calibration_measurements.finishdatetime = DateTimeOffset.Now;
                                    sensor_setting.SSET_CalibrationChange = false;
                                    sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);

                                    repository.SavePendingChanges();

                                    // After the session is saved, the newest calibration history
                                    // entry is flagged as a calibration change.
                                    SetCalibrationChangeForHistory(curassm);

                                    // Refreshing the snapshot keeps the next SaveCalibrationData
                                    // from writing the same session again.
                                    calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(calibration_measurements);
                                    return true;
                                }
                            }
                            else if(nrofpoints > 2)
                            {
                                // With three or more points the coefficients come from
                                // LinearRegression on a design matrix with calorder + 1 rows: row
                                // 0 is all ones and row j holds each point's ADC to the power j.
                                // For calorder 2 a point at ADC 5000 gives the column 1, 5000,
                                // 25000000.
                                var weights = new double[nrofpoints];
                                var xmatrix = new double[calorder + 1, nrofpoints];
                                var variances = new double[nrofpoints];

                                for(int i = 0; i < nrofpoints; i++)
                                {
                                    xmatrix[0, i] = 1;
                                    double power = averagedADC[i];
                                    for(int j = 1; j <= calorder; j++)
                                    {
                                        xmatrix[j, i] = power;
                                        power *= averagedADC[i];
                                    }
                                    weights[i] = setpoints[i];
                                    // The origin point is given double.MaxValue as its variance
                                    // and every other point 1 divided by its averaged ADC, so an
                                    // ADC of 5000 gives 0.0002.
                                    if(setpoints[i] == 0)
                                    {
                                        variances[i] = double.MaxValue;
                                    }
                                    else
                                    {
                                        variances[i] = 1 / averagedADC[i];
                                    }
                                }
                                LinearRegression reg = new LinearRegression();
                                var coefficients_status = reg.Regress(weights, xmatrix, variances);
                                System.Diagnostics.Trace.WriteLine("Regression performed. Status: " + coefficients_status.ToString());
                                // A false status skips storing, and the method returns false.
                                if(coefficients_status)
                                {
                                    var coefficients = reg.C;
                                    var calculatedvals = new double[averagedADC.Length];
                                    for(int i = 0; i < coefficients.Length; i++)
                                    {
                                        // The constant term is forced to 0 after the regression,
                                        // so an ADC of 0 always yields 0; the trace shows the fit
                                        // with that change.
                                        if(i == 0)
                                        {
                                            coefficients[i] = 0;
                                        }
                                        System.Diagnostics.Trace.WriteLine("Coefficient Nr : " + i.ToString() + " value: " + coefficients[i].ToString());
                                        for(int j = 0; j < averagedADC.Length; j++)
                                        {
                                            calculatedvals[j] = calculatedvals[j] + (coefficients[i] * Math.Pow(averagedADC[j], i));
                                        }
                                    }
                                    for(int i = 0; i < averagedADC.Length - 1; i++)
                                    {
                                        System.Diagnostics.Trace.WriteLine("Weight : " + setpoints[i].ToString() + " Average : " + averagedADC[i].ToString() + " calculated weight: " + calculatedvals[i].ToString() + " bias: " + (setpoints[i] - calculatedvals[i]).ToString());
                                    }

                                    MessageBoxResult dialogResult = Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                                    if(dialogResult == MessageBoxResult.Yes)
                                    {
                                        // Before the new coefficients replace the old ones, the
                                        // session's previous calibration slots are updated,
                                        // possibly after asking the operator.
                                        UpdatePreviousCalibration(previouscalibration, previoustemperaturecalibration);

                                        cursensor.SetCalibrationValues(coefficients);

                                        {
                                            if(WaitOnSensorStorageHasError(curassm as ISelfStorable))
                                            {
                                                return false;
                                            }
                                        }
                                        curcalibration.UpdateCalibrationTime();
                                        this.calibration_measurements.finishdatetime = DateTimeOffset.Now;
                                        sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);
                                        sensor_setting.SSET_CalibrationChange = false;
                                        repository.SavePendingChanges();

                                        SetCalibrationChangeForHistory(curassm);

                                        calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(calibration_measurements);
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                //too few points
                                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.No_calibration_results_available, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Flags the newest calibration history entry of the assembly and saves; with no history or
        /// no entries nothing happens.
        /// </summary>
        private void SetCalibrationChangeForHistory(ISensorAssembly sensorAssembly)
        {
            var history = this.repository.GetCalibrationHistory(sensorAssembly);
            var history_entry = history?.LastOrDefault();
            if(history_entry != null)
            {
                history_entry.SHIS_CalibrationChange = true;
                repository.SavePendingChanges();
            }
        }

        /// <summary>
        /// Builds a piecewise-linear calibration with one segment between each pair of neighbouring
        /// points, sorted by comparer average, with the origin as the first point. It requires the
        /// averaged ADC to rise strictly from point to point, asks before storing and returns true
        /// only after a complete store.
        /// </summary>
        private bool CalculateSegmentedCalibration()
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.LogFunctionCall(this);
            try
            {
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                if(curassm != null)
                {
                    var cursensor = curassm.Sensor;
                    if(cursensor != null)
                    {
                        byte[] previouscalibration = cursensor.CalibrationData?.GetByteArrayFromCalibrationData();
                        byte[] previoustemperaturecalibration = cursensor.TemperatureCalibrationData?.GetByteArrayFromCalibrationData();
                        SensorCalibrationDataWithMultipleSegments calibrationwithsegments = null;
                        double[] setpoints; double[] averagedADC;
                        DetermineSetpointsAndAverages(out setpoints, out averagedADC);

                        var len = setpoints.Length;
                        var sp = setpoints.ToList();
                        // The points are walked in ascending setpoint order, while the matching
                        // ADC average is found by looking up each value's position in the unsorted
                        // list.
                        var orderedsp = setpoints.OrderBy(w =>{ return w; });

                        try
                        {
                            // The length includes the origin, so any non-empty measurement list
                            // passes this test.
                            if(len > 1)
                            { //at least two setpoints
                                var prevset = orderedsp.ElementAt(0);
                                var prevpos = sp.IndexOf(prevset);
                                var prevadc = averagedADC[prevpos];

                                calibrationwithsegments = new SensorCalibrationDataWithMultipleSegments();
                                for(int i = 1; i < len; i++)
                                {
                                    var currset = orderedsp.ElementAt(i);
                                    var currpos = sp.IndexOf(currset);
                                    var curradc = averagedADC[currpos];

                                    if(curradc > prevadc)
                                    { //expect the sensor to increase, either tensile or compression !!!
                                        var segm = new SingleSensorCalibrationDataSegment();
                                        segm.StartADCount = Convert.ToInt32(Math.Round(prevadc, 0));
                                        segm.StopADCount = Convert.ToInt32(Math.Round(curradc, 0));
                                        // A segment from (0 N, ADC 0) to (10 N, ADC 5000) gets
                                        // Factor1 = 10 / 5000 = 0.002 and Factor0 = 0; the next
                                        // one to (20 N, ADC 10100) gets Factor1 = 10 / 5100 ≈
                                        // 0.00196 and Factor0 = 10 − 0.00196 × 5000 ≈ 0.196. The
                                        // start and stop counts are the ADC averages rounded to
                                        // whole numbers.
                                        segm.Factor1 = (currset - prevset) / (curradc - prevadc);
                                        segm.Factor0 = prevset - (segm.Factor1 * prevadc);
                                        System.Diagnostics.Trace.WriteLine("Show segment data: " + segm.ToString());
                                        calibrationwithsegments.Segments.Add(segm);
                                        prevset = currset;
                                        prevadc = curradc;
                                    }
                                    else
                                    {
                                        // An equal or falling ADC average aborts the whole
                                        // calculation with a CalibrationException; the inner catch
                                        // reports it, and the method returns false with nothing
                                        // stored.
                                        if(curradc == prevadc)
                                        {
                                            throw new CalibrationException("The previous and current average ADC values can not be the same! Prev average ADC: " + prevadc.ToString() + " Current average ADC: " + curradc.ToString(), ApplicationErrors.CalibrationIdenticalAverageADC);
                                        }
                                        else
                                        {
                                            throw new CalibrationException("Unexpected decline in average ADC. Prev weight: " + prevset.ToString() + " Current Weight: " + currset.ToString() + " Prev average ADC: " + prevadc.ToString() + " Current average ADC: " + curradc.ToString(), ApplicationErrors.CalibrationDeclineInAverageADC);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                                    CondorSigma.Resources.Multisegmented_calibration_requires_at_least_2_weights_Make_sure_to_add_an_additional_weight, CondorSigma.Resources.Title_calibration_error,
                                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                                return false;
                            }

                            if(calibrationwithsegments != null)
                            {
                                // This confirmation defaults to No, unlike the polynomial path
                                // where it defaults to Yes.
                                System.Windows.MessageBoxResult dialogResult = Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Calibration_coefficients_have_been_calculated_Should_the_coefficients_be_stored_in_the_sensor, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                                if(dialogResult == System.Windows.MessageBoxResult.Yes)
                                {
                                    // LastCalibrationTime is set before the sensor store and
                                    // UpdateCalibrationTime is called only after a successful one.
                                    calibrationwithsegments.LastCalibrationTime = DateTime.Now;
                                    UpdatePreviousCalibration(previouscalibration, previoustemperaturecalibration);
                                    cursensor.CalibrationData = calibrationwithsegments;
                                    Trace.WriteLine("Sensor calibration data has been set" + cursensor.CalibrationData.ToString());
                                    {
                                        if(WaitOnSensorStorageHasError(curassm as ISelfStorable))
                                        {
                                            return false;
                                        }
                                    }
                                    calibrationwithsegments.UpdateCalibrationTime();
                                    this.calibration_measurements.finishdatetime = DateTimeOffset.Now;

                                    sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);
                                    sensor_setting.SSET_CalibrationChange = false;
                                    repository.SavePendingChanges();

                                    SetCalibrationChangeForHistory(curassm);

                                    calmeasxmlstring = this.StoreCalibrationMeasurementsToXMLString(calibration_measurements);
                                    return true;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// With no temperature calibration the raw ADC count is returned unchanged; otherwise the
        /// temperature calibration corrects it using the temperature ADC of the same lift.
        /// </summary>
        private double DetermineCalibrationADC(double adccounts, double tempadc)
        {
            if(this.curtemdata == null)
            {
                return adccounts;
            }
            var tempcalibratedadc = this.curtemdata.ApplyCalibration(adccounts, tempadc);
            return tempcalibratedadc;
        }

        /// <summary>
        /// Averages the lifts per distinct setpointvalue, in order of first appearance, after an
        /// origin entry of 0 and 0. Lifts at setpointvalue 10 with comparers 9.98 and 10.02 and ADC
        /// 5000 and 5010 give comparers {0, 10.00} and avgs {0, 5005} when there is no temperature
        /// correction. With an empty or null list both outputs stay null.
        /// </summary>
        private void DetermineSetpointsAndAverages(out double[] comparers, out double[] avgs)
        {
            comparers = null;
            avgs = null;
            var calibrationlist = calibration_measurements.calibrationmeasurements;
            if(calibrationlist?.Count > 0)
            {
                var setpoints = calibrationlist.Select(meas => { return meas.setpointvalue; }).Distinct().ToArray();
                var len = setpoints.Length + 1;
                comparers = new double[len];
                avgs = new double[len];

                int i = 1;
                comparers[0] = 0;
                avgs[0] = 0;

                foreach(var setpointval in setpoints)
                {
                    // The comparer average, not setpointvalue, becomes the force value the
                    // calculations fit against.
                    var cmps = calibrationlist.Where(meas => { return meas.setpointvalue == setpointval; }).Select(meas => { return meas.compvalue; });
                    comparers[i] = cmps.Average();

                    var avgADC = calibrationlist.Where(meas => { return meas.setpointvalue == setpointval; }).Select(meas => { return this.DetermineCalibrationADC(meas.ADC, meas.temperatureADC); });
                    avgs[i] = avgADC.Average();

                    i++;
                }
            }
        }

        /// <summary>
        /// An empty or null temperature list makes all three outputs null; ButtonCalculateTemp then
        /// fails on their Length and reports it.
        /// </summary>
        private void DetermineTempADCandForceADCAverages(out double[] averagedTemperatureADCs, out double[] normalisedAveragedForceADCs, out double[] averagedForceADCs)
        {
            var temperaturelist = calibration_measurements.temperaturemeasurements;
            if(Utils.IsNullOrEmpty(temperaturelist))
            {
                averagedTemperatureADCs = null;
                normalisedAveragedForceADCs = null;
                averagedForceADCs = null;
                return;
            }
            CalibrationHelpers.DetermineTempADCandForceADCAverages(temperaturelist, out averagedTemperatureADCs, out normalisedAveragedForceADCs, out averagedForceADCs);
        }

        /// <summary>
        /// Truncates toward zero after scaling to millinewtons: 1.2345 N becomes 1234 and −1.2345 N
        /// becomes −1234. Values whose millinewton count exceeds the Int32 range are traced and the
        /// OverflowException is rethrown.
        /// </summary>
        private Int32 FromForceNewtontoMilliNewton(double force)
        {
            var mN = force * 1000.0d;
            try
            {
                return Convert.ToInt32(Math.Truncate(mN));
            }
            catch(OverflowException)
            {
                Trace.WriteLine(string.Format("OverFlowException in FromForceNewtontoMilliNewton({0})", force));
                throw;
            }
        }

        /// <summary>
        /// Process the measurements results
        /// </summary>
        private void ProcessMeasurementResult(IMeasurement measurement, int liftnr, double setpointvalue, double comparer, double factor, string weighset)
        {
            //Process measurement results!!!
            Utils45.LogFunctionCall(this);
            if(measurement == null)
            {
                return;
            }
            try
            {
                // The measurement is cast to IMeasurementRequiringBondTester; a measurement of
                // another type throws here, and the outer catch reports it.
                var method = ((IMeasurementRequiringBondTester)measurement).Method;
                if(method != null)
                {
                    double setpoint = 0;
                    // Force-gauge methods record the setpoint value in the setpoint column, and
                    // all other methods record the measured comparer.
                    if(method is IMethodForceGaugeCalibration)
                    {
                        setpoint = setpointvalue;
                    }
                    else
                    {
                        setpoint = comparer;
                    }

                    // Only lifts after the prelifts are stored and renumbered from 1: with two
                    // prelifts, lifts 1 and 2 are skipped and lift 3 is stored as lift 1.
                    if(liftnr > calibration_measurements.nrofprelifts)
                    { // skip the preliftnrs
                        Utils.ReportProgress("storing calibration measurement");
                        List<ITestResult> results = measurement.TestResults;
                        if(results != null)
                        {
                            foreach(ITestResult result in results)
                            {
                                TestResultSingleDouble forceresult = result as TestResultSingleDouble;
                                // Of the measurement's results, only CalibrationForcePeakValue
                                // results of type TestResultSingleDouble produce rows.
                                if(forceresult != null && forceresult.TestResultType == TestResultType.CalibrationForcePeakValue)
                                {
                                    var behaviorstring = "";
                                    int nroflifts = 0;
                                    var filename = "";
                                    if(temperaturemode)
                                    {
                                        if(((IMeasurementRequiringBondTester)measurement).SensorAssembly != null)
                                        {
                                            // The run label, the lift number and the graph file
                                            // name are worked out here on the worker thread.
                                            behaviorstring = "Run " + (nrtemperatureruns + 1).ToString();
                                            nroflifts = liftnr - this.calibration_measurements.nrofprelifts;
                                            // The graph file name uses the setpoint value, not the
                                            // comparer, so the delete and graph menu items find it
                                            // again from the row's setpoint.
                                            filename = Path.Combine(machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(this.FromForceNewtontoMilliNewton(setpointvalue), nroflifts));
                                        }
                                        // The row is added and selected, the grid scrolled to it
                                        // and the measurement written to its graph file, all
                                        // inside one action.
                                        Action EmitCalibrationMeasurements = () =>
                                        {
                                            try
                                            {
                                                var meas = calibration_measurements.AddTemperatureMeasurement(setpoint, comparer, factor, behaviorstring, nroflifts, forceresult.Value, ((IMeasurementRequiringBondTester)measurement).SensorTemperature, ((IMeasurementRequiringBondTester)measurement).SensorTemperatureADC);
                                                dbTemperatureMeasurements.BringItemIntoView(meas);
                                                dbTemperatureMeasurements.CurrentItem = meas;
                                                dbTemperatureMeasurements.SelectedItem = meas;
                                                dbTemperatureMeasurements.SelectedIndex = dvs_TemperatureMeasurements.View.CurrentPosition;

                                                XmlUtils.XmlWriteWithTypeInfoFile(filename, "Measurement", measurement as IXmlSerializable);
                                            }
                                            catch(Exception ex)
                                            {
                                                Utils.HandleException(ex);
                                            }
                                        };

                                        // Dispatcher.Invoke runs the action on the UI thread,
                                        // because the grid's bound list is changed, and blocks the
                                        // worker until it has finished, at Background priority.
                                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, EmitCalibrationMeasurements);
                                    }
                                    else
                                    {
                                        nroflifts = liftnr - this.calibration_measurements.nrofprelifts;
                                        behaviorstring = weighset;
                                        filename = Path.Combine(machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(this.FromForceNewtontoMilliNewton(setpointvalue), nroflifts));

                                        Action EmitCalibrationMeasurements = () =>
                                        {
                                            try
                                            {
                                                var meas = calibration_measurements.AddCalibrationMeasurement(setpoint, comparer, factor, behaviorstring, nroflifts, forceresult.Value, ((IMeasurementRequiringBondTester)measurement).SensorTemperature, ((IMeasurementRequiringBondTester)measurement).SensorTemperatureADC);
                                                dbCalibrationMeasurements.BringItemIntoView(meas);
                                                dbCalibrationMeasurements.CurrentItem = meas;
                                                dbCalibrationMeasurements.SelectedItem = meas;
                                                dbCalibrationMeasurements.SelectedIndex = dvs_CalibrationMeasurements.View.CurrentPosition;

                                                XmlUtils.XmlWriteWithTypeInfoFile(filename, "Measurement", measurement as IXmlSerializable);
                                            }
                                            catch(Exception ex)
                                            {
                                                Utils.HandleException(ex);
                                            }
                                        };

                                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, EmitCalibrationMeasurements);
                                    }
                                }
                            }
                        }
                        // Saving after each stored lift means finished lifts survive if the run is
                        // stopped or fails later.
                        this.SaveCalibrationData();
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion [- Business Logic -]

        #region [- Event handling of datagrid -]

        /// <summary>
        /// Supplies calculated_value: the ADC is first temperature-corrected when temperature data
        /// exists, and the calibration is then applied; without calibration data the cell stays
        /// null.
        /// </summary>
        private void calculated_value_QueryValue(object sender, DataGridItemPropertyQueryValueEventArgs e)
        {
            e.Value = null;
            var record = e.Item as CalibrationMeasurement;
            if(record != null)
            {
                if(this.curtemdata != null && this.curcaldata != null)
                {
                    e.Value = this.curcaldata.ApplyCalibration(this.curtemdata.ApplyCalibration(record.ADC, record.temperatureADC));
                }
                else if(this.curcaldata != null)
                {
                    e.Value = this.curcaldata.ApplyCalibration(record.ADC);
                }
            }
        }

        /// <summary>
        /// Supplies the temperature-corrected ADC of a temperature row; without temperature data
        /// the cell stays null.
        /// </summary>
        private void calculatedADC_value_QueryValue(object sender, DataGridItemPropertyQueryValueEventArgs e)
        {
            e.Value = null;
            var record = e.Item as TemperatureMeasurement;
            if(record != null && this.curtemdata != null)
            {
                e.Value = this.curtemdata.ApplyCalibration(record.ADC, record.temperatureADC);
            }
        }

        /// <summary>
        /// Supplies tempcorrec_value for calibration rows with the same correction as the
        /// temperature grid's ADC column.
        /// </summary>
        private void column_tempfactor_QueryValue(object sender, DataGridItemPropertyQueryValueEventArgs e)
        {
            e.Value = null;
            var record = e.Item as CalibrationMeasurement;
            if(record != null && this.curtemdata != null)
            {
                e.Value = this.curtemdata.ApplyCalibration(record.ADC, record.temperatureADC);
            }
        }
        #endregion 

        #region [- Eventhandling of context menu -]

        /// <summary>
        /// Guards against a calibration type that does not match the method: Weight with a
        /// force-gauge method, or ForceGauge with any other method.
        /// </summary>
        private void comboCalibrationTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(comboCalibrationTypes.IsLoaded)
                {
                    var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                    if(curassm != null)
                    {
                        var caltype = calibration_measurements.calibrationtype;

                        var IsForceCalMethod = calibration_measurements.calibrationmethod is IMethodForceGaugeCalibration;

                        // The type is read from calibration_measurements.calibrationtype.
                        if(caltype == CalibrationTypes.Weight && IsForceCalMethod || caltype == CalibrationTypes.ForceGauge && !IsForceCalMethod)
                        {
                            if(Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F2_the_calibration_type_does_not_correspond_to_the_method,
                                caltype, calibration_measurements.calibrationmethod.GetType().Name),
                                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                // On Yes all measurements are discarded and a new session of the
                                // selected type starts, with an empty snapshot so the next save
                                // writes it; on No the stored session is reloaded from the
                                // repository.
                                this.calmeasxmlstring = "";
                                calibration_measurements = new CalibrationMeasurements(this.machineParameters.CurrentUser, this.repository);
                                calibration_measurements.InitCalibrationMeasurements(curassm, caltype, this.machineParameters.AvailableMethodTypes);
                                calibration_measurements.SetCalibrationTarget(this.Tester.AccuracyInBits);
                                this.PreparedatagridAndSliders();
                                this.ShowMethodInfo();
                                this.LoadCalibrationMeasurementList();
                                this.ReducePowerToTheStages();
                            }
                            else
                            {
                                LoadCurrentAssembliesData();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Initializes the report window for printing and exporting calibration Results.
        /// </summary>
        /// <param name="measurements">The measurements to report.</param>
        /// <param name="reportMode">The report mode.</param>
        private void LaunchWindow<T>(IList<T> measurements, ENReportModes reportMode) where T : CalibrationMeasurement
        {
            // The session's previous calibration data is saved here and restored in finally, so a
            // history entry picked for the report applies to this report only.
            var previouscal = calibration_measurements.PreviousCalibrationData;
            try
            {
                // When history is requested, the dialog's static CalibrationData, if any, becomes
                // the previous calibration for the report.
                if(CheckBoxUseHistory.IsChecked == true)
                {
                    WindowPreviousCalibrationForSensor dia = new WindowPreviousCalibrationForSensor(Window.GetWindow(this), this.Tester.CurrentlyActiveSensorAssembly);
                    dia.ShowDialog();
                    if(WindowPreviousCalibrationForSensor.CalibrationData != null)
                    {
                        calibration_measurements.PreviousCalibrationData = WindowPreviousCalibrationForSensor.CalibrationData;
                    }
                }
                // The wait cursor stays on while the report is prepared; edit mode removes it
                // before the interactive editor opens, and the other modes remove it in finally.
                Mouse.OverrideCursor = Cursors.Wait;
                var printReport = new PrintCalibrationReport();
                printReport.Initialize(Window.GetWindow(this), this.Tester, this.repository, this.machineParameters, this.machineParameters,
                    this.machineParameters.CurrentUser, this.calibration_measurements, measurements, this.showprevious);

                if(reportMode == ENReportModes.Edit)
                {
                    Mouse.OverrideCursor = null;
                    printReport.LoadReportEditor();
                }
                else if(reportMode == ENReportModes.Printing)
                {
                    printReport.LoadPrinterPreview();

                }
                else
                {
                    printReport.ExportReportData(false);
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                calibration_measurements.PreviousCalibrationData = previouscal;
                Mouse.OverrideCursor = null;
            }
        }

        #endregion [- Event handling of user -]

        #region [- Tester stuff -]

        /// <summary>
        /// Set the state of the controller
        /// </summary>
        private void SetCalibrationMode()
        {
            Utils45.LogFunctionCall(this);
            // Puts the tester into calibration mode and turns on its sensor filter;
            // UnsetCalibrationMode makes the opposite calls in the same order.
            this.Tester.EnableCalibrationMode(true, true);
            this.Tester.ApplySensorFilter(true);
        }

        /// <summary>
        /// Set the state of the controller and let threads determine when the state is actually switched
        /// </summary>
        private void UnsetCalibrationMode()
        {
            Utils45.LogFunctionCall(this);
            this.Tester.EnableCalibrationMode(false, true);
            this.Tester.ApplySensorFilter(false);
        }


        /// <summary>
        /// Runs the calibration method
        /// </summary>
        /// <param name="calmethod">The calibration method.</param>
        private Action RunCalibrationMethod(IMethodCalibration calmethod)
        {
            // The returned action runs one calibration run on whichever thread
            // Tester.PerformAction uses. It raises RunningCalibration, executes prelifts and
            // lifts, stores each result, and saves the session in finally when the loop completed
            // and the run was not stopped.
            return () =>
            {
                this.RunningCalibration = true;
                var calwasperformed = false;
                var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                try
                {
                    Utils45.GetNameOfCallingFunction();
                    // A missing or invalid assembly ends the run with a CalibrationException
                    // before anything is measured.
                    if(curassm == null || !curassm.IsValid())
                    {
                        throw new CalibrationException("No sensor available or sensor not valid", ApplicationErrors.CalibrationNoValidSensor);
                    }
                    calibration_measurements.Set(curassm);

                    this.SetCalibrationMode();

                    double? setpointvalue = null,
                            setpointvalue2 = null;
                    double comparer = 0,
                        factor = 1.0;
                    string weightset = null;
                    var converter = new FormatterForceToUserPreference();
                    var force = curassm.GetForceRange();
                    // A force range of 0 from GetForceRange is rejected with a message containing
                    // the sensor's maximum force in the user's unit.
                    if(force == 0)
                    {
                        throw new CalibrationException($"Current sensor {curassm.Sensor?.SerialNumber} has a maximum force of {converter.Convert(curassm.Sensor?.MaxValue, typeof(string), null, UnitForcePreset.Culture)} {UnitForcePreset.UnitInBrackets}. This maximum force is not supported for the currently available force ranges. Please adjust the maximum force or make a requirement to add a new force range to the available ranges.", ApplicationErrors.CalibrationForceRangeNotSupported);
                    }
                    comparer = force;
                    // Temperature runs use a fixed setpoint: force-gauge methods get 100 through
                    // SetSetPointValue and other methods use the force range; all other runs take
                    // setpoint, factor and weight set from the method.
                    if(this.temperaturemode)
                    {
                        if(this.calibration_measurements.calibrationmethod is IMethodForceGaugeCalibration method)
                        {
                            setpointvalue = 100; method.SetSetPointValue((double)setpointvalue);

                        }
                        else
                        {
                            setpointvalue = force;
                        }
                    }
                    else
                    {
                        calmethod.GetSetPointValue(this.Tester, out setpointvalue, out factor, out weightset);
                    }
                    // Tool protection is disabled before the first lift.
                    this.Tester.DisableToolProtection();
                    // A null setpoint skips all lifts, and because nothing was performed, finally
                    // saves nothing.
                    if(setpointvalue.HasValue)
                    {
                        var nrofpreliftsdone = this.calibration_measurements.nrofprelifts;
                        calmethod.Init();
                        // The loop makes nrofprelifts + nroflifts passes: with 5 lifts and 2
                        // prelifts, passes 1 and 2 are prelifts and passes 3 to 7 are measured
                        // lifts.
                        for(int i = 1; i <= this.calibration_measurements.nroflifts + nrofpreliftsdone; i++)
                        {
                            // Both the stop flag and a tester abort are checked before each lift,
                            // so a stop takes effect after the current lift.
                            if(this.RunningCalibration == false || this.Tester.AbortInProgress)
                            {
                                break; //allow cancelation
                            }
                            IMeasurement measurement = null;
                            if(i <= nrofpreliftsdone)
                            {
                                //do the prelifts with broken sensor ref. 71911;
                                measurement = this.Tester.ExecMethod(calmethod, true, false, false);
                            }
                            else
                            {
                                measurement = this.Tester.ExecMethod(calmethod, false, false, false);
                            }
                            if(measurement != null)
                            {
                                measurement.Calculate();
                                if(!this.temperaturemode)
                                {
                                    // Outside temperature mode the comparer and weight set are
                                    // read again after each lift, so every row carries the values
                                    // of its own lift.
                                    calmethod.GetComparerAndWeighset(out comparer, out weightset, out _);
                                }
                                ProcessMeasurementResult(measurement, i, (double)setpointvalue, comparer, factor, weightset);
                            }
                        }
                        // The method is initialised both before and after the loop.
                        calmethod.Init();
                        calwasperformed = true;

                    }

                }
                finally
                {
                    // The session is saved only when the loop completed and the run was not
                    // stopped; a stopped run keeps the lifts already saved one by one in
                    // ProcessMeasurementResult.
                    if(this.RunningCalibration && calwasperformed)
                    {
                        sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);
                        sensor_setting.SSET_CalibrationChange = false;
                        repository.SavePendingChanges();
                        this.calmeasxmlstring = this.StoreCalibrationMeasurementsToXMLString(calibration_measurements);

                        Utils.ReportProgress("Add weight finished, calibration measurements are saved");
                        calwasperformed = false;

                    }
                    // The flag is cleared on every exit, including exceptions, so the stop state
                    // never stays raised.
                    this.RunningCalibration = false;
                }

            };
        }

        /// <summary>
        /// Executes the method on the sensor assembly
        /// </summary>
        /// <param name="calMethod"></param>
        /// <param name="cancel"></param>
        private Task PerformCalibration(IMethodCalibration calMethod, CancellationToken cancel)
        {
            // The parent window is found and set on the UI thread before the work moves to a
            // worker task. A token cancelled before the task starts keeps it from running, and
            // PerformAction receives the same token.
            calMethod.SetParentWindow(Window.GetWindow(this));
            return Task.Run(() => { this.Tester.PerformAction(this.RunCalibrationMethod(calMethod), cancel); },cancel);
        }
        #endregion [- Tester stuff -]

        #region [- Context menu -]

        #region [- Support for (un)collapsing context menu items'visibility -]

        /// <summary>
        /// Each item of the menu must be a MenuItem, because the cast throws for anything else.
        /// </summary>
        private static void CollapseAllContextMenuItems(ContextMenu menu)
        {
            foreach(var menuitem in menu.Items)
            {
                ((MenuItem)menuitem).Visibility = Visibility.Collapsed;
            }
        }
        private static void UncollapseAllContextMenuItems(ContextMenu menu)
        {
            foreach(var menuitem in menu.Items)
            {
                ((MenuItem)menuitem).Visibility = Visibility.Visible;
            }
        }

        #endregion


        /// <summary>
        /// Converts a force to mass in the current user's culture, or in the invariant culture when
        /// there is no user or culture, and formats it for messages; an empty string comes back
        /// when the conversion does not produce a double.
        /// </summary>
        private string FromForcetoString(double weight)
        {
            var user = machineParameters.CurrentUser;
            if(user != null && user.Culture != null)
            {
                var val = (new CalculateFromForcetoMassToUserPreference()).Convert(weight, typeof(double), null, user.Culture);
                if(val != null && val.GetType() == typeof(double))
                {
                    var uiStringVal = (new FormatterMassToUserPreference()).Convert((double)val, typeof(string), null, user.Culture).ToString();
                    return uiStringVal;
                }
            }
            else
            {
                var val = (new CalculateFromForcetoMassToUserPreference()).Convert(weight, typeof(double), null, CultureInfo.InvariantCulture);
                if(val != null && val.GetType() == typeof(double))
                {
                    var uiStringVal = (new FormatterMassToUserPreference()).Convert((double)val, typeof(string), null, CultureInfo.InvariantCulture).ToString();
                    return uiStringVal;
                }
            }
            return "";
        }

        #endregion [- Context menu -]

        #region [- Event handling of buttons -]

        /// <summary>
        /// Clearing RunningCalibration ends the lift loop before its next lift, and Abort stops the
        /// tester.
        /// </summary>
        private void buttonStopCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                this.RunningCalibration = false;
                this.Tester.Abort(false);

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The session is saved before the report is built.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SaveCalibrationData(); 
                this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Printing);
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SaveCalibrationData();
                this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Exporting);
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SaveCalibrationData();
                this.LaunchWindow(this.calibration_measurements.calibrationmeasurements, ENReportModes.Edit);
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }

        }

        /// <summary>
        /// The method's settings are kept as a string before the settings dialog opens; unless the
        /// dialog returns true, the method is rebuilt from that string, discarding any edits. The
        /// info panel and settings grid are refreshed in either case.
        /// </summary>
        private void ButtonMethodSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(this.calibration_measurements != null)
                {
                    var meth = this.calibration_measurements.calibrationmethod;
                    if(meth != null)
                    {
                        var methsettingstr = repository.MethodSettingtoString(meth);
                        var result = WELRORA.SPCModel.SPCModel.ShowMethodSettingsControl(meth);
                        if(result != true)
                        {
                            this.calibration_measurements.calibrationmethod = null;
                            this.calibration_measurements.calibrationmethod = repository.GetMethodSettingFromString(methsettingstr);
                        }
                        this.ShowMethodInfo();
                        this.PreparedatagridAndSliders();
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Fills the session's previous calibration slots from the sensor's old data. When a slot
        /// is already filled and matching old data exists, the operator is asked; Yes clears both
        /// filled slots so they take the new old data, No keeps them. An empty slot always takes
        /// the passed data, and null passed data never changes a slot.
        /// </summary>
        private void UpdatePreviousCalibration(byte[] previouscalibration,byte[] previoustemperaturecalibration)
        {

            if((previouscalibration != null && this.calibration_measurements.PreviousCalibrationData != null) || (previoustemperaturecalibration != null && this.calibration_measurements.PreviousTemperatureCalibrationData != null))
            {
                if(MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Calibration_Overwrite_Previous_Calibration,MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    if(this.calibration_measurements.PreviousCalibrationData != null)
                    {
                        this.calibration_measurements.PreviousCalibrationData = null;
                    }
                    if(this.calibration_measurements.PreviousTemperatureCalibrationData != null)
                    {
                        this.calibration_measurements.PreviousTemperatureCalibrationData = null;
                    }
                }
            }
            if(previouscalibration != null && this.calibration_measurements.PreviousCalibrationData == null)
            {
                this.calibration_measurements.PreviousCalibrationData = previouscalibration;
            }
            if(previoustemperaturecalibration != null && this.calibration_measurements.PreviousTemperatureCalibrationData == null)
            {
                this.calibration_measurements.PreviousTemperatureCalibrationData = previoustemperaturecalibration;

            }

        }

        /// <summary>
        /// Handles the Click event of the ButtonCalculate control.
        /// </summary>
        private void ButtonCalculate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                bool success = false;
                // The multi-segment flag chooses the fit: polynomial when clear, segmented when
                // set.
                if (!this.calibration_measurements.multisegment)
                {
                    success = CalculateCalibration();
                }
                else
                {
                    success = CalculateSegmentedCalibration();
                }
                
                // Only a stored calibration shows the calculated column and reloads calibration
                // data, sensor control and session, so the column reflects the new coefficients.
                if (success)
                {
                    this.column_calculated.Visible = true;
                    LoadCalibrationData();
                    LoadSensorControl();
                    LoadCurrentAssembliesData();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonCalculateTemp control.
        /// </summary>
        private void ButtonCalculateTemp_Click(object sender, RoutedEventArgs e)
        {
            // Fits the temperature compensation from the temperature runs and stores it in the
            // sensor after confirmation.
            Utils45.OperatorLogSend(this);
            try
            {
                double[] averagedTemperatureADCs, normalisedAveragedForceADCs, averagedForceADCs;
                DetermineTempADCandForceADCAverages(out averagedTemperatureADCs, out normalisedAveragedForceADCs, out averagedForceADCs);
                // At least two averaged entries of each array are needed.
                if(averagedTemperatureADCs.Length <= 1 || normalisedAveragedForceADCs.Length <= 1)
                {
                    throw new CalibrationException("For temperature calibration the maximum weight needs to be lifted at two different temperatures! Calculation not possible", ApplicationErrors.CalibrationTemperatureNotEnoughRuns);
                }
                // Identical force averages or identical temperature averages in the first two
                // entries leave the fit undetermined, so each case stops with its own
                // CalibrationException.
                if(normalisedAveragedForceADCs[1] == normalisedAveragedForceADCs[0])
                {
                    throw new CalibrationException(string.Format("Please check the sensor assembly's sensor. Both force values are {0} [AD Counts]", normalisedAveragedForceADCs[0]), ApplicationErrors.CalibrationTemperatureIdenticalValues);
                }
                if(averagedTemperatureADCs[1] == averagedTemperatureADCs[0])
                {
                    throw new CalibrationException(string.Format("Please check the sensor assembly's temperature sensor. Both values are {0} [AD Counts]", averagedTemperatureADCs[0]), ApplicationErrors.CalibrationTemperatureIdenticalValues);
                }
                double factor0, factor1;
                ICalculateCoefficientsTemperatureCalibrationForceSensor coefficientCalculator = new CalculateCoefficientsTemperatureCalibrationForceSensor();
                coefficientCalculator.GetCoefficients(averagedTemperatureADCs, normalisedAveragedForceADCs, out factor0, out factor1);
                // The new factors are checked against the averaged data before the operator is
                // asked.
                WELRORA.CondorSigma.CalibrationHelpers.VerifyTemperatureCalibration(averagedTemperatureADCs, averagedForceADCs, factor0, factor1);
                System.Diagnostics.Trace.WriteLine(string.Format("Calculated temperature calibration coeffcients: Coefficient 1 : {0}, Coefficient 0 = {1}", factor1, factor0));
                if(MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), @"Temperature calibration coefficients have been calculated. Should the coefficients be stored in the sensor?",
                                                  MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes))
                {
                    var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                    if(curassm != null)
                    {
                        var cursensor = curassm.Sensor;
                        if(cursensor != null)
                        {
                            // Only the previous temperature calibration is updated here, since
                            // null is passed for the force calibration.
                            UpdatePreviousCalibration(null, cursensor.TemperatureCalibrationData?.GetByteArrayFromCalibrationData());
                            // An existing TemperatureCalibrationData object is reused and only its
                            // two factors change; otherwise a new one is created.
                            var temdata = cursensor.TemperatureCalibrationData as TemperatureCalibrationData;
                            if(temdata == null)
                            {
                                temdata = new TemperatureCalibrationData();
                            }
                            temdata.Factor0 = factor0;
                            temdata.Factor1 = factor1;

                            cursensor.TemperatureCalibrationData = temdata;

                            {
                                // The repository is updated and the view reloaded only after the
                                // sensor store succeeded.
                                if(!WaitOnSensorStorageHasError(curassm as ISelfStorable))
                                {
                                    sensor_setting = repository.SetCalibrationMeasurementsFromSensorSetting(sensor_setting, curassm, calibration_measurements);
                                    repository.SavePendingChanges();
                                    calmeasxmlstring = StoreCalibrationMeasurementsToXMLString(calibration_measurements);
                                    LoadCalibrationData();
                                    LoadSensorControl();
                                    LoadCurrentAssembliesData();
                                }
                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonAddWeight control.
        /// </summary>
        private async void ButtonAddWeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A method that is not an IMethodCalibration makes the button do nothing.
                var meth = this.calibration_measurements.calibrationmethod as IMethodCalibration;
                if(meth != null)
                {
                    var calmeas = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
                    if(calmeas != null)
                    {
                        // With a row selected, the method is prepared with that row's weight set,
                        // setpoint and compensation, so the run measures that weight again.
                        meth.Prepare(calmeas.weightset, calmeas.setpoint, calmeas.compensation);
                    }
                    this.column_calculated.Visible = false;
                    this.temperaturemode = false;
                    // A fresh token source is created for each run and dropped when the awaited
                    // run finishes.
                    this.cancellationTokenSource = new CancellationTokenSource();
                    await this.PerformCalibration(meth, this.cancellationTokenSource.Token);
                    this.cancellationTokenSource = null;
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void ButtonAddTemp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), @"Make sure that the maximum weight or force for the current sensor is used. Do you want to continue?",
                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    var curassm = this.Tester.CurrentlyActiveSensorAssembly;
                    this.nrtemperatureruns = 0;
                    // The number of existing groups in the temperature grid becomes
                    // nrtemperatureruns, which numbers the new run's label.
                    if(this.dbTemperatureMeasurements.Items?.Groups?.Count > 0)
                    {
                        this.nrtemperatureruns = this.dbTemperatureMeasurements.Items.Groups.Count;
                    }
                    var meth = this.calibration_measurements.calibrationmethod as IMethodCalibration;
                    if(meth != null && curassm != null)
                    {
                        this.column_calculated.Visible = false;
                        this.temperaturemode = true;
                        this.cancellationTokenSource = new CancellationTokenSource();
                        await this.PerformCalibration(meth, this.cancellationTokenSource.Token);
                        this.cancellationTokenSource = null;
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);

            }
        }

        /// <summary>
        /// After confirmation every calibration row is removed, every file in the results directory
        /// is deleted and the emptied session is saved.
        /// </summary>
        private void ButtonClrWeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.All_calibration_measurements_will_be_cleared_Are_you_sure, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    return;
                }
                this.calibration_measurements.calibrationmeasurements.Clear();
                ClearCalibrationResultsDirectory();
                SaveCalibrationData();
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Clears only the temperature rows, but ClearCalibrationResultsDirectory also removes
        /// every file in the results directory, including graphs of calibration lifts.
        /// </summary>
        private void ButtonClrTemp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), @"All temperature measurements will be cleared. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    return;
                }
                this.calibration_measurements.temperaturemeasurements.Clear();
                ClearCalibrationResultsDirectory();
                SaveCalibrationData();
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes all rows sharing the selected row's setpoint and their graph files. Matching
        /// rows are collected first and removed afterwards, because removing items from the list
        /// during its foreach would throw.
        /// </summary>
        private void menuitemDeleteWeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var calmeasurement = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
                if(calmeasurement != null)
                {
                    var setpoint = calmeasurement.setpoint;

                    if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F1_all_measurements_for_this_weight_will_be_deleted_are_you_sure,
                                                                                     this.FromForcetoString(setpoint)), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        return;
                    }

                    var removecalmeas = new List<CalibrationMeasurement>();
                    foreach(CalibrationMeasurement meas in this.calibration_measurements.calibrationmeasurements)
                    {
                        if(meas.setpoint == setpoint)
                        {
                            ClearCalibrationMeasurementGraph(meas.setpoint, meas.liftnr);
                            removecalmeas.Add(meas);
                        }
                    }

                    foreach(var removeit in removecalmeas)
                    {
                        this.calibration_measurements.calibrationmeasurements.Remove(removeit);
                    }

                    SaveCalibrationData();
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes all temperature rows sharing the selected row's weight set, collecting them
        /// before removal for the same reason as above.
        /// </summary>
        private void menuitemDeleteRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var temmeasurement = this.dbTemperatureMeasurements.SelectedItem as TemperatureMeasurement;
                if(temmeasurement != null)
                {
                    var weightset = temmeasurement.weightset;

                    if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(
                                                Window.GetWindow(this), string.Format(CondorSigma.Resources.F1_all_measurements_for_the_selected_run_will_be_deleted_Are_you_sure, temmeasurement.weightset),
                                                CondorSigma.Resources.Remove_measurements_for_selected_weight, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        return;
                    }

                    var removetemmeas = new List<TemperatureMeasurement>();
                    foreach(TemperatureMeasurement meas in this.calibration_measurements.temperaturemeasurements)
                    {
                        if(meas.weightset == weightset)
                        {
                            removetemmeas.Add(meas);
                        }
                    }

                    foreach(var removeit in removetemmeas)
                    {
                        this.calibration_measurements.temperaturemeasurements.Remove(removeit);
                    }

                    SaveCalibrationData();
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Deletes only the selected calibration row together with its graph file, then saves.
        /// </summary>
        private void menuitemMeasDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var calmeasurement = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
                if(calmeasurement != null)
                {
                    if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F2_Currently_selected_calibration_measurement_with_weight_and_lift_number_will_be_deleted,
                                                        FromForcetoString(calmeasurement.setpoint), calmeasurement.liftnr), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        return;
                    }

                    ClearCalibrationMeasurementGraph(calmeasurement.setpoint, calmeasurement.liftnr);
                    this.calibration_measurements.calibrationmeasurements.Remove(calmeasurement);
                    SaveCalibrationData();
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes the selected temperature row and saves; no graph file is deleted for temperature
        /// rows.
        /// </summary>
        private void menuitemTempDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var temmeasurement = this.dbTemperatureMeasurements.SelectedItem as TemperatureMeasurement;
                if(temmeasurement != null)
                {
                    if(MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F2_Currently_selected_calibration_measurement_with_run_and_lift_number_will_be_deleted,
                                                         temmeasurement.weightset, temmeasurement.liftnr), CondorSigma.Resources.Title_delete_calibration_measurement, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        return;
                    }

                    this.calibration_measurements.temperaturemeasurements.Remove(temmeasurement);
                    SaveCalibrationData();
                }

            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// A right click selects the row under the mouse before the context menu opens, so the menu
        /// acts on that row; clicking outside any row clears the selection.
        /// </summary>
        private void SelectCalibrationMeasurementonRightClick(MouseButtonEventArgs e)
        {
            try
            {
                var clickPoint = e.GetPosition(this.dbCalibrationMeasurements);
                var element = this.dbCalibrationMeasurements.InputHitTest(clickPoint);
                if(element != null)
                {
                    var row = WpfUtils.GetVisualParent<Row>(element);
                    if(row != null)
                    {
                        this.dbCalibrationMeasurements.SelectedItem = row.DataContext;
                    }
                    else
                    {
                        this.dbCalibrationMeasurements.SelectedItem = null;
                    }
                }
                else
                {
                    this.dbCalibrationMeasurements.SelectedItem = null;
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same row selection as SelectCalibrationMeasurementonRightClick, for the temperature
        /// grid.
        /// </summary>
        private void SelectTemperatureMeasurementonRightClick(MouseButtonEventArgs e)
        {
            try
            {
                var clickPoint = e.GetPosition(this.dbTemperatureMeasurements);
                var element = this.dbTemperatureMeasurements.InputHitTest(clickPoint);
                if(element != null)
                {
                    var row = WpfUtils.GetVisualParent<Row>(element);
                    if(row != null)
                    {
                        this.dbTemperatureMeasurements.SelectedItem = row.DataContext;
                    }
                    else
                    {
                        this.dbTemperatureMeasurements.SelectedItem = null;
                    }
                }
                else
                {
                    this.dbTemperatureMeasurements.SelectedItem = null;
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// All menu items are hidden first and shown again only when exactly one calibration row is
        /// selected.
        /// </summary>
        private void dbCalibrationMeasurements_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SelectCalibrationMeasurementonRightClick(e);

                CollapseAllContextMenuItems(this.contextmenuCalibration);

                if(this.dbCalibrationMeasurements.SelectedItems.Count == 1)
                {
                    var calmeas = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
                    if(calmeas != null)
                    {
                        var convert = (new CalculateFromForcetoMassToUserPreference()).Convert(calmeas.setpoint, typeof(double), null, machineParameters.CurrentUser.Culture);
                        UncollapseAllContextMenuItems(this.contextmenuCalibration);
                        menuitemMeasGraph.Visibility = Visibility.Collapsed;
                        // The graph item is shown only when that lift's graph file exists, using
                        // the same name rule as when it was written.
                        if(File.Exists(Path.Combine(machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(FromForceNewtontoMilliNewton(calmeas.setpoint), calmeas.liftnr))))
                        {
                            menuitemMeasGraph.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The temperature menu items become visible only when exactly one selected item is a
        /// CalibrationMeasurement.
        /// </summary>
        private void dbTemperatureMeasurements_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                SelectTemperatureMeasurementonRightClick(e);

                UserControlCalibration.CollapseAllContextMenuItems(this.contextmenuTemperature);

                if(this.dbTemperatureMeasurements.SelectedItems.Count == 1)
                {
                    var calmeas = this.dbTemperatureMeasurements.SelectedItem as CalibrationMeasurement;
                    if(calmeas != null)
                    {
                        var convert = (new CalculateFromForcetoMassToUserPreference()).Convert(calmeas.setpoint, typeof(double), null, machineParameters.CurrentUser.Culture);
                        UserControlCalibration.UncollapseAllContextMenuItems(this.contextmenuTemperature);
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reads the lift's saved measurement from its graph file and opens its raw graph in a
        /// non-modal window owned by this control's window.
        /// </summary>
        private void menuitemMeasGraph_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var calmeasurement = this.dbCalibrationMeasurements.SelectedItem as CalibrationMeasurement;
                if(calmeasurement != null)
                {
                    var FullFileName = Path.Combine(machineParameters.CalResultsDir, BaseMeasurement.SuggestFileNameMeasurement(this.FromForceNewtontoMilliNewton(calmeasurement.setpoint), calmeasurement.liftnr));
                    var measurement = repository.MeasurementReadDetailsFromFilePath(FullFileName, true);
                    if(measurement != null)
                    {
                        var type = TestResultType.CalibrationForcePeakValue;
                        var disUserControlMG = new UserControlMeasurementGraph(measurement, FullFileName, type, MeasurementGraphOutput.RawGraph, true, true);
                        var wnd = new WindowLargeGraph(disUserControlMG);
                        wnd.Owner = Window.GetWindow(this);
                        wnd.ShowInTaskbar = true;
                        wnd.Show();
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The checkbox and calibration_measurements.multisegment are kept in step;
        /// ButtonCalculate_Click later reads the flag to choose the fit.
        /// </summary>
        private void CheckMultipleSegementedCalibration_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                {
                    if(!calibration_measurements.multisegment)
                    {
                        calibration_measurements.multisegment = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Unchecking clears the multi-segment flag, so the next calculation uses the polynomial
        /// fit.
        /// </summary>
        private void CheckMultipleSegementedCalibration_UnChecked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {

                {
                    if(calibration_measurements.multisegment)
                    {
                        calibration_measurements.multisegment = false;
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens a modal window with details of the current session; nothing happens without a
        /// session.
        /// </summary>
        private void ButtonAdvancedInfo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if(this.calibration_measurements != null)
                {
                    WindowCalibrationAdvancedInfo window = new WindowCalibrationAdvancedInfo(Window.GetWindow(this), this.calibration_measurements);
                    window.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void CheckShowPreviousCalibration_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the change ShowWELRORAOptions makes before the box is loaded.
            if(CheckShowPreviousCalibration.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    showprevious = true;
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        /// <summary>
        /// Counterpart of the Checked handler: unchecking clears showprevious, which LaunchWindow
        /// passes to the report.
        /// </summary>
        private void CheckShowPreviousCalibration_Unchecked(object sender, RoutedEventArgs e)
        {
            if(CheckShowPreviousCalibration.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    showprevious = false;
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        #endregion [- Event handling of buttons -]
    }
}

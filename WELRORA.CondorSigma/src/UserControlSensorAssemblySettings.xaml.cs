/*
 * A WPF control for one sensor assembly that shows that sensor's stored data: camera offsets,
 * named positions and, for sensors with a P axis, clean tool parameters, found in the machine
 * parameters by the sensor's serial number. The assembly also supplies its own info element, which
 * is built with the bound user rights evaluator. The constructor keeps the tester and assembly,
 * binds the storage as DataContext, marks the control as selected when its position is the active
 * one and defers building the content until Loaded. For a null or invalid assembly the constructor
 * stops early, leaving no DataContext and no Loaded handler. Buttons reset the test counter and
 * take the current tester Z as the calibration maximum.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using WELRORA.SharedClasses;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Threading.Tasks;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// UserControlSensorAssemblySettings.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class UserControlSensorAssemblySettings : UserControl, INotifyPropertyChanged
    {
        private readonly MachineParameters machineParameters;
        private readonly IDataRepository repository;

        /// <summary>
        /// Backed by a dependency property so it can be set by binding as well as from the
        /// constructor, and passed on to the assembly's info element.
        /// </summary>
        public WELRORA.SigmaInterfaces.IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (WELRORA.SigmaInterfaces.IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
            set { SetValue(UserRightsEvaluatorProperty, value); }
        }

        public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register("UserRightsEvaluator", typeof(WELRORA.SigmaInterfaces.IUserRightsEvaluator),
            typeof(UserControlSensorAssemblySettings), new FrameworkPropertyMetadata(null));

        private readonly ITester tester;
        private readonly ISensorAssembly sensorAssembly;
        private SensorSpecificStorage _sensorSpecificStorage;


        public SensorSpecificStorage SensorSpecificStorage
        {
            get { return _sensorSpecificStorage; }
            set
            {
                // The event is raised only when a different storage instance is assigned.
                if (!object.ReferenceEquals(_sensorSpecificStorage, value))
                {
                    _sensorSpecificStorage = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _isSelected;
        /// <summary>
        /// Raises PropertyChanged only on a real change, so bindings are not refreshed needlessly.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fetches the shared machine parameters and repository; the other constructor chains here
        /// through this().
        /// </summary>
        public UserControlSensorAssemblySettings()
        {
            InitializeComponent();
            machineParameters = Context.GetInstance().MachineParameters as MachineParameters;
            repository = DataRepository.GetInstance() as IDataRepository;
        }

        public UserControlSensorAssemblySettings(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, int pos, SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // For a null or invalid assembly the control keeps only its XAML content, since
            // tester, storage, DataContext and the Loaded handler stay unset.
            if (sensorAssembly == null)
                return;

            if (!sensorAssembly.IsValid())
                return;

            this.tester = tester;
            this.sensorAssembly = sensorAssembly;
            UserRightsEvaluator = userRightsEvaluator;

            // This can be null when the sensor has no serial number, and then the DataContext is
            // null too.
            this.SensorSpecificStorage = GetSensorSpecificStorage(sensorAssembly);
            this.DataContext = this.SensorSpecificStorage;

            // With pos 1 and active sensor index 1 the control is selected; any other pair leaves
            // it unselected.
            IsSelected = (pos == measurementUnit.PositionIndexActiveSensor);

            Loaded += UserControlSensorAssemblySettings_Loaded;
        }

        private void UserControlSensorAssemblySettings_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without storage the positions panel is skipped, but the assembly info is still
                // shown.
                if (SensorSpecificStorage != null)
                    this.placeHolderSensorSpecificPositions.Content = GetUIElementSensorSpecificStorages(this.sensorAssembly, tester, SensorSpecificStorage);

                UIElement ele = GetUIElement(this.sensorAssembly, UserRightsEvaluator, 2);
                if (ele != null)
                {
                    this.coSensorAssembly.Content = ele;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Any null step, whether assembly, sensor, serial number or machine parameters, or an
        /// empty serial number, gives null instead of throwing.
        /// </summary>
        private SensorSpecificStorage GetSensorSpecificStorage(ISensorAssembly sensorAssembly)
        {
            var serialNumber = sensorAssembly?.Sensor?.SerialNumber;
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            return machineParameters?.GetSensorSpecificStorage(serialNumber);
        }

        /// <summary>
        /// Builds an expander holding four camera offset editors, four position rows and, for
        /// sensors with a P axis, a clean tool parameter box; the tester is passed to each position
        /// row as its move API.
        /// </summary>
        private UIElement GetUIElementSensorSpecificStorages(ISensorAssembly sensorAssembly, ITester tester,
            SensorSpecificStorage sensorSpecificStorage)
        {
            var vectors = new[]
            {
                new  {Title = CondorSigma.Resources.Offset_left_camera, vector = sensorSpecificStorage.OffsetFromToolToCameraLeft},
                new  {Title = CondorSigma.Resources.Offset_right_camera, vector = sensorSpecificStorage.OffsetFromToolToCameraRight},
                new  {Title = CondorSigma.Resources.Offset_2nd_left_camera, vector = sensorSpecificStorage.OffsetFromToolToCameraLeftLeft},
                new  {Title = CondorSigma.Resources.Offset_2nd_right_camera, vector = sensorSpecificStorage.OffsetFromToolToCameraRightRight}
            };

            var sp = new StackPanel();

            foreach (var item in vectors)
            {
                var groupBoxOffsets = new GroupBox
                {
                    Header = item.Title,
                    Content = new Viewbox
                    {
                        Child = new SharedClasses.UserControlBaseXYZPVector
                        {
                            DataContext = item.vector
                        }
                    }
                };
                sp.Children.Add(groupBoxOffsets);
            }

            sp.Children.Add(new UserControlSensorSpecificPosition(tester, sensorSpecificStorage.InitialPosition, CondorSigma.Resources.Initial_position));
            sp.Children.Add(new UserControlSensorSpecificPosition(tester, sensorSpecificStorage.UnloadPosition, CondorSigma.Resources.Unload_position));
            sp.Children.Add(new UserControlSensorSpecificPosition(tester, sensorSpecificStorage.CleanPosition, CondorSigma.Resources.Clean_position));
            sp.Children.Add(new UserControlSensorSpecificPosition(tester, sensorSpecificStorage.TouchdownTestPosition, CondorSigma.Resources.Touchdown_test_position));

            var pAxis = sensorAssembly?.Sensor as IHasPAxis;
            if(pAxis != null)
            {
                // The sensor's defaults serve twice: to create parameters when the storage has
                // none, and as arguments for the editor built below.
                pAxis.GetDefaultParametersCleanToolProcedure(out double max, out double cleanForce, out double maxdiff, out double wait);
                var cleanToolProcedureParameters = sensorSpecificStorage.CleanToolProcedureParameters;
                if (cleanToolProcedureParameters == null)
                {
                    // Missing parameters are written into the stored settings, so the storage
                    // holds defaults after the panel has been shown once.
                    sensorSpecificStorage.CleanToolProcedureParameters = SigmaInterfaces.CleanToolProcedureParameters.GetDefault(max, cleanForce, maxdiff);
                }
                cleanToolProcedureParameters = sensorSpecificStorage.CleanToolProcedureParameters;
                if (cleanToolProcedureParameters != null)
                {
                    var groupBoxCleanTool = new GroupBox
                    {
                        Header = "Parameters for clean tool process",
                        Content = cleanToolProcedureParameters.GetUserControl(max, cleanForce, wait),
                    };

                    // Visible or Collapsed
                    var cleanPosition = sensorSpecificStorage.CleanPosition;
                    if (cleanPosition != null)
                    {
                        // The box follows the clean position's Enabled flag one way and is
                        // collapsed while that is false; without a clean position no binding is
                        // made and the box stays visible.
                        var bin = new System.Windows.Data.Binding("Enabled") { Source = cleanPosition, Mode = System.Windows.Data.BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() };
                        groupBoxCleanTool.SetBinding(VisibilityProperty, bin);
                    }


                    sp.Children.Add(groupBoxCleanTool);
                }
            }

            return new Expander
            {
                Header = CondorSigma.Resources.Sensor_specific_positions,
                Content = sp
            };
        }

        /// <summary>
        /// Wraps a centred message in a UserControl so it can stand in for the assembly info
        /// element.
        /// </summary>
        private static UIElement GetReplacementUIElement(string text)
        {
            var txtb = new TextBlock
            {
                Text = text,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var uc = new UserControl();
            uc.Content = txtb;

            return uc;
        }
        private static UIElement GetUIElement(ISensorAssembly sensorAssembly, WELRORA.SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, int displayLevel)
        {
            if (sensorAssembly == null)
                return GetReplacementUIElement("No sensor found");

            if (!sensorAssembly.IsValid())
            {
                return GetReplacementUIElement("Sensor invalid");
            }

            // Display level 2 is fixed by the Loaded handler; the last argument is always true
            // here.
            return sensorAssembly.GetUIElementSensorAssemblyInfoOperator(userRightsEvaluator, displayLevel, true);
        }

        private void BtnClearNrOfTests_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // When no storage was found, the resulting exception is caught and passed to
                // HandleException.
                SensorSpecificStorage.NrOfTests = 0;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The position is read on a thread pool thread, so the UI stays responsive, and
                // only its z value is stored; exceptions from the task surface at the await and
                // are reported.
                await Task.Run(() =>
                {
                    var position = tester.GetPosition(false);
                    this.SensorSpecificStorage.CalibrationMaxWorkAreaZ = position.z;
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}

using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The measurement unit setup: a tab with the settings of each sensor assembly of the
    /// tester's measurement unit; the active sensor's tab is selected. The sensor-specific settings
    /// edited here are saved when the setup is left.
    /// </summary>
    public partial class UserControlMUSetup : UserControl
    {
        public UserControlMUSetup()
        {
            InitializeComponent();
            Unloaded += (sender, e) => Context.GetInstance().MachineParameters.SaveSensorSpecificInfo();
        }

        public UserControlMUSetup(ITester tester, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            IMeasurementUnit measurementUnit = tester?.MeasurementUnit;
            if (measurementUnit?.SensorAssemblies == null)
            {
                return;
            }

            for (int pos = 0; pos < measurementUnit.SensorAssemblies.Length; pos++)
            {
                ISensorAssembly sensorAssembly = measurementUnit.SensorAssemblies[pos];
                var settings = new UserControlSensorAssemblySettings(tester, measurementUnit, sensorAssembly, pos, userRightsEvaluator);
                var tabItem = new TabItem
                {
                    Header = sensorAssembly?.Name ?? CondorSigma.Resources.Sensor,
                    Content = settings
                };
                tabItem.SetBinding(TabItem.IsSelectedProperty, new Binding(nameof(UserControlSensorAssemblySettings.IsSelected)) { Source = settings, Mode = BindingMode.TwoWay });
                tabSensorAssemblies.Items.Add(tabItem);
            }
        }
    }
}

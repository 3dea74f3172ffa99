using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Maintenance of the tool of the active sensor: move to its clean position, run the heated
    /// cleaner's heater and air, and reset the tool counter after a tool change. The sensor's
    /// storage lives in the PC configuration, which is stored when the window closes.
    /// </summary>
    public partial class WindowCleanup : Window
    {
        private readonly PCConfig _config;
        private readonly IHeatedCleaner _heatedCleaner;
        private readonly SensorSpecificStorage _storage;

        public WindowCleanup(Window owner, PCConfig config, ITester tester)
        {
            InitializeComponent();
            Owner = owner;
            _config = config;
            _heatedCleaner = tester?.HeatedCleaner;

            string serialNumber = tester?.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();
            if (config != null && !string.IsNullOrEmpty(serialNumber))
            {
                lock (config.SensorSpecificStorages)
                {
                    config.SensorSpecificStorages.TryGetValue(serialNumber, out _storage);
                }
            }

            textSensor.Text = string.IsNullOrEmpty(serialNumber) ? "No sensor found" : CondorSigma.Resources.Sensor + " " + serialNumber;
            groupHeatedCleaner.Visibility = _heatedCleaner != null ? Visibility.Visible : Visibility.Collapsed;

            // Without a storage the sensor has no clean position and no tool counter yet; both are
            // set up in the sensor settings.
            if (_storage != null)
            {
                placeHolderCleanPosition.Content = new UserControlSensorSpecificPosition(tester, _storage.CleanPosition, CondorSigma.Resources.Clean_position);
                _storage.PropertyChanged += Storage_PropertyChanged;
            }
            else
            {
                groupTool.Visibility = Visibility.Collapsed;
            }
            ShowToolCounter();
        }

        private void Storage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The counter may change on the thread of a running test.
            Dispatcher.BeginInvoke(new Action(ShowToolCounter));
        }

        private void ShowToolCounter()
        {
            if (_storage == null)
                return;
            textToolCounter.Text = _storage.EnableWarningAfterNrOfTests
                ? string.Format(CultureInfo.CurrentCulture, "Tests done with the tool: {0} of {1} allowed.", _storage.NrOfTests, _storage.AllowedNrOfTests)
                : string.Format(CultureInfo.CurrentCulture, "Tests done with the tool: {0}.", _storage.NrOfTests);
        }

        private void ButtonToolChanged_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A new tool starts with no tests done.
                _storage.NrOfTests = 0;
                _config.Store();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ToggleHeater_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                _heatedCleaner.ApplyHeater(toggleHeater.IsChecked == true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ToggleAir_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                _heatedCleaner.ApplyAir(toggleAir.IsChecked == true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The heater and air are switched off, and the (possibly taught) clean position is stored.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                if (_storage != null)
                    _storage.PropertyChanged -= Storage_PropertyChanged;
                if (_heatedCleaner != null)
                {
                    _heatedCleaner.ApplyHeater(false);
                    _heatedCleaner.ApplyAir(false);
                }
                _config?.Store();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}

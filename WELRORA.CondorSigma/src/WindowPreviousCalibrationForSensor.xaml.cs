using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists the calibrations stored in a sensor, newest first, from the sensor's calibration
    /// history. Each entry keeps the calibration data the sensor held before that calibration;
    /// the data of the entry chosen is left in <see cref="CalibrationData"/>.
    /// </summary>
    public partial class WindowPreviousCalibrationForSensor : Window
    {
        /// <summary>
        /// The calibration data chosen in the last dialog; null when none was chosen.
        /// </summary>
        public static byte[] CalibrationData { get; private set; }

        public WindowPreviousCalibrationForSensor(Window owner, ISensorAssembly sensorAssembly)
        {
            InitializeComponent();
            Owner = owner;
            CalibrationData = null;

            try
            {
                if (sensorAssembly != null)
                {
                    Title = String.Format(CondorSigma.Resources.WindowPreviousCalibrationForSensor_F2_PreviousCalibrations,
                        sensorAssembly.Name, sensorAssembly.GetSensorSerialNumber());

                    var history = DataRepository.GetInstance().GetCalibrationHistory(sensorAssembly) ?? new List<SHIS_SensorSettingHistory>();
                    listHistory.ItemsSource = history
                        .Where(h => h.SHIS_CalibrationChange)
                        .Select(h => new { Entry = h, Data = (h.SHIS_CalibrationMeasurements as CalibrationMeasurements)?.PreviousCalibrationData })
                        .Where(h => h.Data != null)
                        .OrderByDescending(h => h.Entry.SHIS_DateTime)
                        .Select(h => Tuple.Create(h.Entry.SHIS_DateTime.LocalDateTime.ToString("G", CultureInfo.CurrentCulture), h.Data))
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            if (!Accept())
            {
                Utils.MessageBoxImpl.MessageBoxShow(this, CondorSigma.Resources.WindowPreviousCalibrationForSensor_MakeDureToSelectASensorHistory,
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }

        private void ListHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Accept();
        }

        private bool Accept()
        {
            var entry = listHistory.SelectedItem as Tuple<string, byte[]>;
            if (entry == null)
            {
                return false;
            }
            CalibrationData = entry.Item2;
            DialogResult = true;
            return true;
        }
    }
}

/*
 * Builds a text of a calibration's settings and a table with one row per setpoint for a dialog.
 * Summarise groups the measurements by setpoint value, sorts the groups in ascending order and
 * reduces each group to its count and averages. It also adds the sample standard deviation of the
 * ADC values. It is static and works on any sequence, so it can be used without the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Shows the settings of a calibration and, per setpoint, the number of lifts, the average
    /// comparer value and the average and spread of the ADC values measured.
    /// </summary>
    public partial class WindowCalibrationAdvancedInfo : Window
    {
        /// <summary>
        /// The lifts of one setpoint summarised.
        /// </summary>
        public class SetpointSummary
        {
            public double SetpointValue { get; set; }
            public int Lifts { get; set; }
            public double Comparer { get; set; }
            public double AverageADC { get; set; }
            public double StdDevADC { get; set; }
            public double AverageTemperatureADC { get; set; }
        }

        public WindowCalibrationAdvancedInfo(Window owner, CalibrationMeasurements calibrationMeasurements)
        {
            InitializeComponent();
            Owner = owner;
            Title = CondorSigma.Resources.Sensor_calibration;

            var settings = new StringBuilder();
            settings.AppendLine(String.Format("Calibration type: {0}", calibrationMeasurements.calibrationtype));
            settings.AppendLine(String.Format("Method: {0}", calibrationMeasurements.calibrationmethod));
            settings.AppendLine(String.Format("Multi-segment: {0}", calibrationMeasurements.multisegment));
            settings.AppendLine(String.Format("Number of lifts: {0}, pre-lifts: {1}", calibrationMeasurements.nroflifts, calibrationMeasurements.nrofprelifts));
            settings.AppendLine(String.Format("Finished: {0}", calibrationMeasurements.finishdatetime));
            // Shows only whether earlier calibration data is present, as True or False, not the
            // data itself.
            settings.Append(String.Format("Previous calibration kept: {0}", calibrationMeasurements.PreviousCalibrationData != null));
            textSettings.Text = settings.ToString();

            listSetpoints.ItemsSource = Summarise(calibrationMeasurements.calibrationmeasurements);
        }

        /// <summary>
        /// One summary per setpoint value, in ascending order.
        /// </summary>
        public static List<SetpointSummary> Summarise(IEnumerable<CalibrationMeasurement> measurements)
        {
            // A null list gives an empty table rather than an exception; an empty list does too,
            // because it yields no groups.
            if (measurements == null)
            {
                return new List<SetpointSummary>();
            }
            return measurements
                .GroupBy(m => m.setpointvalue)
                .OrderBy(g => g.Key)
                .Select(g =>
                {
                    // Kept in a local because the spread below needs the same mean.
                    double averageADC = g.Average(m => (double)m.ADC);
                    // StdDevADC divides by the count minus one (sample spread) and is 0 for a
                    // single lift, which avoids a division by zero. For example, ADC values 10, 12
                    // and 14 have mean 12 and squared deviations 4, 0 and 4, giving a spread of
                    // sqrt(8/2) = 2.
                    return new SetpointSummary
                    {
                        SetpointValue = g.Key,
                        Lifts = g.Count(),
                        Comparer = g.Average(m => m.compvalue),
                        AverageADC = averageADC,
                        StdDevADC = g.Count() > 1 ? Math.Sqrt(g.Sum(m => Math.Pow(m.ADC - averageADC, 2)) / (g.Count() - 1)) : 0,
                        AverageTemperatureADC = g.Average(m => (double)m.temperatureADC)
                    };
                })
                .ToList();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Calculations of the force sensor calibration that need no screen.
    /// </summary>
    public static class CalibrationHelpers
    {
        /// <summary>
        /// The largest relative spread of the temperature corrected force counts of the runs that
        /// a temperature calibration may leave: 1 %.
        /// </summary>
        public const double MaxRelativeSpreadTemperatureCorrectedForce = 0.01;

        /// <summary>
        /// Averages the lifts of each temperature run (the lifts with the same weightset, in the
        /// order the runs were made). Per run: the mean temperature ADC, the mean force ADC, and
        /// that mean relative to the first run's (the reference, so the first is 1), which is the
        /// gain the temperature calibration fits as Factor0 + Factor1 * temperature ADC.
        /// Example: runs with mean force ADCs 20000 and 20200 give normalised 1 and 1.01.
        /// </summary>
        public static void DetermineTempADCandForceADCAverages(IEnumerable<TemperatureMeasurement> temperatureMeasurements,
            out double[] averagedTemperatureADCs, out double[] normalisedAveragedForceADCs, out double[] averagedForceADCs)
        {
            var runs = temperatureMeasurements.GroupBy(meas => meas.weightset).ToArray();

            averagedTemperatureADCs = runs.Select(run => run.Average(meas => meas.temperatureADC)).ToArray();
            averagedForceADCs = runs.Select(run => run.Average(meas => meas.ADC)).ToArray();

            double reference = averagedForceADCs.Length > 0 ? averagedForceADCs[0] : 0;
            normalisedAveragedForceADCs = averagedForceADCs.Select(adc => reference == 0 ? 0 : adc / reference).ToArray();
        }

        /// <summary>
        /// Checks the coefficients against the runs: corrected by the temperature calibration they
        /// make (<see cref="TemperatureCalibrationData.ApplyCalibration"/>), the mean force counts of
        /// all runs must stay positive (a negative gain makes them negative) and agree within
        /// <see cref="MaxRelativeSpreadTemperatureCorrectedForce"/>. Throws a
        /// <see cref="CalibrationException"/> otherwise.
        /// </summary>
        public static void VerifyTemperatureCalibration(double[] averagedTemperatureADCs, double[] averagedForceADCs, double factor0, double factor1)
        {
            if (averagedTemperatureADCs.Length != averagedForceADCs.Length)
            {
                throw new ArgumentException("One temperature per force value is needed");
            }

            var calibration = new TemperatureCalibrationData { Factor0 = factor0, Factor1 = factor1 };
            var corrected = new double[averagedForceADCs.Length];
            for (int i = 0; i < corrected.Length; i++)
            {
                corrected[i] = calibration.ApplyCalibration(averagedForceADCs[i], averagedTemperatureADCs[i]);
                if (!(corrected[i] > 0))
                {
                    throw new CalibrationException(string.Format("The temperature calibration gives a corrected force of {0} at temperature {1} [AD Counts]", corrected[i], averagedTemperatureADCs[i]),
                        ApplicationErrors.CalibrationTemperatureVerificationFailed);
                }
            }

            if (corrected.Length == 0)
                return;

            double mean = corrected.Average();
            double spread = corrected.Max() - corrected.Min();
            if (mean == 0 || Math.Abs(spread / mean) > MaxRelativeSpreadTemperatureCorrectedForce)
            {
                throw new CalibrationException(string.Format("The temperature corrected force values differ too much: {0} [AD Counts]", string.Join(", ", corrected.Select(value => value.ToString("F1")))),
                    ApplicationErrors.CalibrationTemperatureVerificationFailed);
            }
        }
    }
}

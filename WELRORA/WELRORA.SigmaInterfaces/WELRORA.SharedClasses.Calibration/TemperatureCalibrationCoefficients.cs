using System;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// Calculates the coefficients of a temperature calibration of a force sensor.
    /// </summary>
    public interface ICalculateCoefficientsTemperatureCalibrationForceSensor
    {
        /// <summary>
        /// Fits normalised force ADC = factor0 + factor1 * temperature ADC through the runs.
        /// </summary>
        void GetCoefficients(double[] averagedTemperatureADCs, double[] normalisedAveragedForceADCs, out double factor0, out double factor1);
    }

    /// <summary>
    /// Least-squares straight line through (temperature ADC, normalised force ADC) of the runs;
    /// the result is what <see cref="TemperatureCalibrationData"/> divides counts by.
    /// </summary>
    public class CalculateCoefficientsTemperatureCalibrationForceSensor : ICalculateCoefficientsTemperatureCalibrationForceSensor
    {
        public void GetCoefficients(double[] averagedTemperatureADCs, double[] normalisedAveragedForceADCs, out double factor0, out double factor1)
        {
            int n = Math.Min(averagedTemperatureADCs.Length, normalisedAveragedForceADCs.Length);
            if (n < 2)
            {
                throw new ArgumentException("At least two temperature runs are needed.");
            }
            double sumX = 0, sumY = 0, sumXX = 0, sumXY = 0;
            for (int i = 0; i < n; i++)
            {
                double x = averagedTemperatureADCs[i], y = normalisedAveragedForceADCs[i];
                sumX += x;
                sumY += y;
                sumXX += x * x;
                sumXY += x * y;
            }
            double denominator = n * sumXX - sumX * sumX;
            if (denominator == 0)
            {
                throw new ArgumentException("The temperature ADC values of the runs are all the same.");
            }
            factor1 = (n * sumXY - sumX * sumY) / denominator;
            factor0 = (sumY - factor1 * sumX) / n;
        }
    }
}

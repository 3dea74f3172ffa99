using System;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// The calibration stored in a force sensor: turns an ADC count into a force.
    /// </summary>
    public interface ICalibrationData
    {
        DateTime LastCalibrationTime { get; set; }

        /// <summary>
        /// The force for the (temperature corrected) ADC count.
        /// </summary>
        double ApplyCalibration(double adc);

        /// <summary>
        /// The calibration as bytes, as it is kept as previous calibration.
        /// </summary>
        byte[] GetByteArrayFromCalibrationData();

        /// <summary>
        /// Sets the calibration time to now.
        /// </summary>
        void UpdateCalibrationTime();
    }

    /// <summary>
    /// Calibration data that is a polynomial in the ADC count.
    /// </summary>
    public interface ICalibrationDataPolynominal : ICalibrationData
    {
        /// <summary>
        /// The coefficients from the constant term up.
        /// </summary>
        double[] Coefficients { get; set; }

        /// <summary>
        /// The highest power of the polynomial.
        /// </summary>
        int GetCalibrationOrder();
    }

    /// <summary>
    /// The temperature calibration of a force sensor: corrects an ADC count for the temperature.
    /// </summary>
    public interface ITemperatureCalibrationData
    {
        /// <summary>
        /// The ADC count corrected for the temperature ADC count.
        /// </summary>
        double ApplyCalibration(double adc, double temperatureAdc);

        byte[] GetByteArrayFromCalibrationData();
    }
}

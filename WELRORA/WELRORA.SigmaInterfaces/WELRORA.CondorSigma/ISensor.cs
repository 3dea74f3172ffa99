using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A force sensor.
    /// </summary>
    public interface ISensor
    {
        string SerialNumber { get; }

        /// <summary>
        /// The highest force the sensor may measure, in newton.
        /// </summary>
        double MaxValue { get; }

        /// <summary>
        /// The calibration kept in the sensor (ADC counts to newton).
        /// </summary>
        ICalibrationData CalibrationData { get; set; }

        /// <summary>
        /// The temperature correction kept in the sensor; null when it has none.
        /// </summary>
        ITemperatureCalibrationData TemperatureCalibrationData { get; set; }

        /// <summary>
        /// Sets the polynomial calibration coefficients (ADC counts to newton), lowest order first.
        /// </summary>
        void SetCalibrationValues(double[] coefficients);
    }
}

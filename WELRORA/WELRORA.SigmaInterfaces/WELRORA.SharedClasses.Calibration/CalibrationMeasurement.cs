namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// One lift of a force calibration: the setpoint (weight or force-gauge percentage), the
    /// force the comparer gave and the peak ADC count and temperature the sensor read.
    /// </summary>
    public class CalibrationMeasurement
    {
        /// <summary>
        /// The setpoint of the lift; the lifts of one setpoint are grouped on setpointvalue.
        /// </summary>
        public double setpoint { get; set; }

        public double setpointvalue { get; set; }

        /// <summary>
        /// The factor the comparer force is multiplied with (e.g. for a lever).
        /// </summary>
        public double compensation { get; set; }

        /// <summary>
        /// The force the sensor should have measured: the comparer force times compensation.
        /// </summary>
        public double compvalue { get; set; }

        /// <summary>
        /// The weight set used, or for temperature runs the run name ("Run 2").
        /// </summary>
        public string weightset { get; set; }

        /// <summary>
        /// The lift number, counted after the pre-lifts.
        /// </summary>
        public int liftnr { get; set; }

        /// <summary>
        /// The peak ADC count of the lift.
        /// </summary>
        public double ADC { get; set; }

        public double temperature { get; set; }

        public double temperatureADC { get; set; }
    }

    /// <summary>
    /// One lift of a temperature calibration run (the maximum weight lifted at a temperature).
    /// </summary>
    public class TemperatureMeasurement : CalibrationMeasurement
    {
    }
}

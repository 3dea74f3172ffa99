namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// Linear temperature calibration: the gain of the force ADC relative to the reference is
    /// Factor0 + Factor1 * temperature ADC, and a count is corrected by dividing by that gain.
    /// </summary>
    public class TemperatureCalibrationData : ITemperatureCalibrationData
    {
        public double Factor0 { get; set; } = 1;

        public double Factor1 { get; set; }

        public double ApplyCalibration(double adc, double temperatureAdc)
        {
            double gain = Factor0 + Factor1 * temperatureAdc;
            return gain == 0 ? adc : adc / gain;
        }

        public byte[] GetByteArrayFromCalibrationData()
        {
            return CalibrationDataBytes.ToBytes(this);
        }

        public override string ToString()
        {
            return string.Format("gain = {0:G6} + {1:G6} * temperature ADC", Factor0, Factor1);
        }
    }
}

/*
 * Evaluates a force polynomial in the ADC count from its coefficients, lowest power first. It also
 * stamps the calibration time and serializes the data for storage as bytes. A new instance holds
 * three zero coefficients, which gives a force of 0 for any count.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// Polynomial calibration: force = sum of Coefficients[i] * ADC^i.
    /// </summary>
    public class BaseCalibrationData : ICalibrationDataPolynominal
    {
        /// <summary>
        /// The order a new calibration is fitted with.
        /// </summary>
        public const int DefaultCalibrationOrder = 2;

        public double[] Coefficients { get; set; } = new double[DefaultCalibrationOrder + 1];

        public DateTime LastCalibrationTime { get; set; }

        public int GetCalibrationOrder()
        {
            // The order is the length minus 1, but at least 1: three coefficients give 2, while
            // one or none give 1.
            return Math.Max(1, (Coefficients?.Length ?? 0) - 1);
        }

        public double ApplyCalibration(double adc)
        {
            // The power runs 1, adc, adc² and so on. For example, coefficients {1, 2, 3} at adc 2
            // give 1 + 4 + 12 = 17. Null coefficients give 0.
            double force = 0, power = 1;
            foreach (double coefficient in Coefficients ?? new double[0])
            {
                force += coefficient * power;
                power *= adc;
            }
            return force;
        }

        public byte[] GetByteArrayFromCalibrationData()
        {
            return CalibrationDataBytes.ToBytes(this);
        }

        public void UpdateCalibrationTime()
        {
            LastCalibrationTime = DateTime.Now;
        }

        public override string ToString()
        {
            return "polynomial, coefficients " + string.Join("; ", (Coefficients ?? new double[0]).Select(c => c.ToString("G6"))) + ", calibrated " + LastCalibrationTime;
        }
    }
}

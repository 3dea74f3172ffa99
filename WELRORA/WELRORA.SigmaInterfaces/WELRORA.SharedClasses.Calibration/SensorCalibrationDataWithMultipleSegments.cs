using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// Piecewise linear calibration: each segment covers an ADC range with its own line.
    /// </summary>
    public class SensorCalibrationDataWithMultipleSegments : ICalibrationData
    {
        public List<SingleSensorCalibrationDataSegment> Segments { get; set; } = new List<SingleSensorCalibrationDataSegment>();

        public DateTime LastCalibrationTime { get; set; }

        /// <summary>
        /// Uses the segment whose range holds the count; below the first or above the last
        /// segment that segment's line is extended. Without segments the result is 0.
        /// </summary>
        public double ApplyCalibration(double adc)
        {
            if (Segments == null || Segments.Count == 0)
            {
                return 0;
            }
            var ordered = Segments.OrderBy(s => s.StartADCount).ToList();
            SingleSensorCalibrationDataSegment segment = ordered.FirstOrDefault(s => adc >= s.StartADCount && adc <= s.StopADCount)
                ?? (adc < ordered[0].StartADCount ? ordered[0] : ordered[ordered.Count - 1]);
            return segment.Factor0 + segment.Factor1 * adc;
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
            return Segments.Count + " segments (" + string.Join("; ", Segments) + "), calibrated " + LastCalibrationTime;
        }
    }

    /// <summary>
    /// One segment: force = Factor0 + Factor1 * ADC for counts from StartADCount to StopADCount.
    /// </summary>
    public class SingleSensorCalibrationDataSegment
    {
        public int StartADCount { get; set; }

        public int StopADCount { get; set; }

        public double Factor0 { get; set; }

        public double Factor1 { get; set; }

        public override string ToString()
        {
            return string.Format("ADC {0}..{1}: {2:G6} + {3:G6} * ADC", StartADCount, StopADCount, Factor0, Factor1);
        }
    }
}

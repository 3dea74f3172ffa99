using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// What a calibration needs from the database: the method a sensor assembly is calibrated with.
    /// </summary>
    public interface ICalibrationRepository
    {
        /// <summary>
        /// The number of the first method that can run on the sensor assembly; null when there is none.
        /// </summary>
        int? GetFirstValidMethodforAssembly(ISensorAssembly sensorAssembly, bool includeAutomationMethods);
    }
}

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// How a sensor is calibrated: the initial set made for a sensor without a stored setting,
    /// calibration with weights, or with a force gauge.
    /// </summary>
    public enum CalibrationTypes
    {
        Initial,
        Weight,
        ForceGauge
    }
}

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Evaluates dynamic calibrations of the sensors.
    /// </summary>
    public interface IDynamicCalibrationEvaluator
    {
    }
}

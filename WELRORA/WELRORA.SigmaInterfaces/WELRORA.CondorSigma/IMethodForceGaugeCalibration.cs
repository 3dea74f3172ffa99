namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A calibration against a force gauge instead of weights; the setpoint is a percentage of the
    /// sensor's range.
    /// </summary>
    public interface IMethodForceGaugeCalibration : IMethodCalibration
    {
        void SetSetPointValue(double setpointPercentage);
    }
}

namespace WELRORA.CondorSigma
{
    public interface IMethodForceGaugeCalibration
    {
    }
}

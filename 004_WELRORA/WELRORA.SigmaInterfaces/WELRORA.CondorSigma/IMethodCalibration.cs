namespace WELRORA.CondorSigma
{
    public interface IMethodCalibration
    {
    }
}

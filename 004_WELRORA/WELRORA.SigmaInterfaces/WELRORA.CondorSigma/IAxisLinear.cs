namespace WELRORA.CondorSigma
{
    public interface IAxisLinear
    {
    }
}

namespace WELRORA.CondorSigma
{
    public interface ISimpleMoveApi
    {
    }
}

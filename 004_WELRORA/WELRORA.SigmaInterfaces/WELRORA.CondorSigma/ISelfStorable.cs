namespace WELRORA.CondorSigma
{
    public interface ISelfStorable
    {
    }
}

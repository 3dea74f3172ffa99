namespace WELRORA.CondorSigma
{
    public class PositionAndFilename
    {
    }
}

namespace WELRORA.SigmaInterfaces
{
    public interface IDetermineConcentricityCorrectionParameters
    {
    }
}

namespace WELRORA.CondorSigma
{
    public class CleanToolProcedureParameters
    {
    }
}

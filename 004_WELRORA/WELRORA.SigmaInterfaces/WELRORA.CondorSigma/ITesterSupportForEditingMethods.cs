namespace WELRORA.CondorSigma
{
    public interface ITesterSupportForEditingMethods
    {
    }
}

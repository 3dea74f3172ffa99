namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A component that checks its configuration for obvious errors.
    /// </summary>
    public interface ISupportsSanityCheck
    {
        void SanityCheck();
    }
}

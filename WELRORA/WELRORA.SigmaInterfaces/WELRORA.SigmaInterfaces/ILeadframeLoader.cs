namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A loader that feeds leadframes from magazines.
    /// </summary>
    public interface ILeadframeLoader
    {
    }
}

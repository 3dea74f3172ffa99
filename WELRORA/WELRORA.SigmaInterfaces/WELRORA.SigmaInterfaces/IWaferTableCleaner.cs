namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that cleans the wafer table.
    /// </summary>
    public interface IWaferTableCleaner
    {
    }
}

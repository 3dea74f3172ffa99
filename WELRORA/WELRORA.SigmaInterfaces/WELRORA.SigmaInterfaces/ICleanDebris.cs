namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that cleans debris from the work area.
    /// </summary>
    public interface ICleanDebris
    {
    }
}

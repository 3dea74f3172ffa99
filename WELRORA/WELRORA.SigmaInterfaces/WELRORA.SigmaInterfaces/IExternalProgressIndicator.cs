namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that shows the progress of a test outside the PC screen.
    /// </summary>
    public interface IExternalProgressIndicator
    {
    }
}

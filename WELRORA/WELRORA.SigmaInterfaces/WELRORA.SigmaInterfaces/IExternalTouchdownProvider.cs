namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device outside the tester that detects touchdown.
    /// </summary>
    public interface IExternalTouchdownProvider
    {
    }
}

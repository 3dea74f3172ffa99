namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A motion platform outside the tester.
    /// </summary>
    public interface IExternalMotionPlatform
    {
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A remote connection that shows errors at the host; operator dialogs are routed through it
    /// while the tester is controlled remotely.
    /// </summary>
    public interface IRemoteErrorDisplay
    {
    }
}

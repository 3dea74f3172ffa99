namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A remote host that has put the tester on line.
    /// </summary>
    public interface IRemoteOnline
    {
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A wafer loader controlled by a remote host.
    /// </summary>
    public interface IWaferLoader : IRemoteHost, ISupportsReportConfiguration
    {
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A method whose key parameters can be reported to a remote host.
    /// </summary>
    public interface IMethodExport
    {
    }
}

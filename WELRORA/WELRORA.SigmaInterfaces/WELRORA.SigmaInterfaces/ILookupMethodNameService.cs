namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A service that looks up the method to use.
    /// </summary>
    public interface ILookupMethodNameService
    {
    }
}

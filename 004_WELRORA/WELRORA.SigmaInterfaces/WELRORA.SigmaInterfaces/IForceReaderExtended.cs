namespace WELRORA.SigmaInterfaces
{
    public interface IForceReaderExtended
    {
    }
}

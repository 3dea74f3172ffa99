namespace WELRORA.SigmaInterfaces
{
    public interface IWaferMapFormat
    {
    }
}

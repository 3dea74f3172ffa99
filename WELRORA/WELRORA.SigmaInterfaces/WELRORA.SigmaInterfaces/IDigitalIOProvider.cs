namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An extension that offers digital inputs and outputs.
    /// </summary>
    public interface IDigitalIOProvider
    {
    }
}

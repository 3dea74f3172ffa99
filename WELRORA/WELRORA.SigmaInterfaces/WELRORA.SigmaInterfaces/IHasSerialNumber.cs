namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device with a serial number.
    /// </summary>
    public interface IHasSerialNumber
    {
        string SerialNumber { get; }
    }
}

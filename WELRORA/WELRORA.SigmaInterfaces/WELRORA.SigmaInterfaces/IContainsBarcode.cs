namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A screen that holds the barcode read last.
    /// </summary>
    public interface IContainsBarcode
    {
        string Barcode { get; }
    }
}

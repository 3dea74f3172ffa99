namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A barcode scanner.
    /// </summary>
    public interface IBarcodeScanner
    {
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The barcode (strip id) of a substrate could not be read or is not valid.
    /// </summary>
    public class CannotGetBarcodeFromSubstrateException : SubstrateLoadingException
    {
        public CannotGetBarcodeFromSubstrateException(string message, SubstrateLoadingErrors error) : base(message, error)
        {
        }
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Why loading a substrate failed.
    /// </summary>
    public enum SubstrateLoadingErrors
    {
        AskedBarcodeForAStrip,
        LeadframeMagazineSlotEmpty
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A service that finds the automation to run for a sample.
    /// </summary>
    public interface ILookupRecipeNameService
    {
        /// <summary>
        /// The name of the form that takes the lot and wafer ids a barcode gives.
        /// </summary>
        string FormNameForLotIdWaferId { get; }

        string LookupNameBySampleIdAndTesterId(string sampleId, string testerId);
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// How a remote host selects the automation (recipe) to execute.
    /// </summary>
    public enum SelectAutomationRecipyBy
    {
        None,
        /// <summary>The selection criterium is a barcode.</summary>
        BarCode,
        /// <summary>The operator scans the barcode.</summary>
        ScanBarCode,
        /// <summary>The selection criterium is the automation name.</summary>
        Name
    }
}

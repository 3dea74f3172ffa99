namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Error codes of the shared device and data libraries.
    /// </summary>
    public enum SigmaInterfaceApplicationErrors
    {
        /// <summary>
        /// A die position on the stage was asked for before a reference point was set.
        /// </summary>
        WafermapCalculationNoRefPointDefined,

        /// <summary>
        /// A die position was calculated from one reference point only (no rotation known).
        /// </summary>
        WafermapCalculationOneRefPointDefined
    }
}

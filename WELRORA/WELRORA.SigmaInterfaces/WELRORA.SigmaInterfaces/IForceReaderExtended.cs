namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Reads the force sensor's ADC counts live.
    /// </summary>
    public interface IForceReaderExtended
    {
        int MinADCount { get; }

        int MaxADCount { get; }

        /// <summary>
        /// The current reading in ADC counts, without the null (zero) offset subtracted.
        /// </summary>
        double CurrentForceCountUnNulled { get; }
    }
}

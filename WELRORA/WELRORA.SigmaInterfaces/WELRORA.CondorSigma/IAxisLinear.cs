namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A linear stage axis.
    /// </summary>
    public interface IAxisLinear
    {
        /// <summary>
        /// The travel per commanded distance; 1 means no correction.
        /// </summary>
        double ScalingFactor { get; }
    }
}

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor that turns on its own rotational (P) axis.
    /// </summary>
    public interface IHasPAxis
    {
        IPAxis Axis { get; }

        /// <summary>
        /// The sensor's defaults for cleaning its tool: the highest force allowed (N), the
        /// cleaning force (N), the allowed deviation from it (N) and the time to wait (s).
        /// </summary>
        void GetDefaultParametersCleanToolProcedure(out double maxForce, out double cleanForce, out double maxDifference, out double wait);
    }
}

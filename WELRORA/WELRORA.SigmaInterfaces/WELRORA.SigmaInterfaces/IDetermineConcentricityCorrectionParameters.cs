namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A way to determine the concentricity correction of a rotating (P axis) tool: the offset of
    /// the tool tip from the rotation centre.
    /// </summary>
    public interface IDetermineConcentricityCorrectionParameters
    {
        /// <summary>
        /// The name shown to the operator and stored as the chosen algorithm.
        /// </summary>
        string Name { get; }
    }
}

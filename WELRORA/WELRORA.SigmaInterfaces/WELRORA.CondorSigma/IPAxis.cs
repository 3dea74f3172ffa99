namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A rotational axis. The concentricity correction is the XY offset of the tool tip from the
    /// rotation centre; (0, 0) means no correction.
    /// </summary>
    public interface IPAxis
    {
        BaseXYVector ConcentricityCorrectionVector { get; set; }
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The kind of a test result value.
    /// </summary>
    public enum TestResultType
    {
        Raw,
        CalibrationForcePeakValue
    }
}

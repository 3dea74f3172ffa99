namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// One value of a measurement.
    /// </summary>
    public interface ITestResult
    {
        TestResultType TestResultType { get; }
    }
}

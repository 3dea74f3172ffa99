namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A test result that is one number.
    /// </summary>
    public class TestResultSingleDouble : ITestResult
    {
        public TestResultType TestResultType { get; set; }

        public double Value { get; set; }
    }
}

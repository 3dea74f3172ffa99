namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A result a method produces.
    /// </summary>
    public class TestResultDefinition
    {
        public TestResultType TestResultType { get; set; }
    }
}
